/*
 * Resolves its view model from the app's services, loads it when the page is shown, and forwards
 * refresh, snapshot, delete and export clicks to it. Static helpers turn a kind string or filled
 * flag into visibility and themed brushes. Export picks a .json or .html path, chooses the format
 * by extension, then reports the outcome in a dialog.
 */
using System;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using Privilix.App.ViewModels;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI;
using Windows.Storage.Pickers;
namespace Privilix.App.Views;

/// <summary>System Atlas page.</summary>
public sealed partial class SystemAtlasPage : Page
{
    public SystemAtlasPage()
    {
        // Assigned before InitializeComponent so the view model exists before the markup is built.
        ViewModel = App.GetService<SystemAtlasViewModel>();
        InitializeComponent();
        Loaded += async (_, _) => await ViewModel.EnsureLoadedAsync();
    }

    public SystemAtlasViewModel ViewModel { get; }

    /// <summary>
    /// Only kind "m" hides the dot; any other value, null included, shows it.
    /// </summary>
    public static Visibility DotVisible(string kind) => kind == "m" ? Visibility.Collapsed : Visibility.Visible;

    /// <summary>Themed fill for a blueprint slot.</summary>
    public static Brush SlotBrush(bool filled) => Res(filled ? "HudPanelBrush" : "HudBgBrush");

    public static Brush SlotBar(bool filled) => Res(filled ? "HudGreenBrush" : "HudTrackBrush");

    /// <summary>
    /// Gray is used when the key is missing or the resource isn't a Brush.
    /// </summary>
    private static Brush Res(string key) =>
        Application.Current.Resources[key] as Brush ?? new SolidColorBrush(Colors.Gray);

    private async void OnRefreshClick(object sender, RoutedEventArgs e) => await ViewModel.RefreshAsync();

    private async void OnSnapshotClick(object sender, RoutedEventArgs e) => await ViewModel.TakeSnapshotAsync();

    private void OnDeleteSnapshotClick(object sender, RoutedEventArgs e)
    {
        // The row arrives in the clicked element's Tag; other senders do nothing.
        if (sender is FrameworkElement fe && fe.Tag is AtlasSnapshotRow row)
        {
            ViewModel.DeleteSnapshot(row);
        }
    }

    private async void OnExportClick(object sender, RoutedEventArgs e)
    {
        var picker = new FileSavePicker();
        // A desktop WinUI picker needs its owner window handle before it can be shown.
        WinRT.Interop.InitializeWithWindow.Initialize(
            picker, WinRT.Interop.WindowNative.GetWindowHandle(App.Current.MainWindow!));
        picker.SuggestedFileName = "privilix-atlas";
        picker.FileTypeChoices.Add("JSON",
            [".json"]);
        picker.FileTypeChoices.Add("HTML report",
            [".html"]);
        var file = await picker.PickSaveFileAsync();
        if (file is null)
        {
            return;
        }

        // Case-insensitive, so ".HTML" also gives HTML; every other type exports JSON.
        var format = string.Equals(file.FileType, ".html", StringComparison.OrdinalIgnoreCase)
            ? AtlasExportFormat.Html
            : AtlasExportFormat.Json;
        var ok = await ViewModel.ExportAsync(file.Path, format);
        var dialog = new ContentDialog
        {
            Title = ok ? "Atlas exported" : "Export failed",
            Content = ok
                ? $"Saved to {file.Path}."
                : "The current map isn't available to export.",
            CloseButtonText = "OK",
            XamlRoot = XamlRoot
        };
        await dialog.ShowAsync();
    }
}
