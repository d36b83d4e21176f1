/*
 * Opens the page's dialogs for cloning, deleting, moving, renaming, restoring, USB-copying and
 * clock-syncing virtual machines. Each handler builds a dialog view model, usually around the
 * selected VM's snapshot and the shared job service, and shows it on this page's XamlRoot. For
 * clone, delete, move, restore and USB copy, the plan is handed to the job service and the app
 * navigates to the jobs page, but only if the dialog closes with the primary button and its plan
 * reports it can run. Rename and clock sync do their work inside the dialog, and afterwards the
 * inventory is refreshed.
 */
using Privilix.App.ViewModels;
using Privilix.Core.Abstractions;
using Windows.Storage.Pickers;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Window = Microsoft.UI.Xaml.Window;

namespace Privilix.App.Views;

public sealed partial class VirtualMachinesPage : Page
{
    private async void OnClone(object sender, RoutedEventArgs e)
    {
        // The feature check runs before the selection check, so a blocked feature returns early
        // even when no VM is selected.
        if (!await App.GetService<Privilix.App.Services.PlatformService>().EnsureFeatureAsync("clone", XamlRoot)) return;
        var vm = ViewModel.Selected;
        if (vm is null) return;
        var jobs = App.GetService<Services.JobService>();
        var dialog = new CloneDialog(new CloneDialogViewModel(
            jobs, vm.Snapshot, ViewModel.AllNames)) { XamlRoot = XamlRoot };

        var result = await dialog.ShowAsync();
        // A dialog that is cancelled, or a plan whose CanRun is false, starts no job and leaves
        // navigation unchanged.
        if (result == ContentDialogResult.Primary && dialog.ViewModel.Plan is { CanRun: true } plan)
        {
            jobs.StartClone(plan);
            App.GetService<Services.NavigationService>().NavigateTo("jobs");
        }
    }

    private async void OnDelete(object sender, RoutedEventArgs e)
    {
        if (!await App.GetService<Privilix.App.Services.PlatformService>().EnsureFeatureAsync("delete", XamlRoot)) return;
        var vm = ViewModel.Selected;
        if (vm is null) return;
        var jobs = App.GetService<Services.JobService>();
        var dialog = new DeleteDialog(new DeleteDialogViewModel(jobs, vm.Snapshot)) { XamlRoot = XamlRoot };

        var result = await dialog.ShowAsync();
        // Delete also needs IsConfirmed on the dialog view model, so pressing the primary button
        // alone is not enough.
        if (result == ContentDialogResult.Primary
            && dialog.ViewModel is { IsConfirmed: true, Plan: { CanRun: true } plan })
        {
            jobs.StartDelete(plan);
            App.GetService<Services.NavigationService>().NavigateTo("jobs");
        }
    }

    private async void OnMove(object sender, RoutedEventArgs e)
    {
        var vm = ViewModel.Selected;
        if (vm is null) return;
        var jobs = App.GetService<Services.JobService>();
        // Move and rename skip the feature check. They pass the job service's BusyReason for this
        // VM so the dialog knows about work already running on it.
        var dialog = new MoveDialog(new MoveDialogViewModel(jobs, vm.Snapshot, jobs.BusyReason(vm.Id))) { XamlRoot = XamlRoot };

        var result = await dialog.ShowAsync();
        if (result == ContentDialogResult.Primary && dialog.ViewModel.Plan is { CanRun: true } plan)
        {
            jobs.StartMove(plan);
            App.GetService<Services.NavigationService>().NavigateTo("jobs");
        }
    }

    private async void OnRename(object sender, RoutedEventArgs e)
    {
        var vm = ViewModel.Selected;
        if (vm is null) return;
        var jobs = App.GetService<Services.JobService>();
        var renames = App.GetService<Privilix.Core.Abstractions.IRenameService>();
        var dialogVm = new RenameDialogViewModel(renames, vm.Snapshot, jobs.BusyReason(vm.Id));
        var dialog = new RenameDialog(dialogVm) { XamlRoot = XamlRoot };

        // The button result is ignored because the rename is done by the dialog view model.
        // Success is known only from Result being set.
        await dialog.ShowAsync();
        if (dialogVm.Result is { } result)
        {
            var diskCount = result.Moved.Count(m => m.Kind == Privilix.Core.Renaming.RenameItemKind.VirtualDisk);
            // diskCount counts a subset of Moved, so the long form is chosen whenever Moved is
            // non-empty. For example, a folder plus two disks gives "with its folder and 2 disk
            // file(s)", and a folder alone gives "0 disk file(s)".
            var summary = diskCount > 0 || result.Moved.Count > 0
                ? $"Renamed {result.OldName} to {result.NewName} with its folder and {diskCount} disk file(s)"
                : $"Renamed {result.OldName} to {result.NewName}";
            var inventory = App.GetService<Privilix.App.Services.VmInventoryService>();
            inventory.AddActivity("\uE8AC", summary, Privilix.App.Services.ActivityKind.Success);
            // The refresh runs after the activity entry so the list shows the new name.
            await inventory.RefreshAsync();
        }
    }

    private async void OnRestore(object sender, RoutedEventArgs e)
    {
        if (!await App.GetService<Privilix.App.Services.PlatformService>().EnsureFeatureAsync("restore", XamlRoot)) return;
        var jobs = App.GetService<Services.JobService>();

        // Default destination: VMs folder of the host.
        var defaultVmFolder = ViewModel.Selected?.Snapshot.ConfigurationLocation
                                ?? ViewModel.Filtered.FirstOrDefault()?.Snapshot.ConfigurationLocation;
        // The destination is the parent of a VM's configuration folder: the selected VM first,
        // then the first filtered VM, then the Hyper-V folder under ProgramData. TrimEnd stops a
        // trailing backslash from making GetDirectoryName return the same folder, so "D:\VMs\Web\"
        // gives "D:\VMs". When it returns null, as for a root, the location itself is used.
        var destination = !string.IsNullOrWhiteSpace(defaultVmFolder)
            ? System.IO.Path.GetDirectoryName(defaultVmFolder.TrimEnd('\\')) ?? defaultVmFolder
            : System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "Microsoft", "Windows", "Hyper-V");

        var dialog = new RestoreDialog(new RestoreDialogViewModel(jobs, ViewModel.AllNames, destination, null)) { XamlRoot = XamlRoot };

        if (await dialog.ShowAsync() == ContentDialogResult.Primary
            && dialog.ViewModel.Plan is { CanRun: true } plan)
        {
            jobs.StartRestore(plan);
            App.GetService<Services.NavigationService>().NavigateTo("jobs");
        }
    }

    private async void OnTransferUsb(object sender, RoutedEventArgs e)
    {
        if (!await App.GetService<Privilix.App.Services.PlatformService>().EnsureFeatureAsync("usb", XamlRoot)) return;
        var vm = ViewModel.Selected;
        if (vm is null) return;
        var jobs = App.GetService<Services.JobService>();
        var dialog = new UsbCopyDialog(new UsbCopyDialogViewModel(jobs, vm.Snapshot)) { XamlRoot = XamlRoot };

        if (await dialog.ShowAsync() == ContentDialogResult.Primary
            && dialog.ViewModel.Plan is { CanRun: true } plan)
        {
            jobs.StartUsbCopy(plan);
            App.GetService<Services.NavigationService>().NavigateTo("jobs");
        }
    }

    private async Task OnClockSync(Guid? chosen)
    {
        var vms = App.GetService<Privilix.App.Services.VmInventoryService>();
        var dialog = new ClockSyncDialog(new ClockSyncDialogViewModel(
            vms, vms.Items.ToList(), chosen)) { XamlRoot = XamlRoot };
        await dialog.ShowAsync();
        // The inventory is refreshed only when the dialog reports it finished.
        if (dialog.ViewModel.IsFinished)
            await vms.RefreshAsync();
    }
}
