namespace Privilix.App.ViewModels;

/// <summary>Where a clock sync row stands in the dialog's sweep.</summary>
public enum ClockSyncRowState
{
    Idle,
    Active,
    Synced,
    Scheduled,
    Failed,
}
