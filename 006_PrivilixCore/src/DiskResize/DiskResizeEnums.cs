namespace Privilix.Core.DiskResize;

public enum DiskResizeDirection
{
    Extend,
    Shrink,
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
}

public enum DiskResizeStepState
{
    Pending,
    Running,
    Done,
    Skipped,
    Failed,
}
