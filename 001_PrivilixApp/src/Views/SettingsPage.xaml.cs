/*
 * Backs the settings page. It exposes the settings view model and the platform service for
 * binding, plus version and host lines and two static helpers used by bindings for trial
 * visibility and message colour. The click handlers confirm before deactivating, copy the offline
 * request to the clipboard, open the portal, and navigate to the about page.
 */
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Privilix.App.Helpers;
using Privilix.App.Services;
using Privilix.App.ViewModels;
using Privilix.Licensing;
using Windows.ApplicationModel.DataTransfer;

namespace Privilix.App.Views;

/// <summary>
/// The "settings" page: the licence (state, trial, activation and deactivation, offline request
/// and token), the update card with its channel, and the Telegram alerts panel.
/// </summary>
public sealed partial class SettingsPage : Page
{
    public SettingsPage()
    {
        // The view model is resolved before InitializeComponent, so bindings find it when the
        // markup loads.
        ViewModel = App.GetService<SettingsViewModel>();
        InitializeComponent();
    }

    public PlatformService Platform { get; } = App.GetService<PlatformService>();

    public SettingsViewModel ViewModel { get; }

    /// <summary>
    /// Appends " · demo" only when the platform runs in demo mode.
    /// </summary>
    public string VersionLine => $"VM GEM {Platform.AppVersion}" + (Platform.IsDemo ? " · demo" : string.Empty);

    public string HostLine => $"{Environment.MachineName} · {RuntimeInformation.OSDescription}";

    /// <summary>The trial is offered while no key holds the seat and no trial runs.</summary>
    public static Visibility VisibleIfTrialOffered(LicenseState state) =>
        Formatters.VisibleIf(!state.IsLicensed && !state.IsTrial);

    /// <summary>
    /// Error messages use the brush of kind "r" and all others the brush of the empty kind.
    /// </summary>
    public static Brush MessageBrush(bool error) => Formatters.KindBrush(error ? "r" : string.Empty);

    private async void OnDeactivateClick(object sender, RoutedEventArgs e)
    {
        // Close is the default button, so Enter cancels; the dialog needs the page's XamlRoot to
        // show.
        var dialog = new ContentDialog
        {
            XamlRoot = XamlRoot,
            Title = "Deactivate this host?",
            Content = "The seat is released and paid features lock on this PC until a key is entered again.",
            PrimaryButtonText = "Deactivate",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Close,
        };
        // Only the primary button runs the deactivate command; cancelling leaves the licence as it
        // is.
        if (await dialog.ShowAsync() == ContentDialogResult.Primary)
            await ViewModel.DeactivateCommand.ExecuteAsync(null);
    }

    private void OnCopyRequestClick(object sender, RoutedEventArgs e)
    {
        // Replaces the clipboard with the request text, which is empty until a request has been
        // exported.
        var package = new DataPackage();
        package.SetText(ViewModel.OfflineRequest);
        Clipboard.SetContent(package);
    }

    private void OnBuyClick(object sender, RoutedEventArgs e) => Platform.OpenPortal();

    private void OnAboutClick(object sender, RoutedEventArgs e) => App.GetService<NavigationService>().NavigateTo("about");
}
