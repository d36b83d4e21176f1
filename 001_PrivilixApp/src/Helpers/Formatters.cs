/*
 * Static, stateless functions that turn model values into strings, Visibility values and brushes
 * for templates, so each one must accept any value of its parameter type. Non-positive byte
 * counts, default timestamps and unmatched enum or key values fall back to a dash or a neutral
 * label or brush. Every brush method picks a resource key and looks it up through Resource<T> in
 * the running application's resources, so each key must exist there.
 */
using Privilix.Core.Models;
using Privilix.Core.Utilities;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;

namespace Privilix.App.Helpers;

/// <summary>
/// Display-only value formatting and converter helpers for the x:Bind templates.
/// </summary>
public static class Formatters
{
    /// <summary>
    /// Zero and negative sizes show a dash instead of a formatted size, and BytesShort does the
    /// same with no decimal places.
    /// </summary>
    public static string Bytes(long bytes) => bytes > 0 ? ByteFormatter.Format(bytes) : "—";
    public static string BytesShort(long bytes) => bytes > 0 ? ByteFormatter.Format(bytes, decimals: 0) : "—";
    public static string Rate(double bytesPerSecond) => ByteFormatter.FormatRate(bytesPerSecond);
    /// <summary>
    /// The fraction is scaled to a percentage and rounded to a whole number with Math.Round's
    /// default midpoint-to-even rule, so 0.456 gives "46%" and 0.125 gives "12%".
    /// </summary>
    public static string Percent(double fraction) => $"{System.Math.Round(fraction * 100)}%";
    public static string PercentInt(int percent) => $"{percent}%";
    public static string Uptime(TimeSpan uptime) => ByteFormatter.FormatUptime(uptime);

    /// <summary>
    /// Shows "assigned / startup" only when an assigned amount exists and differs from the startup
    /// amount. With assigned 0, or assigned equal to startup, only the startup value shows, and
    /// that becomes a dash when it is not positive.
    /// </summary>
    public static string Memory(long assigned, long startup) =>
        assigned > 0 && assigned != startup
            ? ByteFormatter.Format(assigned, decimals: 0) + " / " + ByteFormatter.Format(startup, decimals: 0)
            : Bytes(startup);

    public static string Generation(VmGeneration generation) => generation switch
    {
        VmGeneration.Generation1 => "Gen 1",
        VmGeneration.Generation2 => "Gen 2",
        _ => "Gen ?"
    };

    public static string FileSystem(FileSystemKind kind) => kind switch
    {
        FileSystemKind.Ntfs => "NTFS",
        FileSystemKind.ReFs => "ReFS",
        FileSystemKind.Smb => "SMB",
        FileSystemKind.Fat => "FAT",
        FileSystemKind.ExFat => "exFAT",
        _ => "—"
    };

    public static string VolumeUsage(long used, long total) =>
        ByteFormatter.Format(used) + " of " + ByteFormatter.Format(total);

    /// <summary>
    /// Only a count of exactly one uses the singular form, so zero, negative and larger counts all
    /// take the plural.
    /// </summary>
    public static string Count(int count, string singular, string plural) =>
        count == 1 ? $"1 {singular}" : $"{count} {plural}";

    /// <summary>
    /// A disabled state gives a dash whatever the health. Otherwise Critical and Warning are named,
    /// and every other health reads as Normal.
    /// </summary>
    public static string Replication(ReplicationState state, ReplicationHealth health) =>
        state == ReplicationState.Disabled ? "—"
        : health == ReplicationHealth.Critical ? "Critical"
        : health == ReplicationHealth.Warning ? "Warning"
        : "Normal";

    public static Visibility VisibleIf(bool value) => value ? Visibility.Visible : Visibility.Collapsed;

    public static bool Not(bool value) => !value;

    /// <summary>
    /// Each one-letter kind code picks a resource key, and any other string, null included, falls
    /// to the muted key.
    /// </summary>
    public static Brush KindBrush(string kind) => Resource<Brush>(kind switch
    {
        "g" => "AgtSuccessBrush",
        "b" => "AgtInfoBrush",
        "a" => "AgtCautionBrush",
        "r" => "AgtCriticalBrush",
        _ => "AgtMutedBrush"
    });

    public static Brush KindSoftBrush(string kind) => Resource<Brush>(kind switch
    {
        "g" => "AgtSuccessSoftBrush",
        "b" => "AgtInfoSoftBrush",
        "a" => "AgtCautionSoftBrush",
        "r" => "AgtCriticalSoftBrush",
        _ => "AgtMutedSoftBrush"
    });

    public static Visibility VisibleIfNot(bool value) => value ? Visibility.Collapsed : Visibility.Visible;

    public static Visibility VisibleIfPositive(int value) => value > 0 ? Visibility.Visible : Visibility.Collapsed;

    public static Visibility VisibleIfNotEmpty(string value) =>
        string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;

    public static Visibility VisibleIfNull(object value) => value is null ? Visibility.Visible : Visibility.Collapsed;

    public static Visibility VisibleIfNotNull(object value) => value is null ? Visibility.Collapsed : Visibility.Visible;

    /// <summary>
    /// Arm order matters because the named states are matched before the IsTransitional guard. Any
    /// state that is neither named nor transitional gets the critical brush.
    /// </summary>
    public static Brush StateBrush(VmState state) => Resource<Brush>(
        state switch
        {
            VmState.Running => "AgtSuccessBrush",
            VmState.Paused => "AgtInfoBrush",
            VmState.Saved or VmState.FastSaved or VmState.FastPaused => "AgtCautionBrush",
            VmState.Off => "AgtMutedBrush",
            _ when state.IsTransitional() => "AgtVioletBrush",
            _ => "AgtCriticalBrush",
        });

    public static Brush StateSoftBrush(VmState state) => Resource<Brush>(
        state switch
        {
            VmState.Running => "AgtSuccessSoftBrush",
            VmState.Paused => "AgtInfoSoftBrush",
            VmState.Saved or VmState.FastSaved or VmState.FastPaused => "AgtCautionSoftBrush",
            VmState.Off => "AgtMutedSoftBrush",
            _ when state.IsTransitional() => "AgtVioletSoftBrush",
            _ => "AgtCriticalSoftBrush",
        });

    /// <summary>
    /// A fraction at or above 0.9 is critical and one from 0.7 up to 0.9 is caution, so 0.75 gives
    /// caution. Anything lower, including NaN because both comparisons fail, is info.
    /// </summary>
    public static Brush UsageBrush(double fraction) =>
        Resource<Brush>(fraction >= 0.9 ? "AgtCriticalBrush" : fraction >= 0.7 ? "AgtCautionBrush" : "AgtInfoBrush");

    public static Brush ModeBrush(HostMode mode) =>
        Resource<Brush>(mode == HostMode.Production ? "AgtSuccessSoftBrush" : mode == HostMode.Recovery ? "AgtCautionSoftBrush" : "AgtVioletSoftBrush");

    public static Brush ModeForeground(HostMode mode) =>
        Resource<Brush>(mode == HostMode.Production ? "AgtSuccessBrush" : mode == HostMode.Recovery ? "AgtCautionBrush" : "AgtVioletBrush");

    public static string StateText(VmState state) => state.ToDisplayString();

    public static string DiskType(VhdType type) => type switch
    {
        VhdType.Fixed => "Fixed",
        VhdType.Dynamic => "Dynamic",
        VhdType.Differencing => "Differencing",
        _ => "VHD"
    };

    /// <summary>Container extension — a differencing container is .avhd/.avhdx.</summary>
    public static string DiskFormat(VhdFormat format, VhdType type)
    {
        // Differencing disks take their name from the type: only VHD maps to AVHD, so VHDX, VHDS
        // or an unknown format all give AVHDX.
        if (type == VhdType.Differencing)
        {
            return format == VhdFormat.Vhd ? "AVHD" : "AVHDX";
        }

        return format switch
        {
            VhdFormat.Vhd => "VHD",
            VhdFormat.Vhdx => "VHDX",
            VhdFormat.Vhds => "VHDS",
            _ => "DISK"
        };
    }

    /// <summary>
    /// The default DateTimeOffset stands for no value and shows a dash, but Time below has no such
    /// check.
    /// </summary>
    public static string DateTime(DateTimeOffset value) =>
        value == default ? "—" : value.LocalDateTime.ToString("yyyy-MM-dd HH:mm");

    public static string Time(DateTimeOffset value) => value.LocalDateTime.ToString("HH:mm:ss");

    /// <summary>
    /// A missing key and a resource of another type both raise InvalidOperationException rather
    /// than returning null.
    /// </summary>
    private static T Resource<T>(string key) where T : class =>
        Application.Current.Resources[key] as T
        ?? throw new System.InvalidOperationException($"Resource '{key}' missing.");
}
