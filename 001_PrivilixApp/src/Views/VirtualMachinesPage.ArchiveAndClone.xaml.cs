/*
 * The archive and clone buttons follow the same path: pass a platform feature check, take the
 * selected VM, and show a dialog built over its snapshot. If the dialog is confirmed with a
 * runnable plan, the plan goes to the shared JobService and the app navigates to the jobs view.
 */
using Privilix.App.Controls;
using Privilix.App.ViewModels;
using Privilix.App.Services;
using Privilix.Core.Models;
using Privilix.Core.Renaming;
using Privilix.HyperV;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using WinRT.Interop;

namespace Privilix.App.Views;

public sealed partial class VirtualMachinesPage : Page
{
    /// <summary>Archive the selected VM, then start the archive job and open the jobs view.</summary>
    private async void OnArchiveClick(object sender, RoutedEventArgs e)
    {
        // A failed feature check returns before the selection is read, so no dialog appears.
        if (!await App.GetService<PlatformService>().EnsureFeatureAsync("archive", XamlRoot)) return;
        var vm = ViewModel.Selected;
        if (vm is null) return;
        var jobs = App.GetService<JobService>();
        // The same JobService instance backs the dialog's view model and later starts the job.
        var dialog = new ArchiveDialog(new ArchiveDialogViewModel(jobs, vm.Snapshot)) { XamlRoot = XamlRoot };
        // The job starts only on the primary button with a non-null plan whose CanRun is true;
        // otherwise nothing happens.
        if (await dialog.ShowAsync() == ContentDialogResult.Primary
            && dialog.ViewModel.Plan is { CanRun: true } plan)
        {
            jobs.StartArchive(plan);
            App.GetService<NavigationService>().NavigateTo("jobs");
        }
    }

    /// <summary>Clone the selected VM, then start the clone job and open the jobs view.</summary>
    private async void OnCloneClick(object sender, RoutedEventArgs e)
    {
        if (!await App.GetService<PlatformService>().EnsureFeatureAsync("clone", XamlRoot)) return;
        var vm = ViewModel.Selected;
        if (vm is null) return;
        var jobs = App.GetService<JobService>();
        // Unlike archive, the clone view model also receives ViewModel.AllNames.
        var dialog = new CloneDialog(new CloneDialogViewModel(jobs, vm.Snapshot, ViewModel.AllNames)) { XamlRoot = XamlRoot };
        if (await dialog.ShowAsync() == ContentDialogResult.Primary
            && dialog.ViewModel.Plan is { CanRun: true } plan)
        {
            jobs.StartClone(plan);
            App.GetService<NavigationService>().NavigateTo("jobs");
        }
    }
}
