using System.IO;
using Privilix.App.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Privilix.App.Helpers;

namespace Privilix.App.Views;

/// <summary>
/// Archive a VM into a <c>.zip</c> of its files in a chosen folder. Shows the files to be archived,
/// the folder's free space and the estimated size, and the compact / verify / compression options;
/// Archive is disabled until the plan clears.
/// </summary>
public sealed partial class ArchiveDialog : ContentDialog
{
    public ArchiveDialog(ArchiveDialogViewModel viewModel)
    {
        ViewModel = viewModel;
        InitializeComponent();
        // Plan once the dialog is actually on screen (not just constructed).
        Opened += async (_, _) => await ViewModel.ReplanAsync(true);
    }

    public ArchiveDialogViewModel ViewModel { get; }

    /// <summary>The dialog title ("Archive &lt;name&gt;"), bound to the text block.</summary>
    public string TitleText => $"Archive {ViewModel.Vm.Name}";

    private async void OnPrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        // The handler is async void, so the deferral keeps the dialog open until the replan
        // finishes and Cancel is set; without it the dialog could close before CanStart is
        // checked.
        var deferral = args.GetDeferral();
        try
        {
            await ViewModel.ReplanAsync(true);   // re-check against the chosen folder
            args.Cancel = !ViewModel.CanStart;   // stay open until the plan clears
        }
        finally { deferral.Complete(); }
    }

    private void OnBrowseClick(object sender, RoutedEventArgs e)
    {
        nint hwnd = App.Current.MainWindow is { } window
            ? WinRT.Interop.WindowNative.GetWindowHandle(window)
            : nint.Zero;
        string current = ViewModel.Destination?.Trim() ?? string.Empty;
        string? folder = FolderPicker.Pick(
            hwnd, "Choose where to save the archive", Path.GetDirectoryName(current));
        // A cancelled pick leaves Destination unchanged. A picked folder keeps the current file
        // name, or uses the VM name plus .zip if none is set. For example, "D:\Old\vm1.zip" with
        // folder "E:\Backups" becomes "E:\Backups\vm1.zip".
        if (!string.IsNullOrEmpty(folder))
            ViewModel.Destination = Path.Combine(folder,
                string.IsNullOrEmpty(current) ? ViewModel.Vm.Name + ".zip" : Path.GetFileName(current));
    }
}
