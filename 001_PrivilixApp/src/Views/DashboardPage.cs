/*
 * Handles the dashboard button that asks the app to relaunch elevated, showing the returned
 * message in a dialog unless a restart is under way.
 */
using Privilix.App.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Privilix.App.Views;

public sealed partial class DashboardPage : Page
{
    private async void OnRestartElevatedClick(object sender, RoutedEventArgs e)
    {
        var res = await App.RestartElevatedAsync("dashboard");
        // Every outcome except Restarting shows the returned message.
        if (res.Outcome == ElevationOutcome.Restarting)
            return;

        // Setting XamlRoot to this page's root is required in WinUI 3 before ShowAsync can display
        // the dialog.
        var dlg = new ContentDialog
        {
            Title = "Still running without administrator rights",
            Content = res.Message,
            CloseButtonText = "OK",
            XamlRoot = XamlRoot,
        };
        await dlg.ShowAsync();
    }
}
