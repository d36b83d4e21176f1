/*
 * Sets up a move job and records its outcome. The constructor copies the MovePlan's names, folders
 * and byte totals into the job's display fields and builds a step list whose shape depends on the
 * method. It then queues the job and subscribes to pause changes. Complete stores the MoveResult,
 * finishes the job, computes the phase averages and then fills the result message and the three
 * stats. It raises Finished last.
 */
using Privilix.Core.Jobs;
using Privilix.Core.Moving;
using Privilix.Core.Utilities;

namespace Privilix.App.ViewModels;

/// <summary>The move job: a VM's storage moved to another folder or drive (JobService.StartMove).</summary>
public sealed partial class JobViewModel
{
    /// <summary>
    /// A move job. The verified method copies, verifies, switches the VM over and removes the old
    /// files; the live method is Hyper-V's own storage migration.
    /// </summary>
    public JobViewModel(Guid id, MovePlan plan)
    {
        ArgumentNullException.ThrowIfNull(plan);

        Id = id;
        Kind = JobKind.Move;
        MovePlan = plan;

        // A live move has no Copy or Verify step and turns Verify off.
        var live = plan.Request.Method == MoveMethod.Live;
        Title = $"Move · {plan.VmName}";
        Subtitle = plan.NewRoot;
        SourceName = plan.VmName;
        DestName = plan.VmName;

        // Only the first file's names are shown; a plan with no files shows "(configuration only)"
        // on both sides.
        var firstFile = plan.Files.FirstOrDefault();
        SourceFile = firstFile?.SourceName ?? "(configuration only)";
        DestFile = firstFile?.DestinationName ?? "(configuration only)";
        SourceFolder = plan.OldRoot;
        DestFolder = plan.NewRoot;
        DestinationRoot = plan.NewRoot;

        TotalBytes = plan.TotalBytes;
        // The primary and verify totals both start at the plan's total bytes.
        _primaryTotal = plan.TotalBytes;
        _verifyTotal = plan.TotalBytes;
        DiskCount = plan.Files.Count;
        // One chunk is counted per file.
        TotalChunks = plan.Files.Count;
        Verify = !live;
        // This gives for example "3 file(s) · <size> · same drive", with the suffix only when
        // source and destination share a volume.
        SourceDetail = $"{DiskCount} file(s) · {ByteFormatter.Format(TotalBytes)}" + (plan.SameVolume ? " · same drive" : string.Empty);

        HeaderCaption = "XEROGENT · JOBS · MOVE";
        SourceCaption = "FROM · CURRENT FOLDER";
        DestCaption = "TO · NEW FOLDER";
        PrimaryLegend = live ? "MOVE" : "COPY";
        IntegrityCaption = "INTEGRITY";
        DoneTitle = "VM MOVED";
        ArrowGlyph = "➜";
        SourceIoLabel = "READ";
        DestDetail = "Waiting for preflight";

        // Numbering stays contiguous through Steps.Count + 1. A live move gives 1 Preflight, 2
        // Move and 3 Clean up. A verified move gives 1 Preflight, 2 Copy, 3 Verify, 4 Switch and 5
        // Clean up.
        Steps.Add(new JobStepViewModel(1, "Preflight", "\uE9D5", JobPhase.Preflight));
        if (!live)
        {
            Steps.Add(new JobStepViewModel(2, "Copy", "\uE8C8", JobPhase.Copy));
            Steps.Add(new JobStepViewModel(3, "Verify", "\uEA18", JobPhase.Verify));
        }
        Steps.Add(new JobStepViewModel(Steps.Count + 1, live ? "Move" : "Switch", "\uE8DE", JobPhase.Finalize));
        Steps.Add(new JobStepViewModel(Steps.Count + 1, "Clean up", "\uE74D", JobPhase.Cleanup));

        StartedAt = DateTimeOffset.Now;
        State = JobState.Queued;
        Phase = JobPhase.Queued;
        StatusText = "Queued";
        Pause.Changed += OnPauseChanged;
    }

    /// <summary>Set only by the move constructor; null for every other kind.</summary>
    public MovePlan? MovePlan { get; }

    public bool IsMove => Kind == JobKind.Move;

    public MoveResult? MoveResult { get; private set; }

    /// <summary>
    /// Throws on a null result before any state changes.
    /// </summary>
    public void Complete(MoveResult result)
    {
        ArgumentNullException.ThrowIfNull(result);

        MoveResult = result;
        ResultVmId = result.VmId;
        ResultVmName = result.VmName;
        ResultLocation = result.NewRoot;
        Finish();
        // The averages are taken after Finish and before Refresh, per phase; a live move still
        // reports the Copy average as its speed stat.
        CopyAvgText = AverageText(JobPhase.Copy);
        VerifyAvgText = AverageText(JobPhase.Verify);
        Refresh();

        // For example "Web01 now lives in D:\VMs. <size> moved and verified. 2 old file(s) could
        // not be removed." followed by any warnings. The leftover and warning parts appear only
        // when their lists are non-empty.
        ResultMessage = $"{result.VmName} now lives in {result.NewRoot}. {ByteFormatter.Format(result.Bytes)} moved" +
                        (result.Verified ? " and verified." : ".") +
                        (result.Leftovers.Count == 0 ? string.Empty : $" {result.Leftovers.Count} old file(s) could not be removed.") +
                        (result.Warnings.Count == 0 ? string.Empty : " " + string.Join(" ", result.Warnings));
        Stat1Value = ByteFormatter.Format(result.Bytes);
        Stat1Label = result.Verified ? "moved · verified" : "moved";
        Stat2Value = CopyAvgText;
        Stat2Label = "average speed";
        Stat3Value = ElapsedText;
        Stat3Label = "elapsed";
        AddLog($"Move complete in {ByteFormatter.FormatDuration(result.Elapsed)}.", LogKind.Ok);
        // This is raised last, so handlers see the result fields and stats already filled.
        RaiseFinished();
    }
}
