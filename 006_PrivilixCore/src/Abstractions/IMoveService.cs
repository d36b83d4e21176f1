using Privilix.Core.Jobs;
using Privilix.Core.Moving;

namespace Privilix.Core.Abstractions;

/// <summary>Moving a machine's storage to another folder or drive: targets, plan, then the move.</summary>
public interface IMoveService
{
    /// <summary>The drives that can receive the files.</summary>
    Task<IReadOnlyList<MoveTarget>> ListTargetsAsync(CancellationToken cancellationToken = default);

    Task<MovePlan> PlanAsync(MoveRequest request, CancellationToken cancellationToken = default);

    /// <summary>Runs the move, reporting progress and log lines; honours pause and cancellation.</summary>
    Task<MoveResult> MoveAsync(
        Guid jobId,
        MovePlan plan,
        IProgress<JobProgress> progress,
        IProgress<string> log,
        PauseController pause,
        CancellationToken cancellationToken = default);
}
