/*
 * Removes the selected torrent after a confirmation dialog, and accepts dropped .torrent files or
 * dropped text that OpenWithService.LooksLikeTorrent accepts, passing each to
 * AddThroughDialogAsync. Both are async void event handlers that work on the page's shared
 * ViewModel.
 */
using System;
using System.Linq;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Privilix.App.Services;
using Privilix.App.ViewModels;

namespace Privilix.App.Views;

public sealed partial class TorrentsPage : Page
{
    private async void Remove_Click(object sender, RoutedEventArgs e)
    {
        var t = ViewModel.Selected;
        // With nothing selected, no dialog is shown.
        if (t == null) return;
        var dlg = new ContentDialog
        {
            XamlRoot = XamlRoot,
            Title = "Remove torrent",
            Content = $"Remove \"{t.Name}\" from the library?\n\nKeep files: the downloaded files stay in {t.Session.Storage.Root}.\nDelete files: they are deleted too.",
            PrimaryButtonText = "Keep files",
            SecondaryButtonText = "Delete files",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Primary,
        };
        var r = await dlg.ShowAsync();
        // Cancel, or closing the dialog, matches neither branch, so nothing is removed.
        if (r == ContentDialogResult.Primary) await ViewModel.RemoveAsync(deleteFiles: false);
        else if (r == ContentDialogResult.Secondary) await ViewModel.RemoveAsync(deleteFiles: true);
    }

    private async void Drop_Drop(object sender, DragEventArgs e)
    {
        // The deferral holds the drop open while the awaits run, and the finally block completes
        // it even if adding throws.
        var deferral = e.GetDeferral();
        try
        {
            // Storage items are checked first, so when both formats are present the text is
            // ignored.
            if (e.DataView.Contains(StandardDataFormats.StorageItems))
            {
                // Dropped files are added one at a time, each waiting for its own dialog, and
                // files with other extensions are skipped.
                foreach (var item in await e.DataView.GetStorageItemsAsync())
                    if (item.Path.EndsWith(".torrent", StringComparison.OrdinalIgnoreCase))
                        await AddThroughDialogAsync(item.Path);
            }
            else if (e.DataView.Contains(StandardDataFormats.Text))
            {
                var text = await e.DataView.GetTextAsync();
                if (OpenWithService.LooksLikeTorrent(text)) await AddThroughDialogAsync(text);
            }
        }
        finally { deferral.Complete(); }
    }
}
