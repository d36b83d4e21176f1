/*
 * Opens the resize dialog for a disk of the selected VM. It reads the VM's disks from the
 * inventory service, falling back to the snapshot's cached list when the read fails or returns
 * none. Afterwards it refreshes the inventory and the page details, but only if the dialog reports
 * it finished.
 */
using Privilix.App.Services;
using Privilix.App.ViewModels;
using Privilix.Core.Models;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Privilix.App.Views;

public sealed partial class VirtualMachinesPage : Page
{
    // ── Details / disk resize -------------------------------------------

    private async System.Threading.Tasks.Task ConfirmResizeAsync(string diskPath, FrameworkElement? anchor)
    {
        var vm = ViewModel.Selected;
        if (vm is null)
        {
            return;
        }

        var inventory = App.GetService<VmInventoryService>();

        IReadOnlyList<VirtualHardDisk> disks;
        try
        {
            disks = await inventory.GetDisksAsync(vm.Id);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Cancellation still propagates. Any other read failure is logged as a warning
            // activity, and the cached list is used instead.
            disks = vm.Snapshot.HardDrives;
            inventory.AddActivity("\uEDA2", $"Could not read {vm.Name}'s disks: {ex.Message}",
                ActivityKind.Warning);
        }

        // Fall back to the cached disk list when the engine returned none.
        var offeredDisks = disks.Count > 0 ? disks : vm.Snapshot.HardDrives;

        var jobs = App.GetService<JobService>();

        var model = new DiskResizeDialogViewModel(
            App.GetService<Privilix.Core.Abstractions.IDiskResizeService>(),
            inventory, vm.Snapshot, offeredDisks, diskPath, jobs.BusyReason(vm.Id));

        var dialog = new DiskResizeDialog(model)
        {
            XamlRoot = XamlRoot,
        };
        await dialog.ShowAsync();

        // Skipped when the dialog closes without finishing, so nothing is reloaded in that case.
        if (model.IsFinished)
        {
            await inventory.RefreshAsync();
            await ViewModel.ReloadDetailsAsync();
        }
    }
}
