/*
 * Round-trips a demo machine through a zip archive and copies one to a demo USB drive, both
 * through the archive service. ArchiveAsync writes the zip, InspectAsync reads its manifest, and
 * the restore plans and registers a renamed copy from it. The USB test plans a folder copy with
 * eject and checks the drive's free space afterwards.
 */
using Microsoft.Extensions.DependencyInjection;
using Privilix.Core.Abstractions;
using Privilix.Core.Jobs;
using Privilix.Core.Packaging;

namespace Privilix.Tests.HyperV;

public class PackageTests
{
    [Fact]
    public async Task Archive_then_restore_registers_a_copy_from_the_archive()
    {
        using var services = DemoHost.Start();
        var archives = services.GetRequiredService<IArchiveService>();
        var vm = await services.Vm("WIN11-GOLD");
        var folder = DemoHost.TempFolder();
        var zip = Path.Combine(folder, "WIN11-GOLD.zip");

        var plan = await archives.PlanArchiveAsync(new ArchiveRequest { VmId = vm.Id, DestinationPath = zip, Verify = false });
        Assert.True(plan.CanRun, string.Join(" ", plan.Blockers));
        var archived = await archives.ArchiveAsync(Guid.NewGuid(), plan, new Sink<JobProgress>(), new Sink<string>(), new PauseController());
        Assert.True(File.Exists(archived.Path));

        // The manifest read back from the zip names the source machine's id.
        var manifest = await archives.InspectAsync(zip);
        Assert.Equal(vm.Id, manifest.VmId);

        var restorePlan = await archives.PlanRestoreAsync(new RestoreRequest { SourcePath = zip, NewName = "WIN11-RESTORED", DestinationFolder = Path.Combine(folder, "WIN11-RESTORED") });
        Assert.True(restorePlan.CanRun, string.Join(" ", restorePlan.Blockers));
        var restored = await archives.RestoreAsync(Guid.NewGuid(), restorePlan, new Sink<JobProgress>(), new Sink<string>(), new PauseController());

        var copy = await services.GetRequiredService<IHyperVService>().GetVirtualMachineAsync(restored.NewVmId);
        Assert.NotNull(copy);
        Assert.Equal("WIN11-RESTORED", copy.Name);
        // The restored disks must add up to the same file size as the source's.
        Assert.Equal(vm.HardDrives.Sum(d => d.FileSizeBytes), copy.HardDrives.Sum(d => d.FileSizeBytes));
    }

    [Fact]
    public async Task Usb_copy_puts_the_machine_on_a_demo_drive()
    {
        using var services = DemoHost.Start();
        var usb = services.GetRequiredService<IUsbService>();
        // One object serves both IUsbService and IArchiveService.
        Assert.Same(services.GetRequiredService<IArchiveService>(), usb);
        var vm = await services.Vm("WIN11-GOLD");
        var drive = usb.ListDrives().First(d => d.FileSystem == "exFAT");

        var plan = await usb.PlanAsync(new UsbCopyRequest { VmId = vm.Id, DriveRoot = drive.Root, Mode = UsbCopyMode.VmFolder, EjectWhenDone = true });
        Assert.True(plan.CanRun, string.Join(" ", plan.Blockers));
        var result = await usb.CopyAsync(Guid.NewGuid(), plan, new Sink<JobProgress>(), new Sink<string>(), new PauseController());

        Assert.True(result.Ejected);
        // Bytes counts the machine's disk data, while the drive's free bytes must fall by exactly
        // BytesWritten.
        Assert.Equal(vm.HardDrives.Sum(d => d.FileSizeBytes), result.Bytes);
        Assert.Equal(drive.FreeBytes - result.BytesWritten, usb.ListDrives().Single(d => d.Root == drive.Root).FreeBytes);
    }
}
