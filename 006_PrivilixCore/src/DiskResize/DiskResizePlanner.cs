using System;
using System.Collections.Generic;
using System.Linq;
using Privilix.Core.Models;
using Privilix.Core.Utilities;

namespace Privilix.Core.DiskResize;

/// <summary>
/// The decisions behind resizing a VM's disk, as pure functions, so the UI (which has to show them) and the
/// plan (which has to be true) cannot drift apart, and so every one of them is a test rather than a demo.
/// </summary>
public static class DiskResizePlanner
{
    public const long MiB = 1024L * 1024;
    public const long GiB = 1024L * 1024 * 1024;

    /// <summary>Hyper-V's disk size ceilings (WS2012 R2 and later).</summary>
    public const long VhdxMaxBytes = 64L * 1024 * GiB;  // 64 TB
    public const long VhdMaxBytes = 2040L * GiB;        // 2040 GB
    /// <summary>
    /// What an MBR partition table can address at most (512-byte sectors × 32-bit LBA = exactly 2 TB).
    /// </summary>
    public const long MbrLimitBytes = 2L * 1024 * GiB;

    public const long HostReserveBytes = GiB;          // keep a gigabyte free on the host disk

    /// <summary>
    /// The largest a disk of this format can ever be (then capped by what the host may physically give).
    /// A shared disk (VHD Set) is built like a VHDX, so VHDX's ceiling applies to it.
    /// </summary>
    public static long MaxSize(VhdFormat format)
        => format == VhdFormat.Vhd ? VhdMaxBytes : VhdxMaxBytes;

    /// <summary>
    /// Rounds up to a whole unit; zero or negative gives 0. For example, 1.5 MiB gives 2 MiB.
    /// </summary>
    public static long AlignUp(long bytes, long unit = MiB)
        => bytes > 0 ? (bytes + unit - 1) / unit * unit : 0;

    /// <summary>
    /// Rounds down to a whole unit; zero or negative gives 0. For example, 2.5 MiB gives 2 MiB.
    /// </summary>
    public static long AlignDown(long bytes, long unit = MiB)
        => bytes > 0 ? bytes / unit * unit : 0;

    /// <summary>
    /// The kind of a partition, from its type id: GPT gives a GUID, MBR a single byte (a converted machine's
    /// partition table is often MBR even on a UEFI machine, where EFI System is the official 0xEF).
    /// </summary>
    public static GuestPartitionKind Classify(string gptType, ushort mbrType)
    {
        // A null type counts as empty. Braces, spaces and case are removed so "{EBD0…}" and a bare
        // lowercase GUID match the same entry.
        var gpt = (gptType ?? string.Empty).Trim('{', '}', ' ').ToLowerInvariant();
        // A non-empty GPT type decides on its own; an unrecognised GUID gives Other, never the MBR
        // byte.
        if (gpt.Length > 0)
        {
            return gpt switch
            {
                "ebd0a0a2-b9e5-4433-87c0-68b6b72699c7" => GuestPartitionKind.Data,      // Basic data
                "0fc63daf-8483-4772-8e79-3d69d8477de4" => GuestPartitionKind.Data,      // Linux filesystem
                "44479540-f297-41b2-9af7-d131d5f0458a" => GuestPartitionKind.Data,
                "4f68bce3-e8cd-4db1-96e7-fbcaf984b709" => GuestPartitionKind.Data,
                "933ac7e1-2eb4-4f13-b844-0e14e2aef915" => GuestPartitionKind.Data,      // Linux /home
                "c12a7328-f81f-11d2-ba4b-00a0c93ec93b" => GuestPartitionKind.Efi,
                "e3c9e316-0b5c-4db8-817d-f92df00215ae" => GuestPartitionKind.Reserved, // MSR
                "de94bba4-06d1-4d40-a16a-bfd50179d6ac" => GuestPartitionKind.Recovery,
                _ => GuestPartitionKind.Other,
            };
        }
        return mbrType switch
        {
            0x06 or 0x07 or 0x0B or 0x0C or 0x0E or 0x83 => GuestPartitionKind.Data, // FAT / NTFS / FAT32 / ext*
            0xEF => GuestPartitionKind.Efi,
            0x27 => GuestPartitionKind.Recovery,
            _ => GuestPartitionKind.Other,
        };
    }

    /// <summary>
    /// Why nothing should be resized at all, regardless of where. Empty means go ahead.
    /// </summary>
    public static IReadOnlyList<string> Blockers(DiskResizeInfo info, DiskResizeDirection direction)
    {
        ArgumentNullException.ThrowIfNull(info);
        var reasons = new List<string>();
        var state = info.VmState;

        // Shared disks first, whatever their format says: a shared disk is built on VHDX, so its format
        // check below cannot be the message someone sees (which therefore stays the honest one).
        if (info.Format == VhdFormat.Vhds)
            reasons.Add("This is a shared disk (VHD Set). Resize it from the cluster with Resize-VHD, where every machine that shares it can be checked.");
        else if (info.Format == VhdFormat.Unknown)
            reasons.Add("VM GEM could not tell this disk's format, so it will not resize it.");

        // When a differencing disk also has checkpoints, the checkpoint message is the one shown.
        if (info.Type == VhdType.Differencing || info.CheckpointCount > 0)
        {
            // No automatic remedy, even though VM GEM could now offer one: deleting a checkpoint
            // reverts the machine (it throws away everything written since), so that decision has to
            // be taken by hand, not tucked in under a Resize button.
            reasons.Add(info.CheckpointCount > 0
                ? info.VmName + " has " + Count(info.CheckpointCount, "checkpoint", "checkpoints") + ". Hyper-V cannot resize a disk in a checkpoint "
                  + "chain: delete the checkpoints first (Hyper-V merges them into the disk), then resize."
                : "This is a differencing disk (it records changes to a parent disk). Hyper-V cannot resize it; merge it into its parent first.");
        }

        if (state.IsTransitional())
            reasons.Add(info.VmName + " is " + state.ToDisplayString().ToLowerInvariant() + " right now; try again when it has settled.");
        else if (state is VmState.Saved or VmState.Paused or VmState.FastSaved)
            reasons.Add(info.VmName + " is " + state.ToDisplayString().ToLowerInvariant() + ": its memory expects this disk exactly as it is. Start it or shut it down first.");
        else if (state == VmState.Running)
        {
            // For a running machine only the first matching reason is given.
            if (info.Format == VhdFormat.Vhd)
                reasons.Add("A .vhd disk can only be resized while its machine is off. Shut it down first (or convert the disk to VHDX).");
            else if (string.Equals(info.Controller, "IDE", StringComparison.OrdinalIgnoreCase))
                reasons.Add("This disk is on the IDE controller; Hyper-V resizes a running machine's disk only on SCSI. Shut it down first.");
            else if (direction == DiskResizeDirection.Shrink && !CanShrinkWithoutVolume(info))
                // If Hyper-V's own floor allows it anyway, the volume inside can come down as part of
                // the same operation; only when the floor is above the target does the order matter.
                reasons.Add("Shut it down first: the volume inside has to shrink before the disk can, and VM GEM does that from "
                            + "the host while the machine is off. (A running machine's disk can only give back space the guest "
                            + "has already freed at its end.)");
        }
        else if (info.InUseElsewhere)
            reasons.Add("The disk file is open elsewhere (mounted on this host, or held by another tool). Dismount or close it first.");

        // This is independent of state, so shrinking a running .vhd gets both this reason and the
        // shut-down one.
        if (direction == DiskResizeDirection.Shrink && info.Format == VhdFormat.Vhd)
            reasons.Add("The .vhd format cannot shrink; only VHDX can. Convert the disk to VHDX first.");
        if (direction == DiskResizeDirection.Extend && info.CurrentSizeBytes >= MaxSize(info.Format))
            reasons.Add("The disk is already at the largest size its format allows (" + ByteFormatter.Format(MaxSize(info.Format), 0) + ").");

        return reasons;
    }

    /// <summary>
    /// Whether the volume inside the disk is a partition VM GEM can resize along with it, and if not, why.
    /// </summary>
    public static VolumeOption Volume(DiskResizeInfo info, DiskResizeDirection direction)
    {
        ArgumentNullException.ThrowIfNull(info);
        var extend = direction == DiskResizeDirection.Extend;

        // A running machine never has its volume resized from the host, whatever else is true.
        if (info.VmState == VmState.Running)
            return new VolumeOption(false, extend
                ? "The machine is running, so the guest resizes its own volume: after the disk grows, extend the volume inside the guest."
                : "The machine is running, so only space the guest has already freed at the end of the disk can be given back.",
                null);
        if (!info.CanMountOnHost)
            return new VolumeOption(false, "To resize the volume inside as well, VM GEM mounts the disk on this host, which needs administrator rights. Restart as administrator to include it.", null);
        if (info.Layout is null)
            return new VolumeOption(false, info.LayoutNote.Length > 0 ? info.LayoutNote : "The disk's partitions could not be read.", null);

        // Only the last partition borders the space the disk gains or loses at its end, so it
        // alone is considered.
        var partition = info.Layout.Last;
        if (partition is null)
            return new VolumeOption(false, "The disk has no partitions yet, so there is no volume to resize.", null);

        string why;
        if (extend)
        {
            // Partition is non-null only when Available is true; Limits and Plan rely on that.
            if (partition.CanExtendFromHost) return new VolumeOption(true, partition.DisplayName + " grows into the new space.", partition);
            if (partition.Kind == GuestPartitionKind.Recovery)
                why = "The Windows Recovery partition sits at the end of the disk, after the main volume, so the main volume cannot take the new space from the host. The new space is added after it, unallocated.";
            else if (partition.LooksLinux)
                why = "The last partition holds a Linux file system, which Windows cannot resize. Grow it inside the guest afterwards (growpart, then resize2fs or xfs_growfs).";
            else
                why = "The last partition (" + partition.DisplayName + ") is not a volume Windows can grow; the new space is added after it, unallocated.";
            return new VolumeOption(false, why, null);
        }

        // A volume that Windows will not shrink (unmovable data, ReFS...) still holds everything;
        // shrinking the disk only gives back space it has already left free at its end.
        if (partition.CanShrinkFromHost && partition.SupportedMinBytes > 0)
            return new VolumeOption(true, partition.DisplayName + " shrinks first (Windows' own shrink, no used data is lost), then the disk.", partition);
        if (partition.Kind == GuestPartitionKind.Recovery)
            why = "The Windows Recovery partition is at the end of the disk, so the volume before it cannot give space back from the host; only free space after the last partition can go.";
        else if (partition.LooksLinux)
            why = "The last partition holds a Linux file system, which Windows cannot shrink. Shrink it inside the guest first; then the disk can give back the free space at its end.";
        else if (string.Equals(partition.FileSystem, "ReFS", StringComparison.OrdinalIgnoreCase))
            why = "ReFS volumes cannot shrink; only free space after the last partition can go.";
        else if (partition.CanShrinkFromHost)
            // A result that could shrink but gave nothing to shrink to: Windows said so, but not by how much.
            why = "Windows did not say how far the volume can shrink, so VM GEM will not shrink it.";
        else why = "The last partition (" + partition.DisplayName + ") is not a volume Windows can shrink; only free space after it can go.";
        return new VolumeOption(false, why, null);
    }

    /// <summary>
    /// The smallest and largest size the disk can be given, in the granularity it can actually be handed out.
    /// </summary>
    public static (long Floor, long Ceiling) Limits(DiskResizeInfo info, DiskResizeDirection direction, bool resizeVolume)
    {
        ArgumentNullException.ThrowIfNull(info);
        var current = info.CurrentSizeBytes;

        // Extending has to add at least a MiB. Host free space is not part of these limits; Plan
        // checks it for fixed disks.
        if (direction == DiskResizeDirection.Extend)
            return (AlignUp(current + MiB), AlignDown(MaxSize(info.Format)));

        // The ceiling lies at least a MiB below the current size. For example, 100 GiB gives 100
        // GiB − 1 MiB.
        var ceiling = AlignDown(current - MiB);
        // Shrinking simultaneously: the disk's floor is where the volume's own floor ends, plus the Recovery
        // partition at the very end of the disk. Shrinking only the disk: the floor is whatever is already
        // packed against the end of the disk, which only guest action can move.
        var floor = resizeVolume && Volume(info, direction) is { Available: true } option && option.Partition is { } partition
            ? partition.OffsetBytes + Math.Max(partition.SupportedMinBytes, MiB) + info.Layout!.TailReserveBytes
            : FloorWithoutVolume(info);
        // The floor can end up above the ceiling; callers read that as nothing to give back.
        return (AlignUp(floor), ceiling);
    }

    /// <summary>
    /// What resizing to this size means, checked and laid out step by step.
    /// </summary>
    public static DiskResizePlan Plan(DiskResizeInfo info, DiskResizeDirection direction, long requestedBytes, bool resizeVolume)
    {
        ArgumentNullException.ThrowIfNull(info);
        // This is a copy, so the size checks can add to it.
        var blockers = Blockers(info, direction).ToList();
        var warnings = new List<string>();
        var volumes = Volume(info, direction);
        var resizesVolume = resizeVolume && volumes.Available;
        // The limits are computed with the effective volume choice, so the floor checked below
        // matches the steps that will run.
        var (floor, ceiling) = Limits(info, direction, resizesVolume);
        // Size checks use the target rounded up to a MiB, so 1 byte becomes 1 MiB. The emptiness
        // check below uses the raw request, so zero and negative requests are caught there.
        var target = AlignUp(requestedBytes);
        var current = info.CurrentSizeBytes;
        string guestHint = string.Empty;
        long partitionTarget = -1;

        // Size checks run only without a blocker, so a blocked plan reports Blockers' reasons
        // alone. Steps are still built either way.
        if (blockers.Count == 0)
        {
            if (requestedBytes <= 0)
                blockers.Add("Enter the new size.");
            else if (direction == DiskResizeDirection.Extend)
            {
                if (target <= current) blockers.Add("To extend, the new size must be larger than now (" + ByteFormatter.Format(current, 1) + ").");
                else if (target > ceiling) blockers.Add(FormatName(info.Format) + " disks go up to " + ByteFormatter.Format(ceiling, 0) + ".");
                else
                {
                    var addition = target - current;
                    // A negative HostFreeBytes means unknown and skips the check. Otherwise a
                    // fixed disk's addition must fit in the free space minus the 1 GiB reserve.
                    // For example, 50 GiB free blocks an addition of 49.5 GiB.
                    if (info.Type == VhdType.Fixed && info.HostFreeBytes >= 0 && addition > info.HostFreeBytes - HostReserveBytes)
                        blockers.Add($"A fixed disk takes all its space at once: {ByteFormatter.Format(addition, 1)} more is needed on {HostName(info)}, which has {ByteFormatter.Format(Math.Max(0, info.HostFreeBytes), 1)} free.");
                    else if (info.Type == VhdType.Fixed)
                        warnings.Add("A fixed disk writes its new " + ByteFormatter.Format(addition, 1) + " in full now, which takes a while on large sizes.");
                    else if (info.HostFreeBytes >= 0 && target - info.FileSizeBytes > info.HostFreeBytes)
                        warnings.Add($"The file grows only as the guest writes, but if the guest fills the disk it needs {ByteFormatter.Format(target - info.FileSizeBytes, 1)} more than {HostName(info)} has free ({ByteFormatter.Format(info.HostFreeBytes, 1)}).");
                    if (info.Layout?.IsMbr == true && target > MbrLimitBytes)
                        warnings.Add("The guest's disk uses an MBR partition table, which cannot use space beyond 2 TB.");
                    if (!resizesVolume) guestHint = ExtendHint(info);
                }
            }
            else
            {
                if (target >= current) blockers.Add("To shrink, the new size must be smaller than now (" + ByteFormatter.Format(current, 1) + ").");
                else if (floor > ceiling) blockers.Add(resizesVolume
                    ? "There is nothing to give back: the volume cannot shrink any further."
                    : "There is nothing to give back: the last partition already ends at the end of the disk. " + volumes.Text);
                else if (target < floor) blockers.Add(resizesVolume
                    ? "The volume can shrink only so far now (files Windows cannot move sit near its end), so the smallest this disk can be is " + ByteFormatter.Format(floor, 1) + "."
                    : "Without shrinking the volume inside, the disk can give back only the free space after its last partition: the smallest it can be is " + ByteFormatter.Format(floor, 1) + ".");
                else
                {
                    // Only when the target cuts into the partitions or the tail reserve does the
                    // volume have to shrink; the partition then gets what is left after the tail
                    // reserve and its own offset. For example, a 40 GiB target, a 1 GiB tail
                    // reserve and a 16 MiB offset leave 39 GiB − 16 MiB. A larger target fits in
                    // free space already at the end, so the volume steps, Partition and
                    // PartitionTargetBytes are all dropped.
                    if (resizesVolume && volumes.Partition is { } minPartition
                        && info.Layout is { } layout
                        && target < layout.EndOfPartitionsBytes + layout.TailReserveBytes)
                        partitionTarget = AlignDown(target - layout.TailReserveBytes - minPartition.OffsetBytes);
                    else
                        resizesVolume = false;
                    warnings.Add("Shrinking keeps every file, but a backup first is wise: Archive… packs this machine into one verified file.");
                }
            }
        }

        // The order matters on both paths: shrinking a file Windows' own shrink has not emptied destroys
        // data, extending a disk before its volume only exposes the new space.
        var steps = new List<DiskResizeStep> { DiskResizeStep.Check };
        if (direction == DiskResizeDirection.Extend)
        {
            steps.Add(DiskResizeStep.ResizeDisk);
            if (resizesVolume) steps.AddRange([DiskResizeStep.Mount, DiskResizeStep.ExtendVolume, DiskResizeStep.Dismount]);
        }
        else
        {
            if (resizesVolume) steps.AddRange([DiskResizeStep.Mount, DiskResizeStep.ShrinkVolume, DiskResizeStep.Dismount]);
            steps.Add(DiskResizeStep.ResizeDisk);
        }
        // Verify comes last on both paths.
        steps.Add(DiskResizeStep.Verify);

        return new DiskResizePlan
        {
            Info = info, Direction = direction,
            TargetBytes = target,
            ResizeVolume = resizesVolume,
            Partition = resizesVolume ? volumes.Partition : null,
            PartitionTargetBytes = partitionTarget,
            Steps = steps, Blockers = blockers, Warnings = warnings,
            GuestHint = guestHint
        };
    }

    /// <summary>
    /// A suggested new size and why: for an extension a quarter more than now, or enough room for what is in
    /// use to stay under 70% full, in whole 8 GB steps; for a shrink, what the last partition uses plus a
    /// quarter more (at least 4 GB). Null when nothing can be resized right now, so the caller keeps the
    /// current size.
    /// </summary>
    public static (long? Bytes, string Text) Recommend(DiskResizeInfo info, DiskResizeDirection direction)
    {
        ArgumentNullException.ThrowIfNull(info);
        var current = info.CurrentSizeBytes;
        if (Blockers(info, direction).Count > 0)
            return (null, "Recommended: nothing yet — see what stops it below.");

        if (direction == DiskResizeDirection.Extend)
        {
            var used = GuestUsedBytes(info);
            // This is the size at which the used bytes fill 70%: 35 GiB used gives 50 GiB. An
            // unknown use (−1) or zero gives 0, so only the quarter counts.
            var withRoom = used > 0 ? used * 10 / 7 : 0; // what is in use, at most 70% full
            var plusQuarter = current + current / 4;
            // The larger of a quarter more or 70% full, rounded up to 8 GiB, and never less than 8
            // GiB more. For example, a current size of 40 GiB with 35 GiB used gives 50 GiB either
            // way, which rounds up to 56 GiB, above the 48 GiB minimum.
            var target = Math.Max(AlignUp(Math.Max(plusQuarter, withRoom), 8 * GiB), AlignUp(current + 8 * GiB, 8 * GiB));
            target = Math.Min(target, AlignDown(MaxSize(info.Format)));
            // A fixed disk needs its whole new size on the host at once, so the suggestion never asks
            // for more than the host has to give (and falls back to the current size if there is none).
            if (info.Type == VhdType.Fixed && info.HostFreeBytes >= 0)
                target = Math.Min(target, AlignDown(current + info.HostFreeBytes - HostReserveBytes, GiB));
            // This only happens when the fixed-disk cap above leaves no room, because a disk
            // already at its format's maximum was stopped by Blockers.
            if (target <= current)
                return (null, "Recommended: free space on " + HostName(info) + " first — a fixed disk needs its new space at once.");
            // Repeats the comparison from the target calculation so the reason names whichever
            // term actually won.
            var why = used > 0 && used * 10 / 7 > plusQuarter
                ? "room for the " + ByteFormatter.Format(used, 0) + " in use to stay under 70% full"
                : "a quarter more than now";
            var kind = info.Type == VhdType.Fixed
                ? "fixed, so the host gives its " + ByteFormatter.Format(target - current, 0) + " at once"
                : "dynamic, so the file grows only as the guest writes";
            return (target, $"Recommended: {ByteFormatter.Format(target, 0)} — {why}, in whole 8 GB steps; {kind}.");
        }

        var volume = Volume(info, direction);
        var (floor, ceiling) = Limits(info, direction, volume.Available);
        if (floor > ceiling)
            return (null, "Recommended: leave the size as it is — there is nothing to give back.");

        string kept;
        if (volume is { Available: true } option && option.Partition is { } part && info.Layout is { } layout)
        {
            // When the used bytes are unknown, Windows' supported minimum stands in for them.
            var used = part.UsedBytes > 0 ? part.UsedBytes : part.SupportedMinBytes;
            // Keeps the space in use plus a quarter or 4 GiB, whichever is more, and never less
            // than 1 GiB above Windows' minimum. For example, 20 GiB used keeps 25 GiB and 8 GiB
            // used keeps 12 GiB.
            var keep = Math.Max(used + Math.Max(used / 4, 4 * GiB), part.SupportedMinBytes + GiB);
            var wouldBe = Math.Max(AlignUp(part.OffsetBytes + keep + layout.TailReserveBytes, GiB), AlignUp(floor, GiB));
            // A suggestion that gives back 1 GiB or less, or lies above the ceiling, is not made.
            if (wouldBe >= current - GiB || wouldBe > ceiling)
                return (null, "Recommended: leave the size as it is — " + part.DisplayName + " uses most of its space, so little would come back.");
            kept = $"what {part.DisplayName} uses ({ByteFormatter.Format(used, 0)}) plus a quarter for growth (at least 4 GB)";
            return (wouldBe, $"Recommended: {ByteFormatter.Format(wouldBe, 0)} — {kept}; gives back {ByteFormatter.Format(current - wouldBe, 0)}.");
        }

        // Without the volume, the suggestion is the floor rounded up to a whole GiB.
        var recommended = AlignUp(floor, GiB);
        if (recommended >= current - GiB || recommended > ceiling)
            return (null, "Recommended: leave the size as it is — " + volume.Text);
        return (recommended, $"Recommended: {ByteFormatter.Format(recommended, 0)} — gives back the unallocated {ByteFormatter.Format(current - recommended, 0)} at the end of the disk; the volume stays as it is.");
    }

    /// <summary>One step of the plan, in words the window can show while it runs.</summary>
    public static string Describe(DiskResizeStep step, DiskResizePlan plan)
    {
        ArgumentNullException.ThrowIfNull(plan);
        var volume = plan.Partition?.DisplayName ?? "the volume";
        return step switch
        {
            DiskResizeStep.Check => "Check the machine and the disk",
            DiskResizeStep.Mount => "Mount the disk on this host, without a drive letter",
            DiskResizeStep.ShrinkVolume => "Shrink " + volume + " to " + ByteFormatter.Format(plan.PartitionTargetBytes, 1),
            DiskResizeStep.ResizeDisk => (plan.Direction == DiskResizeDirection.Extend ? "Extend" : "Shrink") + " the virtual disk to " + ByteFormatter.Format(plan.TargetBytes, 1),
            DiskResizeStep.ExtendVolume => "Extend " + volume + " into the new space",
            DiskResizeStep.Dismount => "Dismount the disk",
            DiskResizeStep.Verify => "Verify the new size",
            _ => step.ToString()
        };
    }

    /// <summary>What a finished resize says, for the notice the VM list shows afterwards.</summary>
    public static string DoneText(DiskResizeResult result, string vmName)
    {
        ArgumentNullException.ThrowIfNull(result);
        // A failure returns its detail without the machine's name.
        if (!result.Succeeded) return result.Detail;
        // Equal sizes are reported as grew.
        var grew = result.NewSizeBytes >= result.OldSizeBytes;
        return vmName + "'s disk " + (grew ? "grew" : "shrank")
               + " from " + ByteFormatter.Format(result.OldSizeBytes, 1)
               + " to " + ByteFormatter.Format(result.NewSizeBytes, 1)
               + (result.VolumeResized && result.VolumeSizeBytes > 0
                   ? "; its volume is now " + ByteFormatter.Format(result.VolumeSizeBytes, 1) + "." : ".");
    }

    /// <summary>
    /// What the guest occupies: the used bytes of its data partitions, or for a dynamic disk failing that, its
    /// file size (an upper bound on the data, since the file grows only as it is written); -1 when it is unknown.
    /// </summary>
    private static long GuestUsedBytes(DiskResizeInfo info)
    {
        // Only data partitions with a known used size count. A sum of zero falls through to the
        // fallback.
        var used = info.Layout?.Partitions.Where(p => p.Kind == GuestPartitionKind.Data && p.UsedBytes >= 0).Sum(p => p.UsedBytes) ?? 0;
        if (used > 0) return used;
        // A fixed disk's file is its full size from the start, so it says nothing about use, and
        // −1 is returned.
        return info.Type == VhdType.Dynamic ? info.FileSizeBytes : -1;
    }

    private static string HostName(DiskResizeInfo info) => info.HostVolume.Length > 0 ? info.HostVolume : "the host volume";

    private static string ExtendHint(DiskResizeInfo info)
    {
        // The Linux check comes first, then Recovery; anything else gets the generic Windows and
        // Linux advice.
        if (info.Layout?.Last is { LooksLinux: true }) return "Inside the guest: sudo growpart /dev/sda <n>, then sudo resize2fs (ext4) or sudo xfs_growfs / (XFS).";
        if (info.Layout?.Last is { Kind: GuestPartitionKind.Recovery })
            return "The new space is after the Recovery partition. To give it to C: inside the guest: reagentc /disable, delete the Recovery partition, extend C:, then recreate the Recovery partition and reagentc /enable (Microsoft's KB5028997 steps).";
        return "Inside the guest: Disk Management › right-click the volume › Extend Volume, or in PowerShell: Resize-Partition -DriveLetter C -Size (Get-PartitionSupportedSize -DriveLetter C).SizeMax. On Linux: growpart, then resize2fs or xfs_growfs.";
    }

    private static long FloorWithoutVolume(DiskResizeInfo info)
    {
        long floor = 0;
        if (info.HyperVMinimumBytes > 0) floor = info.HyperVMinimumBytes;
        if (info.Layout is { } layout) floor = Math.Max(floor, layout.EndOfPartitionsBytes + layout.TailReserveBytes);
        // With neither a Hyper-V minimum nor a readable layout, the floor is the current size.
        // That puts it above the ceiling (current − 1 MiB), which callers treat as nothing to give
        // back.
        return floor > 0 ? floor : info.CurrentSizeBytes;
    }

    /// <summary>Whether Hyper-V's own floor for this disk is below the current size, so the disk can shrink without the volume inside.</summary>
    private static bool CanShrinkWithoutVolume(DiskResizeInfo info)
        => info.HyperVMinimumBytes > 0
           && AlignUp(info.HyperVMinimumBytes) <= AlignDown(info.CurrentSizeBytes - MiB);

    /// <summary>
    /// This is reached only without blockers, which rule out shared and unknown formats, so VHDX
    /// here means VHDX.
    /// </summary>
    private static string FormatName(VhdFormat format) => format == VhdFormat.Vhd ? "VHD" : "VHDX";

    /// <summary>Counts a thing in words a buyer can use: "3 checkpoints", "1 checkpoint".</summary>
    private static string Count(int n, string singular, string plural)
        => n == 1 ? "1 " + singular : $"{n} {plural}";
}
