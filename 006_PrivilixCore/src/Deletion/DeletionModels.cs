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
    FastDelete = DeleteFiles,
    DeleteVm = DeleteFiles,
    RemoveVm = RemoveFromHyperV,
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
    /// <summary>A file the job itself added, removed again at the end.</summary>
    UndoAdditions,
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
    // Other spellings for the kinds above.
    Disk = VirtualDisk,
    DifferencingDisk = CheckpointDisk,
    Checkpoint = CheckpointDisk,
    BaseDisk = ParentDisk,
    Parent = ParentDisk,
    Config = Configuration,
    Runtime = RuntimeState,
    GuardedState = GuestState,
    State = GuestState,
}

public enum ErasePattern
{
    Zeros,
    Ones,
    Random,
    // The keyed stream the erase generator writes for Random.
    PseudorandomStream = Random,
}
