/*
 * Archive and clone follow the same path: a platform feature check, a guard on the selected
 * machine, then a modal dialog whose view model gets the job service and the machine's snapshot.
 * If the user confirms and the plan can run, the job is queued and the app navigates to the jobs
 * page.
 */
using Privilix.App.Services;
using Privilix.App.ViewModels;
using Privilix.Core.Models;
using CommunityToolkit.WinUI.Animations;
using Microsoft.UI.Composition;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using System;
using System.Numerics;

namespace Privilix.App.Views
{
    /// <summary>
    /// VirtualMachinesPage
    /// </summary>
    public sealed partial class VirtualMachinesPage : Page
    {
        /// <summary>
        /// Open the Archive flow as a modal: feature check → plan → queued as a tracked Job.
        /// </summary>
        private async void Archive_Click(object sender, RoutedEventArgs e)
        {
            // The selection is read only after this await, so it reflects whatever is selected
            // once the feature check finishes.
            if (!await App.GetService<PlatformService>().EnsureFeatureAsync("archive", XamlRoot)) return;
            var vm = ViewModel.Selected;
            if (vm is null) return;
            var jobs = App.GetService<JobService>();
            // WinUI requires a ContentDialog's XamlRoot to be set before ShowAsync so it appears
            // on this page's window.
            var dialog = new ArchiveDialog(new ArchiveDialogViewModel(jobs, vm.Snapshot))
            {
                XamlRoot = XamlRoot,
            };
            // Any other button, a null plan or CanRun false leaves nothing queued and stays here.
            if (await dialog.ShowAsync() == ContentDialogResult.Primary &&
                dialog.ViewModel.Plan is { CanRun: true } plan)
            {
                jobs.StartArchive(plan);
                App.GetService<NavigationService>().NavigateTo("jobs");
            }
        }

        /// <summary>
        /// Open the Clone flow as a modal: feature check → plan → queued as a tracked Job.
        /// </summary>
        private async void Clone_Click(object sender, RoutedEventArgs e)
        {
            if (!await App.GetService<PlatformService>().EnsureFeatureAsync("clone", XamlRoot)) return;
            var vm = ViewModel.Selected;
            if (vm is null) return;
            var jobs = App.GetService<JobService>();
            var dialog = new CloneDialog(new CloneDialogViewModel(jobs, vm.Snapshot))
            {
                XamlRoot = XamlRoot,
            };
            if (await dialog.ShowAsync() == ContentDialogResult.Primary &&
                dialog.ViewModel.Plan is { CanRun: true } plan)
            {
                // Queuing returns without awaiting the clone, so navigation happens immediately.
                jobs.StartClone(plan);
                App.GetService<NavigationService>().NavigateTo("jobs");
            }
        }
    }
}
