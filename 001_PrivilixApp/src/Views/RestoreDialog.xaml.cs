/*
 * Collects a restore source (a zip archive, a copied VM folder or a recent entry) and a
 * destination folder, writing each choice into the view model. The plan is recomputed when the
 * dialog opens and again when the primary button is pressed. The dialog stays open unless the view
 * model reports it can start. Pickers are parented to the main window handle.
 */
using System;
using Privilix.App.Helpers;
using Privilix.App.ViewModels;
using Microsoft.UI.Xaml.Controls;
using WinRT.Interop;

namespace Privilix.App.Views;

public sealed partial class RestoreDialog : ContentDialog
{
    public RestoreDialogViewModel ViewModel { get; }

    public RestoreDialog(RestoreDialogViewModel viewModel)
    {
        ViewModel = viewModel;
        InitializeComponent();
        Opened += async (_, _) => await ViewModel.ReplanAsync(true);
    }

    /// <summary>
    /// This is IntPtr.Zero when no main window exists yet, so the pickers are then opened without
    /// an owner.
    /// </summary>
    private static IntPtr Owner => App.Current.MainWindow is null ? IntPtr.Zero : WindowNative.GetWindowHandle(App.Current.MainWindow);

    private async void OnPrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        // The deferral holds the dialog open while the replan is awaited, so that Cancel is set
        // before the close decision is made.
        var deferral = args.GetDeferral();
        try
        {
            await ViewModel.ReplanAsync(true);
            args.Cancel = !ViewModel.CanStart;
        }
        finally
        {
            deferral.Complete();
        }
    }

    private void OnBrowseArchiveClick(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        var path = FolderPicker.PickFile(Owner, "Choose an Privilix archive", System.IO.Path.GetDirectoryName(ViewModel.SourcePath), "Privilix VM archive (*.zip)", "*.zip");
        if (!string.IsNullOrEmpty(path))
        {
            ViewModel.SourcePath = path;
        }
    }

    private void OnBrowseFolderClick(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        var path = FolderPicker.Pick(Owner, "Choose a VM folder copied by Privilix (contains privilix-vm.json)", ViewModel.SourcePath);
        if (!string.IsNullOrEmpty(path))
        {
            ViewModel.SourcePath = path;
        }
    }

    private void OnBrowseDestinationClick(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        // The trailing backslash is trimmed so GetDirectoryName returns the parent of the VM
        // folder. For example, "D:\VMs\Old\" becomes "D:\VMs".
        var path = FolderPicker.Pick(Owner, "Choose where to create the VM's folder", System.IO.Path.GetDirectoryName(ViewModel.Destination?.TrimEnd('\\') ?? string.Empty));
        if (!string.IsNullOrEmpty(path))
        {
            // A blank or whitespace name falls back to a fixed folder name. For example, picking
            // D:\VMs with an empty name gives D:\VMs\Restored VM.
            ViewModel.Destination = System.IO.Path.Combine(path, ViewModel.NewName?.Trim() is { Length: > 0 } name ? name : "Restored VM");
        }
    }

    private void OnRecentClick(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        // Recent entries carry their path in Tag, and elements whose Tag is not a string are
        // ignored.
        if (sender is Microsoft.UI.Xaml.FrameworkElement element && element.Tag is string path)
        {
            ViewModel.SourcePath = path;
        }
    }
}
