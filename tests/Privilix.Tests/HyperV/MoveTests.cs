/*
 * Moves a demo machine into a new folder under a fresh temp directory, then checks that the
 * result, the re-read configuration location and every disk path all point at that folder.
 */
using Microsoft.Extensions.DependencyInjection;
using Privilix.Core.Abstractions;
using Privilix.Core.Jobs;
using Privilix.Core.Moving;

namespace Privilix.Tests.HyperV;

public class MoveTests
{
    [Fact]
    public async Task Move_relocates_the_machine_and_its_disks()
    {
        using var services = DemoHost.Start();
        var moves = services.GetRequiredService<IMoveService>();
        var vm = await services.Vm("WIN11-GOLD");
        var folder = Path.Combine(DemoHost.TempFolder(), "WIN11-GOLD");

        var plan = await moves.PlanAsync(new MoveRequest { VmId = vm.Id, DestinationFolder = folder, Method = MoveMethod.Verified });
        Assert.True(plan.CanRun, string.Join(" ", plan.Blockers));
        var result = await moves.MoveAsync(Guid.NewGuid(), plan, new Sink<JobProgress>(), new Sink<string>(), new PauseController());

        // The machine is read again by name, since the object read before the move carries the
        // paths from that time.
        var after = await services.Vm("WIN11-GOLD");
        Assert.Equal(folder, result.NewRoot);
        Assert.Equal(folder, after.ConfigurationLocation);
        Assert.All(after.HardDrives, d => Assert.StartsWith(folder, d.Path));
    }
}
