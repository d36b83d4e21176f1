namespace Privilix.Core.Renaming;

public enum RenameItemKind
{
    Folder,
    Checkpoints,
    SmartPaging,
    Disk,
    // The dialog's and the runners' names for the kinds above.
    VirtualMachine = Folder,
    Checkpoint = Checkpoints,
    File = Disk,
    DiskFile = Disk,
    VirtualDisk = Disk,
}

/// <summary>
/// Members are listed in the order the rename steps run.
/// </summary>
public enum RenameStep
{
    Preflight,
    DisplayName,
    Disks,
    Configuration,
    Verify,
    Cleanup,
    // The runners' and the dialog's names for the steps above.
    RenameDisplayName = DisplayName,
    RenameVm = DisplayName,
    RenameDevice = Disks,
    RenameDisks = Disks,
    MoveConfiguration = Configuration,
}
