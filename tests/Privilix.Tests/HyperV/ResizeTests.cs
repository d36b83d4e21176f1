/*
 * Inspects the demo machine's only disk and asks DiskResizePlanner to grow it by 16 GiB (16L <<
 * 30) along with its volume. It then runs that plan and checks the new virtual size.
 */
using Microsoft.Extensions.DependencyInjection;
using Privilix.Core.Abstractions;
using Privilix.Core.DiskResize;

namespace Privilix.Tests.HyperV;

public class ResizeTests
{
    [Fact]
    public async Task Extending_a_disk_changes_its_size_and_its_volume()
    {
        using var services = DemoHost.Start();
        var resizer = services.GetRequiredService<IDiskResizeService>();
        var vm = await services.Vm("BUILD-AGENT-3");
        var disk = Assert.Single(vm.HardDrives);

        var info = await resizer.InspectAsync(vm.Id, disk.Path);
        var target = info.CurrentSizeBytes + (16L << 30);
        var plan = DiskResizePlanner.Plan(info, DiskResizeDirection.Extend, target, resizeVolume: true);
        Assert.True(plan.CanRun, string.Join(" ", plan.Blockers));
        var result = await resizer.ResizeAsync(plan);

        // Detail becomes the failure message when the resize does not succeed.
        Assert.True(result.Succeeded, result.Detail);
        Assert.True(result.VolumeResized);
        Assert.Equal(target, Assert.Single((await services.Vm("BUILD-AGENT-3")).HardDrives).SizeBytes);
    }
}
