/*
 * Simulates a whole VM move against the in-memory demo Hyper-V service, using timed delays in
 * place of real I/O. MoveAsync first re-plans the request through MoveSupport.BuildPlanAsync. That
 * planner gets disk facts from the demo service and free space from the static Targets list.
 * MoveAsync then reports progress through the planning, copy, switching, cleanup and completed
 * phases. SimulateCopyAsync drives the copy phase and uses Locate to turn a running byte count
 * into a file position. The only state that changes is the demo service, through a single Relocate
 * call after the switch delays.
 */
using System.Diagnostics;
using Privilix.Core.Abstractions;
using Privilix.Core.Jobs;
using Privilix.Core.Models;
using Privilix.Core.Moving;
using Privilix.Core.Utilities;
using Privilix.CopyEngine;
using Privilix.HyperV.Demo;

namespace Privilix.HyperV.Moving;

/// <summary>
/// Walks the whole Move use case against the <see cref="DemoHyperVService"/>: planning, the
/// copy with its per-stage progress, the verification and the cleanup. It reads free space and
/// file systems from fixed sample volumes and moves no data, so the app can never change a real VM.
/// </summary>
public sealed class DemoMoveService : IMoveService
{
    private const long GB = 1024L * 1024 * 1024;
    private readonly DemoHyperVService _demo;
    /// <summary>
    /// Upper bound on the simulated copy time, and the reference that Scale uses to shrink every
    /// other delay. It defaults to 20 seconds.
    /// </summary>
    private readonly TimeSpan _maxWall;

    public DemoMoveService(DemoHyperVService demo, TimeSpan? maxWall = null)
    {
        _demo = demo;
        _maxWall = maxWall ?? TimeSpan.FromSeconds(20);
    }

    /// <summary>The volumes the demo offers as destinations.</summary>
    public static IReadOnlyList<MoveTarget> Targets { get; } =
    [
        new() {Root = @"C:\", Label = "Windows", FileSystem = "NTFS", FreeBytes = 96 * GB, TotalBytes = 476 * GB, IsSystem = true},
        new() {Root = @"D:\", Label = "VMSTORE", FileSystem = "ReFS", FreeBytes = 1210 * GB, TotalBytes = 3726 * GB},
        new() {Root = @"E:\", Label = "ARCHIVE", FileSystem = "NTFS", FreeBytes = 2905 * GB, TotalBytes = 7452 * GB},
        new() {Root = @"F:\", Label = "NVME-FAST", FileSystem = "ReFS", FreeBytes = 3540 * GB, TotalBytes = 3726 * GB},
        new() {Root = @"G:\", Label = "SCRATCH", FileSystem = "exFAT", FreeBytes = 820 * GB, TotalBytes = 931 * GB}
    ];

    public Task<IReadOnlyList<MoveTarget>> ListTargetsAsync(CancellationToken cancellationToken = default)
        => Task.FromResult(Targets);

    /// <summary>
    /// Facts and Probe are passed as lambdas, so planning reads the demo disks and the fixed
    /// volumes instead of the real machine.
    /// </summary>
    public Task<MovePlan> PlanAsync(MoveRequest request, CancellationToken cancellationToken = default)
        => MoveSupport.BuildPlanAsync(_demo, request,
            path => Facts(path), path => Probe(path), _demo.IsVmFolder, cancellationToken);

    /// <summary>
    /// Returns null when the demo service has no disk at the path, which lets the planner treat the
    /// path as unknown.
    /// </summary>
    private DiskFacts? Facts(string path)
    {
        var disk = _demo.FindDisk(path);
        return disk is null ? null : new DiskFacts(disk.FileSizeBytes, disk.ParentPath, disk.Format, disk.Type);
    }

    /// <summary>
    /// Matches the path's volume root against Targets, ignoring case. An unknown volume gives -1
    /// bytes and an empty file system.
    /// </summary>
    private static (long Bytes, string FileSystem) Probe(string path)
    {
        var root = MoveEnvironment.DefaultVolumeOf(path);
        var target = Targets.FirstOrDefault(t => string.Equals(t.Root, root, StringComparison.OrdinalIgnoreCase));
        return target is null ? (-1, string.Empty) : (target.FreeBytes, target.FileSystem);
    }

    /// <summary>
    /// Pause is honoured only by a non-live copy. Cancellation stops a non-live move up to the
    /// switch, but it never stops a live move once it has started. Cleanup can never be cancelled.
    /// </summary>
    public async Task<MoveResult> MoveAsync(Guid jobId, MovePlan plan, IProgress<JobProgress> progress,
        IProgress<string> log, PauseController pause, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(plan);
        ArgumentNullException.ThrowIfNull(progress);
        ArgumentNullException.ThrowIfNull(log);
        ArgumentNullException.ThrowIfNull(pause);
        var timer = Stopwatch.StartNew();
        var live = plan.Request.Method == MoveMethod.Live;
        var total = plan.TotalBytes;

        progress.Report(MoveSupport.Step(jobId, JobPhase.Planning, 0.005, "Checking the VM and the destination", total));
        // Planning runs again with the stored request, so a plan that no longer holds fails here.
        // The exception carries every blocker joined by spaces.
        var planned = await PlanAsync(plan.Request, cancellationToken).ConfigureAwait(false);
        if (!planned.CanRun) throw new InvalidOperationException(string.Join(" ", planned.Blockers));
        log.Report($"{planned.VmName} is {planned.State.ToDisplayString().ToLowerInvariant()}; {planned.Files.Count} disk file(s), " +
                   $"{ByteFormatter.Format(total)}, move to {planned.NewRoot}. (Demo: nothing is written.)");
        await Task.Delay(Scale(600), cancellationToken).ConfigureAwait(false);
        var retries = 0;

        // A cold move within one volume skips the copy simulation and reports each file as
        // arriving whole, with zero rate. For example, files of 10 GB and 30 GB report 10 GB and
        // then 40 GB done.
        if (!live && planned.SameVolume)
        {
            // Same drive: rename each disk into the new folder, no data moves.
            log.Report("Same drive: renaming the disks into the new folder (nothing is copied).");
            var moved = 0L;
            for (var i = 0; i < planned.Files.Count; i++)
            {
                await Task.Delay(Scale(250), cancellationToken).ConfigureAwait(false);
                moved += planned.Files[i].Bytes;
                progress.Report(MoveSupport.Arrived(jobId, moved, total, 0, 0, planned.Files[i].DestinationPath, planned.Files.Count)
                    with { FilesDone = i + 1 });
                log.Report($"{planned.Files[i].SourceName} → {planned.Files[i].DestinationPath} ✓");
            }
        }
        else if (total > 0)
        {
            if (live)
            {
                log.Report("Hyper-V is copying the VM's files. From here the move cannot be paused or " +
                           "stopped half-way: Hyper-V switches over at the end, or leaves the VM where it was.");
            }
            else
            {
                log.Report($"Copying {planned.Files.Count} disk(s) with unbuffered I/O (8 MiB chunks), then reading every byte back.");
            }
            // A cross-volume move with zero total bytes skips the copy entirely and goes straight
            // to switching, so retries stays 0.
            retries = await SimulateCopyAsync(jobId, planned, live, progress, pause, cancellationToken).ConfigureAwait(false);
            if (!live)
            {
                foreach (var file in planned.Files)
                {
                    log.Report($"{file.DestinationName}: {ByteFormatter.Format(file.Bytes)}, " +
                               $"xxh128 {Convert.ToHexString(Guid.NewGuid().ToByteArray()).ToLowerInvariant()} ✓ verified");
                }
            }
        }

        // Cancellation before Relocate throws OperationCanceledException and leaves the demo VM
        // where it was. A live move ignores cancellation here.
        var switchCancel = live ? CancellationToken.None : cancellationToken;
        progress.Report(MoveSupport.Step(jobId, JobPhase.Switching, MoveSupport.CopyEnd,
            live ? "Hyper-V is switching the VM over" : "Switching the VM over to its new home", total));
        if (!live)
        {
            log.Report("Pointing the VM at its disks in the new folder…");
            await Task.Delay(Scale(500), switchCancel).ConfigureAwait(false);
            log.Report("Moving the configuration, checkpoint and smart-paging folders (Hyper-V storage migration)…");
        }
        await Task.Delay(Scale(900), switchCancel).ConfigureAwait(false);
        // The source-to-destination map uses case-insensitive keys. Two source paths that differ
        // only by case make ToDictionary throw.
        _demo.Relocate(planned.Request.VmId, planned.VmName, planned.NewRoot, planned.NewSnapshotRoot,
            planned.NewSmartPagingRoot, planned.Files.ToDictionary(f => f.SourcePath, f => f.DestinationPath,
                StringComparer.OrdinalIgnoreCase));
        log.Report(live
            ? $"Hyper-V reports the configuration and every disk in {planned.NewRoot} ✓"
            : $"Registered in {planned.NewRoot}: configuration and every disk verified ✓");
        progress.Report(MoveSupport.Step(jobId, JobPhase.Cleanup, MoveSupport.SwitchEnd,
            live ? "Removing empty folders" : "Removing the originals", total));
        // Originals are reported as deleted only after a cold cross-volume copy. A rename or a
        // live move leaves no second copy behind.
        if (!live && !planned.SameVolume)
        {
            foreach (var file in planned.Files)
            {
                await Task.Delay(Scale(120), CancellationToken.None).ConfigureAwait(false);
                log.Report($"Deleted the original {file.SourceName}");
            }
        }
        log.Report($"Removing empty folders under {planned.OldRoot}");
        await Task.Delay(Scale(300), CancellationToken.None).ConfigureAwait(false);
        progress.Report(MoveSupport.Step(jobId, JobPhase.Completed, 1, "Completed", total));

        // Verified is true only for the cold cross-volume path, the one that ran a readback stage.
        // One warning is added when the simulated retry fired.
        return new MoveResult
        {
            VmId = planned.Request.VmId,
            VmName = planned.VmName,
            Method = planned.Request.Method,
            OldRoot = planned.OldRoot,
            NewRoot = planned.NewRoot,
            Bytes = total,
            FileCount = planned.Files.Count,
            Verified = !live && !planned.SameVolume,
            SameVolume = planned.SameVolume,
            Elapsed = timer.Elapsed,
            Warnings = retries > 0 ? new[] {"1 transient I/O error was retried successfully."} : []
        };
    }

    /// <summary>Simulates the copy stages: jittered hops, an EMA rate and an ETA, and one retry
    /// half-way through the first stage.</summary>
    private async Task<int> SimulateCopyAsync(Guid jobId, MovePlan plan, bool live,
        IProgress<JobProgress> progress, PauseController pause, CancellationToken ct)
    {
        var total = plan.TotalBytes;
        // A live move has only a copy stage. A cold move adds a readback stage over the same byte
        // count.
        var stages = live ? [CopyStage.Copy] : new[] {CopyStage.Copy, CopyStage.Readback};
        // The wall time assumes 2e9 bytes per second, clamped between 300 ms and the configured
        // limit. For example, 100 GB (about 1.07e11 bytes) gives about 53,700 ms, which is clamped
        // to 20,000 ms.
        var wall = TimeSpan.FromMilliseconds(Math.Clamp(total / 2e9 * 1000, 300, _maxWall.TotalMilliseconds));
        var perStage = wall / stages.Length;
        // String hash codes are randomized per process in .NET, so the jitter sequence differs
        // between runs.
        var rng = new Random(plan.VmName.GetHashCode(StringComparison.Ordinal));
        var rate = new ExponentialMovingAverage(0.3);
        var retries = 0;
        var started = Stopwatch.StartNew();
        // A live copy uses a token that cannot be cancelled, so only a cold copy reacts to
        // cancellation during the delays.
        var token = live ? CancellationToken.None : ct;
        for (var s = 0; s < stages.Length; s++)
        {
            var done = 0L;
            while (done < total)
            {
                if (!live) await pause.WaitIfPausedAsync(ct).ConfigureAwait(false);
                // Each hop waits a twentieth of the stage time, held between 10 and 100 ms. With
                // 10,000 ms per stage, each hop waits 100 ms.
                await Task.Delay((int)Math.Max(10, Math.Min(100, perStage.TotalMilliseconds / 20)), token).ConfigureAwait(false);
                var jitter = 0.85 + rng.NextDouble() * 0.3;
                // Each step is the hop's share of the stage time, times a jitter between 0.85 and
                // 1.15. With 10,000 ms per stage, that is about 1% of the total, so roughly 100
                // hops per stage.
                var step = (long)(total * (Math.Max(10.0, Math.Min(100, perStage.TotalMilliseconds / 20)) / perStage.TotalMilliseconds) * jitter);
                // Each step moves at least one byte, so even a tiny total finishes, and done never
                // passes total.
                done = Math.Min(total, done + Math.Max(1L, step));
                var smooth = rate.Add((live ? 1.1e9 : 1.9e9) * jitter);
                // The ETA is simply the wall budget minus the elapsed time, not a figure derived
                // from the smoothed rate. The cold path clamps it at zero.
                var eta = wall - started.Elapsed;
                // The retry fires once, in the first stage of a cold copy, on the first hop past
                // half the total.
                if (!live && s == 0 && retries == 0 && done > total / 2) retries = 1; // the simulated flaky read
                var (fileName, fileDone, fileSize, index) = Locate(plan.Files, done);
                if (live)
                {
                    progress.Report(MoveSupport.Arrived(jobId, done, total, smooth, smooth * (0.9 + rng.NextDouble() * 0.2),
                        plan.Files[index].DestinationPath, plan.Files.Count));
                }
                else
                {
                    var stage = stages[s];
                    // The overall fraction spans both stages. Halfway through readback gives (1·T
                    // + T/2) / (2·T) = 0.75.
                    progress.Report(MoveSupport.Map(jobId, new CopyProgress(stage, done, total, index, plan.Files.Count,
                        stage == CopyStage.Copy ? fileName : plan.Files[index].DestinationPath, fileDone, fileSize,
                        smooth, smooth * (0.9 + rng.NextDouble() * 0.2),
                        eta > TimeSpan.Zero ? eta : TimeSpan.Zero, retries,
                        (s * total + (double)done) / (stages.Length * Math.Max(total, 1L))), plan.Files.Count));
                }
            }
        }
        return retries;
    }

    /// <summary>
    /// The factor is the limit over 20 seconds, capped at 1, and the result is never below 1 ms.
    /// For example, a 5-second limit turns 600 ms into 150 ms.
    /// </summary>
    private int Scale(int milliseconds) => (int)Math.Max(1, milliseconds * Math.Min(1.0, _maxWall.TotalSeconds / 20.0));

    /// <summary>
    /// Walks the files' cumulative sizes to find the file holding byte done. With sizes 10 and 20
    /// and done at 15, it returns the second file with 5 of 20 bytes done.
    /// </summary>
    private static (string FileName, long FileDone, long FileSize, int Index) Locate(IReadOnlyList<MoveFile> files, long done)
    {
        var offset = 0L;
        for (var i = 0; i < files.Count; i++)
        {
            // The last file catches any overshoot past the summed sizes, so a non-empty list
            // always returns inside the loop.
            if (done <= offset + files[i].Bytes || i == files.Count - 1)
            {
                return (files[i].SourcePath, Math.Clamp(done - offset, 0, files[i].Bytes), files[i].Bytes, i);
            }
            offset += files[i].Bytes;
        }
        // Reached only when the list is empty.
        return (string.Empty, 0, 0, 0);
    }
}

/// <summary>
/// Carries the size, parent path, format and type of one disk from the demo service to the planner.
/// </summary>
internal sealed record DiskFacts(long Bytes, string? ParentPath, VhdFormat Format, VhdType Type);
