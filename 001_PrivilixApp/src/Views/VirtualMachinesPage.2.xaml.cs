using Privilix.Core.Models;
using Privilix.Core.Services;
using Privilix.App.Helpers;
using Privilix.App.ViewModels;
using Privilix.App.ViewModels.Dialogs;
using Microsoft.Extensions.Logging;
using Windows.Storage.Pickers;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using System.Collections.Specialized;

namespace Privilix.App.Views;

/// <summary>
/// Virtual-machines page: the list of local Hyper-V virtual machines with
/// state-aware hero action buttons and a per-row action menu.
/// </summary>
public sealed partial class VirtualMachinesPage : Page
{
    public VirtualMachinesPage()
    {
        InitializeComponent();

        // The page is cached, so Loaded can fire again on each return; every handler added here is
        // removed in Unloaded so none are added twice.
        Loaded += async (_, _) =>
        {
            // After every reload, re-apply the current search box text.
            ViewModel.Items.CollectionChanged += OnItemsChanged;
            StoragePicker.PickLocationRequested += OnPickLocationRequested;
            AttachLogViewer();
            // Started only after the handlers are attached, so the first reload already triggers
            // filtering.
            await ViewModel.StartAsync();
        };

        // Navigating away keeps the view model alive but stops its background polling.
        Unloaded += (_, _) =>
        {
            StoragePicker.PickLocationRequested -= OnPickLocationRequested;
            ViewModel.Items.CollectionChanged -= OnItemsChanged;
            DetachLogViewer();
            ViewModel.Stop();
        };

        ViewModel.History.PropertyChanged += (_, _) => UpdateHistoryPills();
        // Sets the pills for the current history state before any change arrives.
        UpdateHistoryPills();
    }

    private void UpdateHistoryPills()
    {
        ProcessPill.Visibility = ViewModel.History.HasData
            ? Visibility.Visible : Visibility.Collapsed;
        IoPill.Visibility = ViewModel.History.ShowDiskActivity
            ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>Hooks the miniboot log search tail into the log viewer.</summary>
    private void AttachLogViewer()
    {
        ViewModel.LogViewer.SearchExtension = ViewModel.MinibootLogSearchTail;
    }

    private void DetachLogViewer()
    {
        ViewModel.LogViewer.SearchExtension = null;
    }

    private void OnItemsChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Queued rather than run inline, so filtering runs after the change notification returns,
        // using the search text and state filter current at that moment.
        DispatcherQueue.TryEnqueue(() =>
            ViewModel.Filter(VmSearchBox.Text, VmStateFilter.SelectedItem as string));
    }

    private void OnRowDoubleTapped(object sender, Microsoft.UI.Xaml.Input.DoubleTappedRoutedEventArgs e)
    {
        if (e.OriginalSource is not DependencyObject origin)
        {
            return;
        }

        // Taps that land on an interactive control are handled by that control.
        var onButton = origin.FindVisualParent<ButtonBase>();
        var onAppBarButton = origin.FindVisualParent<AppBarButton>();
        var onPasswordBox = origin.FindVisualParent<PasswordBox>();
        if (onButton is null && onAppBarButton is null && onPasswordBox is null)
        {
            ViewModel.Details.Show();
        }
    }

    private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Keep VM rows' global selection in sync with the ListView's own;
        // only react to the outer list itself.
        if (!ReferenceEquals(sender, vmList))
        {
            return;
        }
        // Walks all items, not only the filtered ones, so rows hidden by the filter end up
        // deselected.
        foreach (var vm in ViewModel.Items)
        {
            vm.IsSelected = vmList.SelectedItems.Contains(vm);
        }
    }
}
