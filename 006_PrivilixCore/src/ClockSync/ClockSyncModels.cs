using System;
using System.Diagnostics.CodeAnalysis;

namespace Privilix.Core.ClockSync;

/// <summary>
/// What was done to a virtual machine's clock, and how to describe it for a page
/// or a log. <see cref="ClockSyncPlanner"/> turns a state and a service flag into
/// one of these; the caller decides nothing itself.
/// </summary>
public enum ClockSyncAction
{
    /// <summary>Running with time synchronization on; its clock is set from the host now.</summary>
    SetNow,

    /// <summary>Running with the service off; it is switched on and the clock is set now.</summary>
    EnableAndSetNow,

    /// <summary>Not running and the service is off: it is switched on and takes effect at the next start or restore.</summary>
    EnableForNextStart,

    /// <summary>Off or Saved: the only clock update is one the next start makes.</summary>
    NextStart,

    /// <summary>Paused: the clock is set from the host when the machine is next restored.</summary>
    OnResume,

    /// <summary>Mid-transition; nothing is changed.</summary>
    Wait,

    /// <summary>
    /// Save the machine and start it again, as a pair, so the clock is set from the
    /// host as it restores and the machine is left running.
    /// </summary>
    SaveAndStart,

    /// <summary>
    /// Save it, start it and pause it again, so the clock is set from the host as it
    /// restores and the machine is left paused as it was.
    /// </summary>
    SaveStartPause,
    // The runner's names for the actions above.
    BouncedTimeService = SetNow,
    EnabledTimeService = EnableAndSetNow,
    RestoredRunning = SaveAndStart,
    RestoredPaused = SaveStartPause,
    StoppedNothingToDo = Wait,
    // The clock sync dialog's name for a machine nothing is done to before its next start.
    OffStandaloneEnable = NextStart,
}

/// <summary>How a running or paused machine's clock is to be set.</summary>
public enum ClockSyncMode
{
    /// <summary>Set the clock while the machine runs and leave it as it is.</summary>
    Rearm,

    /// <summary>Save and start: the clock is set as it restores; a paused machine is paused again.</summary>
    SaveAndStart,
    // The clock sync dialog's names: Auto plans as the default, Sync is its save-and-start button,
    // RefreshStatus its quick re-arm.
    Auto = Rearm,
    Sync = SaveAndStart,
    RefreshStatus = Rearm,
}

/// <summary>
/// How a change ended, for this machine.
/// </summary>
public enum ClockSyncOutcome
{
    /// <summary>Stepped to the host's time.</summary>
    Synced,

    /// <summary>Switched on; takes effect at the next start or restore.</summary>
    Scheduled,

    /// <summary>Not changed.</summary>
    Failed,
    Pending = Scheduled,
    Applied = Synced,
    NotApplied = Failed,
}



/// <summary>
/// What happened for one machine. There is no "Unchanged" outcome: synchronizing a
/// clock that is already right is pointless, and every action here changes the
/// setting, steps the clock, restores, or reports why that could not be done.
/// </summary>
public sealed record ClockSyncResult
{
    /// <summary>
    /// All four are required, so a result cannot exist without the machine, its outcome and the
    /// action. Elapsed and GuestConfirmed default to zero and false.
    /// </summary>
    public required Guid VmId { get; init; }
    public required string Name { get; init; }
    /// <summary>
    /// Summarize counts results by this value alone, so each outcome must match what actually
    /// happened to the machine.
    /// </summary>
    public required ClockSyncOutcome Outcome { get; init; }
    /// <summary>
    /// The action is kept beside the outcome because DoneText chooses its wording from the action,
    /// not the outcome.
    /// </summary>
    public required ClockSyncAction Action { get; init; }

    /// <summary>One plain line for the machine's row, or the refusal reason.</summary>
    public required string Detail { get; init; }

    /// <summary>How long the change took.</summary>
    public TimeSpan Elapsed { get; init; }

    /// <summary>
    /// Whether the guest has reported its time service running, for a machine that was
    /// running when the call was made. False is not "failed" — it is how a guest with
    /// no integration services looks, and how one whose service simply has not reported
    /// since start looks.
    /// </summary>
    public bool GuestConfirmed { get; init; }
}
