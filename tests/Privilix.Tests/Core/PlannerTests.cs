/*
 * Exercises the clone, move, disk resize, clock sync and delete planners on machines built in
 * memory by CoreTestData. Each test hands a planner the machine, the request and the facts a live
 * host would supply: existing names, free space, other machines' folders, file sizes and who uses
 * a parent disk. It then checks the blockers, steps or per-file actions that come back, with no
 * Hyper-V host involved.
 */
using Privilix.Core.ClockSync;
using Privilix.Core.Cloning;
using Privilix.Core.Deletion;
using Privilix.Core.DiskResize;
using Privilix.Core.Models;
using Privilix.Core.Moving;
using static Privilix.Tests.Core.CoreTestData;

namespace Privilix.Tests.Core;

public class PlannerTests
{
    private const long GiB = 1L << 30;

    [Fact]
    public void Clone_plans_renamed_disks_and_passes_a_ready_machine()
    {
        // The two disk names differ only in case, so renaming both to DC02 would collide; the
        // second one is expected to get a -2 suffix.
        var source = Vm("DC01", diskNames: ["DC01.vhdx", "dc01.vhdx"]);
        var request = new CloneRequest { SourceVmId = source.Id, NewName = "DC02", DestinationFolder = Path.Combine(Root, "DC02") };

        var files = ClonePlanner.PlanDisks(source.Name, request.NewName, request.DestinationFolder,
            source.HardDrives.Select(d => (d.Path, d.FileSizeBytes)));
        // The existing names hold only DC01. The bytes needed are the two 10 GiB disks, 20 GiB
        // against 100 GiB free, so no space blocker should arise.
        var (blocking, _) = ClonePlanner.Check(source, request, ["DC01"], files.Sum(f => f.Bytes), 100 * GiB, false);

        Assert.Equal(["DC02.vhdx", "DC02-2.vhdx"], files.Select(f => f.DestinationName));
        Assert.All(files, f => Assert.Equal(Path.Combine(request.DestinationFolder, "Virtual Hard Disks"), Path.GetDirectoryName(f.DestinationPath)));
        Assert.Empty(blocking);
    }

    [Fact]
    public void Clone_refuses_a_running_machine_with_checkpoints_a_taken_name_and_too_little_space()
    {
        // Five conditions are each meant to block: the machine runs, it has two checkpoints, dc01
        // matches the existing DC01 regardless of case, the destination is relative, and 20 GiB
        // are needed against 20 GiB free. A count of 5 therefore means an exact fit counts as too
        // little space.
        var source = Vm("DC01", VmState.Running, checkpoints: 2, "DC01.vhdx");
        var request = new CloneRequest { SourceVmId = source.Id, NewName = "dc01", DestinationFolder = "relative" };

        var (blocking, _) = ClonePlanner.Check(source, request, ["DC01"], 20 * GiB, 20 * GiB, false);

        Assert.Equal(5, blocking.Count);
    }

    [Fact]
    public void Move_rebases_every_file_into_the_new_folder()
    {
        var vm = Vm("APP01", diskNames: "APP01.vhdx");
        var disk = vm.HardDrives[0];
        var newRoot = Path.Combine(Root, "moved", "APP01");
        var request = new MoveRequest { VmId = vm.Id, DestinationFolder = newRoot, Method = MoveMethod.Verified };

        var plan = MovePlanner.Build(vm, [new MoveDiskInfo(disk.Path, 10 * GiB, null, true, VhdFormat.Vhdx, VhdType.Dynamic)],
            request, new MoveEnvironment());

        Assert.True(plan.CanRun, string.Join(" ", plan.Blockers));
        // The disk keeps its file name and its place relative to the machine, ending up at
        // <newRoot>/Virtual Hard Disks/APP01.vhdx.
        Assert.Equal(Path.Combine(newRoot, "Virtual Hard Disks", "APP01.vhdx"), Assert.Single(plan.Files).DestinationPath);
    }

    [Fact]
    public void Move_refuses_a_folder_inside_the_current_one_and_one_another_machine_owns()
    {
        var vm = Vm("APP01", diskNames: "APP01.vhdx");
        var disks = new[] { new MoveDiskInfo(vm.HardDrives[0].Path, GiB, null, true, VhdFormat.Vhdx, VhdType.Dynamic) };
        // Another machine's root lies at <Root>/shared/OTHER, so choosing <Root>/shared as the
        // destination would take in that machine's folder.
        var env = new MoveEnvironment { OtherVmRoots = [Path.Combine(Root, "shared", "OTHER")] };

        var inside = MovePlanner.Build(vm, disks, new MoveRequest { VmId = vm.Id, DestinationFolder = Path.Combine(vm.ConfigurationLocation, "sub"), Method = MoveMethod.Verified }, env);
        var owned = MovePlanner.Build(vm, disks, new MoveRequest { VmId = vm.Id, DestinationFolder = Path.Combine(Root, "shared"), Method = MoveMethod.Verified }, env);

        Assert.Contains(inside.Blockers, b => b.Contains("inside the VM's current folder"));
        Assert.Contains(owned.Blockers, b => b.Contains("Another virtual machine"));
    }

    [Fact]
    public void Disk_resize_extends_disk_then_volume_in_order()
    {
        var info = ResizeInfo(VmState.Off, VhdFormat.Vhdx);

        var plan = DiskResizePlanner.Plan(info, DiskResizeDirection.Extend, 80 * GiB, resizeVolume: true);

        Assert.True(plan.CanRun, string.Join(" ", plan.Blockers));
        // The disk grows before it is mounted and the volume extended, because the volume can only
        // grow into space the larger disk already has; dismount comes before the final verify.
        Assert.Equal(
            [DiskResizeStep.Check, DiskResizeStep.ResizeDisk, DiskResizeStep.Mount, DiskResizeStep.ExtendVolume, DiskResizeStep.Dismount, DiskResizeStep.Verify],
            plan.Steps);
        Assert.Equal(80 * GiB, plan.TargetBytes);
    }

    [Fact]
    public void Disk_resize_blocks_shrinking_a_vhd_and_a_saved_machine()
    {
        // Blockers can be asked for without a target size; the VHD format refuses shrinking even
        // on a machine that is off.
        Assert.Contains(DiskResizePlanner.Blockers(ResizeInfo(VmState.Off, VhdFormat.Vhd), DiskResizeDirection.Shrink), b => b.Contains("cannot shrink"));
        // A saved machine blocks even an extend of a VHDX.
        Assert.NotEmpty(DiskResizePlanner.Plan(ResizeInfo(VmState.Saved, VhdFormat.Vhdx), DiskResizeDirection.Extend, 80 * GiB, false).Blockers);
    }

    /// <summary>
    /// The rows trace the decision. A running guest with time sync on is set now, and one with it
    /// off is enabled first. A paused one under SaveAndStart is saved, started and paused. One that
    /// is off only gets sync enabled for its next start, and one that is stopping waits even with
    /// sync on.
    /// </summary>
    [Theory]
    [InlineData(VmState.Running, true, ClockSyncMode.Rearm, ClockSyncAction.SetNow)]
    [InlineData(VmState.Running, false, ClockSyncMode.Rearm, ClockSyncAction.EnableAndSetNow)]
    [InlineData(VmState.Paused, false, ClockSyncMode.SaveAndStart, ClockSyncAction.SaveStartPause)]
    [InlineData(VmState.Off, false, ClockSyncMode.SaveAndStart, ClockSyncAction.EnableForNextStart)]
    [InlineData(VmState.Stopping, true, ClockSyncMode.Rearm, ClockSyncAction.Wait)]
    public void Clock_sync_plans_by_state_service_and_mode(VmState state, bool enabled, ClockSyncMode mode, ClockSyncAction expected)
    {
        Assert.Equal(expected, ClockSyncPlanner.PlanFor(state, enabled, mode));
    }

    [Fact]
    public void Delete_erases_own_files_keeps_shared_ones_and_marks_missing_ones()
    {
        var vm = Vm("WEB01", diskNames: "WEB01.vhdx");
        var own = vm.HardDrives[0].Path;
        // The ownership map below marks this parent as used by WEB02, keyed through
        // DeletePlanner.Normalize in a case-insensitive map so it matches the planner's form of
        // the path.
        var parent = Path.Combine(Root, "Templates", "GOLD.vhdx");
        // The configuration file has no entry in sizes, so the size callback returns null for it,
        // which the planner reports as Missing.
        var config = Path.Combine(vm.ConfigurationLocation, "Virtual Machines", "x.vmcx");
        var sizes = new Dictionary<string, long> { [own] = 5 * GiB, [parent] = 8 * GiB };

        var plan = DeletePlanner.Build(vm, new DeleteRequest { VmId = vm.Id, Method = DeleteMethod.SecureErase3Pass },
            [new(own, DeletionFileKind.VirtualDisk), new(parent, DeletionFileKind.ParentDisk), new(config, DeletionFileKind.Configuration)],
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { [DeletePlanner.Normalize(parent)] = "WEB02" },
            p => sizes.TryGetValue(p, out var b) ? b : null);

        Assert.True(plan.CanRun);
        // Actions follow the input order: own disk erased, shared parent kept, absent
        // configuration missing.
        Assert.Equal([DeletionAction.Erase, DeletionAction.Keep, DeletionAction.Missing], plan.Files.Select(f => f.Action));
        Assert.Equal(3, plan.Passes.Count);
        // Only the erased 5 GiB disk is written, once per pass, so 5 GiB × 3 = 15 GiB; the kept 8
        // GiB parent adds nothing.
        Assert.Equal(15 * GiB, plan.WriteBytes);
        Assert.True(plan.Verify);
    }

    [Fact]
    public void Delete_blocks_a_running_machine_and_removes_nothing_when_only_unregistering()
    {
        var vm = Vm("WEB01", VmState.Running, diskNames: "WEB01.vhdx");
        // A running machine blocks the plan. RemoveFromHyperV only unregisters, so no file is
        // counted for removal and no folder is listed.
        var plan = DeletePlanner.Build(vm, new DeleteRequest { VmId = vm.Id, Method = DeleteMethod.RemoveFromHyperV },
            [new(vm.HardDrives[0].Path, DeletionFileKind.VirtualDisk)], new Dictionary<string, string>(), _ => GiB);

        Assert.False(plan.CanRun);
        Assert.Equal(0, plan.RemoveCount);
        Assert.Empty(plan.Folders);
    }

    /// <summary>
    /// Builds a 60 GiB disk whose file holds 20 GiB, with 500 GiB free on the host. It has one GPT
    /// data partition from 1 MiB to 1 MiB short of the end (60 GiB − 2 MiB long), 10 GiB of it
    /// used; only the state and format vary.
    /// </summary>
    private static DiskResizeInfo ResizeInfo(VmState state, VhdFormat format) => new()
    {
        VmId = Guid.NewGuid(),
        VmName = "DB01",
        VmState = state,
        Path = Path.Combine(Root, "DB01", "DB01" + (format == VhdFormat.Vhd ? ".vhd" : ".vhdx")),
        Format = format,
        Type = VhdType.Dynamic,
        CurrentSizeBytes = 60 * GiB,
        FileSizeBytes = 20 * GiB,
        HostFreeBytes = 500 * GiB,
        CanMountOnHost = true,
        Layout = new GuestLayout
        {
            PartitionStyle = "GPT",
            Partitions = [new GuestPartition { Number = 1, OffsetBytes = 1L << 20, SizeBytes = 60 * GiB - (2L << 20), Kind = GuestPartitionKind.Data, FileSystem = "NTFS", UsedBytes = 10 * GiB }],
        },
    };
}
