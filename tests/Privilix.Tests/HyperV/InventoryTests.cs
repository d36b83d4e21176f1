/*
 * Checks the demo host's inventory and change stream, its power state rules and its clock sync
 * through IHyperVService, each test starting its own provider with DemoHost.Start.
 */
using Microsoft.Extensions.DependencyInjection;
using Privilix.Core.Abstractions;
using Privilix.Core.ClockSync;
using Privilix.Core.Models;

namespace Privilix.Tests.HyperV;

public class InventoryTests
{
    [Fact]
    public async Task Inventory_lists_the_demo_host_and_the_watch_reports_a_rename()
    {
        using var services = DemoHost.Start();
        var hyperV = services.GetRequiredService<IHyperVService>();
        Assert.Equal(HostMode.Demo, hyperV.Mode);

        var vms = await hyperV.GetVirtualMachinesAsync();
        // The demo host holds 12 machines, returned sorted by name without regard to case; DC01
        // has one checkpoint and two disks.
        Assert.Equal(12, vms.Count);
        Assert.Equal(vms.OrderBy(v => v.Name, StringComparer.OrdinalIgnoreCase).Select(v => v.Name), vms.Select(v => v.Name));
        var dc = vms.Single(v => v.Name == "DC01");
        Assert.Single(await hyperV.GetCheckpointsAsync(dc.Id));
        Assert.Equal(2, (await hyperV.GetHardDisksAsync(dc.Id)).Count);

        using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10));
        // The watch runs on its own task and returns the first change naming DC01-RENAMED, or null
        // if the stream ends first; the 10 s token bounds the wait.
        var watch = Task.Run(async () =>
        {
            await foreach (var change in hyperV.WatchChangesAsync(cts.Token))
                if (change.Name == "DC01-RENAMED") return change;
            return null;
        });
        // Gives the watch 100 ms to start listening before the rename, whose change it has to see.
        await Task.Delay(100);
        await hyperV.RenameAsync(dc.Id, "DC01-RENAMED");
        var seen = await watch;
        Assert.NotNull(seen);
        // The change carries the machine's id, which the rename keeps.
        Assert.Equal(dc.Id, seen.VirtualMachineId);
    }

    [Fact]
    public async Task Power_runs_valid_transitions_and_refuses_invalid_ones()
    {
        using var services = DemoHost.Start();
        var hyperV = services.GetRequiredService<IHyperVService>();
        var web = await services.Vm("WebServer01");
        var sql = await services.Vm("SQL-DEV-OLD");

        // Resume needs a paused machine; shutting down needs a running one.
        await Assert.ThrowsAsync<InvalidOperationException>(() => hyperV.RequestStateChangeAsync(web.Id, VmStateRequest.Resume));
        await Assert.ThrowsAsync<InvalidOperationException>(() => hyperV.RequestStateChangeAsync(sql.Id, VmStateRequest.ShutDown));

        var percent = new Sink<int>();
        // Both transitions run at once on different machines; only the start reports percentages,
        // and its last report must be 100.
        await Task.WhenAll(
            hyperV.RequestStateChangeAsync(web.Id, VmStateRequest.Start, percent),
            hyperV.RequestStateChangeAsync(sql.Id, VmStateRequest.DeleteSavedState));
        Assert.Equal(VmState.Running, (await hyperV.GetVirtualMachineAsync(web.Id))!.State);
        Assert.Equal(VmState.Off, (await hyperV.GetVirtualMachineAsync(sql.Id))!.State);
        Assert.Equal(100, percent.Items[^1]);
    }

    [Fact]
    public async Task Clock_sync_sets_a_running_machine_now_and_switches_time_sync_on()
    {
        using var services = DemoHost.Start();
        var hyperV = services.GetRequiredService<IHyperVService>();
        var k8s = await services.Vm("UBUNTU-K8S-01");
        // The result maps machine id to whether time sync is on; for this machine it starts off.
        Assert.False((await hyperV.GetTimeSyncServiceStateAsync())[k8s.Id]);

        var log = new Sink<string>();
        var result = await hyperV.SyncClockToHostAsync(k8s.Id, ClockSyncMode.Rearm, log);

        Assert.Equal(ClockSyncOutcome.Synced, result.Outcome);
        // A running guest with time sync off is planned as EnableAndSetNow, the same case as the
        // planner's Rearm row, and afterwards the service reads as on.
        Assert.Equal(ClockSyncAction.EnableAndSetNow, result.Action);
        Assert.True(result.GuestConfirmed);
        Assert.True((await hyperV.GetTimeSyncServiceStateAsync())[k8s.Id]);
    }
}
