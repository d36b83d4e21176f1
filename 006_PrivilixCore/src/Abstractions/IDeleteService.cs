using Privilix.Core.Deletion;
using Privilix.Core.Jobs;

namespace Privilix.Core.Abstractions;

/// <summary>Deleting virtual machines: planning and execution.</summary>
public interface IDeleteService
{
    /// <summary>Works out what a deletion would do. Pass <paramref name="busyReason"/> if the machine is known to be busy.</summary>
    Task<DeletePlan> PlanAsync(DeleteRequest request, string? busyReason = null, CancellationToken cancellationToken = default);

    /// <summary>Executes the plan, reporting progress and log lines; honours pause and cancellation.</summary>
    Task<DeleteResult> DeleteAsync(
        Guid jobId,
        DeletePlan plan,
        IProgress<JobProgress> progress,
        IProgress<string> log,
        PauseController pause,
        CancellationToken cancellationToken = default);
}
