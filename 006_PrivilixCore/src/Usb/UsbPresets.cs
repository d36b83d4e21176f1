using Privilix.Core.Packaging;

namespace Privilix.Core.Usb;

/// <summary>
/// The presets are the decisions worth defending and the rest of the screen is reference:
/// FAT32 is what boots everything, NTFS is what Windows will write to.
/// </summary>
public static class UsbPresets
{
    /// <summary>
    /// Every preset not listed here falls to exFAT with MBR, Custom included. Effective keeps
    /// Custom from ever reaching this.
    /// </summary>
    public static (UsbFileSystem Fs, PartitionScheme Scheme) Resolve(UsbPreset preset) => preset switch
    {
        UsbPreset.WindowsOnly    => (UsbFileSystem.Ntfs, PartitionScheme.Gpt),
        UsbPreset.BootAndDevices => (UsbFileSystem.Fat32, PartitionScheme.Mbr),
        _                        => (UsbFileSystem.ExFat, PartitionScheme.Mbr),
    };

    public static string Name(UsbFileSystem fs) => fs switch
    {
        UsbFileSystem.Ntfs => "NTFS",
        UsbFileSystem.Fat32 => "FAT32",
        _ => "exFAT",
    };

    /// <summary>
    /// What Windows' own formatter picks for a volume of this size.
    /// </summary>
    public static int DefaultClusterBytes(UsbFileSystem fs, long volumeBytes)
    {
        // Thresholds are on volume size. For example, 32 GiB of FAT32 gets 16 KiB clusters, and 64
        // GiB of exFAT gets 128 KiB.
        return fs switch
        {
            UsbFileSystem.Ntfs => volumeBytes <= 16L << 40 ? 4096 : 8192,
            UsbFileSystem.Fat32 => volumeBytes switch
            {
                <= 64L << 20 => 512,
                <= 128L << 20 => 1024,
                <= 256L << 20 => 2048,
                <= 8L << 30 => 4096,
                <= 16L << 30 => 8192,
                <= 32L << 30 => 16 * 1024,
                _ => 32 * 1024,
            },
            _ => volumeBytes switch
            {
                <= 256L << 20 => 4096,
                <= 32L << 30 => 32 * 1024,
                _ => 128 * 1024,
            },
        };
    }

    /// <summary>
    /// What the file system will accept as a name. The label is the one thing formatting
    /// cannot take back, so the field says why not rather than failing at the end.
    /// </summary>
    public static string? ValidateLabel(UsbFileSystem fs, string? label)
    {
        var value = (label ?? string.Empty).Trim();
        if (value.Length == 0) return null; // no label is allowed
        // The limit counts UTF-16 characters. exFAT shares FAT32's 11.
        var max = fs == UsbFileSystem.Ntfs ? 32 : 11;
        if (value.Length > max) return $"{Name(fs)} labels have at most {max} characters.";
        var bad = fs == UsbFileSystem.Ntfs ? "\\/:*?\"<>|" : "\\/:*?\"<>|+,;=[]";
        // Control characters are refused too, though the message lists only the printable ones.
        return value.Any(c => bad.Contains(c) || c < 0x20)
            ? "The label cannot contain " + bad + "."
            : null;
    }

    /// <summary>The file system and partition layout a request will actually get.</summary>
    public static (UsbFileSystem Fs, PartitionScheme Scheme) Effective(FormatRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        return request.Preset == UsbPreset.Custom
            ? (request.FileSystem, request.Scheme)
            : Resolve(request.Preset);
    }

    /// <summary>
    /// What a drive of this size needs from itself, which is not what the preset says.
    ///
    /// FAT32 holds at most 268,435,445 clusters and only 64 KiB ones, and MBR tops out at
    /// 2 TB with 512-byte sectors. Getting any of these wrong is how a format "succeeds" and
    /// leaves a volume Windows will not mount.
    /// </summary>
    public static string? ValidatePlan(UsbFileSystem fs, PartitionScheme scheme, int clusterBytes,
        long diskBytes, int sectorBytes = 512)
    {
        // An unknown size skips every check, so no advice is given rather than wrong advice.
        if (diskBytes <= 0) return null;
        if (scheme == PartitionScheme.Mbr && diskBytes > UsbPartitioning.MbrLimitBytes(sectorBytes))
            return $"MBR ends at {UsbPartitioning.MbrLimitBytes(sectorBytes) / 1e12:0.#} TB and this drive is larger. Choose GPT.";
        // Zero means "use the default". x & (x - 1) is zero only for powers of two.
        if (clusterBytes != 0 && (clusterBytes < sectorBytes || (clusterBytes & (clusterBytes - 1)) != 0))
            return $"The cluster size must be a power of two of at least {sectorBytes} bytes.";

        // What will go under the partition: the reserved megabyte at the front and the copies
        // GPT keeps at the back are not part of it.
        var underPartition = diskBytes - (1L << 20) - (scheme == PartitionScheme.Gpt ? 1L << 20 : 0);
        var cluster = clusterBytes > 0 ? clusterBytes : DefaultClusterBytes(fs, underPartition);

        if (fs == UsbFileSystem.Ntfs)
        {
            // NTFS numbers clusters in 32 bits.
            if (underPartition / cluster >= uint.MaxValue)
                return "NTFS cannot address this drive with that cluster size. Choose a larger one.";
            return null;
        }
        if (fs == UsbFileSystem.Fat32)
        {
            if (cluster > 65536) return "FAT32 clusters are at most 64 KiB. Choose 64 KiB or less, or exFAT for 128 KiB.";
            if (underPartition < 33L << 20)
                return "FAT32 needs at least 33 MB. Choose exFAT for this drive.";
            // This is only checked at 512-byte sectors. Larger sectors skip it.
            if (sectorBytes == 512 && underPartition > 2L << 40)
                return "FAT32 ends at 2 TB on this drive. Choose exFAT.";
            // Each cluster also costs 8 bytes, 4 in each of the two FATs. With 16 KiB clusters, 32
            // GiB gives about 2.1 million. Fewer than 65,525 would make it FAT16.
            var estimated = underPartition / (cluster + 8);
            if (estimated < 65525) return $"{cluster / 1024.0:0.#} KiB clusters leave too few clusters for FAT32 on this drive. Choose a smaller cluster size.";
            if (estimated > 268_435_445L) return $"{cluster / 1024.0:0.#} KiB clusters are too small for FAT32 on this drive. Choose a larger cluster size.";
            return null;
        }
        // This is reached only by exFAT.
        if (underPartition < 1L << 20) return "The drive is too small to format.";
        return null;
    }
}
