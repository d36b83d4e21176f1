/*
 * Sets up an updates page that shows a brand image when one is on disk, a line with the installed
 * version, channel and server host, and chip text and brushes chosen by whether an update exists.
 */
using Privilix.App.Helpers;
using Privilix.App.Services;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using System.IO;
using System.Reflection;

namespace Privilix.App.Views;

public sealed partial class UpdatesPage : Page
{
    public PlatformService Platform { get; } = App.GetService<PlatformService>();

    public UpdatesPage()
    {
        InitializeComponent();
        // The image is set only if this file exists, so a missing asset leaves BrandMark's default
        // source.
        var brandPath = Path.Combine(AppContext.BaseDirectory, "Assets", "Privilix-256.png");
        if (File.Exists(brandPath))
            BrandMark.Source = new BitmapImage(new Uri(brandPath));
    }

    /// <summary>
    /// ToString(3) gives three version fields, e.g. 1.4.2, and any channel other than "beta" in any
    /// letter case is shown as "stable".
    /// </summary>
    public string InstalledLine =>
        $"VM GEM {Assembly.GetExecutingAssembly().GetName().Version?.ToString(3)} installed · {(string.Equals(Platform.License.Channel, "beta", StringComparison.OrdinalIgnoreCase) ? "beta" : "stable")} channel · updates from {Platform.ServerHost}";

    public static string ChipText(bool hasNew, string version)
        => hasNew ? "VM GEM " + version + " available" : "Up to date";

    public static Microsoft.UI.Xaml.Media.Brush ChipBackground(bool hasNew)
        => Formatters.KindSoftBrush(hasNew ? "b" : "g");

    public static Microsoft.UI.Xaml.Media.Brush ChipForeground(bool hasNew)
        => Formatters.KindBrush(hasNew ? "b" : "g");
}
