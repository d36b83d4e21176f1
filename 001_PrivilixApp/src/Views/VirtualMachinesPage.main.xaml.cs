using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Privilix.App.Services;

namespace Privilix.App.Views;

/// <summary>
/// The page's start and the joins its buttons need: the confirmation the power commands ask the
/// inventory for, the clock sync dialog and the disk resize dialog.
/// </summary>
public sealed partial class VirtualMachinesPage : Page
{
    public VirtualMachinesPage()
    {
        InitializeComponent();
        // Turn off and Reset ask the inventory for a confirmation, which only a page can show.
        App.GetService<VmInventoryService>().ConfirmAsync = ConfirmAsync;
    }

    private async Task<bool> ConfirmAsync(string title, string message, string confirmText)
    {
        if (XamlRoot is null) return false;
        var dialog = new ContentDialog
        {
            Title = title,
            Content = message,
            PrimaryButtonText = confirmText,
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Close,
            XamlRoot = XamlRoot,
        };
        return await dialog.ShowAsync() == ContentDialogResult.Primary;
    }

    private async void OnClockSyncClick(object sender, RoutedEventArgs e) => await OnClockSync(ViewModel.Selected?.Id);

    private async void OnResizeDiskClick(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement { Tag: string path } anchor)
            await ConfirmResizeAsync(path, anchor);
    }

    // The theme brushes the checkpoint and disk templates use.
    private static Brush AccentFillColorDefaultBrush => ThemeBrush(nameof(AccentFillColorDefaultBrush));
    private static Brush ControlFillColorDefaultBrush => ThemeBrush(nameof(ControlFillColorDefaultBrush));
    private static Brush TextFillColorSecondaryBrush => ThemeBrush(nameof(TextFillColorSecondaryBrush));

    private static Brush ThemeBrush(string key) => (Brush)Application.Current.Resources[key];
}
