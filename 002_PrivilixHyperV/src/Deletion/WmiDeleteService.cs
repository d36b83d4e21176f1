/*
 * Deletes a Hyper-V machine through WMI, in two stages. PlanAsync gathers the machine's own disks
 * with their parent chains, plus its configuration and state files, as candidates. It marks every
 * path another machine uses as busy and passes both to DeletePlanner. DeleteAsync builds that plan
 * again and acts only on the fresh copy. Three pieces of state record how far it got: the
 * unregistered flag, the set of removed paths and the map of pinned files. The cancellation
 * handler and the finally block read them to report what is left and to remove the pin folder.
 * Destroy performs the unregistration step on its own.
 */
using System.Management;
using System.Runtime.InteropServices;
using Privilix.Core.Abstractions;
using Privilix.Core.Deletion;
using Privilix.Core.Jobs;
using Privilix.Core.Models;
using Privilix.Core.Utilities;
using Privilix.CopyEngine.Erase;
using Privilix.HyperV.Cloning;
using Privilix.HyperV.Resize;
using Privilix.HyperV.Wmi;
using Microsoft.Extensions.Logging;

namespace Privilix.HyperV.Deletion;

/// <summary>
/// Deletes a virtual machine for real, in the order <see cref="DemoDeleteService"/> walks: the plan is
/// built again, the files Hyper-V removes itself are pinned with hard links, a saved state is
/// discarded, the machine is unregistered (DestroySystem), its data is overwritten and verified with
/// <see cref="SecureFileEraser"/>, the rest is deleted and the emptied folders removed.
/// </summary>
public sealed class WmiDeleteService : IDeleteService
{
    private readonly IHyperVService _hyperV;
    private readonly ILoggerFactory _loggerFactory;
    private readonly ILogger<WmiDeleteService> _logger;
    /// <summary>
    /// Built over the same WMI scope as _vhd. It is used only to find the machine and call
    /// DestroySystem on the management service.
    /// </summary>
    private readonly VmImporter _wmi;
    private readonly VhdImage _vhd;

    public WmiDeleteService(IHyperVService hyperV, ILoggerFactory loggerFactory)
    {
        ArgumentNullException.ThrowIfNull(loggerFactory);
        _hyperV = hyperV;
        _loggerFactory = loggerFactory;
        _logger = loggerFactory.CreateLogger<WmiDeleteService>();
        // One scope is created per service instance and shared by both WMI helpers.
        var scope = WmiHelpers.CreateScope();
        _wmi = new VmImporter(scope, _logger);
        _vhd = new VhdImage(scope);
    }

    public async Task<DeletePlan> PlanAsync(DeleteRequest request, string? busyReason = null, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        // The full list of machines is fetched once because it serves two purposes: finding the
        // target and building the busy map of every other machine.
        var vms = await _hyperV.GetVirtualMachinesAsync(cancellationToken).ConfigureAwait(false);
        var vm = vms.FirstOrDefault(v => v.Id == request.VmId) ?? throw new InvalidOperationException("The virtual machine no longer exists.");
        var checkpoints = await _hyperV.GetCheckpointsAsync(vm.Id, cancellationToken).ConfigureAwait(false);

        // Candidate discovery, parent-chain reads and media probing all block on disk and WMI, so
        // they run off the caller's thread.
        return await Task.Run(() =>
        {
            var list = Candidates(vm, checkpoints);
            // Maps a normalized path to the name of the machine that uses it. TryAdd keeps the
            // first machine found when two share a disk.
            var busy = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var other in vms.Where(v => v.Id != vm.Id))
            {
                foreach (var disk in other.HardDrives)
                {
                    busy.TryAdd(DeletePlanner.Normalize(disk.Path), other.Name);
                    // A parent disk counts as busy too, so a base disk that another machine's
                    // differencing disk depends on is not erased from under it.
                    if (disk.ParentPath is { } parent) busy.TryAdd(DeletePlanner.Normalize(parent), other.Name);
                }
            }

            // Only candidates that exist right now are probed, so missing files add no media
            // warnings.
            var media = list.Where(c => File.Exists(c.Path)).Select(c => StorageMediaProbe.Probe(c.Path)).ToList();
            return DeletePlanner.Build(vm, request, list, busy, ClonePlanBuilder.RealFileLength, StorageMediaProbe.Warnings(media), busyReason);
        }, cancellationToken).ConfigureAwait(false);
    }

    public async Task<DeleteResult> DeleteAsync(Guid jobId, DeletePlan plan, IProgress<JobProgress> progress, IProgress<string> log, PauseController pause, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(plan);
        ArgumentNullException.ThrowIfNull(progress);
        ArgumentNullException.ThrowIfNull(log);
        ArgumentNullException.ThrowIfNull(pause);
        var started = DateTimeOffset.Now;
        // Every message goes to both the service log, tagged with the job id, and the job's own
        // log.
        void Say(string m)
        {
            _logger.LogInformation("[delete {Job}] {Message}", jobId, m);
            log.Report(m);
        }

        var unregistered = false;
        var removed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // Maps an original file path to the hard-link path that keeps its data reachable.
        var pins = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        string? pinFolder = null;
        try
        {
            progress.Report(DeleteSteps.Step(jobId, JobPhase.Examining, 0.005, "Checking the virtual machine"));
            Say($"Target {plan.VmName}: {plan.RemoveCount} file(s), {ByteFormatter.Format(plan.RemoveBytes, 1)} · {DeletePlanner.ShortName(plan.Method)}.");
            // The plan is rebuilt rather than trusted, so a machine that changed, or a disk that
            // became busy since the plan was shown, stops the job before anything is touched.
            var fresh = await PlanAsync(plan.Request, cancellationToken: cancellationToken).ConfigureAwait(false);
            if (!fresh.CanRun)
            {
                throw new InvalidOperationException(string.Join(" ", fresh.Blockers));
            }

            var targets = fresh.Files.Where(f => f.IsRemoved).ToList();
            // Erase targets are a subset of targets. Files that are only deleted never reach the
            // eraser.
            var data = targets.Where(f => f.Action == DeletionAction.Erase).ToList();

            // Hyper-V deletes the configuration and state files itself when it unregisters the machine; a
            // hard link keeps their data reachable so it can still be overwritten afterwards.
            if (fresh.Passes.Count > 0 && data.Count > 0 && fresh.ConfigurationLocation.Length > 0)
            {
                // The pin folder sits inside the configuration location because a hard link can
                // only point to a file on the same volume. The job id in "N" format keeps
                // concurrent jobs' folders apart.
                pinFolder = Path.Combine(fresh.ConfigurationLocation, ".privilix-pin-" + jobId.ToString("N"));
                Directory.CreateDirectory(pinFolder);
                // Virtual, differencing and base disks are never pinned. Only the remaining erase
                // targets get a link.
                foreach (var file in data.Where(f => f.Kind is not (DeletionFileKind.VirtualDisk or DeletionFileKind.DifferencingDisk or DeletionFileKind.BaseDisk)))
                {
                    // Links are named 0, 1, 2… from the number already pinned, so names never
                    // collide. When CreateHardLink fails, the file stays unpinned and is erased at
                    // its own path only if it still exists later.
                    var link = Path.Combine(pinFolder, pins.Count.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    if (CreateHardLink(link, file.Path, IntPtr.Zero)) pins[file.Path] = link;
                }
                Say($"Pinned {pins.Count} file(s) with hard links so they stay reachable for erasing after Hyper-V lets go of them.");
            }

            // A saved memory state is discarded before the machine is unregistered.
            if (fresh.State == VmState.Saved)
            {
                Say("Discarding the saved memory state…");
                await _hyperV.RequestStateChangeAsync(plan.Request.VmId, VmStateRequest.DeleteSavedState, null, cancellationToken).ConfigureAwait(false);
            }

            // This is the last cancellation point before the irreversible step. Cancelling here
            // leaves unregistered false, so the abort message reports that nothing changed.
            cancellationToken.ThrowIfCancellationRequested();
            progress.Report(DeleteSteps.Step(jobId, JobPhase.Unregistering, 0.02, "Unregistering from Hyper-V"));
            Say($"Unregistering {plan.VmName} from Hyper-V (DestroySystem)…");
            // Runs with CancellationToken.None and then waits for the WMI job. Once DestroySystem
            // starts, it is not abandoned halfway, and unregistered becomes true only after it
            // returns.
            await Task.Run(() => Destroy(plan.Request.VmId), CancellationToken.None).ConfigureAwait(false);
            unregistered = true;
            Say($"Unregistered {plan.VmName}. Hyper-V no longer knows this VM.");
            progress.Report(DeleteSteps.Step(jobId, JobPhase.Unregistering, DeleteSteps.EraseStart, "Unregistered"));

            EraseResult? erased = null;
            // A pinned file counts as present even when Hyper-V already removed its original name,
            // because its data is still reachable through the link.
            var present = data.Where(f => pins.ContainsKey(f.Path) || File.Exists(f.Path)).ToList();
            if (fresh.Passes.Count > 0 && present.Count > 0)
            {
                Say($"Overwriting {ByteFormatter.Format(fresh.EraseBytes, 1)} with {fresh.Passes.Count} pass(es) of unbuffered, write-through I/O (8 MiB chunks, sparse holes skipped).");
                var eraser = new SecureFileEraser(new EraseOptions { Verify = fresh.Verify }, _loggerFactory.CreateLogger<SecureFileEraser>());
                // Where a link exists, the eraser is given the link path instead of the original
                // path.
                erased = await eraser.EraseAsync(present.Select(f => pins.GetValueOrDefault(f.Path, f.Path)).ToList(), fresh.Passes,
                    new InlineProgress<EraseProgress>(p => progress.Report(DeleteSteps.Map(jobId, p))), pause, cancellationToken).ConfigureAwait(false);
                foreach (var file in present)
                {
                    removed.Add(file.Path);
                    // If Hyper-V left the original name of a pinned file in place, that name is
                    // deleted here after its data was erased through the link.
                    if (pins.ContainsKey(file.Path) && File.Exists(file.Path)) File.Delete(file.Path);
                    Say($"Erased {file.Name}: overwritten {fresh.Passes.Count}×{(fresh.Verify ? " · verified" : string.Empty)} · name scrubbed · deleted");
                }
            }

            // Deletes every target the eraser did not handle. That covers files marked only for
            // deletion, plus erase targets that were absent when erasing began.
            for (var i = 0; i < targets.Count; i++)
            {
                var file = targets[i];
                if (removed.Contains(file.Path)) continue;
                await pause.WaitIfPausedAsync(cancellationToken).ConfigureAwait(false);
                // Progress moves from EraseEnd across a further 0.025. With 4 targets, the second
                // file (i = 1) reports EraseEnd + 0.0125.
                progress.Report(DeleteSteps.Step(jobId, JobPhase.Finalizing, DeleteSteps.EraseEnd + 0.025 * (i + 1) / targets.Count, "Deleting files", fresh.RemoveBytes, i, targets.Count) with { CurrentFile = file.Path });
                if (File.Exists(file.Path)) File.Delete(file.Path);
                // A path is recorded as removed even when it was already gone, so the result
                // treats it as removed.
                removed.Add(file.Path);
                Say($"Deleted {file.Name}{(file.Note == null ? string.Empty : $" ({file.Note})")}");
            }

            var folders = new List<string>();
            // Longest paths come first, so a nested folder such as …\VM\Snapshots is removed
            // before …\VM can be found empty. Folders that still hold anything are left.
            foreach (var folder in fresh.Folders.OrderByDescending(f => f.Length))
            {
                if (Directory.Exists(folder) && !Directory.EnumerateFileSystemEntries(folder).Any())
                {
                    Directory.Delete(folder);
                    folders.Add(folder);
                    Say($"Removed empty folder {folder}");
                }
            }
            foreach (var kept in fresh.Files.Where(f => f.Action == DeletionAction.Keep))
            {
                Say($"Kept {kept.Name} ({kept.Note}).");
            }

            progress.Report(DeleteSteps.Step(jobId, JobPhase.Completed, 1, "Completed", fresh.RemoveBytes));
            // Verified is true only when verification was requested and the eraser actually ran.
            var verified = fresh.Verify && erased is not null;
            return new DeleteResult
            {
                VmId = plan.Request.VmId,
                VmName = plan.VmName,
                Method = fresh.Method,
                Passes = fresh.Passes,
                Verified = verified,
                BytesWritten = erased?.BytesWritten ?? 0,
                BytesVerified = erased?.BytesVerified ?? 0,
                Retries = erased?.Retries ?? 0,
                Files = fresh.Files.Select(f =>
                {
                    var gone = removed.Contains(f.Path);
                    // Pass count and verified flag are reported only for erase targets that ended
                    // up removed. Deleted-only or kept files show zero passes.
                    return new ErasedFileRecord(f.Path, f.Bytes, f.Kind, f.Action, f.Action == DeletionAction.Erase && gone ? fresh.Passes.Count : 0,
                        verified && f.Action == DeletionAction.Erase && gone, gone, DeleteSteps.Outcome(f.Action, fresh.Passes.Count, verified, gone, f.Note));
                }).ToList(),
                RemovedFolders = folders,
                Warnings = fresh.Warnings,
                StartedAt = started,
                FinishedAt = DateTimeOffset.Now,
            };
        }
        catch (OperationCanceledException ex) when (ex is not DeleteAbortedException)
        {
            if (!unregistered)
            {
                // The second argument is false here and true below, matching whether DestroySystem
                // had completed.
                throw new DeleteAbortedException($"Aborted before anything changed. {plan.VmName} is still registered and its files are untouched.", false);
            }
            var remaining = plan.Files.Count(f => f.IsRemoved && !removed.Contains(f.Path));
            throw new DeleteAbortedException($"Aborted after {plan.VmName} was unregistered. {remaining} file(s) were not erased and remain on disk.", true);
        }
        finally
        {
            // Runs on success, failure and cancellation alike. A pin folder that cannot be removed
            // is only logged, so the job's own outcome stands.
            if (pinFolder is not null)
            {
                try { Directory.Delete(pinFolder, recursive: true); }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { _logger.LogWarning(ex, "Could not remove {Folder}", pinFolder); }
            }
        }
    }

    /// <summary>
    /// The files the machine owns on disk: its disks and their parent chains, the configuration,
    /// runtime and guest state files in its folder, and every checkpoint's pair.
    /// </summary>
    private List<DeletePlanner.Candidate> Candidates(VirtualMachine vm, IReadOnlyList<Checkpoint> checkpoints)
    {
        // Candidates come in discovery order: disks and their chains, then configuration and state
        // files.
        var list = new List<DeletePlanner.Candidate>();
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // Duplicates are dropped by normalized path. The first kind given for a path wins, so a
        // disk seen as VirtualDisk is not relabelled BaseDisk later.
        void Add(string path, DeletionFileKind kind)
        {
            if (seen.Add(DeletePlanner.Normalize(path))) list.Add(new DeletePlanner.Candidate(path, kind));
        }

        // The machine's current disks are walked first, then every checkpoint's disks.
        foreach (var disk in vm.HardDrives.Concat(checkpoints.SelectMany(c => c.Disks)))
        {
            Add(disk.Path, disk.IsCheckpointDisk ? DeletionFileKind.DifferencingDisk : DeletionFileKind.VirtualDisk);
            // The chain is walked from Hyper-V's own record of each parent, at most 64 deep.
            var parent = disk.ParentPath;
            // Each parent found is read in turn to get its own parent. The walk stops at an empty
            // parent, after 64 levels, or when a read fails.
            for (var depth = 0; !string.IsNullOrWhiteSpace(parent) && depth < 64; depth++)
            {
                Add(parent, DeletionFileKind.BaseDisk);
                try { parent = _vhd.Read(parent).ParentPath; }
                catch (Exception ex) when (ex is ManagementException or InvalidOperationException or System.Xml.XmlException) { parent = null; }
            }
        }

        if (!string.IsNullOrEmpty(vm.ConfigurationLocation))
        {
            // The machine's id comes first, then each checkpoint id, all upper-case as Hyper-V
            // names these files.
            var ids = checkpoints.Select(c => c.Id.ToString().ToUpperInvariant()).Prepend(vm.Id.ToString().ToUpperInvariant()).ToList();
            // Searches the configuration's Virtual Machines and Snapshots folders plus the
            // snapshot file location. A folder that is empty or missing is skipped.
            foreach (var folder in new[] { Path.Combine(vm.ConfigurationLocation, "Virtual Machines"), Path.Combine(vm.ConfigurationLocation, "Snapshots"), vm.SnapshotFileLocation })
            {
                if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder)) continue;
                foreach (var id in ids)
                {
                    foreach (var file in Directory.EnumerateFiles(folder, id + ".*"))
                    {
                        var ext = Path.GetExtension(file).ToLowerInvariant();
                        // Sorts files by extension. For example, ID.vmrs becomes RuntimeState,
                        // ID.vmgs becomes GuardedState, and ID.vmcx falls through to
                        // Configuration.
                        Add(file, ext switch { ".vmrs" or ".bin" or ".vsv" => DeletionFileKind.RuntimeState, ".vmgs" => DeletionFileKind.GuardedState, _ => DeletionFileKind.Configuration });
                    }
                }
            }
        }

        return list;
    }

    private void Destroy(Guid vmId)
    {
        // Finds the machine's Msvm_ComputerSystem by its upper-case id and throws if there is
        // none.
        using var computer = _wmi.QueryFirst($"SELECT * FROM Msvm_ComputerSystem WHERE Name = '{vmId.ToString().ToUpperInvariant()}'")
            ?? throw new InvalidOperationException("The VM was not found.");
        using var service = _wmi.ManagementService();
        using var parameters = service.GetMethodParameters("DestroySystem");
        parameters["AffectedSystem"] = computer.Path.Path;
        using var result = service.InvokeMethod("DestroySystem", parameters, null);
        // Blocks until the DestroySystem job finishes. It cannot be cancelled once started.
        _wmi.WaitForJob(result, "Unregister virtual machine", CancellationToken.None);
    }

    /// <summary>
    /// Returns false on failure and records the Win32 error. DeleteAsync treats false simply as
    /// "not pinned".
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool CreateHardLink(string fileName, string existingFileName, IntPtr securityAttributes);
}
