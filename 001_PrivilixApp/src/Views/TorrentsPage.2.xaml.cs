/*
 * Resolves its TorrentsViewModel from the app's service container and forwards file-row clicks and
 * priority-button clicks to the view model's async commands. Each handler takes the FileRow from
 * the clicked item or from the button's Tag, and ignores anything else.
 */
using System;
using Privilix.App.Services;
using Privilix.App.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;

namespace Privilix.App.Views;

public sealed partial class TorrentsPage : Page
{
    public TorrentsPage()
    {
        // Assigned before InitializeComponent, so ViewModel already exists while the markup is
        // built.
        ViewModel = Startup.Services.GetRequiredService<TorrentsViewModel>();
        InitializeComponent();
        // With caching enabled, navigating back can reuse this page instance and its view model
        // instead of building new ones.
        NavigationCacheMode = NavigationCacheMode.Enabled;
    }

    public TorrentsViewModel ViewModel { get; }

    private async void Files_ItemClick(object sender, ItemClickEventArgs e)
    {
        var row = e.ClickedItem as FileRow;
        if (row is FileRow f)
        {
            await ViewModel.RenameCommand.ExecuteAsync(f);
        }
    }

    private async void PriorityUp_Click(object sender, RoutedEventArgs e)
    {
        var btn = sender as Button;
        // The row arrives in the button's Tag. A null sender or a non-FileRow tag leaves row null,
        // and no command runs.
        var row = btn?.Tag as FileRow;
        if (row is FileRow f)
        {
            await ViewModel.PriorityUpCommand.ExecuteAsync(f);
        }
    }

    private async void PriorityDown_Click(object sender, RoutedEventArgs e)
    {
        var btn = sender as Button;
        var row = btn?.Tag as FileRow;
        if (row is FileRow f)
        {
            await ViewModel.PriorityDownCommand.ExecuteAsync(f);
        }
    }

    private async void PrioritySkip_Click(object sender, RoutedEventArgs e)
    {
        var btn = sender as Button;
        var row = btn?.Tag as FileRow;
        if (row is FileRow f)
        {
            await ViewModel.SkipCommand.ExecuteAsync(f);
        }
    }
}
