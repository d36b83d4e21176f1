namespace Privilix.Core.Models;

/// <summary>
/// Unknown is zero so an unset status is never taken for Ok.
/// </summary>
public enum HeartbeatStatus
{
    Unknown,
    Ok,
    Error,
    NoContact,
    LostCommunication,
    Paused,
    Disabled,
    OkApplicationsHealthy = Ok,
}

public enum HostMode
{
    Live,
    ReadOnlyLimited,
    Demo,
    // Other spellings: Managed is Live with management rights, Direct and Limited are Live without.
    Managed = Live,
    Direct = ReadOnlyLimited,
    Limited = ReadOnlyLimited,
    // The pages' names: Production is Live, Recovery is Live with limited rights, the rest are Demo.
    Production = Live,
    Recovery = ReadOnlyLimited,
    Sample = Demo,
    Mock = Demo,
    HyperVOnMac = Demo,
}

public enum ReplicationHealth
{
    NotApplicable,
    Normal,
    Warning,
    Critical,
}

public enum ReplicationState
{
    Disabled,
    Ready,
    WaitingForInitialReplication,
    Replicating,
    SyncedReplicationComplete,
    Recovered,
    Committed,
    Suspended,
    Critical,
    WaitingForStartResync,
    Resynchronizing,
    ResynchronizeSuspended,
    FailoverInProgress,
    FailbackInProgress,
    FailbackComplete,
    Unknown,
    NotApplicable = Disabled,
}

public enum SwitchType
{
    Unknown,
    External,
    Internal,
    Private,
}

public enum VhdFormat
{
    Unknown,
    Vhd,
    Vhdx,
    Vhds,
}

public enum VhdType
{
    Unknown,
    Fixed,
    Dynamic,
    Differencing,
    Child = Differencing,
    Undefined = Unknown,
}

public enum VmGeneration
{
    Unknown,
    Generation1,
    Generation2,
    Second = Generation2,
}

/// <summary>
/// Explicit numbers let raw numeric health codes cast straight to these members; values not listed
/// stay unnamed.
/// </summary>
public enum VmHealth
{
    Unknown,
    Ok = 5,
    MajorFailure = 20,
    CriticalFailure = 25,
    Critical = CriticalFailure,
}

/// <summary>
/// Values are explicit and not contiguous, so a raw state code can be cast directly; gaps such as
/// 5, 7 and 8 have no named member.
/// </summary>
public enum VmState
{
    Unknown,
    Other = 1,
    Running = 2,
    Off = 3,
    Stopping = 4,
    Saved = 6,
    Paused = 9,
    Starting = 10,
    Reset = 11,
    /// <summary>
    /// States at 32773 and above are transitional or special and sit far outside the low numbered
    /// range.
    /// </summary>
    Saving = 32773,
    Pausing = 32776,
    Resuming = 32777,
    FastSaved = 32779,
    FastSaving = 32780,
    ForceShutdown = 32781,
    ForceReboot = 32782,
    Hibernated = 32783,
    ComponentServicing = 32784,
    // Other spellings for the same raw state codes.
    ShuttingDown = Stopping,
    Resetting = Reset,
    FastSuspending = FastSaving,
    FastPaused = FastSaved,
    // A state Hyper-V reports only as Other, such as a crashed or critical VM.
    Crashed = Other,
    Critical = Other,
}

/// <summary>
/// Numbers are fixed so stored or passed values keep their meaning if members are reordered.
/// </summary>
public enum VmStateRequest
{
    Start = 0,
    TurnOff = 1,
    ShutDown = 2,
    Save = 3,
    Pause = 4,
    Resume = 5,
    Reset = 6,
    /// <summary>Discards a saved machine's memory state, leaving it Off.</summary>
    DeleteSavedState = 7,
    Shutdown = ShutDown,
}
