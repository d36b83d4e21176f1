using Privilix.App.Controls;
using Privilix.App.ViewModels;
using Privilix.Core.Models;
using Privilix.Core.Utilities;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace Privilix.App.Views;

/// <summary>Storage — every attached disk, provisioned size vs the real bytes each one
/// takes on its volume (thin VHDX / deduplicated disks diverge), plus volume space.</summary>
public sealed partial class StoragePage : Page
{
    public StoragePage()
    {
        // Set before InitializeComponent because ViewModel is get-only and every x:Bind path on
        // the page reads it; Volumes and Disks bind OneTime, so they are read once.
        ViewModel = App.GetService<StorageViewModel>();
        InitializeComponent();
    }

    public StorageViewModel ViewModel { get; }

    public static string FreeLine(long total) => "free of " + ByteFormatter.Format(total, 1);

    // One icon for a plain disk and another, in violet, for a checkpoint
    // differencing disk — so the kind reads at a glance.
    public static string Glyph(bool checkpointDisk) => checkpointDisk ? "\uE81C" : "\uEDA2";

    public static Brush IconBrush(bool checkpointDisk)
        => Res(checkpointDisk ? "AgtVioletBrush" : "AgtInfoBrush");

    public static Brush TileBrush(bool checkpointDisk)
        => Res(checkpointDisk ? "AgtVioletSoftBrush" : "AgtInfoSoftBrush");

    /// <summary>
    /// Falls back to gray when the resource is not a Brush, so templates never get a null brush.
    /// </summary>
    private static Brush Res(string key)
        => Application.Current.Resources[key] as Brush ?? new SolidColorBrush(Colors.Gray);
}
