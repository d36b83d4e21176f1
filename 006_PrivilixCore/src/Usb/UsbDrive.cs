using System.Globalization;

namespace Privilix.Core.Packaging;

/// <summary>
/// A removable drive. A disk with no usable volume has a disk root (see <see cref="DiskRoot"/>)
/// instead of a drive letter.
/// </summary>
public sealed record UsbDrive(
    string Root,
    string Label,
    string FileSystem,
    long TotalBytes,
    long FreeBytes,
    string DeviceName,
    string Bus,
    uint SerialNumber,
    int DiskNumber = -1)
{
    private const string DiskRootPrefix = @"\\.\PhysicalDrive";

    /// <summary>False for a bare disk that has no lettered volume.</summary>
    public bool HasVolume => !TryParseDiskRoot(Root, out _);

    /// <summary>"E:" for a lettered volume, the disk root otherwise.</summary>
    public string Letter => HasVolume ? Root.TrimEnd('\\') : Root;

    public string DisplayName => !HasVolume
        ? $"Disk {DiskNumber}"
        : string.IsNullOrWhiteSpace(Label) ? $"USB drive ({Letter})" : $"{Label} ({Letter})";

    public bool IsFat32 =>
        string.Equals(FileSystem, "FAT32", StringComparison.OrdinalIgnoreCase) || string.Equals(FileSystem, "FAT", StringComparison.OrdinalIgnoreCase);

    /// <summary>The root that stands for a whole disk with no volume.</summary>
    public static string DiskRoot(int diskNumber) => DiskRootPrefix + diskNumber.ToString(CultureInfo.InvariantCulture);

    public static bool TryParseDiskRoot(string? root, out int diskNumber)
    {
        diskNumber = -1;
        return root is not null
            && root.StartsWith(DiskRootPrefix, StringComparison.OrdinalIgnoreCase)
            && int.TryParse(root.AsSpan(DiskRootPrefix.Length), NumberStyles.None, CultureInfo.InvariantCulture, out diskNumber);
    }
}

/// <summary>The drives found, and the roots that did not answer in time.</summary>
public sealed record UsbDriveScan(IReadOnlyList<UsbDrive> Drives, IReadOnlyList<string> NotResponding)
{
    public static UsbDriveScan Of(IReadOnlyList<UsbDrive> drives) => new(drives, []);
}
