/*
 * Covers Core pieces with no device or VM host. AtlasStore saves and lists snapshots, and
 * AtlasDiff compares two of them. PackagePlanner plans USB copies and archives from a VM built by
 * CoreTestData.Vm and its file list. PauseController holds and releases a waiting task.
 */
using Privilix.Core.Jobs;
using Privilix.Core.Models;
using Privilix.Core.Packaging;
using Privilix.Core.SystemAtlas;
using static Privilix.Tests.Core.CoreTestData;

namespace Privilix.Tests.Core;

public class AtlasAndPackageTests
{
    private const long GiB = 1L << 30;

    [Fact]
    public void Atlas_store_round_trips_snapshots_and_diff_reports_what_changed()
    {
        var folder = Path.Combine(Path.GetTempPath(), "privilix-atlas-" + Guid.NewGuid().ToString("N"));
        try
        {
            // A folder unique to this run keeps parallel runs apart, and the finally block removes
            // it.
            var store = new AtlasStore(folder);
            var before = new AtlasSnapshot
            {
                TakenAt = DateTimeOffset.UtcNow.AddDays(-1),
                MachineName = "HOST",
                Memory = new AtlasMemory { TotalBytes = 32 * GiB },
                Disks = [new AtlasDisk { Number = 0, Model = "NVMe A", SerialNumber = "S1", SizeBytes = 1000 * GiB }],
            };
            var after = before with
            {
                TakenAt = DateTimeOffset.UtcNow,
                Memory = new AtlasMemory { TotalBytes = 64 * GiB },
                Disks = [.. before.Disks, new AtlasDisk { Number = 1, Model = "SATA B", SerialNumber = "S2", SizeBytes = 500 * GiB }],
            };
            store.Save(before);
            store.Save(after);

            // The assertions expect List to return the newest snapshot first. Index 0 has the 64
            // GiB memory.
            var listed = store.List();
            // Older first, so the memory change reads as Changed and disk 1 as Added.
            var changes = AtlasDiff.Compare(listed[1].Snapshot, listed[0].Snapshot);

            Assert.Equal(2, listed.Count);
            Assert.Equal(64 * GiB, listed[0].Snapshot.Memory.TotalBytes);
            Assert.Contains(changes, c => c.Kind == AtlasChangeKind.Changed && c.Section == "Memory" && c.Field == "Installed");
            Assert.Contains(changes, c => c.Kind == AtlasChangeKind.Added && c.Section == "Storage" && c.Item.Contains("SATA B"));
        }
        finally
        {
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void Usb_copy_plan_blocks_a_fat32_drive_for_a_large_disk_and_offers_a_resume()
    {
        var vm = Vm("APP01", diskNames: "APP01.vhdx");
        // A 6 GiB disk file is larger than FAT32 allows for one file, which is why the FAT32 plan
        // needs a format.
        var files = new[] { new PackageFile(vm.HardDrives[0].Path, "Virtual Hard Disks/APP01.vhdx", 6 * GiB, PackageFileKind.Disk) };
        var request = new UsbCopyRequest { VmId = vm.Id, DriveRoot = "/media/usb", Mode = UsbCopyMode.VmFolder };
        var fat = new UsbDrive("/media/usb", "STICK", "FAT32", 64 * GiB, 60 * GiB, "Stick", "USB", 1);
        var exfat = fat with { FileSystem = "exFAT" };

        var blocked = PackagePlanner.PlanUsb(vm, request, files, fat, 0, false);
        // Passing 2 GiB already on the drive with resume true leaves 6 − 2 = 4 GiB required.
        var resumed = PackagePlanner.PlanUsb(vm, request, files, exfat, 2 * GiB, true);

        Assert.True(blocked.NeedsFormat);
        Assert.True(resumed.CanRun);
        Assert.Equal(4 * GiB, resumed.RequiredBytes);
        // The destination is a folder named after the VM under the drive root.
        Assert.Equal(Path.Combine("/media/usb", "APP01"), resumed.Destination);
    }

    [Fact]
    public void Archive_plan_needs_an_off_machine_and_a_new_full_path()
    {
        var vm = Vm("APP01", diskNames: "APP01.vhdx");
        var files = new[] { new PackageFile(vm.HardDrives[0].Path, "Virtual Hard Disks/APP01.vhdx", 6 * GiB, PackageFileKind.Disk, Compactable: true) };
        // Root comes from CoreTestData, so this path is absolute, while the bad case below uses a
        // bare file name.
        var request = new ArchiveRequest { VmId = vm.Id, DestinationPath = Path.Combine(Root, "APP01.zip") };

        var ok = PackagePlanner.PlanArchive(vm, request, files, 100 * GiB, "NTFS", false);
        // A running VM, a relative destination, free space of -1 and an empty file system name.
        // The planner is expected to report exactly two blockers from these.
        var bad = PackagePlanner.PlanArchive(vm with { State = VmState.Running }, request with { DestinationPath = "APP01.zip" }, files, -1, "", false);

        Assert.True(ok.CanRun);
        Assert.True(ok.WillCompact);
        Assert.Equal(2, bad.Blockers.Count);
    }

    [Fact]
    public async Task Pause_holds_a_job_until_resumed()
    {
        var pause = new PauseController();
        pause.Pause();
        // The returned task must stay incomplete while paused. The 50 ms delay gives it time to
        // finish if it wrongly would.
        var waiting = pause.WaitIfPausedAsync();
        await Task.Delay(50);
        Assert.False(waiting.IsCompleted);

        pause.Resume();
        await waiting.WaitAsync(TimeSpan.FromSeconds(5));
        // Once resumed, a new wait completes at once.
        Assert.True(pause.WaitIfPausedAsync().IsCompleted);
    }
}
