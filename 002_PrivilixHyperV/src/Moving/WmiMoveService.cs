using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Security;
using Privilix.Core.Abstractions;
using Privilix.Core.Jobs;
using Privilix.Core.Models;
using Privilix.Core.Moving;
using Privilix.Core.Utilities;
using Privilix.CopyEngine;
using Privilix.HyperV.Cloning;
using Privilix.HyperV.Resize;
using Privilix.HyperV.Wmi;
using Microsoft.Extensions.Logging;
using IoPath = System.IO.Path;

namespace Privilix.HyperV.Moving;

/// <summary>Moves a VM's files to a new home.</summary>
/// <remarks>
/// Two methods.
///
/// <para><b>Copy → verify → switch over.</b> The checksummed copier copies every disk to the new home and reads each one back, and only then
/// is the VM handed over (its disks are re-attached from the new home and Hyper-V moves the configuration, checkpoint and smart-paging
/// folders) and the originals are deleted. A failure anywhere undoes the steps taken, removes the copies and leaves the VM where it was. The
/// disks must not be in use, so the VM has to be Off. On the same volume the disks are renamed instead of copied.</para>
///
/// <para><b>Hyper-V moves it.</b> The WMI <c>MoveVirtualSystemStorage</c> method moves the configuration, checkpoints and disks; if WMI refuses
/// and the VM is still at its old home, <c>Move-VMStorage</c> is tried instead. While it runs, progress follows the bytes that appear at the
/// new home. Once started, the move cannot be paused or stopped.</para>
/// </remarks>
public sealed class WmiMoveService : IMoveService
{
    private readonly IHyperVService _hyperV;
    private readonly ILogger<WmiMoveService> _logger;
    private readonly ILoggerFactory _loggerFactory;
    private readonly VmImporter _wmi;
    private readonly StorageMigration _storage;
    private readonly VhdImage _vhd;

    public WmiMoveService(IHyperVService hyperV, ILoggerFactory loggerFactory)
    {
        ArgumentNullException.ThrowIfNull(loggerFactory);
        _hyperV = hyperV;
        _loggerFactory = loggerFactory;
        _logger = loggerFactory.CreateLogger<WmiMoveService>();

        var scope = WmiHelpers.CreateScope();
        _wmi = new VmImporter(scope, _logger);
        _storage = new StorageMigration(_wmi, scope, _logger);
        _vhd = new VhdImage(scope);
    }

    public Task<IReadOnlyList<MoveTarget>> ListTargetsAsync(CancellationToken cancellationToken = default)
    {
        return MoveSupport.RealTargetsAsync(cancellationToken);
    }

    public Task<MovePlan> PlanAsync(MoveRequest request, CancellationToken cancellationToken = default)
    {
        return MoveSupport.BuildPlanAsync(_hyperV, request, Facts, VolumeProbe.Probe, MoveSupport.RealFolderHasFiles, cancellationToken);
    }

    public Task<MoveResult> MoveAsync(
        Guid jobId,
        MovePlan plan,
        IProgress<JobProgress> progress,
        IProgress<string> log,
        PauseController pause,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(plan);

        return plan.Request.Method != MoveMethod.HyperV
            ? VerifiedAsync(jobId, plan, progress, log, pause, cancellationToken)
            : LiveAsync(jobId, plan, progress, log, cancellationToken);
    }

    /// <summary>Checks the disks, copies them with the checksummed copier, reads them back, registers them at the new home, then deletes the originals.</summary>
    private async Task<MoveResult> VerifiedAsync(
        Guid jobId,
        MovePlan plan,
        IProgress<JobProgress> progress,
        IProgress<string> log,
        PauseController pause,
        CancellationToken ct)
    {
        void say(string message)
        {
            _logger.LogInformation("[move {Job}] {Message}", jobId, message);
            log.Report(message);
        }

        var sw = Stopwatch.StartNew();
        var vmId = plan.Request.VmId;
        var warnings = new List<string>();

        progress.Report(MoveSupport.Step(jobId, JobPhase.Scanning, 0.005, "Checking the VM and the destination", plan.TotalBytes));

        // The plan is rebuilt from the VM's current state rather than trusted from the caller, so
        // a VM started or changed since planning is stopped here by its blockers before anything
        // is touched.
        var fresh = await PlanAsync(plan.Request, ct).ConfigureAwait(false);
        if (!fresh.CanRun)
        {
            throw new InvalidOperationException(string.Join(" ", fresh.Blockers));
        }

        foreach (var file in fresh.Files)
        {
            // Runs for every disk before any folder is created, so a disk in use fails the move
            // with nothing to undo.
            EnsureNotInUse(file.SourcePath);
        }

        say($"{fresh.VmName} is Off; {fresh.Files.Count} disk(s), {fresh.TotalBytes.Format()}, move to {fresh.NewRoot}.");

        // Captured before CreateDirectory, so rollback removes the new folder only when this move
        // created it, never one that already existed.
        var createdRoot = !Directory.Exists(fresh.NewRoot);
        Directory.CreateDirectory(fresh.NewRoot);
        Directory.CreateDirectory(IoPath.Combine(fresh.NewRoot, "Virtual Hard Disks"));

        // Keys and destinations are compared ignoring case; a source listed twice makes
        // ToDictionary throw here, still outside the try and before any change.
        var map = fresh.Files.ToDictionary(f => f.SourcePath, f => f.DestinationPath, StringComparer.OrdinalIgnoreCase);
        var undo = new Stack<(string What, Action Undo)>();
        var copied = false;
        long bytesCopied = 0;
        int retries = 0;

        try
        {
            if (fresh.SameVolume)
            {
                // On the same volume nothing needs copying: the disks are renamed into the new folder (recorded for rollback like any
                // other step, then registered and checked like the rest).
                say("Same drive: renaming the disks into the new folder (nothing is copied).");
                for (var i = 0; i < fresh.Files.Count; i++)
                {
                    var file = fresh.Files[i];
                    File.Move(file.SourcePath, file.DestinationPath);
                    // The undo step is pushed only after File.Move returns, so a rename that
                    // failed is not "undone" onto a file that never moved.
                    undo.Push(("disk " + file.DestinationName, () => File.Move(file.DestinationPath, file.SourcePath)));
                    // Renamed bytes count as done, so progress reaches the full total without any
                    // data being copied.
                    bytesCopied += file.Bytes;
                    progress.Report(MoveSupport.Arrived(jobId, bytesCopied, fresh.TotalBytes, 0, 0, file.DestinationPath, fresh.Files.Count) with
                    {
                        FilesDone = i + 1
                    });
                    say($"{file.SourceName} → {file.DestinationPath} ✓");
                }
            }
            else if (fresh.Files.Count > 0)
            {
                // Copy with the checksummed copier and read every byte back before the VM is touched.
                var items = fresh.Files.Select(f => new CopyItem(f.SourcePath, f.DestinationPath)).ToList();
                var engine = new FileCopyEngine(new CopyEngineOptions { Verify = true }, _loggerFactory.CreateLogger<FileCopyEngine>());
                say($"Copying {items.Count} disk(s) with unbuffered I/O ({engine.Options.ChunkBytes / 1048576} MiB chunks), then reading every byte back.");
                // Set before CopyAsync starts, so a copy that fails part-way still gets its
                // partial copies removed during rollback.
                copied = true;

                var copy = await engine.CopyAsync(
                    items,
                    new InlineProgress<CopyProgress>(p => progress.Report(MoveSupport.Map(jobId, p, items.Count))),
                    pause,
                    ct).ConfigureAwait(false);

                foreach (var file in copy.Files)
                {
                    say($"{IoPath.GetFileName(file.Destination)}: {file.Length.Format()}, xxh128 {file.Hash}{(file.Verified ? " ✓ verified" : string.Empty)}");
                }

                bytesCopied = copy.Bytes;
                retries = copy.Retries;
                if (retries > 0)
                {
                    warnings.Add($"{retries} transient I/O error(s) were retried successfully.");
                }
            }

            // Last point where cancellation is honoured; from the switch-over on, every call gets
            // CancellationToken.None so the VM is never left half re-registered.
            ct.ThrowIfCancellationRequested();

            // The VM's registration has not been changed up to here.
            progress.Report(MoveSupport.Step(jobId, JobPhase.Finalising, MoveSupport.CopyEnd, "Switching the VM over to its new home", fresh.TotalBytes));

            var anyDisks = map.Count > 0;
            await Task.Run(
                () =>
                {
                    if (anyDisks)
                    {
                        say("Pointing the VM at its disks in the new folder…");
                        // The undo is recorded only after RepointDisks succeeds, and it uses the
                        // inverted map (destination back to source), which needs every destination
                        // to be distinct.
                        _storage.RepointDisks(vmId, map, CancellationToken.None);
                        undo.Push(
                            (
                                "disk attachments",
                                () => _storage.RepointDisks(
                                    vmId,
                                    map.ToDictionary(p => p.Value, p => p.Key, StringComparer.OrdinalIgnoreCase),
                                    CancellationToken.None)
                            ));
                        // Runs after the attachment undo is pushed, so a failure to grant access
                        // also puts the disks back on their old paths.
                        _wmi.GrantVmAccess(vmId, map.Values, warnings, say);
                    }

                    say("Moving the configuration, checkpoint and smart-paging folders (Hyper-V storage migration)…");
                    // Undoing this uses the old snapshot and smart-paging folders, and falls back
                    // to the old root when either was blank or whitespace.
                    _storage.MoveStorage(vmId, fresh.NewRoot, fresh.NewSnapshotRoot, fresh.NewSmartPagingRoot, null, null, CancellationToken.None);
                    undo.Push(
                        (
                            "configuration",
                            () => _storage.MoveStorage(
                                vmId,
                                fresh.OldRoot,
                                Or(fresh.OldSnapshotRoot, fresh.OldRoot),
                                Or(fresh.OldSmartPagingRoot, fresh.OldRoot),
                                null,
                                null,
                                CancellationToken.None)
                        ));
                },
                CancellationToken.None).ConfigureAwait(false);

            // exact: true means every attached disk must be one of the planned destination files;
            // any other disk, or a missing file, fails the move and triggers rollback.
            var problems = await CheckAsync(vmId, fresh, exact: true, CancellationToken.None).ConfigureAwait(false);
            if (problems.Count > 0)
            {
                throw new InvalidOperationException("Verification failed: " + string.Join(" ", problems));
            }

            say($"Registered in {fresh.NewRoot}: configuration and every disk verified ✓");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Move {Job} failed; rolling back {Steps} step(s)", jobId, undo.Count);

            var rollbackFailures = new List<string>();
            // Steps are undone newest first; each undo is caught on its own so one failure does
            // not stop the remaining steps.
            while (undo.Count > 0)
            {
                var (what, undoAction) = undo.Pop();
                try
                {
                    say($"Rolling back the {what}…");
                    undoAction();
                }
                catch (Exception undoEx)
                {
                    _logger.LogError(undoEx, "Rollback of {What} failed", what);
                    rollbackFailures.Add(what + ": " + undoEx.Message);
                }
            }

            // Copies are deleted only when every undo succeeded; otherwise the VM may still point
            // at them. After same-volume renames, copied stays false, because undoing the renames
            // already moved the files back.
            if (copied && rollbackFailures.Count == 0)
            {
                // Remove the copies so a retry does not find half a VM at the new home.
                RemoveCopies(fresh, createdRoot);
            }
            else if (createdRoot && rollbackFailures.Count == 0)
            {
                // Covers a same-volume move or a move with no disks, where only the folders this
                // move created need removing.
                Privilix.HyperV.Renaming.RenameSupport.RemoveEmptyFolders(fresh.NewRoot);
            }

            // If putting the VM back partly failed, even a cancellation is reported as a failure,
            // so the caller learns the VM needs checking.
            if (rollbackFailures.Count > 0)
            {
                throw new InvalidOperationException(
                    (ex is OperationCanceledException ? "Move aborted." : ex.Message)
                        + " Putting the VM back did not fully succeed ("
                        + string.Join("; ", rollbackFailures)
                        + "). The originals were not deleted; check the VM in Hyper-V Manager.",
                    ex);
            }

            if (ex is OperationCanceledException)
            {
                throw;
            }

            throw new InvalidOperationException(
                ex.Message + " Everything was put back as it was; the originals were not touched.",
                ex);
        }

        progress.Report(MoveSupport.Step(jobId, JobPhase.CleaningUp, MoveSupport.SwitchEnd, "Removing the originals", fresh.TotalBytes));

        // After same-volume renames the originals are the files now in use, so nothing is deleted.
        if (!fresh.SameVolume)
        {
            foreach (var file in fresh.Files)
            {
                try
                {
                    // The VM already runs from the new home here, so a failed delete is only a
                    // warning and is not rolled back.
                    File.Delete(file.SourcePath);
                    say("Deleted the original " + file.SourceName);
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                {
                    warnings.Add($"The original {file.SourcePath} could not be deleted ({ex.Message}). The VM no longer uses it; delete it by hand.");
                }
            }
        }

        var leftovers = await TidyAsync(fresh, say).ConfigureAwait(false);
        if (leftovers.Count > 0)
        {
            warnings.Add($"{fresh.OldRoot} still holds {leftovers.Count} file(s) that are not the VM's (for example ISO images). They were left in place.");
        }

        progress.Report(MoveSupport.Step(jobId, JobPhase.Completed, 1, "Completed", fresh.TotalBytes));

        // Verified is false for same-volume moves because renamed disks are never read back.
        return new MoveResult
        {
            VmId = vmId,
            VmName = fresh.VmName,
            Method = MoveMethod.Copy,
            OldRoot = fresh.OldRoot,
            NewRoot = fresh.NewRoot,
            Bytes = fresh.TotalBytes,
            FileCount = fresh.Files.Count,
            Verified = !fresh.SameVolume,
            SameVolume = fresh.SameVolume,
            Elapsed = sw.Elapsed,
            Leftovers = leftovers,
            Warnings = warnings
        };
    }

    /// <summary>Asks Hyper-V to move the storage, reporting what shows up at the new home while it runs.</summary>
    private async Task<MoveResult> LiveAsync(
        Guid jobId,
        MovePlan plan,
        IProgress<JobProgress> progress,
        IProgress<string> log,
        CancellationToken ct)
    {
        void say(string message)
        {
            _logger.LogInformation("[move {Job}] {Message}", jobId, message);
            log.Report(message);
        }

        var sw = Stopwatch.StartNew();
        var vmId = plan.Request.VmId;
        var warnings = new List<string>();

        progress.Report(MoveSupport.Step(jobId, JobPhase.Scanning, 0.005, "Checking the VM and the destination", plan.TotalBytes));

        var fresh = await PlanAsync(plan.Request, ct).ConfigureAwait(false);
        if (!fresh.CanRun)
        {
            throw new InvalidOperationException(string.Join(" ", fresh.Blockers));
        }

        say($"{fresh.VmName} is {fresh.State.ToDisplayString().ToLowerInvariant()}; {fresh.Files.Count} disk file(s), {fresh.TotalBytes.Format()}, " +
            $"move to {fresh.NewRoot} with Hyper-V's storage migration.");

        ct.ThrowIfCancellationRequested();

        // Unlike the verified path, this does not record whether the folder existed, and nothing
        // is removed on failure.
        Directory.CreateDirectory(IoPath.Combine(fresh.NewRoot, "Virtual Hard Disks"));

        // Paths are normalised with Clean on both sides. Planned files that Hyper-V does not
        // report as attached get no entry in diskMap.
        var attached = (await _hyperV.GetHardDisksAsync(vmId, ct).ConfigureAwait(false))
            .Select(d => Privilix.Core.Renaming.RenamePlanner.Clean(d.Path))
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        var diskMap = fresh.Files
            .Where(f => attached.Contains(Privilix.Core.Renaming.RenamePlanner.Clean(f.SourcePath)))
            .ToDictionary(f => f.SourcePath, f => f.DestinationPath, StringComparer.OrdinalIgnoreCase);

        // The storage migration blocks until it is done, so the watcher is started before it and cancelled straight after.
        progress.Report(MoveSupport.Arrived(jobId, 0, fresh.TotalBytes, 0, 0, fresh.Files.Count > 0 ? fresh.Files[0].DestinationPath : null, fresh.Files.Count));
        say("Hyper-V is copying the VM's files. From here the move cannot be paused or stopped half-way: Hyper-V switches over at the end, or leaves the VM where it was.");

        using var watching = new CancellationTokenSource();
        // Started with CancellationToken.None so it stops only when watching is cancelled, not
        // when the caller aborts.
        var watcher = Task.Run(() => WatchArrivals(jobId, fresh, progress, watching.Token), CancellationToken.None);

        try
        {
            await Task.Run(
                () =>
                {
                    try
                    {
                        // ct is not passed: once started, the migration runs to completion
                        // whatever the caller requests.
                        _storage.MoveStorage(vmId, fresh.NewRoot, fresh.NewSnapshotRoot, fresh.NewSmartPagingRoot, diskMap, null, CancellationToken.None);
                    }
                    catch (InvalidOperationException ex) when (StillAtOldHome(vmId, fresh))
                    {
                        _logger.LogWarning(ex, "WMI storage migration of {Vm} failed; trying Move-VMStorage", vmId);
                        say("Hyper-V's WMI interface refused the move (" + ex.Message + "). Trying the same move with Move-VMStorage…");
                        MoveWithPowerShell(vmId, fresh.NewRoot);
                    }
                },
                CancellationToken.None).ConfigureAwait(false);
        }
        finally
        {
            // The watcher is stopped and awaited even if the migration throws, so it reports no
            // progress after this method moves on. The watcher ends on cancellation without
            // throwing.
            await watching.CancelAsync().ConfigureAwait(false);
            await watcher.ConfigureAwait(false);
        }

        // Once Hyper-V has started the move it cannot be stopped, so an abort requested meanwhile is only reported.
        if (ct.IsCancellationRequested)
        {
            say("Abort was requested while Hyper-V was moving the files; Hyper-V finished the move first.");
        }

        progress.Report(MoveSupport.Step(jobId, JobPhase.Finalising, MoveSupport.CopyEnd, "Checking the VM in its new home", fresh.TotalBytes));

        // exact: false only requires each disk to be under the new root, because Hyper-V chooses
        // its own file layout there.
        var problems = await CheckAsync(vmId, fresh, exact: false, CancellationToken.None).ConfigureAwait(false);
        if (problems.Count > 0)
        {
            // Hyper-V has already switched over, so there is nothing to undo; the problems are reported as warnings.
            warnings.AddRange(problems);
        }
        else
        {
            say("Hyper-V reports the configuration and every disk in " + fresh.NewRoot + " ✓");
        }

        // Disks Hyper-V did not move stay at the old path, and the VM keeps using them from there.
        foreach (var file in fresh.Files.Where(f => File.Exists(f.SourcePath) && !File.Exists(f.DestinationPath)))
        {
            warnings.Add("Hyper-V left " + file.SourcePath + " where it was; the VM still uses it from there.");
        }

        progress.Report(MoveSupport.Step(jobId, JobPhase.CleaningUp, MoveSupport.SwitchEnd, "Removing empty folders", fresh.TotalBytes));

        var leftovers = await TidyAsync(fresh, say).ConfigureAwait(false);
        if (leftovers.Count > 0)
        {
            warnings.Add($"{fresh.OldRoot} still holds {leftovers.Count} file(s) that are not the VM's (for example ISO images). They were left in place.");
        }

        progress.Report(MoveSupport.Step(jobId, JobPhase.Completed, 1, "Completed", fresh.TotalBytes));

        return new MoveResult
        {
            VmId = vmId,
            VmName = fresh.VmName,
            Method = MoveMethod.HyperV,
            OldRoot = fresh.OldRoot,
            NewRoot = fresh.NewRoot,
            Bytes = fresh.TotalBytes,
            FileCount = fresh.Files.Count,
            Verified = false,
            SameVolume = fresh.SameVolume,
            Elapsed = sw.Elapsed,
            Leftovers = leftovers,
            Warnings = warnings
        };
    }

    /// <summary>
    /// Watches the move while Hyper-V makes it: how much has arrived at the new home, the file written most recently, and a rate smoothed
    /// with a moving average.
    /// </summary>
    private static async Task WatchArrivals(Guid jobId, MovePlan plan, IProgress<JobProgress> progress, CancellationToken ct)
    {
        // Smoothing factor 0.25: each new sample carries a quarter of the weight in the smoothed
        // rate.
        var ema = new ExponentialMovingAverage(0.25);
        long last = 0;
        var lastAt = Stopwatch.StartNew();

        while (!ct.IsCancellationRequested)
        {
            try
            {
                // Samples every 500 ms; cancellation during the wait ends the loop quietly.
                await Task.Delay(500, ct).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                break;
            }

            // Counts every file under the new root, including any that were there before the move
            // started.
            var (bytes, file) = FolderBytes(plan.NewRoot);

            // The rate is what appeared at the new home since the last tick; a total that shrinks counts as nothing.
            var seconds = Math.Max(0.001, lastAt.Elapsed.TotalSeconds);
            lastAt.Restart();
            // For example, last = 1,000 MB and 1,500 MB visible after 0.5 s gives 1,000 MB/s.
            double bytesPerSecond = Math.Max(0, bytes - last) / seconds;
            // last keeps the highest total seen. If the total drops from 10 GB to 8 GB and later
            // rises to 12 GB, only the 2 GB above the old peak counts toward the rate.
            last = Math.Max(last, bytes);
            double smoothed = ema.Add(bytesPerSecond);

            progress.Report(MoveSupport.Arrived(jobId, bytes, plan.TotalBytes, smoothed, bytesPerSecond, file, plan.Files.Count));
        }
    }

    /// <summary>Bytes already visible at the new home, and the file touched most recently.</summary>
    private static (long Bytes, string? File) FolderBytes(string folder)
    {
        long bytes = 0;
        string? file = null;
        var newest = DateTime.MinValue;

        try
        {
            // A missing folder raises DirectoryNotFoundException, which is an IOException, so this
            // returns (0, null). Other enumeration errors return whatever was counted so far.
            foreach (var info in new DirectoryInfo(folder).EnumerateFiles("*", SearchOption.AllDirectories))
            {
                bytes += info.Length;
                if (info.LastWriteTimeUtc > newest)
                {
                    newest = info.LastWriteTimeUtc;
                    file = info.FullName;
                }
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
        }

        return (bytes, file);
    }

    /// <summary>Whether the VM is still reported at its original home (so the move did not happen and no undo is needed).</summary>
    private bool StillAtOldHome(Guid vmId, MovePlan plan)
    {
        try
        {
            // Blocks on the async call; this runs on the Task.Run thread of the migration, not the
            // caller's.
            var after = _hyperV.GetVirtualMachineAsync(vmId).GetAwaiter().GetResult();
            return after is not null
                && string.Equals(Privilix.Core.Renaming.RenamePlanner.Clean(after.ConfigurationLocation), plan.OldRoot, StringComparison.OrdinalIgnoreCase);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogWarning(ex, "Could not read {Vm} after a failed storage migration", vmId);
            // If the VM cannot be read, the original WMI error is rethrown instead of trying
            // PowerShell.
            return false;
        }
    }

    private void MoveWithPowerShell(Guid vmId, string destination)
    {
        // Move-VMStorage ships with the Hyper-V PowerShell module. The destination is handed over in an environment variable, so no
        // character in the path can end up as script.
        var script =
            "$ErrorActionPreference = 'Stop'; Import-Module Hyper-V; " +
            $"Move-VMStorage -VM (Get-VM -Id '{vmId}') -DestinationStoragePath $env:MOVE_DESTINATION_PATH";

        using var process = Process.Start(
            new ProcessStartInfo("powershell.exe")
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = System.Text.Encoding.UTF8,
                StandardErrorEncoding = System.Text.Encoding.UTF8,
                ArgumentList = { "-NoProfile", "-NonInteractive", "-Command", script },
                Environment = { ["MOVE_DESTINATION_PATH"] = destination }
            }) ?? throw new InvalidOperationException("PowerShell could not be started.");

        // Stdout is drained asynchronously while stderr is read synchronously. Reading both
        // streams synchronously could deadlock once the other pipe's buffer fills.
        var stdout = process.StandardOutput.ReadToEndAsync();
        var stderr = process.StandardError.ReadToEnd();
        process.WaitForExit();

        _logger.LogInformation("Move-VMStorage exited with {Code}: {Out} {Err}", process.ExitCode, stdout.GetAwaiter().GetResult(), stderr);

        if (process.ExitCode != 0)
        {
            // Uses the first non-blank stderr line, or the exit code when stderr is empty.
            var line = stderr.Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.Length > 0) ?? $"exit code {process.ExitCode}";
            throw new InvalidOperationException("Move-VMStorage failed: " + line);
        }
    }

    /// <summary>Confirms that Hyper-V reports the configuration at the new home and every disk under it (and, when exact, the very files the plan lists).</summary>
    private async Task<List<string>> CheckAsync(Guid vmId, MovePlan plan, bool exact, CancellationToken ct)
    {
        // A VM that has vanished throws, even though the caller passes CancellationToken.None.
        var after = await _hyperV.GetVirtualMachineAsync(vmId, ct).ConfigureAwait(false)
                    ?? throw new InvalidOperationException("The VM disappeared from Hyper-V during the move.");

        var problems = new List<string>();

        if (!string.Equals(Privilix.Core.Renaming.RenamePlanner.Clean(after.ConfigurationLocation), plan.NewRoot, StringComparison.OrdinalIgnoreCase))
        {
            problems.Add("Hyper-V reports the configuration in " + after.ConfigurationLocation + ".");
        }

        IReadOnlyList<VirtualHardDisk> disks;
        try
        {
            disks = await _hyperV.GetHardDisksAsync(vmId, ct).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            disks = after.HardDrives;
        }
        // An empty list falls back to the VM's own disk list as well as a failed query, so a VM
        // with no disks is checked against HardDrives.
        if (disks.Count == 0)
        {
            disks = after.HardDrives;
        }

        var expected = new HashSet<string>(plan.Files.Select(f => Privilix.Core.Renaming.RenamePlanner.Clean(f.DestinationPath)), StringComparer.OrdinalIgnoreCase);
        foreach (var disk in disks)
        {
            var clean = Privilix.Core.Renaming.RenamePlanner.Clean(disk.Path);
            var ok = exact ? expected.Contains(clean) : Privilix.Core.Renaming.RenamePlanner.IsUnder(clean, plan.NewRoot);
            if (!ok)
            {
                // A disk in the wrong place is reported only for its location; the file-exists
                // check applies only to disks in the right place.
                problems.Add($"{disk.FileName} is attached from {IoPath.GetDirectoryName(clean)}.");
            }
            else if (!File.Exists(clean))
            {
                problems.Add($"{clean} does not exist.");
            }
        }

        return problems;
    }

    /// <summary>Removes folders the move emptied, within the old top-level folder the VM owned and nobody else uses.</summary>
    private async Task<List<string>> TidyAsync(MovePlan plan, Action<string> say)
    {
        var others = (await _hyperV.GetVirtualMachinesAsync().ConfigureAwait(false))
            .Where(v => v.Id != plan.Request.VmId)
            .Select(v => v.ConfigurationLocation)
            .ToList();

        // Folders are tidied only when OldRoot is non-empty and no other VM has its configuration
        // in it; otherwise nothing is removed and no leftovers are reported.
        if (plan.OldRoot.Length == 0 || !Privilix.Core.Renaming.RenamePlanner.OwnsFolder(plan.OldRoot, others))
        {
            return new List<string>();
        }

        say("Removing empty folders under " + plan.OldRoot);
        return Privilix.HyperV.Renaming.RenameSupport.RemoveEmptyFolders(plan.OldRoot);
    }

    /// <summary>Deletes the copies of a failed move, and the folder if the move created it.</summary>
    private void RemoveCopies(MovePlan plan, bool createdRoot)
    {
        foreach (var file in plan.Files)
        {
            try
            {
                // A copy is deleted only while its source still exists, so the only remaining copy
                // of a disk is never removed.
                if (File.Exists(file.DestinationPath) && File.Exists(file.SourcePath))
                {
                    File.Delete(file.DestinationPath);
                }
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                _logger.LogWarning(ex, "Could not remove the copy {Path}", file.DestinationPath);
            }
        }

        // A folder that existed before the move keeps everything except an empty Virtual Hard
        // Disks subfolder.
        if (createdRoot)
        {
            Privilix.HyperV.Renaming.RenameSupport.RemoveEmptyFolders(plan.NewRoot);
        }
        else
        {
            var dir = IoPath.Combine(plan.NewRoot, "Virtual Hard Disks");
            if (Directory.Exists(dir) && !Directory.EnumerateFileSystemEntries(dir).Any())
            {
                Directory.Delete(dir);
            }
        }
    }

    private DiskFacts? Facts(string path)
    {
        long bytes;
        try
        {
            var info = new FileInfo(path);
            if (!info.Exists)
            {
                // Null tells the planner the file is missing or unreadable; no exception escapes
                // for these cases.
                return null;
            }

            bytes = info.Length;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or SecurityException or ArgumentException)
        {
            return null;
        }

        try
        {
            var facts = _vhd.Read(path);
            // A blank or whitespace parent path is treated as no parent.
            return new DiskFacts(bytes, string.IsNullOrWhiteSpace(facts.ParentPath) ? null : facts.ParentPath, facts.Format, facts.Type);
        }
        catch (Exception ex) when (ex is InvalidOperationException or ManagementException)
        {
            // A disk whose settings cannot be read is still movable; its format is then taken from the file name.
            _logger.LogDebug(ex, "Could not read the settings of {Path}", path);
            return new DiskFacts(bytes, null, VirtualHardDisk.FormatFromPath(path), VhdType.Unknown);
        }
    }

    private static string? Or(string? value, string fallback)
    {
        return string.IsNullOrWhiteSpace(value) ? fallback : value;
    }

    /// <summary>Throws when the file is open elsewhere (mounted in Windows, open in another program, or the VM is not really off).</summary>
    private static void EnsureNotInUse(string path)
    {
        try
        {
            // ReadWrite with FileShare.None fails while any other handle is open. Access-denied
            // errors are not IOException and propagate unchanged.
            using var stream = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
        }
        catch (IOException ex)
        {
            throw new InvalidOperationException($"{IoPath.GetFileName(path)} is in use (mounted in Windows, open in another program, or the VM is not really off): {ex.Message}", ex);
        }
    }
}
