namespace Privilix.App.Views;

using Microsoft.UI.Xaml.Controls;

/// <summary>Torrents — the manager. Left: list. Right: THIS torrent's MISSION CONTROL (live rate,
/// peers, completion) with peers, files and trackers tabs.</summary>
public sealed partial class TorrentsPage : Page
{
    /// <summary>
    /// Static, so every page instance shares it; changing its Color changes it everywhere.
    /// </summary>
    private static readonly Microsoft.UI.Xaml.Media.SolidColorBrush Maroon = new(Windows.UI.Color.FromArgb(0xFF, 0x8A, 0x15, 0x38));
    /// <summary>
    /// Same hue as Maroon at alpha 0x14, about 8% opacity (20 of 255).
    /// </summary>
    private static readonly Microsoft.UI.Xaml.Media.SolidColorBrush MaroonSoft = new(Windows.UI.Color.FromArgb(0x14, 0x8A, 0x15, 0x38));
}
