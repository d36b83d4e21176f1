/*
 * Deletes demo machines through IDeleteService. A secure erase of a saved machine must unregister
 * it and report each erased file as removed. A run cancelled early must throw
 * DeleteAbortedException and leave the machine registered.
 */
using Microsoft.Extensions.DependencyInjection;
using Privilix.Core.Abstractions;
using Privilix.Core.Deletion;
using Privilix.Core.Jobs;

namespace Privilix.Tests.HyperV;

public class DeleteTests
{
    [Fact]
    public async Task Secure_delete_of_a_saved_machine_discards_its_state_unregisters_it_and_reports_the_erased_files()
    {
        using var services = DemoHost.Start();
        var deletes = services.GetRequiredService<IDeleteService>();
        var vm = await services.Vm("SQL-DEV-OLD");

        var plan = await deletes.PlanAsync(new DeleteRequest { VmId = vm.Id, Method = DeleteMethod.SecureErase, VerifyErase = false });
        Assert.True(plan.CanRun, string.Join(" ", plan.Blockers));
        var result = await deletes.DeleteAsync(Guid.NewGuid(), plan, new Sink<JobProgress>(), new Sink<string>(), new PauseController());

        // Null here means the machine is no longer registered on the demo host.
        Assert.Null(await services.GetRequiredService<IHyperVService>().GetVirtualMachineAsync(vm.Id));
        // Only files planned as Erase are checked; kept or missing files carry no overwrite
        // outcome to compare.
        var erased = result.Files.Where(f => f.Action == DeletionAction.Erase).ToList();
        Assert.NotEmpty(erased);
        Assert.All(erased, f => Assert.True(f.Removed));
        Assert.All(erased, f => Assert.StartsWith("overwritten", f.Outcome));
    }

    [Fact]
    public async Task Delete_cancelled_before_unregistering_leaves_the_machine_registered()
    {
        using var services = DemoHost.Start();
        var deletes = services.GetRequiredService<IDeleteService>();
        var vm = await services.Vm("WIN11-GOLD");
        var plan = await deletes.PlanAsync(new DeleteRequest { VmId = vm.Id });

        // The token cancels after 200 ms; the test depends on the demo delete not having reached
        // unregistration by then.
        using var cts = new CancellationTokenSource(TimeSpan.FromMilliseconds(200));
        var aborted = await Assert.ThrowsAsync<DeleteAbortedException>(() =>
            deletes.DeleteAsync(Guid.NewGuid(), plan, new Sink<JobProgress>(), new Sink<string>(), new PauseController(), cts.Token));

        // Partial false, together with the machine still being found, shows the cancel stopped the
        // run before unregistering.
        Assert.False(aborted.Partial);
        Assert.NotNull(await services.GetRequiredService<IHyperVService>().GetVirtualMachineAsync(vm.Id));
    }
}
