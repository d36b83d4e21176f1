namespace Privilix.Core.Deletion;

/// <summary>
/// Members run from least to most thorough; the two erase options overwrite data before removal.
/// </summary>
public enum DeleteMethod
{
    RemoveFromHyperV,
    DeleteFiles,
    SecureErase,
    SecureErase3Pass,
}

/// <summary>
/// Missing marks a file the plan expected but which is not on disk, so no action can be taken on
/// it.
/// </summary>
public enum DeletionAction
{
    Erase,
    Delete,
    Keep,
    Missing,
}

public enum DeletionFileKind
{
    VirtualDisk,
    CheckpointDisk,
    ParentDisk,
    Configuration,
    RuntimeState,
    GuestState,
    Other,
}

public enum ErasePattern
{
    Zeros,
    Ones,
    Random,
    // The keyed stream the erase generator writes for Random.
    PseudorandomStream = Random,
}
