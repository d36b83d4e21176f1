using Privilix.Core.Cloning;
using Privilix.Core.Jobs;

namespace Privilix.Core.Abstractions;

/// <summary>Clones a stopped virtual machine: planning and execution.</summary>
public interface ICloneService
{
    /// <summary>Plans a clone request against the source machine.</summary>
    Task<ClonePlan> PlanAsync(CloneRequest request, CancellationToken cancellationToken = default);

    /// <summary>Runs the clone, reporting progress and log lines; honours <paramref name="pause"/> and cancellation.</summary>
    Task<CloneResult> CloneAsync(
        Guid jobId,
        ClonePlan plan,
        IProgress<JobProgress> progress,
        IProgress<string> log,
        PauseController pause,
        CancellationToken cancellationToken = default);
}
