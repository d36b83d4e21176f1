using Microsoft.Extensions.DependencyInjection;
using Privilix.Core.Abstractions;
using Privilix.Core.Packaging;
using Privilix.Tests.HyperV;

namespace Privilix.Tests.App;

/// <summary>
/// The USB copy dialog's path as JobService joins it: list the drives, plan, format the stick
/// exFAT when FAT32 blocks the copy, plan again, and the jobs page's eject.
/// </summary>
public class UsbCopyFormatTests
{
    [Fact]
    public async Task A_fat32_stick_blocks_the_copy_until_it_is_formatted_exfat_and_then_ejects()
    {
        using var services = DemoHost.Start();
        var usb = services.GetRequiredService<IUsbService>();
        var vm = await services.Vm("WIN11-GOLD");
        var stick = (await usb.ListDrivesAsync()).Drives.First(d => d.FileSystem == "FAT32");
        var request = new UsbCopyRequest { VmId = vm.Id, DriveRoot = stick.Root, Mode = UsbCopyMode.VmFolder };

        var before = await usb.PlanAsync(request);
        Assert.False(before.CanRun);
        Assert.True(before.NeedsFormat);

        await usb.FormatAsync(stick.Root, "exFAT", "PRIVILIX");
        var after = await usb.PlanAsync(request);
        Assert.True(after.CanRun, string.Join(" ", after.Blockers));
        Assert.Equal("exFAT", after.Drive!.FileSystem);

        var (ok, message) = await usb.EjectAsync(stick.Root);
        Assert.True(ok, message);
    }
}
