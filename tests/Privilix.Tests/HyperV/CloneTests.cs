/*
 * Runs a clone end to end on the demo Hyper-V provider: plan the request, run the plan, then look
 * the new machine up by the id the result returns. A second test checks that the plan alone
 * refuses a name already in use.
 */
using Microsoft.Extensions.DependencyInjection;
using Privilix.Core.Abstractions;
using Privilix.Core.Cloning;
using Privilix.Core.Jobs;
using Privilix.Core.Models;

namespace Privilix.Tests.HyperV;

public class CloneTests
{
    [Fact]
    public async Task Clone_registers_a_new_machine_with_the_planned_disks()
    {
        using var services = DemoHost.Start();
        var clones = services.GetRequiredService<ICloneService>();
        var source = await services.Vm("WIN11-GOLD");
        var folder = Path.Combine(DemoHost.TempFolder(), "WIN11-CLONE");

        // VerifyCopy is off, and the destination lies under a fresh temp directory, so no earlier
        // run can collide with it.
        var plan = await clones.PlanAsync(new CloneRequest { SourceVmId = source.Id, NewName = "WIN11-CLONE", DestinationFolder = folder, VerifyCopy = false });
        Assert.True(plan.CanRun, string.Join(" ", plan.Blockers));
        var progress = new Sink<JobProgress>();
        var result = await clones.CloneAsync(Guid.NewGuid(), plan, progress, new Sink<string>(), new PauseController());

        var clone = await services.GetRequiredService<IHyperVService>().GetVirtualMachineAsync(result.NewVmId);
        Assert.NotNull(clone);
        Assert.Equal("WIN11-CLONE", clone.Name);
        Assert.Equal(VmState.Off, clone.State);
        Assert.All(clone.HardDrives, d => Assert.StartsWith(folder, d.Path));
        // The last progress report must reach an overall fraction of exactly 1.
        Assert.Equal(1, progress.Items[^1].OverallFraction);
    }

    [Fact]
    public async Task Clone_plan_blocks_a_name_already_in_use()
    {
        using var services = DemoHost.Start();
        var source = await services.Vm("WIN11-GOLD");
        // DC01 already exists in the demo inventory, which alone should block the plan.
        var plan = await services.GetRequiredService<ICloneService>().PlanAsync(
            new CloneRequest { SourceVmId = source.Id, NewName = "DC01", DestinationFolder = DemoHost.TempFolder() });
        Assert.False(plan.CanRun);
    }
}
