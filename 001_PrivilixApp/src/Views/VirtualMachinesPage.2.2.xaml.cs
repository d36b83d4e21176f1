/*
 * Static helpers for the virtual machines page that turn a disk's checkpoint flag, sizes and
 * controller data into the indent, brushes, glyph, fill fraction and detail text a disk tile
 * shows. Checkpoint disks get an indent, a yellow icon and their own tile resource.
 */
using Privilix.App.Helpers;
using Privilix.Core.Exceptions;
using Privilix.Core.Models;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace Privilix.App.Views;

public sealed partial class VirtualMachinesPage : Page
{
    // ---------------------------------------------------------------
    // Disk template helpers
    // ---------------------------------------------------------------

    private static Thickness DiskIndent(bool isCheckpoint)
        => isCheckpoint ? new Thickness(28, 0, 0, 0) : new Thickness(0);

    private static Brush DiskTileBrush(bool isCheckpoint)
    {
        var resourceKey = isCheckpoint ? "CheckpointTileBrush" : "DiskTileBrush";
        // Falls back to an opaque grey brush when the resource is absent or not a Brush.
        return App.Current.Resources[resourceKey] is Brush b ? b : new SolidColorBrush(Windows.UI.Color.FromArgb(255, 90, 90, 90));
    }

    /// <summary>
    /// File size as a fraction of virtual size, e.g. 10 GB of 40 GB gives 0.25; a size of zero or
    /// less yields 0 instead of dividing by zero.
    /// </summary>
    private static double DiskFill(long sizeBytes, long fileSizeBytes)
        => sizeBytes <= 0 ? 0 : (double)fileSizeBytes / sizeBytes;

    private static string DiskGlyph(bool isCheckpoint)
        => isCheckpoint ? "\uE81C" : "\uEDA2";

    private static Brush DiskBrush(bool isCheckpoint)
        => isCheckpoint
            ? new SolidColorBrush(Windows.UI.Color.FromArgb(255, 255, 185, 0))   // yellow
            : new SolidColorBrush(Windows.UI.Color.FromArgb(255, 96, 205, 255)); // light blue

    private static string DiskDetail(VhdType vhdType, long sizeBytes, long fileSizeBytes, string? controllerType, int controllerLocation)
    {
        // Every type other than Differencing is labelled Static.
        var typeStr = vhdType == VhdType.Differencing ? "Differencing" : "Static";
        // A null controller type interpolates as empty text.
        return $"{typeStr} \u00b7 {Formatters.DiskSize(fileSizeBytes)} of {Formatters.DiskSize(sizeBytes)} \u00b7 {controllerType} {controllerLocation}";
    }
}
