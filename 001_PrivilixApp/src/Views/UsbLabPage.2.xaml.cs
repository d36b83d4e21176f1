/*
 * Static helpers for the USB page format a device line, compute used space and pick filesystem
 * status brushes.
 */
using Privilix.App.Helpers;
using Privilix.App.ViewModels;
using Privilix.Core.Packaging;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace Privilix.App.Views;

public sealed partial class UsbLabPage : Page
{
    private static string DeviceLine(string name, string bus, long total)
        => $"{name}  ·  {bus}  ·  {Formatters.HumanBytes(total)}";

    /// <summary>
    /// Subtracts as long, then widens to double: free 3, total 10 gives 7.
    /// </summary>
    private static double Used(long free, long total) => total - free;
    /// <summary>
    /// First colour only when fat32 and hasVol are both true, matching FsBrush's test.
    /// </summary>
    private static Brush FsSoftBrush(bool fat32, bool hasVol)
        => Brush(fat32 && hasVol ? 0xFF2C5E3A : 0xFF5D2F2F);
    private static Brush FsBrush(bool fat32, bool hasVol)
        => Brush(fat32 && hasVol ? 0xFF4ADE80 : 0xFFD08B8B);
}
