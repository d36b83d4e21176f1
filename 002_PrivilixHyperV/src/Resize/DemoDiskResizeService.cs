/*
 * Simulates disk inspection and resizing against the in-memory machines of a DemoHyperVService,
 * pausing to stand in for real work. InspectAsync finds the disk, builds or reuses a made-up
 * partition layout for it, and reports sizes, host free space and whether the layout may be shown.
 * ResizeAsync inspects again, replans through DiskResizePlanner, then walks the plan's steps,
 * reporting progress and changing the demo disk's size and the last partition of the cached
 * layout. Layouts live in one dictionary keyed by disk path and guarded by one lock, so later
 * inspections return a resized layout.
 */
using System.Diagnostics;
using System.Linq;
using Privilix.Core.Abstractions;
using Privilix.Core.DiskResize;
using Privilix.Core.Models;
using Privilix.Core.Utilities;
using Privilix.HyperV.Demo;

namespace Privilix.HyperV.Resize;

/// <summary>
/// The fake <see cref="IDiskResizeService"/> for the demo host. The partition layouts are invented but realistic,
/// MBR ones for VHD disks and GPT ones for VHDX disks, and a resize really changes the disk's size.
/// </summary>
public sealed class DemoDiskResizeService : IDiskResizeService
{
    private const long MiB = 1 << 20;
    private const long GiB = 1L << 30;

    private readonly DemoHyperVService _demo;
    private readonly TimeSpan _stepDelay;
    private readonly object _gate = new();
    /// <summary>
    /// One layout per disk path, compared without case; it is created on first inspection and
    /// replaced only by ResizeLast.
    /// </summary>
    private readonly Dictionary<string, GuestLayout> _layouts = new(StringComparer.OrdinalIgnoreCase);
    private bool _canMountOnHost = true;

    public DemoDiskResizeService(DemoHyperVService demo, TimeSpan? stepDelay = null)
    {
        _demo = demo;
        // Each simulated step waits 700 ms unless told otherwise, and the halves and multiples
        // below scale from this; a zero delay makes every step immediate.
        _stepDelay = stepDelay ?? TimeSpan.FromMilliseconds(700);
    }

    /// <summary>Whether the partitions can be read on this pretended host.</summary>
    public bool CanMountOnHost { get => _canMountOnHost; set => _canMountOnHost = value; }

    public async Task<DiskResizeInfo> InspectAsync(Guid virtualMachineId, string diskPath, CancellationToken cancellationToken = default)
    {
        // A missing machine or disk throws; inside ResizeAsync that becomes a failed result.
        var vm = await _demo.GetVirtualMachineAsync(virtualMachineId, cancellationToken).ConfigureAwait(false)
            ?? throw new InvalidOperationException($"Virtual machine {virtualMachineId} was not found.");
        var disk = vm.HardDrives.FirstOrDefault(d => string.Equals(d.Path, diskPath, StringComparison.OrdinalIgnoreCase))
            ?? throw new InvalidOperationException($"{vm.Name} has no disk {diskPath}.");

        await Task.Delay(_stepDelay / 2, cancellationToken).ConfigureAwait(false);

        var layout = LayoutFor(vm, disk);
        // The layout is given only while the machine is off and host mounting is allowed;
        // otherwise Layout is null and LayoutNote says why.
        var off = vm.State == VmState.Off;
        var volume = Path.GetPathRoot(disk.Path) ?? string.Empty;
        // HyperVMinimumBytes is the end of the partitions plus the tail reserve for VHDX and 0 for
        // VHD; HostFreeBytes is a fixed figure picked by whether the disk's root is drive E:.
        return new DiskResizeInfo
        {
            VmId = vm.Id,
            VmName = vm.Name,
            VmState = vm.State,
            CheckpointCount = vm.CheckpointCount,
            Path = disk.Path,
            Format = disk.Format,
            Type = disk.Type,
            Controller = disk.ControllerType,
            CurrentSizeBytes = disk.SizeBytes,
            FileSizeBytes = disk.FileSizeBytes,
            HyperVMinimumBytes = disk.Format == VhdFormat.Vhdx ? layout.EndOfPartitionsBytes + layout.TailReserveBytes : 0,
            HostFreeBytes = volume.StartsWith("E:", StringComparison.OrdinalIgnoreCase) ? 257698037760L : 1771674009600L,
            HostVolume = volume,
            CanMountOnHost = CanMountOnHost,
            Layout = off && CanMountOnHost ? layout : null,
            LayoutNote = off ? CanMountOnHost ? string.Empty : "Reading the partitions needs administrator rights."
                             : "The partitions are read from the host only while the machine is off.",
        };
    }

    public async Task<DiskResizeResult> ResizeAsync(DiskResizePlan plan, IProgress<DiskResizeProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(plan);
        var clock = Stopwatch.StartNew();
        var info = plan.Info;
        var old = info.CurrentSizeBytes;
        var step = DiskResizeStep.Inspect;
        // Becomes true once the demo disk or a layout is altered; it decides whether a
        // cancellation is rethrown or turned into a failed result.
        var changed = false;

        void Report(DiskResizeStep s, DiskResizeStepState state, string d, int pct = -1) => progress?.Report(new DiskResizeProgress(s, state, d, pct));

        try
        {
            Report(step, DiskResizeStepState.Working, "Reading the machine and the disk again…");
            // Reading again catches changes since planning and ensures this path's layout is in
            // the dictionary, which the ExtendPartition branch indexes directly.
            var now = await InspectAsync(info.VmId, info.Path, cancellationToken).ConfigureAwait(false);
            // If the machine is now running the fresh info has no layout, so the plan's layout is
            // kept for the replan.
            var replan = DiskResizePlanner.Plan(now with { Layout = now.Layout ?? info.Layout }, plan.Direction, plan.TargetBytes, plan.ResizeVolume);
            if (!replan.CanRun || now.CurrentSizeBytes != old)
            {
                // The first blocker is preferred; when there is none, the size change is the
                // reason and the current size is named.
                var why = (replan.Blockers.Count > 0 ? replan.Blockers[0] : null) ?? $"The disk changed since the dialog read it (it is {ByteFormatter.Format(now.CurrentSizeBytes)} now).";
                Report(step, DiskResizeStepState.Failed, why);
                return Failed(old, old, "Nothing was changed: " + why, clock.Elapsed);
            }
            Report(step, DiskResizeStepState.Done, $"{info.VmName} is {now.VmState.ToDisplayString().ToLowerInvariant()}; the disk is {ByteFormatter.Format(old)}.");

            long volumeSize = -1;
            // Inspect already ran above, so it is skipped even if the plan lists it; other steps
            // run in the plan's order.
            foreach (var s in plan.Steps.Where(s => s != DiskResizeStep.Inspect))
            {
                step = s;
                Report(s, DiskResizeStepState.Working, DiskResizePlanner.Describe(s, plan) + "…");
                switch (s)
                {
                    case DiskResizeStep.GrowFile:
                        // A dynamic disk being shrunk gets ten ticks, anything else four; with
                        // four the reports carry 25, 50, 75 and 100 percent, each after half a
                        // step.
                        var ticks = info.Type == VhdType.Dynamic && plan.Direction == DiskResizeDirection.Shrink ? 10 : 4;
                        for (var i = 1; i <= ticks; i++)
                        {
                            await Task.Delay(_stepDelay / 2, cancellationToken).ConfigureAwait(false);
                            Report(s, DiskResizeStepState.Working, DiskResizePlanner.Describe(s, plan) + "…", i * 100 / ticks);
                        }
                        // The size is set only after all ticks, so a cancellation during them
                        // leaves the disk unchanged and is rethrown.
                        _demo.SetDiskSize(info.Path, plan.TargetBytes);
                        changed = true;
                        break;
                    case DiskResizeStep.ResizePartition:
                        await Task.Delay(_stepDelay * 2, cancellationToken).ConfigureAwait(false);
                        // The returned size is reported in the Done text and marks the volume as
                        // resized in the result.
                        volumeSize = ResizeLast(info.Path, plan.PartitionTargetBytes);
                        changed = true;
                        break;
                    case DiskResizeStep.ExtendPartition:
                        await Task.Delay(_stepDelay, cancellationToken).ConfigureAwait(false);
                        lock (_gate)
                        {
                            // The lock is reentrant for the same thread, so ResizeLast taking it
                            // again does not block.
                            var lay = _layouts[info.Path];
                            var last = lay.Last;
                            // The last partition fills the target minus the tail reserve, aligned
                            // down to MiB; a 64 GiB target with a 1 MiB reserve and a partition at
                            // 117 MiB gives 64 GiB minus 118 MiB.
                            volumeSize = ResizeLast(info.Path, DiskResizePlanner.AlignDown(plan.TargetBytes - lay.TailReserveBytes - last.OffsetBytes, MiB));
                        }
                        changed = true;
                        break;
                    default:
                        await Task.Delay(_stepDelay, cancellationToken).ConfigureAwait(false);
                        break;
                }
                Report(s, DiskResizeStepState.Done, s switch
                {
                    DiskResizeStep.Mount => "Mounted as a disk of this host, without a drive letter.",
                    DiskResizeStep.Dismount => "Dismounted; the disk belongs to the machine again.",
                    DiskResizeStep.ResizePartition or DiskResizeStep.ExtendPartition => $"{plan.Partition?.DisplayName ?? "The volume"} is now {ByteFormatter.Format(volumeSize)}.",
                    DiskResizeStep.GrowFile => $"Hyper-V reports {ByteFormatter.Format(plan.TargetBytes)}.",
                    DiskResizeStep.Verify => $"The guest sees {ByteFormatter.Format(plan.TargetBytes)}" + (volumeSize > 0 ? $"; its volume is {ByteFormatter.Format(volumeSize)}." : "."),
                    _ => string.Empty,
                });
            }

            var done = new DiskResizeResult
            {
                Succeeded = true,
                OldSizeBytes = old,
                NewSizeBytes = plan.TargetBytes,
                VolumeResized = volumeSize > 0,
                VolumeSizeBytes = volumeSize,
                Detail = string.Empty,
                GuestHint = plan.GuestHint,
                Elapsed = clock.Elapsed,
            };
            // DoneText needs the finished result, so Detail is filled in a copy made after the
            // other fields.
            return done with { Detail = DiskResizePlanner.DoneText(done, info.VmName) };
        }
        catch (OperationCanceledException) when (!changed)
        {
            // A cancellation before anything changed propagates; after a change it falls to the
            // handler below and becomes a failed result.
            throw;
        }
        catch (Exception ex)
        {
            // The failure is reported against the step that was running when the exception arose.
            Report(step, DiskResizeStepState.Failed, ex.Message);
            return Failed(old, old, DiskResizePlanner.Describe(step, plan) + " failed: " + ex.Message, clock.Elapsed);
        }
    }

    private static DiskResizeResult Failed(long old, long now, string detail, TimeSpan elapsed) => new()
    {
        Succeeded = false, OldSizeBytes = old, NewSizeBytes = now, Detail = detail, Elapsed = elapsed,
    };

    /// <summary>Resizes the LAST partition of a disk's simulated layout and returns its new size.</summary>
    private long ResizeLast(string path, long newSize)
    {
        lock (_gate)
        {
            var layout = _layouts[path];
            var last = layout.Last;
            // SupportedMinBytes drops to the new size if it would exceed it; a larger new size
            // leaves it as it was.
            var resized = last with { SizeBytes = newSize, SupportedMinBytes = Math.Min(last.SupportedMinBytes, newSize) };
            // The partition with the same number is swapped for the resized one and the whole
            // layout record is replaced.
            _layouts[path] = layout with { Partitions = layout.Partitions.Select(p => p.Number == last.Number ? resized : p).ToList() };
            return newSize;
        }
    }

    /// <summary>
    /// The simulated layouts. VHD disks get MBR with a "System Reserved" plus a C: volume; Ubuntu an EFI plus one
    /// Linux volume; the data disks one volume behind a reserved partition; Windows 11 EFI + MSR + C: + recovery;
    /// the rest EFI + MSR + C:, with an unallocated tail on APP-TIER-01.
    /// </summary>
    private GuestLayout LayoutFor(VirtualMachine vm, VirtualHardDisk disk)
    {
        lock (_gate)
        {
            // Later calls for the same path return the cached layout, so SetDiskSize alone does
            // not reshape it.
            if (_layouts.TryGetValue(disk.Path, out var existing)) return existing;

            var size = disk.SizeBytes;
            // Used space is 60% of the size for dynamic disks, otherwise 92% of the file size but
            // at least 1 GiB; a 40 GiB dynamic disk shows 24 GiB used.
            var used = disk.Type == VhdType.Dynamic ? size * 6 / 10 : Math.Max(GiB, disk.FileSizeBytes * 92 / 100);
            var file = disk.FileName;
            GuestLayout layout;

            if (disk.Format == VhdFormat.Vhd)
            {
                // The second MBR volume runs from 101 MiB to the very end of the disk, leaving no
                // tail.
                layout = Mbr(
                    Part(1, MiB, 100 * MiB, GuestPartitionKind.FileSystem, "NTFS", "System Reserved", 30 * MiB),
                    Part(2, 100 * MiB + MiB, size - 100 * MiB - MiB, GuestPartitionKind.FileSystem, "NTFS", "C:", used));
            }
            else if (vm.Name.Contains("UBUNTU", StringComparison.OrdinalIgnoreCase))
            {
                // GPT layouts end their last partition 1 MiB before the disk's end; the Linux
                // volume has no used size and so no supported minimum.
                layout = Gpt(
                    Part(1, MiB, 512 * MiB, GuestPartitionKind.System, "FAT32", string.Empty, 6 * MiB),
                    Part(2, 513 * MiB, size - 513 * MiB - MiB, GuestPartitionKind.FileSystem, string.Empty, string.Empty, -1));
            }
            else if (file.Contains("-Data", StringComparison.OrdinalIgnoreCase) || file.Contains("TempDB", StringComparison.OrdinalIgnoreCase))
            {
                var fs = vm.Name.StartsWith("FILESRV", StringComparison.OrdinalIgnoreCase) ? "ReFS" : "NTFS";
                layout = Gpt(
                    Part(1, MiB, 16 * MiB, GuestPartitionKind.Reserved, string.Empty, string.Empty, -1),
                    Part(2, 17 * MiB, size - 17 * MiB - MiB, GuestPartitionKind.FileSystem, fs, "Data", used));
            }
            else if (vm.Name.StartsWith("WIN11", StringComparison.OrdinalIgnoreCase))
            {
                // C: stops 751 MiB short of the end so the 750 MiB recovery partition is last, and
                // it is the one a resize changes.
                layout = Gpt(
                    Part(1, MiB, 100 * MiB, GuestPartitionKind.System, "FAT32", string.Empty, 30 * MiB),
                    Part(2, 101 * MiB, 16 * MiB, GuestPartitionKind.Reserved, string.Empty, string.Empty, -1),
                    Part(3, 117 * MiB, size - 117 * MiB - MiB - 750 * MiB, GuestPartitionKind.FileSystem, "NTFS", "C:", used),
                    Part(4, size - 750 * MiB - MiB, 750 * MiB, GuestPartitionKind.Recovery, "NTFS", "Recovery", 520 * MiB));
            }
            else
            {
                // APP-TIER-01 keeps 48 GiB unallocated after C:; in this branch used space is
                // capped 2 GiB below the disk size minus that reserve.
                var reserve = vm.Name == "APP-TIER-01" ? 48 * GiB : 0L;
                layout = Gpt(
                    Part(1, MiB, 100 * MiB, GuestPartitionKind.System, "FAT32", string.Empty, 30 * MiB),
                    Part(2, 101 * MiB, 16 * MiB, GuestPartitionKind.Reserved, string.Empty, string.Empty, -1),
                    Part(3, 117 * MiB, size - 117 * MiB - MiB - reserve, GuestPartitionKind.FileSystem, "NTFS", "C:", Math.Min(used, size - reserve - 2 * GiB)));
            }
            // The layout is stored before the lock is released, so concurrent inspections of one
            // disk share it.
            _layouts[disk.Path] = layout;
            return layout;
        }
    }

    private static GuestLayout Gpt(params GuestPartition[] parts) => new() { PartitionStyle = "GPT", Partitions = parts };
    private static GuestLayout Mbr(params GuestPartition[] parts) => new() { PartitionStyle = "MBR", Partitions = parts };

    /// <summary>
    /// A file-system partition with known use gets a minimum of its used size plus a sixteenth plus
    /// 512 MiB, capped at its size, so 24 GiB used gives 26 GiB; others get -1.
    /// </summary>
    private static GuestPartition Part(int number, long offset, long size, GuestPartitionKind kind, string fs, string label, long used) => new()
    {
        Number = number,
        OffsetBytes = offset,
        SizeBytes = size,
        Kind = kind,
        FileSystem = fs,
        Label = label,
        UsedBytes = used,
        SupportedMinBytes = used > 0 && kind == GuestPartitionKind.FileSystem ? Math.Min(size, used + used / 16 + 512 * MiB) : -1,
    };
}
