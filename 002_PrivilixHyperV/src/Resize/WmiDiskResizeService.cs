/*
 * Resizes a virtual machine's disk file through a WMI-backed image object, and can also shrink or
 * extend the guest's last partition by attaching the file on this host. InspectAsync and
 * ResizeAsync look the machine up through the Hyper-V service and then run the blocking work on
 * the thread pool. Run inspects the disk again and re-plans with DiskResizePlanner, and goes on
 * only if the plan still holds. It then walks the plan's steps in order; the shrink and extend
 * steps rely on the mount and partition that OpenGuestDisk sets. The volumeChanged and diskChanged
 * flags record what has been altered, so a failure reports the size Hyper-V now shows, and
 * cancellation is rethrown only while nothing has changed.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Management;
using Privilix.Core.Abstractions;
using Privilix.Core.DiskResize;
using Privilix.Core.Models;
using Privilix.Core.Utilities;
using Microsoft.Extensions.Logging;

namespace Privilix.HyperV.Resize;

/// <summary>
/// Resizes virtual disks through the Hyper-V WMI classes. When asked, the guest's
/// last volume is shrunk before, or extended after, the file is resized, with the
/// disk mounted on this host (<see cref="GuestStorage"/>).
///
/// Every step is reported with a line of human text, and a failure says how far
/// it got and whether the disk was changed, so an admin can act on it.
/// </summary>
public sealed class WmiDiskResizeService : IDiskResizeService
{
    private readonly IHyperVService _hyperV;
    private readonly ILogger<WmiDiskResizeService> _logger;
    /// <summary>
    /// Bound once to the WMI scope for the given host, and shared by every read and resize below.
    /// </summary>
    private readonly VhdImage _image;

    public WmiDiskResizeService(IHyperVService hyperV, ILoggerFactory loggerFactory, string? host = null)
    {
        ArgumentNullException.ThrowIfNull(loggerFactory);
        _hyperV = hyperV;
        _logger = loggerFactory.CreateLogger<WmiDiskResizeService>();
        _image = new VhdImage(Wmi.WmiHelpers.CreateScope(host));
    }

    /// <summary>
    /// Attaching a disk file on this host needs an elevated process, and this is checked again on
    /// each use.
    /// </summary>
    private static bool CanMount => Environment.IsPrivilegedProcess;

    public async Task<DiskResizeInfo> InspectAsync(Guid virtualMachineId, string diskPath,
        CancellationToken cancellationToken = default)
    {
        var vm = await _hyperV.GetVirtualMachineAsync(virtualMachineId, cancellationToken).ConfigureAwait(false)
                 ?? throw new InvalidOperationException($"Virtual machine {virtualMachineId} was not found.");
        // Inspect blocks on WMI and disk mounting, so it runs off the caller's thread; readLayout
        // is true so the partitions are read when the other conditions allow it.
        return await Task.Run(() => Inspect(vm, diskPath, readLayout: true, cancellationToken), cancellationToken)
            .ConfigureAwait(false);
    }

    public async Task<DiskResizeResult> ResizeAsync(
        DiskResizePlan plan,
        IProgress<DiskResizeProgress>? progress = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(plan);
        // A missing machine is not thrown here: Run turns a null vm into a failed result that says
        // nothing was changed.
        var vm = await _hyperV.GetVirtualMachineAsync(plan.Info.VmId, cancellationToken).ConfigureAwait(false);
        return await Task.Run(() => Run(plan, vm, progress, cancellationToken), cancellationToken)
            .ConfigureAwait(false);
    }

    private DiskResizeInfo Inspect(VirtualMachine vm, string path, bool readLayout, CancellationToken ct)
    {
        // Null when the path is not one of the machine's drives; Controller then stays empty and
        // FileSizeBytes falls back to 0.
        var disk = vm.HardDrives.FirstOrDefault(d => string.Equals(d.Path, path, StringComparison.OrdinalIgnoreCase));
        var facts = _image.Read(path);
        // Only the first item of the probe of the folder holding the file is used, as the host's
        // free bytes.
        var freeBytes = CopyEngine.VolumeProbe.Probe(Path.GetDirectoryName(path) ?? path).Item1;

        // Only the first unmet condition sets the note, so a running machine on an unelevated
        // process gets just the running note.
        var off = vm.State == VmState.Off;
        GuestLayout? layout = null;
        var note = string.Empty;
        if (!off)
        {
            note = "The partitions are read from the host only while the machine is off.";
        }
        else if (!CanMount)
        {
            note = "Reading the partitions needs administrator rights.";
        }
        else if (facts.InUse)
        {
            note = "The disk file is open elsewhere, so its partitions were not read.";
        }
        else if (readLayout)
        {
            try
            {
                // Read-only attach; the using block detaches the disk even when Prepare or
                // ReadLayout throws.
                using var mount = VirtualDiskMount.Attach(path, readOnly: true);
                GuestStorage.Prepare(mount.DiskNumber, false, ct);
                layout = GuestStorage.ReadLayout(mount.DiskNumber, true, ct);
            }
            catch (Exception ex) when (ex is InvalidOperationException or ManagementException or Win32Exception)
            {
                _logger.LogWarning(ex, "Could not read the partitions of {Disk}", path);
                note = "The partitions could not be read: " + ex.Message;
            }
        }

        return new DiskResizeInfo
        {
            VmId = vm.Id,
            VmName = vm.Name,
            VmState = vm.State,
            CheckpointCount = vm.CheckpointCount,
            Path = path,
            Format = facts.Format,
            Type = facts.Type,
            Controller = disk?.ControllerType ?? string.Empty,
            CurrentSizeBytes = facts.MaxInternalSize,
            FileSizeBytes = facts.FileSize > 0 ? facts.FileSize : disk?.FileSizeBytes ?? 0,
            HyperVMinimumBytes = facts.MinInternalSize,
            InUseElsewhere = off && facts.InUse,
            HostFreeBytes = freeBytes,
            HostVolume = Path.GetPathRoot(path) ?? string.Empty,
            CanMountOnHost = CanMount,
            Layout = layout,
            LayoutNote = layout is null ? note : string.Empty,
        };
    }

    private DiskResizeResult Run(DiskResizePlan plan, VirtualMachine? vm,
        IProgress<DiskResizeProgress>? progress, CancellationToken ct)
    {
        // A percent of -1 means the step reports no percentage.
        void Report(DiskResizeStep s, DiskResizeStepState state, string detail, int percent = -1) =>
            progress?.Report(new DiskResizeProgress(s, state, detail, percent));

        var clock = Stopwatch.StartNew();
        // The size the dialog saw; both the staleness check and every failed result measure
        // against it.
        var old = plan.Info.CurrentSizeBytes;

        // Where the changes have got to, so that a failure at any point can say
        // what is and is not done.
        DiskResizeStep step = DiskResizeStep.Inspect;
        bool volumeChanged = false;
        bool diskChanged = false;
        var volumeSize = -1L;
        VirtualDiskMount? mount = null;

        try
        {
            Report(step, DiskResizeStepState.Running, "Reading the machine and the disk again…");

            // Everything below trusts the plan, so the two have to still be talking
            // about the same machine and the same file.
            if (vm is null)
            {
                throw new InvalidOperationException(plan.Info.VmName + " is no longer on this host.");
            }
            // readLayout is false so the file is not mounted a second time, and the plan's layout
            // is swapped in so re-planning judges with the partitions the dialog read.
            var fresh = Inspect(vm, plan.Info.Path, readLayout: false, ct) with { Layout = plan.Info.Layout };
            var again = DiskResizePlanner.Plan(fresh, plan.Direction, plan.TargetBytes, plan.ResizeVolume);
            // The first blocker wins as the reason, then a size mismatch (e.g. old 40 GB, now 60
            // GB, reported with the current size), then a general "machine changed" message.
            if (!again.CanRun || fresh.CurrentSizeBytes != old || again.ResizeVolume != plan.ResizeVolume)
            {
                var reason = (again.Blockers.Count > 0 ? again.Blockers[0] : null)
                    ?? (fresh.CurrentSizeBytes != old
                        ? "The disk changed since the dialog read it (it is "
                          + ByteFormatter.Format(fresh.CurrentSizeBytes) + " now)."
                        : "The machine changed since the dialog read it; open the dialog again.");
                Report(step, DiskResizeStepState.Failed, reason);
                // Nothing has been touched yet, so both the old and the new size are the old one.
                return Failed(old, old, "Nothing was changed: " + reason, clock.Elapsed);
            }

            Report(step, DiskResizeStepState.Done,
                $"{plan.Info.VmName} is {fresh.VmState.ToDisplayString().ToLowerInvariant()}; "
                + $"the disk is {ByteFormatter.Format(old)} ({fresh.Format}, {fresh.Type.ToString().ToLowerInvariant()}).");

            GuestPartition? targetPartition = null;

            // Inspect was already done above, so it is skipped here.
            foreach (var s in plan.Steps.Where(s => s != DiskResizeStep.Inspect))
            {
                step = s;
                // Once the volume or file has changed, cancellation is no longer checked between
                // steps, so a half-done change is not abandoned at this point.
                if (!diskChanged && !volumeChanged) ct.ThrowIfCancellationRequested();
                Report(s, DiskResizeStepState.Running, DiskResizePlanner.Describe(s, plan) + "…");

                string detail;
                switch (s)
                {
                    case DiskResizeStep.OpenGuestDisk:
                        // Writable attach kept in the mount field rather than a using block, so
                        // the later steps share it; DetachDisk or the finally block releases it.
                        mount = VirtualDiskMount.Attach(plan.Info.Path, readOnly: false);
                        GuestStorage.Prepare(mount.DiskNumber, writable: true, ct);
                        // The last partition must match the plan's number and offset; the throw
                        // comes before any write, so the failure message says nothing was changed.
                        targetPartition = GuestStorage.ReadLayout(mount.DiskNumber, false, ct).Last;
                        if (targetPartition is null || plan.Partition is null
                            || targetPartition.Number != plan.Partition.Number
                            || targetPartition.OffsetBytes != plan.Partition.OffsetBytes)
                        {
                            throw new InvalidOperationException(
                                "The partition table is not the one the dialog read; nothing was changed. Open the dialog again.");
                        }
                        detail = $"Mounted as disk {mount.DiskNumber} of this host, without a drive letter.";
                        break;

                    case DiskResizeStep.ShrinkFilesystem:
                        // Item1 is used as the lowest size Windows supports now; a plan target
                        // below it stops the run before the volume is touched.
                        var lowest = GuestStorage.SupportedSize(mount!.DiskNumber, targetPartition!.Number).Item1;
                        if (plan.PartitionTargetBytes < lowest)
                        {
                            throw new InvalidOperationException(
                                $"Windows can shrink {targetPartition.DisplayName} only to {ByteFormatter.Format(lowest)} "
                                + $"now, more than the plan's {ByteFormatter.Format(plan.PartitionTargetBytes)}; "
                                + "nothing was changed. Choose a larger size.");
                        }
                        // The size Resize returns is kept for the Verify text, the log and the
                        // result.
                        volumeSize = GuestStorage.Resize(mount.DiskNumber, targetPartition.Number,
                            plan.PartitionTargetBytes);
                        volumeChanged = true;
                        detail = $"{targetPartition.DisplayName} is now {ByteFormatter.Format(volumeSize)}.";
                        break;

                    case DiskResizeStep.ExtendFilesystem:
                        // The storage view is refreshed so the supported sizes are read after the
                        // file has grown.
                        GuestStorage.Refresh(mount!.DiskNumber);
                        var supportedMax = GuestStorage.SupportedSize(mount.DiskNumber, targetPartition!.Number).Item2;
                        // No room beyond the current partition. The file is normally already
                        // larger by now, so the failure text tells the admin to extend inside the
                        // guest.
                        if (supportedMax <= targetPartition.SizeBytes)
                        {
                            throw new InvalidOperationException(
                                $"Windows sees no free space after {targetPartition.DisplayName}; "
                                + $"the disk is {ByteFormatter.Format(plan.TargetBytes)} and the volume stays "
                                + $"{ByteFormatter.Format(targetPartition.SizeBytes)}. Extend it inside the guest.");
                        }
                        // Extends to Windows' supported maximum, not to plan.PartitionTargetBytes.
                        volumeSize = GuestStorage.Resize(mount.DiskNumber, targetPartition.Number, supportedMax);
                        volumeChanged = true;
                        detail = $"{targetPartition.DisplayName} grew from {ByteFormatter.Format(targetPartition.SizeBytes)} "
                            + $"to {ByteFormatter.Format(volumeSize)}.";
                        break;

                    case DiskResizeStep.DetachDisk:
                        // Detached, disposed and nulled, so the finally block does not dispose it
                        // again.
                        mount?.Detach();
                        mount?.Dispose();
                        mount = null;
                        detail = "Dismounted; the disk belongs to the machine again.";
                        break;

                    case DiskResizeStep.ResizeFile:
                        _image.Resize(plan.Info.Path, plan.TargetBytes,
                            new Progress<int>(p => Report(s, DiskResizeStepState.Running,
                                DiskResizePlanner.Describe(s, plan) + "…", p)));
                        diskChanged = true;
                        detail = "Hyper-V resized the disk to " + ByteFormatter.Format(plan.TargetBytes) + ".";
                        break;

                    case DiskResizeStep.Verify:
                        var verified = _image.Read(plan.Info.Path);
                        // The new size must match the target exactly; any difference is a failure
                        // even though the file was resized.
                        if (verified.MaxInternalSize != plan.TargetBytes)
                        {
                            throw new InvalidOperationException($"Hyper-V reports {ByteFormatter.Format(verified.MaxInternalSize)}, not the {ByteFormatter.Format(plan.TargetBytes)} asked for.");
                        }
                        detail = "The guest sees " + ByteFormatter.Format(verified.MaxInternalSize)
                            + (volumeSize > 0 ? "; its volume is " + ByteFormatter.Format(volumeSize) + "." : ".");
                        break;

                    default:
                        detail = string.Empty;
                        break;
                }
                Report(s, DiskResizeStepState.Done, detail);
            }

            _logger.LogInformation("Resized {Disk} of {Vm} from {Old} to {New} bytes (volume {Volume})",
                plan.Info.Path, plan.Info.VmName, old, plan.TargetBytes, volumeSize);

            var done = new DiskResizeResult
            {
                Succeeded = true,
                OldSizeBytes = old,
                NewSizeBytes = plan.TargetBytes,
                VolumeResized = volumeChanged,
                VolumeSizeBytes = volumeSize,
                Detail = string.Empty,
                GuestHint = plan.GuestHint,
                Elapsed = clock.Elapsed,
            };
            return done with { Detail = DiskResizePlanner.DoneText(done, plan.Info.VmName) };
        }
        catch (OperationCanceledException) when (!volumeChanged && !diskChanged) { throw; }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Resize of {Disk} failed at {Step}", plan.Info.Path, step);
            Report(step, DiskResizeStepState.Failed, ex.Message);

            // Say, from what Hyper-V reports, how far the change got.
            long onDisk;
            try
            {
                // Reads the real size after the failure; if that read fails, the flag decides
                // between the target and the old size.
                onDisk = _image.Read(plan.Info.Path).MaxInternalSize;
            }
            catch (Exception readError) when (readError is InvalidOperationException or ManagementException)
            {
                onDisk = diskChanged ? plan.TargetBytes : old;
            }

            // The text depends on direction and flags: a shrunk volume with the file untouched, a
            // grown file with the volume untouched, no change at all, or otherwise just the
            // current size.
            var after = volumeChanged && !diskChanged && plan.Direction == DiskResizeDirection.Decrease
                ? $" The volume was already shrunk to {ByteFormatter.Format(volumeSize)}; the disk is still "
                  + $"{ByteFormatter.Format(onDisk)}, with the freed space unallocated at its end — safe, and "
                  + "the shrink can be run again."
                : !volumeChanged && diskChanged && plan.Direction == DiskResizeDirection.Increase
                    ? $" The disk is {ByteFormatter.Format(onDisk)}; the new space is unallocated — extend the volume inside the guest."
                    : !volumeChanged && !diskChanged
                        ? " Nothing was changed."
                        : $" The disk is {ByteFormatter.Format(onDisk)}.";

            // TrimEnd avoids a doubled period, e.g. "boom." becomes "…failed: boom." and then the
            // extra sentence.
            return Failed(old, onDisk,
                $"{DiskResizePlanner.Describe(step, plan)} failed: {ex.Message.TrimEnd('.')}.{after}",
                clock.Elapsed);
        }
        finally
        {
            // Releases a mount left open when a step failed between OpenGuestDisk and DetachDisk.
            mount?.Dispose();
        }
    }

    /// <summary>
    /// NewSizeBytes here is the size actually on disk after the attempt, not the planned target.
    /// </summary>
    private static DiskResizeResult Failed(long old, long now, string detail, TimeSpan elapsed) => new()
    {
        Succeeded = false,
        OldSizeBytes = old,
        NewSizeBytes = now,
        Detail = detail,
        Elapsed = elapsed,
    };
}
