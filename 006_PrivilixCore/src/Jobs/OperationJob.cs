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
    // The job pages' names for the kinds above.
    Clone = CloneVm,
    Delete = DeleteVm,
    Archive = ArchiveVm,
    Restore = RestoreVm,
    /// <summary>A machine's storage moved to another folder or drive.</summary>
    Move,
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
    /// <summary>Names are scrubbed and the erased files deleted.</summary>
    Shred,
    Failed,
    Cancelled,
    /// <summary>Work already done is being undone after a failure.</summary>
    Compensating,
    // Other spellings the job runners use for the phases above.
    Resolving = Queued,
    Planning = Preflight,
    Preparing = Preflight,
    Examining = Preflight,
    Validating = Preflight,
    Scanning = Preflight,
    ExportingConfig = Preflight,
    Copying = Copy,
    CopyingDisk = Copy,
    Verifying = Verify,
    VerifyingDisk = Verify,
    ImportingConfig = Register,
    Configuring = Register,
    Completed = Done,
    Unregistering = Unregister,
    Erasing = Erase,
    Overwriting = Erase,
    Deleting = Shred,
    CleaningUp = Cleanup,
    Compacting = Compact,
    Writing = Compress,
    Extracting = Extract,
    Finalizing = Finalize,
    Finalising = Finalize,
    Switching = Finalize,
    Complete = Done,
    // The jobs page's names for the phases above.
    Setup = Preflight,
    Clone = Copy,
    Eject = Finalize,
    Delete = Shred,
    ShrinkDisks = Compact,
}
