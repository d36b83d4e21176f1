/*
 * Holds a removable drive's root, volume and device metadata, derives display text from it, and
 * defines the result of a genuineness check.
 */
namespace Privilix.CopyEngine.Transfer;

/// <summary>A removable drive with identifying metadata.</summary>
public sealed record RemovableDrive(
    string Root,
    string Label,
    string FileSystem,
    long TotalBytes,
    long FreeBytes,
    string Vendor,
    string Product,
    string Bus,
    uint SerialNumber)
{
    /// <summary>
    /// Trailing backslashes are trimmed, so a root of "E:\" yields "E:".
    /// </summary>
    public string Letter => Root.TrimEnd('\\');

    public string DisplayName => $"{(string.IsNullOrWhiteSpace(Label) ? "USB drive" : Label)} ({Letter})";

    public string DeviceName
    {
        get
        {
            // Blank vendor or product parts are dropped before joining, so Vendor "" and Product
            // "Flash" gives "Flash" with no stray space.
            var name = string.Join(' ', new[] { Vendor, Product }.Where(s => !string.IsNullOrWhiteSpace(s))).Trim();
            // With both blank, the bus name stands in, giving for example "USB storage".
            return string.IsNullOrWhiteSpace(name) ? Bus + " storage" : name;
        }
    }

    /// <summary>
    /// Either file system name matches, ignoring case.
    /// </summary>
    public bool IsFat32 =>
        string.Equals(FileSystem, "FAT32", StringComparison.OrdinalIgnoreCase) ||
        string.Equals(FileSystem, "FAT", StringComparison.OrdinalIgnoreCase);
}

/// <summary>Outcome of checking whether a drive is genuine.</summary>
public sealed record AuthenticityResult(AuthenticityVerdict Verdict, string Message, long TestedBytes);
