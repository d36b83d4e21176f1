/*
 * Names the states a job can report, declared from Queued through Cancelled.
 */
namespace Privilix.Core.Jobs;

public enum JobState
{
    Queued,
    Preflight,
    Running,
    Verifying,
    Registering,
    Paused,
    Completed,
    Failed,
    Cancelled,
}
