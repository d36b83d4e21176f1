namespace Privilix.Core.Usb;

/// <summary>Resolution of a preset to a concrete layout, plus provider-agnostic checks.</summary>
public static class UsbPresets
{
    /// <summary>The file system and scheme a preset produces.</summary>
    public static (UsbFileSystem FileSystem, PartitionScheme Scheme) Resolve(UsbPreset preset) => preset switch
    {
        UsbPreset.WindowsOnly => (UsbFileSystem.Ntfs, PartitionScheme.Gpt),
        UsbPreset.BootAndDevices => (UsbFileSystem.Fat32, PartitionScheme.Mbr),
        _ => (UsbFileSystem.ExFat, PartitionScheme.Mbr),
    };

    /// <summary>Short display name of a file system.</summary>
    public static string Name(UsbFileSystem fs) => fs switch
    {
        UsbFileSystem.Ntfs => "NTFS",
        UsbFileSystem.Fat32 => "FAT32",
        _ => "exFAT",
    };

    /// <summary>The default allocation unit for a file system and volume size.</summary>
    public static int DefaultClusterBytes(UsbFileSystem fs, long volumeBytes) => fs switch
    {
        UsbFileSystem.Ntfs => volumeBytes <= 16L << 40 ? 4096 : 8192,
        UsbFileSystem.Fat32 => volumeBytes <= 64L << 20 ? 512
            : volumeBytes <= 128L << 20 ? 1024
            : volumeBytes <= 256L << 20 ? 2048
            : volumeBytes <= 8L << 30 ? 4096
            : volumeBytes <= 16L << 30 ? 8192
            : volumeBytes <= 32L << 30 ? 16384 : 32768,
        _ => volumeBytes <= 256L << 20 ? 4096
            : volumeBytes <= 32L << 30 ? 32768 : 131072,
    };

    /// <summary>Validates a partition label; null when acceptable.</summary>
    public static string? ValidateLabel(UsbFileSystem fs, string? label)
    {
        // A null or all-blank label is accepted, leaving the volume unlabeled.
        string value = (label ?? string.Empty).Trim();
        if (value.Length == 0)
            return null;

        // The limit is counted in trimmed UTF-16 chars: 32 for NTFS, 11 for FAT32 and exFAT.
        int limit = fs == UsbFileSystem.Ntfs ? 32 : 11;
        if (value.Length > limit)
            return $"{Name(fs)} labels have at most {limit} characters.";

        // FAT32 and exFAT also reject + , ; = [ ] on top of the NTFS set.
        string bad = fs == UsbFileSystem.Ntfs ? "\\/:*?\"<>|" : "\\/:*?\"<>|+,;=[]";
        // Control characters below 0x20 are rejected too, though the message does not list them.
        if (value.Any(c => bad.Contains(c) || c < 0x20))
            return "The label cannot contain " + bad + ".";

        return null;
    }
}
