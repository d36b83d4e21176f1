/*
 * Event handlers on the virtual machines page that run delete, rename, USB copy and restore
 * through modal dialogs. Delete, USB copy and restore first pass a feature check on the platform
 * service. Each then shows a dialog whose view model builds a plan, and starts a job on the shared
 * job service and opens the jobs page only when the primary button was pressed and the plan can
 * run. Rename works inside its dialog and, once a result exists, logs an activity and refreshes
 * the inventory.
 */
using System;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Privilix.App.Services;
using Privilix.App.ViewModels;
using Privilix.Core.Abstractions;
using WinRT;

namespace Privilix.App.Views;

public sealed partial class VirtualMachinesPage : Page
{
    private async void OnDelete(object sender, RoutedEventArgs e)
    {
        // A failed feature check returns before the selection is read, so no dialog opens.
        if (!await App.GetService<PlatformService>().EnsureFeatureAsync("delete", XamlRoot))
        {
            return;
        }

        VmItemViewModel? vm = ViewModel.Selected;
        if (vm is null)
        {
            return;
        }

        var jobs = App.GetService<JobService>();
        // The same job service instance goes into the dialog view model and later starts the job.
        var dialog = new DeleteDialog(new DeleteDialogViewModel(jobs, vm.Snapshot))
        {
            XamlRoot = XamlRoot
        };

        if (await dialog.ShowAsync() != ContentDialogResult.Primary)
        {
            return;
        }

        DeleteDialogViewModel? dialogViewModel = dialog.ViewModel;
        // Closing with the primary button is not enough: the view model must also report
        // confirmation.
        if (dialogViewModel is null || !dialogViewModel.IsConfirmed)
        {
            return;
        }

        Privilix.Core.Deletion.DeletePlan? plan = dialogViewModel.Plan;
        if (plan is null || !plan.CanRun)
        {
            return;
        }

        // The job is started without awaiting, and navigation follows at once.
        jobs.StartDelete(plan);
        App.GetService<NavigationService>().NavigateTo("jobs");
    }

    private async void OnRenameTapped(object sender, TappedRoutedEventArgs e)
    {
        VmItemViewModel? vm = ViewModel.Selected;
        if (vm is null)
        {
            return;
        }

        JobService jobs = App.GetService<JobService>();
        // The current busy reason for this machine's id is read once, when the dialog opens.
        var dialogViewModel = new RenameDialogViewModel(
            App.GetService<IRenameService>(),
            vm.Snapshot,
            jobs.BusyReason(vm.Id));
        var dialog = new RenameDialog(dialogViewModel) { XamlRoot = XamlRoot };

        // The button result is not checked; only a non-null Result on the view model leads to
        // logging and refresh.
        await dialog.ShowAsync();

        Privilix.Core.Renaming.RenameResult? result = dialogViewModel.Result;
        if (result is not null)
        {
            VmInventoryService virtualMachines = App.GetService<VmInventoryService>();
            // Example: if Moved holds a folder entry and two disk files, movedFiles is 2 and the
            // longer message is used; if Moved is empty, the short message is used.
            int movedFiles = result.Moved.Count(m => m.Kind == Privilix.Core.Renaming.RenameItemKind.DiskFile);
            virtualMachines.AddActivity(
                "\uE8AC",
                movedFiles > 0 || result.Moved.Count > 0
                    ? $"Renamed {result.OldName} to {result.NewName} with its folder and {movedFiles} disk file(s)"
                    : $"Renamed {result.OldName} to {result.NewName}",
                ActivityKind.Success);
            await virtualMachines.RefreshAsync();
        }
    }

    private async void OnUsbCopy(object sender, RoutedEventArgs e)
    {
        if (!await App.GetService<PlatformService>().EnsureFeatureAsync("usb", XamlRoot))
        {
            return;
        }

        VmItemViewModel? vm = ViewModel.Selected;
        if (vm is null)
        {
            return;
        }

        var jobs = App.GetService<JobService>();
        var dialog = new UsbCopyDialog(new UsbCopyDialogViewModel(jobs, vm.Snapshot))
        {
            XamlRoot = XamlRoot
        };

        if (await dialog.ShowAsync() != ContentDialogResult.Primary)
        {
            return;
        }

        Privilix.Core.Packaging.UsbCopyPlan? plan = dialog.ViewModel.Plan;
        if (plan is not null && plan.CanRun)
        {
            jobs.StartUsbCopy(plan);
            App.GetService<NavigationService>().NavigateTo("jobs");
        }
    }

    private async void OnRestoreRequested(object sender, RoutedEventArgs e)
    {
        if (!await App.GetService<PlatformService>().EnsureFeatureAsync("restore", XamlRoot))
        {
            return;
        }

        JobService jobs = App.GetService<JobService>();
        // The selected machine's configuration location is preferred, then the first filtered
        // machine's.
        string? storageHint = ViewModel.Selected?.Snapshot.ConfigurationLocation
            ?? ViewModel.Filtered.FirstOrDefault()?.Snapshot.ConfigurationLocation;
        // Example: the hint "D:\VMs\Web\" is trimmed to "D:\VMs\Web", giving "D:\VMs". For a root
        // path GetDirectoryName returns null, so the hint itself is used.
        string defaultFolder = string.IsNullOrWhiteSpace(storageHint)
            ? System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "Microsoft", "Windows", "Hyper-V")
            : System.IO.Path.GetDirectoryName(storageHint.TrimEnd('\\')) ?? storageHint;
        var dialog = new RestoreDialog(new RestoreDialogViewModel(jobs, ViewModel.AllNames, defaultFolder))
        {
            XamlRoot = XamlRoot
        };

        if (await dialog.ShowAsync() != ContentDialogResult.Primary)
        {
            return;
        }

        Privilix.Core.Packaging.RestorePlan? plan = dialog.ViewModel.Plan;
        // A dialog closed with the primary button but holding no runnable plan starts nothing and
        // stays on this page.
        if (plan is not null && plan.CanRun)
        {
            jobs.StartRestore(plan);
            App.GetService<NavigationService>().NavigateTo("jobs");
        }
    }
}
