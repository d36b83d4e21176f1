using Privilix.Core.Jobs;
using Privilix.Core.Packaging;

namespace Privilix.Core.Abstractions;

/// <summary>Archiving VMCZs and restoring VMs from them: planning and cancellable, pausable jobs.</summary>
public interface IArchiveService
{
    /// <summary>Plans an archive job.</summary>
    Task<ArchivePlan> PlanArchiveAsync(ArchiveRequest request, CancellationToken cancellationToken = default);

    /// <summary>Runs an archive job, reporting progress and log lines; honours pause and cancellation.</summary>
    Task<ArchiveResult> ArchiveAsync(
        Guid jobId,
        ArchivePlan plan,
        IProgress<JobProgress> progress,
        IProgress<string> log,
        PauseController pause,
        CancellationToken cancellationToken = default);

    /// <summary>Reads the manifest of the package at <paramref name="sourcePath"/>.</summary>
    Task<VmPackageManifest> InspectAsync(string sourcePath, CancellationToken cancellationToken = default);

    /// <summary>Plans a restore.</summary>
    Task<RestorePlan> PlanRestoreAsync(RestoreRequest request, CancellationToken cancellationToken = default);

    /// <summary>Runs a restore, reporting progress and log lines; honours pause and cancellation.</summary>
    Task<RestoreResult> RestoreAsync(
        Guid jobId,
        RestorePlan plan,
        IProgress<JobProgress> progress,
        IProgress<string> log,
        PauseController pause,
        CancellationToken cancellationToken = default);
}
