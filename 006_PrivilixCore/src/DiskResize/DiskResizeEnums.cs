namespace Privilix.Core.DiskResize;

public enum DiskResizeDirection
{
    Extend,
    Shrink,
    Increase = Extend,
    Grow = Extend,
    Decrease = Shrink,
}

/// <summary>The steps a resize runs, in the order the planner can list them.</summary>
public enum DiskResizeStep
{
    Check,
    Mount,
    ShrinkVolume,
    ResizeDisk,
    ExtendVolume,
    Dismount,
    Verify,
    /// <summary>The guest is told of the new size; no step of the plan runs it.</summary>
    ResizeInGuest,
    // The names the resize runners switch on, for the steps above.
    Inspect = Check,
    OpenGuestDisk = Mount,
    ShrinkFilesystem = ShrinkVolume,
    ResizePartition = ShrinkVolume,
    GrowFile = ResizeDisk,
    ResizeFile = ResizeDisk,
    ExtendFilesystem = ExtendVolume,
    ExtendPartition = ExtendVolume,
    DetachDisk = Dismount,
}

public enum DiskResizeStepState
{
    Pending,
    Running,
    Done,
    Skipped,
    Failed,
    Working = Running,
    Active = Running,
}
