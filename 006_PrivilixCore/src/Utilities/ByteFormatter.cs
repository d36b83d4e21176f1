/*
 * Turns byte counts, transfer rates and time spans into short display strings. FormatRate builds
 * on Format and appends "/s", and every method uses the invariant culture so output never depends
 * on the user's locale.
 */
using System.Globalization;

namespace Privilix.Core.Utilities;

/// <summary>Human-readable formatting of byte counts, rates, and durations.</summary>
public static class ByteFormatter
{
    private static readonly string[] Units = ["B", "KB", "MB", "GB", "TB", "PB"];

    /// <summary>Formats a byte count, e.g. 1_610_612_736 -> "1.5 GB".</summary>
    public static string Format(this long bytes, int decimals = 1)
    {
        if (bytes < 0)
            return "-" + Format(-bytes, decimals);

        double value = bytes;
        int unit = 0;
        // Divides by 1024 once the value reaches 1000, so four-digit figures never show: 1000
        // bytes becomes 0.977 and prints as "1.0 KB". Scaling stops at PB.
        while (value >= 1000 && unit < Units.Length - 1)
        {
            value /= 1024;
            unit++;
        }

        // Bytes are always whole
        if (unit == 0)
            return string.Format(CultureInfo.InvariantCulture, "{0} {1}", bytes, Units[unit]);

        return string.Format(
            CultureInfo.InvariantCulture,
            "{0} {1}",
            value.ToString($"F{decimals}", CultureInfo.InvariantCulture),
            Units[unit]);
    }

    /// <summary>Formats a transfer rate, e.g. 42_991_616 -> "41.00 MB/s".</summary>
    public static string FormatRate(double bytesPerSecond, int decimals = 2)
    {
        if (bytesPerSecond <= 0)
            return "0 B/s";

        // Drops fractional bytes, then formats with two decimals by default.
        return Format((long)bytesPerSecond, decimals) + "/s";
    }

    /// <summary>Formats a remaining-time estimate as HH:MM:SS or MM:SS.</summary>
    public static string FormatDuration(TimeSpan? duration)
    {
        if (duration == null)
            return "--:--:--";

        TimeSpan d = duration.Value;

        // Uses total hours rather than the hours component, so 26 h 5 min prints as "26:05:00"
        // instead of wrapping at a day.
        if (d.TotalHours >= 1)
            return string.Format(CultureInfo.InvariantCulture, "{0:00}:{1:00}:{2:00}", (int)d.TotalHours, d.Minutes, d.Seconds);

        return string.Format(CultureInfo.InvariantCulture, "{0:00}:{1:00}", d.Minutes, d.Seconds);
    }

    /// <summary>Formats uptime for display, e.g. "12d 03:41".</summary>
    public static string FormatUptime(TimeSpan uptime)
    {
        if (uptime <= TimeSpan.Zero)
            return "—";

        // From one day up, seconds are dropped: 1 d 2 h 3 min 4 s prints "1d 02:03".
        return uptime.TotalDays >= 1
            ? string.Format(CultureInfo.InvariantCulture, "{0}d {1:00}:{2:00}", (int)uptime.TotalDays, uptime.Hours, uptime.Minutes)
            : string.Format(CultureInfo.InvariantCulture, "{0:00}:{1:00}:{2:00}", uptime.Hours, uptime.Minutes, uptime.Seconds);
    }
}
