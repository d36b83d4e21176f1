using Privilix.Core.Deletion;
using Privilix.Core.Jobs;
using Privilix.CopyEngine.Erase;

namespace Privilix.HyperV.Deletion;

/// <summary>
/// Per-backup wrapper around the verified-erase engine: the [EraseStart,EraseEnd]
/// band of the whole-job bar, and the mapping of engine progress (and the fixed
/// phases around it) to the shared <see cref="JobProgress"/> so the same UI bar
/// drives deletion as backup and restore.
/// </summary>
internal static class DeleteSteps
{
    /// <summary>Where a backup's erase starts on the shared job bar (planning 0→0.05).</summary>
    public const double EraseStart = 0.05;

    /// <summary>Where it ends — the remainder is reserved for writing the manifest.</summary>
    public const double EraseEnd = 0.97;

    /// <summary>Empty-shell progress for a fixed step (planning / manifest).</summary>
    public static JobProgress Step(Guid jobId, JobPhase phase, double overall, string message, long total = 0, int filesDone = 0, int filesTotal = 0) =>
        new()
        {
            JobId = jobId,
            State = phase switch { JobPhase.Planning => JobState.Preparing, JobPhase.Writing => JobState.Copying, JobPhase.Completed => JobState.Completed, JobPhase.Failed => JobState.Failed, _ => JobState.Running },
            Phase = phase,
            BytesTotal = total, BytesDone = phase == JobPhase.Completed ? total : 0,
            FilesDone = filesDone, FilesTotal = filesTotal,
            Message = message,
            OverallFraction = overall,
        };

    /// <summary>Maps the engine's progress onto this backup's slice of the shared bar.</summary>
    public static JobProgress Map(Guid jobId, EraseProgress p)
    {
        // The engine's own fraction is scaled into this backup's band: 0.5 maps to 0.05 + 0.92 ×
        // 0.5 = 0.51, so the bar never goes below EraseStart or above EraseEnd when the engine
        // stays within 0 to 1.
        bool verifying = p.Stage == EraseStage.Verifying;
        // Verifying is checked first, and only the stage decides the message, so the pattern name
        // is shown only while overwriting.
        bool scrubbing = p.Stage is EraseStage.Scrubbing or EraseStage.Deleting;

        // Scrubbing and Deleting share one state and phase, and every stage other than Verifying,
        // Scrubbing or Deleting counts as overwriting, so a new engine stage shows as an overwrite
        // pass unless it is added here.
        return new JobProgress
        {
            JobId = jobId,
            State = verifying ? JobState.Verifying : scrubbing ? JobState.Finalizing : JobState.Running,
            Phase = verifying ? JobPhase.Verifying : scrubbing ? JobPhase.Deleting : JobPhase.Overwriting,
            BytesDone = p.BytesDone,
            BytesTotal = p.BytesTotal,
            FilesDone = p.FileIndex,
            FilesTotal = p.FileCount,
            CurrentFile = p.CurrentFile,
            ThroughputBytesPerSecond = p.BytesPerSecond,
            InstantThroughputBytesPerSecond = p.InstantBytesPerSecond,
            EstimatedRemaining = p.Eta,
            Retries = p.Retries,
            Pass = p.Pass,
            PassCount = p.PassCount,
            Message = verifying ? "Verifying the overwrite" : scrubbing ? "Scrubbing names and deleting" : $"Pass {p.Pass} of {p.PassCount}: {DeletePlanner.PatternName(p.Pattern)}",
            OverallFraction = EraseStart + (EraseEnd - EraseStart) * p.OverallFraction,
        };
    }

    /// <summary>The manifest's readable per-file outcome line.</summary>
    public static string Outcome(DeletionAction action, int passes, bool verified, bool removed, string? note) =>
        action switch
        {
            DeletionAction.Erase when removed => $"overwritten {passes}×{(verified ? " · verified" : string.Empty)} · name scrubbed · deleted",
            DeletionAction.Erase => "not erased (job stopped)",
            DeletionAction.Delete or DeletionAction.UndoAdditions when removed => note ?? "deleted",
            DeletionAction.Delete or DeletionAction.UndoAdditions => "not deleted (job stopped)",
            DeletionAction.Missing => "not found",
            _ => note ?? "kept",
        };
}
