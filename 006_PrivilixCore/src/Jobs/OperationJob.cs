namespace Privilix.Core.Jobs;

/// <summary>
/// Bulk stands for a job that groups several others rather than one operation.
/// </summary>
public enum JobKind
{
    CloneVm,
    CopyFiles,
    RenameVm,
    ExportVm,
    ImportVm,
    CreateVm,
    Checkpoint,
    StateChange,
    Replica,
    Bulk,
    DeleteVm,
    ArchiveVm,
    UsbCopy,
    RestoreVm,
}

/// <summary>
/// Phases are shared by all job kinds, so any one job passes through only some of them, and Done is
/// not the last member.
/// </summary>
public enum JobPhase
{
    Queued,
    Preflight,
    Copy,
    Verify,
    Register,
    Done,
    Unregister,
    Erase,
    Cleanup,
    Compact,
    Compress,
    Extract,
    Finalize,
}
