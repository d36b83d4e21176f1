/*
 * Simulates a Hyper-V VM deletion entirely against the shared DemoHyperVService model. PlanAsync
 * lists the VM's candidate files with model-derived sizes, maps every disk and parent path of the
 * other VMs to that VM's name, and hands both to DeletePlanner.Build along with storage-media
 * warnings. DeleteAsync rebuilds the plan, discards saved state, removes the VM from the model,
 * and replays overwrite and verify passes through SimulateEraseAsync with timed delays. It then
 * reports each file removal and builds a DeleteResult. A cancellation becomes a
 * DeleteAbortedException whose text and flag depend on whether the VM had already been removed
 * from the model.
 */
using Privilix.Core.Abstractions;
using Privilix.Core.Deletion;
using Privilix.Core.Jobs;
using Privilix.Core.Models;
using Privilix.Core.Utilities;
using Privilix.CopyEngine.Erase;
using Privilix.HyperV.Demo;

namespace Privilix.HyperV.Deletion;

/// <summary>
/// Simulates a secure deletion against the in-memory demo model. Every byte count and
/// path is taken from a plan computed from the model itself. Nothing on the host is read
/// or written, nothing is registered or unregistered for real, and the scripted log says
/// exactly that.
/// </summary>
public sealed class DemoDeleteService : IDeleteService
{
    private const long KB = 1024L;
    private const long MB = 1048576L;

    /// <summary>
    /// The single model that planning reads and deletion changes: RequestStateChangeAsync and
    /// RemoveVm alter what later PlanAsync calls see.
    /// </summary>
    private readonly DemoHyperVService _demo;

    public DemoDeleteService(DemoHyperVService demo)
    {
        _demo = demo;
    }

    public async Task<DeletePlan> PlanAsync(DeleteRequest request, string? busyReason = null, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);

        // Every VM is loaded, not just the target, because the other VMs' disks feed the in-use
        // map below.
        var vms = await _demo.GetVirtualMachinesAsync(cancellationToken).ConfigureAwait(false);
        var vm = vms.FirstOrDefault(v => v.Id == request.VmId) ?? throw new InvalidOperationException("The virtual machine no longer exists.");
        var checkpoints = await _demo.GetCheckpointsAsync(vm.Id, cancellationToken).ConfigureAwait(false);

        var (list, sizes) = Candidates(vm, checkpoints);

        // Keys are normalized paths compared case-insensitively. TryAdd keeps the first VM name
        // found when two VMs share a disk or parent.
        var busy = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var other in vms.Where(v => v.Id != vm.Id))
        {
            foreach (var disk in other.HardDrives)
            {
                busy.TryAdd(DeletePlanner.Normalize(disk.Path), other.Name);
                var parent = disk.ParentPath;
                if (parent != null)
                {
                    // A differencing disk's parent is recorded too, so a base disk that another VM
                    // chains to appears in the in-use map.
                    busy.TryAdd(DeletePlanner.Normalize(parent), other.Name);
                }
            }
        }

        // Media are derived from each candidate path's root. StorageMediaProbe.Warnings turns them
        // into the plan's warnings.
        var media = list.Select(c => Media(c.Path)).ToList();
        return DeletePlanner.Build(
            vm, request, list, busy,
            p => sizes.TryGetValue(p, out var b) ? b : null,
            StorageMediaProbe.Warnings(media),
            busyReason);
    }

    public async Task<DeleteResult> DeleteAsync(Guid jobId, DeletePlan plan, IProgress<JobProgress> progress, IProgress<string> log, PauseController pause, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(plan);
        ArgumentNullException.ThrowIfNull(progress);
        ArgumentNullException.ThrowIfNull(log);
        ArgumentNullException.ThrowIfNull(pause);

        // Local time is captured up front and reaches the result as StartedAt.
        var started = DateTimeOffset.Now;

        // This flag alone picks which abort message is thrown and whether the abort reports the VM
        // as already changed.
        var unregistered = false;
        // Paths are added only after their simulated deletion finishes, so this set also gives the
        // not-yet-removed count on abort.
        var removed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var verified = false;
        long written = 0, verifiedBytes = 0;
        int retries = 0;

        try
        {
            progress.Report(DeleteSteps.Step(jobId, JobPhase.Examining, 0.005, "Checking the virtual machine"));
            log.Report($"Target {plan.VmName}: {plan.RemoveCount} file(s), {ByteFormatter.Format(plan.RemoveBytes, 1)} · {DeletePlanner.ShortName(plan.Method)}. (Demo: nothing is written.)");
            await Task.Delay(700, cancellationToken).ConfigureAwait(false);

            // The plan is rebuilt from the stored request rather than trusting the caller's copy,
            // because the model may have changed since planning. busyReason is left at its default
            // of null here.
            var fresh = await PlanAsync(plan.Request, cancellationToken: cancellationToken).ConfigureAwait(false);
            if (!fresh.CanRun)
            {
                throw new InvalidOperationException(string.Join(" ", fresh.Blockers));
            }
            // A non-empty pass list is the sign that the method overwrites. Only then is the
            // hard-link pinning step logged.
            if (fresh.Passes.Count > 0)
            {
                log.Report($"Pinned {fresh.RemoveCount} file(s) with hard links so they stay reachable for erasing after Hyper-V lets go of them.");
            }
            await Task.Delay(500, cancellationToken).ConfigureAwait(false);

            if (fresh.State == VmState.Saved)
            {
                log.Report("Discarding the saved memory state…");
                await _demo.RequestStateChangeAsync(plan.Request.VmId, VmStateRequest.DeleteSavedState, null, cancellationToken).ConfigureAwait(false);
            }

            // This is the last explicit check before the VM leaves the model. A cancellation up to
            // and during the following delay still yields the "nothing changed" abort.
            cancellationToken.ThrowIfCancellationRequested();
            progress.Report(DeleteSteps.Step(jobId, JobPhase.Unregistering, 0.02, "Unregistering from Hyper-V"));
            log.Report($"Unregistering {plan.VmName} from Hyper-V (DestroySystem)…");
            await Task.Delay(1200, cancellationToken).ConfigureAwait(false);
            // Removal is followed immediately by setting the flag, so any later cancellation
            // reports that the VM was unregistered.
            _demo.RemoveVm(plan.Request.VmId);
            unregistered = true;
            log.Report($"Unregistered {plan.VmName}. Hyper-V no longer knows this VM.");
            progress.Report(DeleteSteps.Step(jobId, JobPhase.Unregistering, DeleteSteps.EraseStart, "Unregistered"));

            // targets covers every file the plan removes, while data narrows that to files marked
            // for overwrite.
            var targets = fresh.Files.Where(f => f.IsRemoved).ToList();
            var data = targets.Where(f => f.Action == DeletionAction.Erase).ToList();

            // With no passes or no erase files, written, verifiedBytes and retries stay at zero
            // and verified stays false.
            if (fresh.Passes.Count > 0 && data.Count > 0)
            {
                log.Report($"Overwriting {ByteFormatter.Format(fresh.EraseBytes, 1)} with {fresh.Passes.Count} pass(es) of unbuffered, write-through I/O (8 MiB chunks, sparse holes skipped).");
                (written, verifiedBytes, retries, verified) = await SimulateEraseAsync(jobId, fresh, data, progress, log, pause, cancellationToken).ConfigureAwait(false);
            }

            // Finalizing starts where erasing ended when passes ran, otherwise where erasing would
            // have started.
            var fraction = fresh.Passes.Count > 0 ? DeleteSteps.EraseEnd : DeleteSteps.EraseStart;
            for (var i = 0; i < targets.Count; i++)
            {
                await pause.WaitIfPausedAsync(cancellationToken).ConfigureAwait(false);
                var file = targets[i];
                // For example, with 4 targets and passes, file index 1 reports EraseEnd + 0.0125.
                // Without passes, the last file reports 0.05 + 0.92 = 0.97.
                var f = fresh.Passes.Count > 0 ? fraction + 0.025 * (i + 1) / targets.Count : 0.05 + 0.92 * (i + 1) / targets.Count;
                progress.Report(DeleteSteps.Step(jobId, JobPhase.Finalizing, f, file.Action == DeletionAction.Erase ? "Scrubbing names and deleting" : "Deleting files",
                    fresh.RemoveBytes, i, targets.Count) with { CurrentFile = file.Path });
                // Fast delete waits 60 ms per file, and every other method waits 160 ms.
                await Task.Delay(fresh.Method == DeleteMethod.FastDelete ? 60 : 160, cancellationToken).ConfigureAwait(false);
                removed.Add(file.Path);
                if (file.Action != DeletionAction.Erase)
                {
                    log.Report($"Deleted {file.Name}{(file.Note == null ? "" : $" ({file.Note})")}");
                }
                else
                {
                    // The "verified" tag appears only when SimulateEraseAsync returned ok, which
                    // requires the plan's Verify flag.
                    log.Report($"Erased {file.Name}: overwritten {fresh.Passes.Count}×{(verified ? " · verified" : "")} · name scrubbed · deleted");
                }
            }
            foreach (var folder in fresh.Folders)
            {
                log.Report($"Removed empty folder {folder}");
            }
            // Kept files come from all plan entries with the Keep action, so they are logged even
            // though they are not in targets.
            foreach (var kept in fresh.Files.Where(f => f.Action == DeletionAction.Keep))
            {
                log.Report($"Kept {kept.Name} ({kept.Note}).");
            }

            progress.Report(DeleteSteps.Step(jobId, JobPhase.Completed, 1, "Completed", fresh.RemoveBytes));
            // Result is built from the rebuilt plan, so the folders and warnings reported are the
            // fresh ones.
            return Result(fresh, started, removed, written, verifiedBytes, retries, verified, fresh.Folders, fresh.Warnings);
        }
        catch (OperationCanceledException ex) when (ex is not DeleteAbortedException)
        {
            if (!unregistered)
            {
                // The second argument is false here, marking an abort that happened before the VM
                // was removed from the model.
                throw new DeleteAbortedException($"Aborted before anything changed. {plan.VmName} is still registered and its files are untouched.", false);
            }
            // The remaining count comes from the caller's plan, checked against the paths recorded
            // as removed.
            var remaining = plan.Files.Count(f => f.IsRemoved && !removed.Contains(f.Path));
            throw new DeleteAbortedException($"Aborted after {plan.VmName} was unregistered. {remaining} file(s) were not erased and remain on disk.", true);
        }
    }

    /// <summary>
    /// Replays the overwrite passes and the optional read-back in 100 ms steps, with the
    /// throughput wobbling around a fixed rate and one retry counted past the middle of
    /// the first pass.
    /// </summary>
    private static async Task<(long written, long verified, int retries, bool ok)> SimulateEraseAsync(Guid jobId, DeletePlan plan, List<DeletionFile> files, IProgress<JobProgress> progress, IProgress<string> log, PauseController pause, CancellationToken ct)
    {
        // bytes is the erase total for one pass. totalWork adds one extra read of those bytes when
        // verification is on.
        var bytes = plan.EraseBytes;
        var passes = plan.Passes;
        var verify = plan.Verify ? bytes : 0L;
        long totalWork = bytes * passes.Count + verify;

        // Write time assumes 2e9 bytes per second across all passes, clamped to 6–18 s. For
        // example, 10e9 bytes with 3 passes gives 15 s.
        var passSeconds = TimeSpan.FromSeconds(Math.Clamp(bytes * passes.Count / 2.0e9, 6, 18));
        // Read-back time assumes 2.5e9 bytes per second, clamped to 3–7 s. For example, 10e9 bytes
        // gives 4 s.
        var verifySeconds = TimeSpan.FromSeconds(Math.Clamp(bytes / 2.5e9, 3, 7));
        // The seed comes from the VM name's hash. String hashes are randomized per process, so the
        // wobble repeats only within one run.
        var random = new Random(plan.VmName.GetHashCode(StringComparison.Ordinal));
        var ewma = new ExponentialMovingAverage(0.3);

        long written = 0, verified = 0;
        int retries = 0;
        // The budget is split evenly across passes. For example, 15 s over 3 passes gives 5000 ms
        // per pass.
        double passMilliseconds = passSeconds.TotalMilliseconds / passes.Count;

        for (int pass = 0; pass < passes.Count; pass++)
        {
            long done = 0;
            while (done < bytes)
            {
                await pause.WaitIfPausedAsync(ct).ConfigureAwait(false);
                await Task.Delay(100, ct).ConfigureAwait(false);
                var factor = 0.85 + random.NextDouble() * 0.3;
                // Each 100 ms tick advances bytes × 100/passMilliseconds × factor. At 5000 ms that
                // is about 2% of bytes per tick, so about 50 ticks per pass. Min stops exactly at
                // bytes.
                done = Math.Min(bytes, done + (long)(bytes * (100.0 / passMilliseconds) * factor));
                written = pass * bytes + done;
                // Only one retry is ever counted: the first time the first pass crosses 55% of
                // bytes.
                if (pass == 0 && retries == 0 && done > bytes * 0.55)
                {
                    retries = 1;
                }
                // Smoothed throughput tracks 1.65e9 bytes per second scaled by the same factor
                // that moved the counter.
                var bps = ewma.Add(1.65 * 1000.0 * 1000 * 1000 * factor);
                // The offset within the current pass, not the cumulative written count, picks the
                // current file.
                var file = Locate(files, done).File;
                // BytesTotal counts the write passes only, while OverallFraction also counts the
                // read-back, mapping all work onto the 0.05–0.97 band.
                progress.Report(new JobProgress
                {
                    JobId = jobId,
                    State = JobState.Running,
                    Phase = JobPhase.Erasing,
                    BytesDone = written,
                    BytesTotal = bytes * passes.Count,
                    FilesDone = files.IndexOf(file),
                    FilesTotal = files.Count,
                    CurrentFile = file.Path,
                    ThroughputBytesPerSecond = bps,
                    InstantThroughputBytesPerSecond = bps * (0.9 + random.NextDouble() * 0.2),
                    EstimatedRemaining = TimeSpan.FromSeconds((passSeconds.TotalSeconds + (plan.Verify ? verifySeconds.TotalSeconds : 0)) * (totalWork - written) / Math.Max(1L, totalWork)),
                    Retries = retries,
                    Pass = pass + 1,
                    PassCount = passes.Count,
                    Message = $"Pass {pass + 1} of {passes.Count}: {DeletePlanner.PatternName(passes[pass])}",
                    OverallFraction = 0.05 + 0.92 * written / totalWork
                });
            }
            log.Report($"Pass {pass + 1} of {passes.Count} ({DeletePlanner.PatternName(passes[pass])}) complete: {ByteFormatter.Format(bytes, 1)} overwritten and flushed.");
        }

        // Without verification, ok is false and zero bytes are reported as verified, even though
        // every pass completed.
        if (!plan.Verify)
        {
            return (written, 0, retries, false);
        }

        // The read-back is described against the last pass's pattern, because that is what the
        // disk would hold.
        log.Report($"Reading back {ByteFormatter.Format(bytes, 1)} unbuffered and comparing it with the {DeletePlanner.PatternName(passes[^1])} pattern…");
        long readBack = 0;
        // The average is reset so the read rate of about 2.3e9 bytes per second is not blended
        // with the write rate.
        ewma.Reset();
        while (readBack < bytes)
        {
            await pause.WaitIfPausedAsync(ct).ConfigureAwait(false);
            await Task.Delay(100, ct).ConfigureAwait(false);
            var factor = 0.85 + random.NextDouble() * 0.3;
            // Progress per tick uses the same formula as the write loop, with the verification
            // time budget in place of the per-pass one.
            readBack = Math.Min(bytes, readBack + (long)(bytes * (100.0 / verifySeconds.TotalMilliseconds) * factor));
            verified = readBack;
            var bps = ewma.Add(2.3 * 1000.0 * 1000 * 1000 * factor);
            var file = Locate(files, readBack).File;
            progress.Report(new JobProgress
            {
                JobId = jobId,
                State = JobState.Verifying,
                Phase = JobPhase.Verifying,
                BytesDone = readBack,
                BytesTotal = bytes,
                FilesDone = files.IndexOf(file),
                FilesTotal = files.Count,
                CurrentFile = file.Path,
                ThroughputBytesPerSecond = bps,
                InstantThroughputBytesPerSecond = bps,
                EstimatedRemaining = TimeSpan.FromSeconds(verifySeconds.TotalSeconds * (bytes - readBack) / Math.Max(1L, bytes)),
                Retries = retries,
                Pass = passes.Count,
                PassCount = passes.Count,
                Message = "Verifying the overwrite",
                OverallFraction = 0.05 + 0.92 * (written + readBack) / totalWork
            });
        }
        // This message and the true flag are reached only after the read-back counter reaches
        // bytes.
        log.Report($"Verification passed ✓ {ByteFormatter.Format(bytes, 1)} read back and matched byte-for-byte.");
        return (written, verified, retries, true);
    }

    /// <summary>
    /// Each record gets the pass count only if it is an erase file that was actually removed. Its
    /// verified flag depends on ok and the action, not on whether it was removed.
    /// </summary>
    private static DeleteResult Result(DeletePlan plan, DateTimeOffset started, HashSet<string> removed, long written, long verified, int retries, bool ok, IReadOnlyList<string> folders, IReadOnlyList<string> warnings) => new()
    {
        VmId = plan.Request.VmId,
        VmName = plan.VmName,
        Method = plan.Method,
        Passes = plan.Passes,
        Verified = ok,
        BytesWritten = written,
        BytesVerified = verified,
        Retries = retries,
        Files = plan.Files.Select(f =>
        {
            var gone = removed.Contains(f.Path);
            return new ErasedFileRecord(f.Path, f.Bytes, f.Kind, f.Action, f.Action == DeletionAction.Erase && gone ? plan.Passes.Count : 0, ok && f.Action == DeletionAction.Erase, gone, DeleteSteps.Outcome(f.Action, plan.Passes.Count, ok, gone, f.Note));
        }).ToList(),
        RemovedFolders = folders,
        Warnings = warnings,
        StartedAt = started,
        FinishedAt = DateTimeOffset.Now
    };

    /// <summary>
    /// Walks cumulative file sizes to find which file holds byte offset done. For example, with
    /// sizes 3 and 5, done 3 gives the first file with Within 3, and done 4 gives the second with
    /// Within 1.
    /// </summary>
    private static (DeletionFile File, long Within) Locate(List<DeletionFile> files, long done)
    {
        long consumed = 0;
        for (int i = 0; i < files.Count; i++)
        {
            // The last file also catches any offset past the summed sizes, so a pass total larger
            // than the listed files still maps somewhere.
            if (done <= consumed + files[i].Bytes || i == files.Count - 1)
            {
                return (files[i], Math.Clamp(done - consumed, 0, files[i].Bytes));
            }
            consumed += files[i].Bytes;
        }
        return (files[0], 0);
    }

    /// <summary>
    /// The files a VM owns, as the model places them: its registered disks, the parents
    /// of those disks that are not registered themselves, the configuration files under
    /// the VM folder and every checkpoint's pair. Registered disk sizes come from the
    /// model, parent sizes from the disk the model knows, and the runtime state of a
    /// saved VM is as large as its startup memory.
    /// </summary>
    private (List<DeletePlanner.Candidate> Candidates, Dictionary<string, long> Sizes) Candidates(VirtualMachine vm, IReadOnlyList<Checkpoint> checkpoints)
    {
        var list = new List<DeletePlanner.Candidate>();
        var sizes = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
        // A candidate is always listed, but its size is stored only when known, which is what
        // makes the planner's lookup return null.
        void Add(string path, DeletionFileKind kind, long? size)
        {
            list.Add(new DeletePlanner.Candidate(path, kind));
            if (size is { } bytes)
            {
                sizes[path] = bytes;
            }
        }

        foreach (var disk in vm.HardDrives)
        {
            // The kind is chosen by file extension alone: .avhdx and .avhd count as differencing
            // disks.
            var differencing = disk.Path.EndsWith(".avhdx", StringComparison.OrdinalIgnoreCase) || disk.Path.EndsWith(".avhd", StringComparison.OrdinalIgnoreCase);
            Add(disk.Path, differencing ? DeletionFileKind.DifferencingDisk : DeletionFileKind.VirtualDisk, disk.FileSizeBytes);
        }

        // Parents are de-duplicated case-insensitively and skipped when they are themselves
        // attached to this VM, so no path is listed twice.
        foreach (var parent in vm.HardDrives.Select(d => d.ParentPath).OfType<string>().Distinct(StringComparer.OrdinalIgnoreCase))
        {
            if (vm.HardDrives.Any(d => string.Equals(d.Path, parent, StringComparison.OrdinalIgnoreCase)))
            {
                continue;
            }
            Add(parent, DeletionFileKind.BaseDisk, _demo.FindDisk(parent)?.FileSizeBytes);
        }

        // Configuration and checkpoint files are modeled only when the VM has a configuration
        // location.
        if (!string.IsNullOrEmpty(vm.ConfigurationLocation))
        {
            // File names use the upper-case GUID of the VM or checkpoint.
            var guid = vm.Id.ToString().ToUpperInvariant();
            var vmFolder = Path.Combine(vm.ConfigurationLocation, "Virtual Machines");
            Add(Path.Combine(vmFolder, $"{guid}.vmcx"), DeletionFileKind.Configuration, 94 * KB);
            // A saved VM's runtime state is sized by its startup memory. Otherwise it is a fixed
            // 48 KB.
            Add(Path.Combine(vmFolder, $"{guid}.vmrs"), DeletionFileKind.RuntimeState, vm.State == VmState.Saved ? vm.MemoryStartupBytes : 48*KB);
            if (vm.Generation == VmGeneration.Second)
            {
                // Only second-generation VMs get the 4 MB guarded-state file.
                Add(Path.Combine(vmFolder, $"{guid}.vmgs"), DeletionFileKind.GuardedState, 4 * MB);
            }
            var snapshots = Path.Combine(vm.ConfigurationLocation, "Snapshots");
            foreach (var checkpoint in checkpoints)
            {
                var stored = checkpoint.Id.ToString().ToUpperInvariant();
                Add(Path.Combine(snapshots, $"{stored}.vmcx"), DeletionFileKind.Configuration, 71 * KB);
                Add(Path.Combine(snapshots, $"{stored}.vmrs"), DeletionFileKind.RuntimeState, 48 * KB);
            }
        }

        return (list, sizes);
    }

    /// <summary>
    /// Paths on D: are modeled as one ReFS volume with two flags set. Every other path is NTFS on
    /// its own root, or an empty root when none can be parsed.
    /// </summary>
    private static StorageMedia Media(string path) => path.StartsWith("D:", StringComparison.OrdinalIgnoreCase)
        ? new StorageMedia(@"D:\", "ReFS", true, true, false, false, false)
        : new StorageMedia(Path.GetPathRoot(path) ?? string.Empty, "NTFS", false, false, false, false, false);
}
