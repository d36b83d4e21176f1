/*
 * Formats checkpoint and virtual disk data for the page's item templates through static x:Bind
 * function bindings. Each helper takes raw model values and returns display text, a brush, a glyph
 * or a margin. Current checkpoints and non-checkpoint disks get the accent brushes. The disk size
 * bar's fill returns 0 for a non-positive size, so there is no division by zero, and caps at 100
 * when the file outgrows the size.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Privilix.App.Helpers;
using Privilix.App.Services;
using Privilix.App.ViewModels;
using Privilix.Core.Models;

namespace Privilix.App.Views;

public sealed partial class VirtualMachinesPage : Page
{
    // ------------------------------------------------------------
    // Presentation helpers used by the x:Bind function bindings of
    // the checkpoint and disk item templates.
    // ------------------------------------------------------------

    private static string CheckpointDetail(DateTimeOffset created, CheckpointType type)
    {
        // Named checkpoint types get fixed labels, and any other value falls back to its
        // lowercased enum name.
        string kind = type switch
        {
            CheckpointType.Standard => "standard",
            CheckpointType.Production => "production",
            CheckpointType.ProductionOnly => "production · standard fallback",
            _ => type.ToString().ToLowerInvariant(),
        };
        // The timestamp is minute-precision and shown in the value's own offset.
        return $"{created:yyyy-MM-dd HH:mm} · {kind}";
    }

    private static Microsoft.UI.Xaml.Media.Brush CheckpointTileBrush(bool isCurrent)
        => isCurrent ? AccentFillColorDefaultBrush : ControlFillColorDefaultBrush;

    private static string CheckpointGlyph(bool isCurrent) => isCurrent ? "" : "";

    private static Microsoft.UI.Xaml.Media.Brush CheckpointBrush(bool isCurrent)
        => isCurrent ? AccentFillColorDefaultBrush : TextFillColorSecondaryBrush;

    private static string DiskDetail(
        VhdType type, long sizeBytes, long fileSizeBytes, string controllerType, int controllerLocation)
    {
        // The flag tests run in order, so a type with both the Differencing and Dynamic bits reads
        // as differencing. Dynamic disks show used file size over maximum size.
        string info = type switch
        {
            _ when (type & VhdType.Differencing) != 0
                => $"differencing · {Formatters.Bytes(fileSizeBytes)}",
            _ when (type & VhdType.Fixed) != 0
                => $"fixed · {Formatters.Bytes(sizeBytes)}",
            _ when (type & VhdType.Dynamic) != 0
                => $"dynamic {Formatters.Bytes(fileSizeBytes)} / {Formatters.Bytes(sizeBytes)}",
            _ when type == VhdType.Undefined
                => $"undefined · {Formatters.Bytes(sizeBytes)}",
            _ => $"{type} · {Formatters.Bytes(sizeBytes)}",
        };
        // The controller prefix comes first, so disks on the same controller read as one group.
        return $"{controllerType} {controllerLocation} · {info}";
    }

    /// <summary>
    /// A checkpoint disk is shifted 26 units right to nest it under its parent disk.
    /// </summary>
    private static Thickness DiskIndent(bool isCheckpointDisk)
        => isCheckpointDisk ? new Thickness(26, 0, 0, 0) : new Thickness(0);

    /// <summary>Disk fullness for the size bar, clamped to 0–100.</summary>
    private static double DiskFill(long sizeBytes, long fileSizeBytes)
        => sizeBytes <= 0 ? 0 : Math.Clamp(fileSizeBytes * 100.0 / sizeBytes, 0, 100);

    private static Microsoft.UI.Xaml.Media.Brush DiskTileBrush(bool isCheckpointDisk)
        => isCheckpointDisk ? ControlFillColorDefaultBrush : AccentFillColorDefaultBrush;

    private static string DiskGlyph(bool isCheckpointDisk) => isCheckpointDisk ? "" : "";

    private static Microsoft.UI.Xaml.Media.Brush DiskBrush(bool isCheckpointDisk)
        => isCheckpointDisk ? TextFillColorSecondaryBrush : AccentFillColorDefaultBrush;

}
