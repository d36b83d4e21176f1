namespace Privilix.Core.Jobs;

/// <summary>
/// Lifecycle states. Terminal states imply no further transitions happen for the
/// job.
/// </summary>
public enum JobState
{
    Queued,
    Preflight,
    Running,
    Paused,
    Verifying,
    Registering,
    Completed,
    Failed,
    Cancelled,
    // Other spellings the job runners and pages use for the same states.
    Preparing = Preflight,
    Copying = Running,
    Exporting = Running,
    Finalizing = Running,
    Importing = Registering,
    Done = Completed,
    Aborted = Cancelled,
    /// <summary>A removable target went away; the job waits for it to come back.</summary>
    WaitingForDevice,
}

/// <summary>
/// In CanTransitionTo, terminal states have no outgoing moves, and a state never moves to itself.
/// Registering cannot be cancelled or paused. Paused can only resume or cancel, never fail
/// directly. Queued cannot fail before Preflight. Any unlisted pair returns false.
/// </summary>
public static class JobStateExtensions
{
    public static bool IsTerminal(this JobState state) =>
        state is JobState.Completed or JobState.Failed or JobState.Cancelled;

    /// <summary>
    /// Registering is excluded here although it is neither queued nor terminal, and Paused counts
    /// as active.
    /// </summary>
    public static bool IsActive(this JobState state) =>
        state is JobState.Preflight or JobState.Running or JobState.Verifying or JobState.Paused;

    /// <summary>
    /// Allowed transitions.
    /// </summary>
    public static bool CanTransitionTo(this JobState from, JobState to) => (from, to) switch
    {
        (JobState.Queued, JobState.Preflight) => true,
        (JobState.Queued, JobState.Cancelled) => true,

        (JobState.Preflight, JobState.Running) => true,
        (JobState.Preflight, JobState.Failed) => true,
        (JobState.Preflight, JobState.Cancelled) => true,

        (JobState.Running, JobState.Verifying) => true,
        (JobState.Running, JobState.Registering) => true,
        (JobState.Running, JobState.Paused) => true,
        (JobState.Running, JobState.Completed) => true,
        (JobState.Running, JobState.Failed) => true,
        (JobState.Running, JobState.Cancelled) => true,

        (JobState.Paused, JobState.Running) => true,
        (JobState.Paused, JobState.Cancelled) => true,

        (JobState.Verifying, JobState.Registering) => true,
        (JobState.Verifying, JobState.Completed) => true,
        (JobState.Verifying, JobState.Failed) => true,
        (JobState.Verifying, JobState.Cancelled) => true,

        (JobState.Registering, JobState.Completed) => true,
        (JobState.Registering, JobState.Failed) => true,

        _ => false,
    };
}
