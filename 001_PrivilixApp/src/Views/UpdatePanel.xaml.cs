using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Privilix.App.Services;

namespace Privilix.App.Views;

/// <summary>
/// The update card of the Settings and Updates pages: check now, the channel, the live download
/// and verification figures, install (or run the setup wizard) once the package is verified.
/// </summary>
public sealed partial class UpdatePanel : UserControl
{
    private const string Beta = "beta";

    public UpdatePanel()
    {
        InitializeComponent();
    }

    public PlatformService Platform { get; } = App.GetService<PlatformService>();

    /// <summary>0 for the stable channel, 1 for beta; the order of the channel box's items.</summary>
    public int ChannelIndex => string.Equals(Platform.License.Channel, Beta, StringComparison.OrdinalIgnoreCase) ? 1 : 0;

    private async void OnCheckClick(object sender, RoutedEventArgs e) => await Platform.Updates.CheckAsync(true);

    private async void OnInstallClick(object sender, RoutedEventArgs e) => await Platform.PromptInstallAsync(XamlRoot);

    private void OnSetupClick(object sender, RoutedEventArgs e) => Platform.OpenSetupAndExit();

    private void OnCancelClick(object sender, RoutedEventArgs e) => Platform.Updates.CancelDownload();

    /// <summary>A new channel is kept with the licence and checked at once.</summary>
    private async void OnChannelChanged(object sender, SelectionChangedEventArgs e)
    {
        var channel = ((ComboBox)sender).SelectedIndex == 1 ? Beta : "stable";
        if (string.Equals(channel, Platform.License.Channel, StringComparison.OrdinalIgnoreCase))
            return;
        Platform.License.SetChannel(channel);
        await Platform.Updates.CheckAsync(true);
    }
}
