/*
 * Renames demo machines through IRenameService. A full rename must carry the folder and the disk
 * file over to the new name. On a running machine only a rename of the display name is allowed.
 */
using Microsoft.Extensions.DependencyInjection;
using Privilix.Core.Abstractions;
using Privilix.Core.Renaming;

namespace Privilix.Tests.HyperV;

public class RenameTests
{
    [Fact]
    public async Task Rename_changes_the_name_folder_and_disk_files()
    {
        using var services = DemoHost.Start();
        var renames = services.GetRequiredService<IRenameService>();
        var vm = await services.Vm("BUILD-AGENT-3");

        var plan = await renames.PlanAsync(new RenameRequest(vm.Id, "BUILD-AGENT-4"));
        Assert.True(plan.CanRun, string.Join(" ", plan.Blockers));
        var progress = new Sink<RenameProgress>();
        // RenameAsync takes the plan, not the request, so PlanAsync has to run first.
        var result = await renames.RenameAsync(plan, progress);

        var after = await services.Vm("BUILD-AGENT-4");
        Assert.Equal("BUILD-AGENT-3", result.OldName);
        Assert.EndsWith("BUILD-AGENT-4", after.ConfigurationLocation);
        Assert.EndsWith("BUILD-AGENT-4.vhdx", Assert.Single(after.HardDrives).Path);
        Assert.Contains(progress.Items, p => p.Step == RenameStep.Verify && p.Fraction == 1);
    }

    [Fact]
    public async Task Rename_of_files_is_refused_while_the_machine_runs_but_the_display_name_alone_is_not()
    {
        using var services = DemoHost.Start();
        var renames = services.GetRequiredService<IRenameService>();
        var vm = await services.Vm("DC01");

        // The default request renames files too, so it is refused for the running DC01; with
        // RenameFiles false the plan can run.
        Assert.False((await renames.PlanAsync(new RenameRequest(vm.Id, "DC02"))).CanRun);
        var nameOnly = await renames.PlanAsync(new RenameRequest(vm.Id, "DC02", RenameFiles: false));
        Assert.True(nameOnly.CanRun, string.Join(" ", nameOnly.Blockers));
        await renames.RenameAsync(nameOnly, new Sink<RenameProgress>());
        // Only the display name changes; the configuration folder stays where it was.
        Assert.Equal(vm.ConfigurationLocation, (await services.Vm("DC02")).ConfigurationLocation);
    }
}
