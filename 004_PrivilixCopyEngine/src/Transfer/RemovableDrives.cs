/*
 * Plain data records: one removable drive's root, label, file system, sizes and identity fields
 * with derived display strings, and an authenticity check's verdict, message and tested byte
 * count.
 */
namespace Privilix.CopyEngine.Transfer;

/// <summary>One mounted USB drive, named the way the manual reads: Label (F:).</summary>
public sealed record RemovableDrive(
    string Root,           // C:\
    string Label,
    string FileSystem,     // NTFS, FAT32, ...
    long TotalBytes,
    long FreeBytes,
    string Vendor,
    string Product,
    string Bus,
    uint SerialNumber,
    int DiskNumber = -1)
{
    /// <summary>
    /// Trailing backslashes are dropped, so a root of F:\ yields F:.
    /// </summary>
    public string Letter => Root.TrimEnd('\\');

    public string DisplayName => (string.IsNullOrWhiteSpace(Label) ? "USB drive" : Label) + " (" + Letter + ")";

    public string DeviceName
    {
        get
        {
            string name = string.Join(' ', new[] { Vendor, Product }.Where(s => !string.IsNullOrWhiteSpace(s))).Trim();
            // Vendor and product are joined with a space and blank parts are skipped. When both
            // are blank, the name falls back to the bus name plus "storage".
            return name is { Length: > 0 } ? name : Bus + " storage";
        }
    }

    public bool IsFat32 =>
        string.Equals(FileSystem, "FAT32", StringComparison.OrdinalIgnoreCase) ||
        string.Equals(FileSystem, "FAT", StringComparison.OrdinalIgnoreCase);
}

/// <summary>Outcome of checking one drive's authenticity.</summary>
public sealed record AuthenticityResult(
    AuthenticityVerdict Verdict,
    string Message,
    long TestedBytes);
