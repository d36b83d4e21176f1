/*
 * Plays through the same job phases as a real clone without writing anything. It reports
 * fixed-fraction steps for export and import, and between them runs a timed copy loop (and a
 * verify loop when requested). That loop turns elapsed ticks into byte counts, per-file positions,
 * smoothed throughput and an ETA, and feeds them through ClonePlanBuilder.Map. At the end the
 * clone is added to the demo catalog, so it shows up in later listings.
 */
using System.Diagnostics;
using System.Threading.Channels;
using Privilix.Core.Abstractions;
using Privilix.Core.Cloning;
using Privilix.Core.Jobs;
using Privilix.Core.Utilities;
using Privilix.CopyEngine;
using Privilix.HyperV.Demo;

namespace Privilix.HyperV.Cloning;

/// <summary>
/// Walks the same phases the real service emits, with believable files and a
/// throughput curve that dips and recovers — so the UI's states, log and
/// speed statistics are exercised exactly as in production.
/// </summary>
public sealed class DemoCloneService(DemoHyperVService demo) : ICloneService
{
    /// <summary>
    /// Disk sizes come from the demo catalog, so unknown paths become "missing" blockers. The
    /// volume always reports 3.4 TB free on ReFS. A destination counts as used only when the demo
    /// treats it as a VM folder.
    /// </summary>
    public Task<ClonePlan> PlanAsync(CloneRequest request, CancellationToken cancellationToken = default) =>
        ClonePlanBuilder.BuildAsync(demo, request,
            path => demo.FindDisk(path)?.FileSizeBytes,
            static _ => (3_400_000_000_000, "ReFS"),
            folder => demo.IsVmFolder(folder), 
            cancellationToken);

    public async Task<CloneResult> CloneAsync(
        Guid jobId,
        ClonePlan plan,
        IProgress<JobProgress> progress,
        IProgress<string> log,
        PauseController pause,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(plan);

        var sw = Stopwatch.StartNew();
        var total = plan.TotalBytes;

        // Step 1 — export.
        progress.Report(ClonePlanBuilder.Step(jobId, JobPhase.ExportingConfig, 0.005, "Checking the source VM", total));
        log.Report($"Source {plan.SourceName} is Off; {plan.Files.Count} disk(s), {ByteFormatter.Format(total)} to copy. (Demo: nothing is written.)");
        await Task.Delay(700, cancellationToken).ConfigureAwait(false);

        progress.Report(ClonePlanBuilder.Step(jobId, JobPhase.ExportingConfig, 0.015, "Exporting configuration", total));
        log.Report("Exporting configuration only (no disks) with Hyper-V…");
        await Task.Delay(900, cancellationToken).ConfigureAwait(false);
        log.Report($@"Configuration exported: Virtual Machines\{plan.Request.SourceVmId.ToString().ToUpperInvariant()}.vmcx");
        
        //Step 2 — copy each file, verifying it when requested.
        var stages = plan.Request.VerifyCopy
            ? new[] { CopyStage.Copying, CopyStage.Verifying }
            : new[] { CopyStage.Copying };

        log.Report($"Copying {plan.Files.Count} disk(s) with unbuffered I/O (8 MiB chunks{(plan.Request.VerifyCopy ? ", verification on" : string.Empty)}).");

        // Total run time scales at 2 GB per second and is clamped to 6..24 s. For example, 40 GB
        // gives 20 s, 100 GB is clamped to 24 s, and an empty plan still gets 6 s.
        var wall = TimeSpan.FromSeconds(Math.Clamp(total / 2_000_000_000.0, 6, 24));
        // With verification on, the wall time is split evenly, so 20 s becomes 10 s of copying and
        // 10 s of verifying.
        var perStage = wall / stages.Length;
        // Seeded from the new name's ordinal hash, so the jitter sequence follows from that seed.
        var rng = new Random(plan.Request.NewName.GetHashCode(StringComparison.Ordinal));
        var ema = new ExponentialMovingAverage(0.3);

        var retries = 0;
        var started = Stopwatch.StartNew();

        for (var stageIndex = 0; stageIndex < stages.Length; stageIndex++)
        {
            long done = 0;
            // Each stage restarts at zero bytes. When total is 0 the loop body never runs and no
            // copy progress is reported.
            while (done < total)
            {
                // The pause check comes before the tick delay, so a paused job stops advancing
                // bytes until it is resumed.
                await pause.WaitIfPausedAsync(cancellationToken).ConfigureAwait(false);
                await Task.Delay(100, cancellationToken).ConfigureAwait(false);

                var jitter = 0.85 + rng.NextDouble() * 0.30;
                // Each 100 ms tick adds its share of perStage, scaled by a jitter of 0.85..1.15.
                // With a 10 s stage, every tick adds roughly 1% of the total, so a stage takes
                // about 100 ticks.
                var instant = (long)(total * (100.0 / perStage.TotalMilliseconds) * jitter);
                done = Math.Min(total, done + instant);
                // Throughput is an exponential moving average (factor 0.3) of 1.9 GB/s times this
                // tick's jitter, which gives the dip-and-recover curve.
                var bps = ema.Add(1.9e9 * jitter);
                // Remaining time is measured against the whole wall budget since copying began,
                // not per stage. It is clamped at zero when reported.
                var remaining = wall - started.Elapsed;

                // Once the copy stage passes the halfway mark, one retry is recorded. From then on
                // it is reported in progress and turns into a warning on the result.
                if (stageIndex == 0 && retries == 0 && done > total / 2)
                {
                    retries = 1;
                }

                var (currentFile, currentDone, currentTotal, fileIndex) = Locate(plan.Files, done);
                var stage = stages[stageIndex];

                var copyProgress = new CopyProgress(stage,
                    done,
                    total,
                    fileIndex,
                    plan.Files.Count,
                    stage == CopyStage.Verifying ? plan.Files[fileIndex].DestinationPath : currentFile,
                    currentDone,
                    currentTotal,
                    bps,
                    bps * (0.9 + rng.NextDouble() * 0.2),
                    remaining > TimeSpan.Zero ? remaining : TimeSpan.Zero,
                    retries,
                    (stageIndex * total + done) / (stages.Length * (double)Math.Max(total, 1)));

                progress.Report(ClonePlanBuilder.Map(jobId, copyProgress, plan.Files.Count));
            }
        }

        foreach (var file in plan.Files)
        {
            // The hash shown is the hex of a fresh random GUID, so it differs on every run.
            log.Report($@"{file.DestinationName}: {ByteFormatter.Format(file.Bytes)}, xxh128 {Convert.ToHexString(Guid.NewGuid().ToByteArray()).ToLowerInvariant()}{(plan.Request.VerifyCopy ? " ✓ verified" : string.Empty)}");
        }

        // Step 3 — import.
        progress.Report(ClonePlanBuilder.Step(jobId, JobPhase.ImportingConfig, 0.975, "Registering the clone with Hyper-V", total));
        log.Report("Importing the configuration as a new virtual machine (new ID)…");
        await Task.Delay(1200, cancellationToken).ConfigureAwait(false);
        // Registers the clone in the demo catalog and returns its new ID.
        var newId = demo.AddClone(plan.Request.SourceVmId, plan.Request.NewName, plan.Request.DestinationFolder, plan.Files);
        log.Report($@"Registered {plan.Request.NewName} ({newId}).");

        progress.Report(ClonePlanBuilder.Step(jobId, JobPhase.Completed, 1, "Completed", total));

        return new CloneResult(newId,
            plan.Request.NewName,
            plan.Request.DestinationFolder,
            sw.Elapsed,
            total,
            plan.Request.VerifyCopy,retries > 0 ? new[] { "1 transient I/O error was retried successfully." } : Array.Empty<string>());
    }

    /// <summary>
    /// Walks the cumulative file offsets and returns the first file whose end reaches done; the
    /// last file absorbs any overshoot. Example with files of 10 and 30 bytes: done = 25 gives file
    /// 1 at 15 of 30, and done = 10 gives file 0 complete at 10 of 10. An empty list yields an
    /// empty path at index 0.
    /// </summary>
    private static (string File, long FileDone, long FileTotal, int FileIndex) Locate(IReadOnlyList<PlannedFile> files, long done)
    {
        long offset = 0;
        for (var i = 0; i < files.Count; i++)
        {
            if (done <= offset + files[i].Bytes || i == files.Count - 1)
            {
                return (files[i].SourcePath, Math.Clamp(done - offset, 0, files[i].Bytes), files[i].Bytes, i);
            }

            offset += files[i].Bytes;
        }

        return (string.Empty, 0, 0, 0);
    }
}
