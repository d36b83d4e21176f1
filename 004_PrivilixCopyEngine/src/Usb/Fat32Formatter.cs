using System.Buffers.Binary;
using System.Text;

namespace Privilix.CopyEngine.Usb;

/// <summary>
/// Lays down a FAT32 file system over a volume, with cluster sizes up to 64 KiB and either 512- or 4096-byte
/// sectors.
///
/// <para>Layout: a volume boot sector (32 reserved sectors), a FSInfo sector, a copy of both at reserved sectors
/// 6 and 7, two file allocation tables, then the data region. The tables are 32-bit and start with the FAT32
/// marker values (0x0FFFFFF8 media, 0x0FFFFFFF end of chain, 0x0FFFFFFF in entry 1).</para>
///
/// <para>Two refusals: cluster counts below 65525 are FAT16 to every driver regardless of the planted type
/// bytes, and above 268435445 the file system is out of range. The writer works through reads and writes aligned
/// to the <em>device</em> sector size.</para>
/// </summary>
public static class Fat32Formatter
{
    public const int ReservedSectors = 32;
    public const int NumberOfFats = 2;
    const uint EndOfChain = 0x0FFF_FFFF;

    /// <summary>
    /// A reason the volume cannot become FAT32 at this cluster size, or <c>null</c> if it can.
    /// </summary>
    public static string? Validate(long volumeBytes, int clusterBytes, int bytesPerSector = 512)
    {
        // (n & (n - 1)) is zero only for powers of two: 4096 & 4095 = 0, while 6144 & 6143 = 4096
        // is refused.
        if (clusterBytes < bytesPerSector || clusterBytes > 65536 || (clusterBytes & (clusterBytes - 1)) != 0)
            return "The cluster size must be a power of two between the sector size and 64 KiB.";
        if (volumeBytes < 33L * 1024 * 1024)
            return "FAT32 needs at least 33 MB.";
        // A 32-bit sector count at 512 bytes reaches 2^32 × 512 = 2 TiB. 4096-byte sectors are not
        // limited by this check.
        if (volumeBytes > 2L * 1024 * 1024 * 1024 * 1024 && bytesPerSector == 512)
            return "FAT32 with 512-byte sectors ends at 2 TB.";

        Layout layout = Plan(volumeBytes, clusterBytes, bytesPerSector);
        // The limits apply to the planned cluster count, after FAT size and alignment padding are
        // subtracted, not to the raw volume size.
        if (layout.ClusterCount < 65525)
            return $"Too few clusters for FAT32 at {clusterBytes / 1024} KiB clusters; choose a smaller cluster size.";
        if (layout.ClusterCount > 268435445)
            return $"Too many clusters at {clusterBytes / 1024} KiB; choose a larger cluster size.";
        return null;
    }

    /// <summary>
    /// Sector numbers are relative to the partition start. ReservedSectorCount includes any
    /// alignment padding added by Plan.
    /// </summary>
    public sealed record Layout(
        int BytesPerSector,
        int SectorsPerCluster,
        long TotalSectors,
        long FatSectors,
        long ClusterCount,
        long DataStartSector,
        int ReservedSectorCount = ReservedSectors)
    {
        public int ClusterBytes => BytesPerSector * SectorsPerCluster;
        public long FatBytes => FatSectors * BytesPerSector;
    }

    public static Layout Plan(long volumeBytes, int clusterBytes, int bytesPerSector = 512)
    {
        long total = volumeBytes / bytesPerSector;
        int spc = clusterBytes / bytesPerSector;
        const int reserved = ReservedSectors;

        // Two FATs of 32-bit entries: for C clusters, each FAT takes 4 * (C + 2) bytes.
        long data = total - reserved;
        // The first guess sizes the FAT as if all non-reserved sectors were data. Example: 8 GiB
        // with 512-byte sectors and 4 KiB clusters gives total 16777216, data 16777184 and
        // fatSectors ceil(2097150 × 4 / 512) = 16384.
        long fatSectors = (long)Math.Ceiling(((double)data / spc + 2) * 4 / bytesPerSector);
        long clusters;
        for (; ; )
        {
            // fatSectors only grows, until one FAT holds clusters + 2 entries. In the 8 GiB case:
            // clusters = (16777184 − 32768) / 8 = 2093052, and 2093054 × 4 ≤ 8388608, so the first
            // pass breaks.
            clusters = (data - NumberOfFats * fatSectors) / spc;
            if ((clusters + 2) * 4 <= fatSectors * bytesPerSector) break;
            fatSectors++;
        }

        // The data region must begin on a cluster boundary for the device that will mount it.
        int adjust = (int)((spc - ((reserved + NumberOfFats * fatSectors) % spc)) % spc);
        // The padding is added to the reserved area, so clusters is recomputed and can fall below
        // the loop's value.
        int reservedTotal = reserved + adjust;
        clusters = (total - reservedTotal - NumberOfFats * fatSectors) / spc;
        return new Layout(bytesPerSector, spc, total, fatSectors, clusters, reservedTotal + NumberOfFats * fatSectors, reservedTotal);
    }

    /// <summary>
    /// Writes boot sector, FSInfo, the backups at sectors 6 and 7, both file allocation tables, and an empty
    /// root directory. The caller has already positioned the partition.
    /// </summary>
    public static Layout Format(IBlockDevice device, long partitionOffset, long volumeBytes, int clusterBytes,
        string label, uint volumeId, Action<double, string>? progress = null, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(device);
        int bytesPerSector = SectorBytesFor(device.SectorSize);
        var reason = Validate(volumeBytes, clusterBytes, bytesPerSector);
        if (reason is not null) throw new ArgumentException(reason);
        Layout layout = Plan(volumeBytes, clusterBytes, bytesPerSector);

        int reserved = layout.ReservedSectorCount;
        // The BPB's hidden sector count is the partition's starting sector, measured in the
        // volume's sector size.
        uint hidden = (uint)(partitionOffset / bytesPerSector);
        string normalized = NormalizeLabel(label);

        // Volume boot sector (FAT32, hidden = partition LBA).
        byte[] bpb = new byte[bytesPerSector];
        bpb[0] = 0xEB; bpb[1] = 0x58; bpb[2] = 0x90;
        Encoding.ASCII.GetBytes("BELVIRA").CopyTo(bpb, 3);
        BinaryPrimitives.WriteUInt16LittleEndian(bpb.AsSpan(11), (ushort)bytesPerSector);
        bpb[13] = (byte)layout.SectorsPerCluster;
        BinaryPrimitives.WriteUInt16LittleEndian(bpb.AsSpan(14), (ushort)reserved);
        bpb[16] = NumberOfFats;
        BinaryPrimitives.WriteUInt16LittleEndian(bpb.AsSpan(17), 0);          // root entries, FAT32
        BinaryPrimitives.WriteUInt16LittleEndian(bpb.AsSpan(19), 0);          // total sectors, 16-bit (0) → 32-bit
        bpb[21] = 0xF8;
        BinaryPrimitives.WriteUInt16LittleEndian(bpb.AsSpan(22), 0);          // FAT length, 16-bit (0) → 32-bit
        BinaryPrimitives.WriteUInt16LittleEndian(bpb.AsSpan(24), 63);
        BinaryPrimitives.WriteUInt16LittleEndian(bpb.AsSpan(26), 255);
        BinaryPrimitives.WriteUInt32LittleEndian(bpb.AsSpan(28), hidden);
        BinaryPrimitives.WriteUInt32LittleEndian(bpb.AsSpan(32), (uint)layout.TotalSectors);
        BinaryPrimitives.WriteUInt32LittleEndian(bpb.AsSpan(36), (uint)layout.FatSectors);
        BinaryPrimitives.WriteUInt16LittleEndian(bpb.AsSpan(40), 0);          // mirror active, FAT 0 primary
        BinaryPrimitives.WriteUInt16LittleEndian(bpb.AsSpan(42), 0);          // version 0.0
        BinaryPrimitives.WriteUInt32LittleEndian(bpb.AsSpan(44), 2);          // root cluster
        BinaryPrimitives.WriteUInt16LittleEndian(bpb.AsSpan(48), 1);          // FSInfo sector
        BinaryPrimitives.WriteUInt16LittleEndian(bpb.AsSpan(50), 6);          // backup boot sector
        bpb[64] = 0x80;                                                       // drive number
        bpb[66] = 0x29;                                                       // extended boot signature
        BinaryPrimitives.WriteUInt32LittleEndian(bpb.AsSpan(67), volumeId);
        Encoding.ASCII.GetBytes(normalized).CopyTo(bpb, 71);
        Encoding.ASCII.GetBytes("FAT32   ").CopyTo(bpb, 82);
        bpb[90] = 0xF4; bpb[91] = 0xEB; bpb[92] = 0xFD;
        bpb[510] = 0x55; bpb[511] = 0xAA;

        byte[] fsInfo = new byte[bytesPerSector];
        // FSInfo is recognised by these lead and structure signatures and the trail signature at
        // 508.
        BinaryPrimitives.WriteUInt32LittleEndian(fsInfo.AsSpan(0), 0x41615252);
        BinaryPrimitives.WriteUInt32LittleEndian(fsInfo.AsSpan(484), 0x61417272);
        // The free count excludes the root directory's cluster. The next-free hint is 3 because
        // cluster 2 is the root.
        BinaryPrimitives.WriteUInt32LittleEndian(fsInfo.AsSpan(488), (uint)(layout.ClusterCount - 1));
        BinaryPrimitives.WriteUInt32LittleEndian(fsInfo.AsSpan(492), 3);
        BinaryPrimitives.WriteUInt32LittleEndian(fsInfo.AsSpan(508), 0xAA550000);

        // Boot region: sectors 0, 1, 6 and 7 are these two sectors plus their signatures at 510/511, and
        // sector 2 / 8 hold the extended boot signature. Everything else in the reserved area stays zero.
        var bootRegion = new byte[reserved * bytesPerSector];
        // FSInfo at sector 1 and the backups at 6 and 7 must match the values written at BPB
        // offsets 48 and 50.
        bpb.CopyTo(bootRegion, 0);
        fsInfo.CopyTo(bootRegion, bytesPerSector);
        bpb.CopyTo(bootRegion, 6 * bytesPerSector);
        fsInfo.CopyTo(bootRegion, 7 * bytesPerSector);
        for (int s = 2; s < reserved; s++)
            if (s is not 6 and not 7 && (s == 2 || s == 8))
            {
                bootRegion[s * bytesPerSector + 510] = 0x55;
                bootRegion[s * bytesPerSector + 511] = 0xAA;
            }
        WriteAligned(device, partitionOffset, bootRegion, ct);
        progress?.Invoke(0.05, "Boot sector and FSInfo written");

        // Both FATs: media entry, end-of-chain in entry 1, root directory terminated in entry 2.
        long fatBytes = layout.FatBytes;
        // The buffer is zero-filled, a multiple of 4096 and never empty. An 8 MiB FAT gives 4 MiB
        // + 4 KiB; a 1000-byte FAT gives 4096, and take trims the last write.
        var window = new byte[Math.Min(fatBytes, 4 << 20) / 4096 * 4096 + 4096];
        for (int f = 0; f < NumberOfFats; f++)
        {
            long fatStart = partitionOffset + (reserved + f * layout.FatSectors) * bytesPerSector;
            for (long off = 0; off < fatBytes; off += window.Length)
            {
                ct.ThrowIfCancellationRequested();
                int take = (int)Math.Min(window.Length, fatBytes - off);
                WriteAligned(device, fatStart + off, window.AsSpan(0, take), ct);
                // FAT writing spans progress 0.05 to 0.90 across both tables.
                progress?.Invoke(0.05 + 0.85 * ((f * fatBytes + off + take) / (2.0 * fatBytes)),
                    $"Writing FAT {f + 1} of {NumberOfFats}");
            }
            // The header goes down after the zero pass, which would otherwise erase it. Entry 2
            // set to end-of-chain makes the root one cluster long.
            byte[] head = new byte[bytesPerSector];
            BinaryPrimitives.WriteUInt32LittleEndian(head.AsSpan(0), 0x0FFF_FFF8);
            BinaryPrimitives.WriteUInt32LittleEndian(head.AsSpan(4), EndOfChain);
            BinaryPrimitives.WriteUInt32LittleEndian(head.AsSpan(8), EndOfChain);
            WriteAligned(device, fatStart, head, ct);
        }

        // Root directory: an empty cluster, or one holding the volume label (cluster 2 is the first data
        // cluster, so it starts where the data region starts).
        var rootCluster = new byte[layout.ClusterBytes];
        string trimmed = normalized.Trim();
        // The default "NO NAME" label gets no directory entry; only the BPB carries it.
        if (trimmed.Length > 0 && normalized != "NO NAME    ")
        {
            Encoding.ASCII.GetBytes(normalized).CopyTo(rootCluster, 0);
            rootCluster[11] = 0x08;                                 // volume label attribute
            var now = DateTime.Now;
            // FAT time packs hour into 5 bits, minute into 6 and seconds halved into 5, so odd
            // seconds round down.
            ushort time = (ushort)((now.Hour << 11) | (now.Minute << 5) | (now.Second / 2));
            // The year is stored as an offset from 1980 in 7 bits; earlier clock years clamp to 0.
            ushort date = (ushort)((Math.Max(1980, now.Year) - 1980) << 9 | now.Month << 5 | now.Day);
            BinaryPrimitives.WriteUInt16LittleEndian(rootCluster.AsSpan(22), time);
            BinaryPrimitives.WriteUInt16LittleEndian(rootCluster.AsSpan(24), date);
            BinaryPrimitives.WriteUInt16LittleEndian(rootCluster.AsSpan(16), date);
            BinaryPrimitives.WriteUInt16LittleEndian(rootCluster.AsSpan(18), date);
        }
        WriteAligned(device, partitionOffset + layout.DataStartSector * bytesPerSector, rootCluster, ct);
        // The flush comes after the root cluster, so every structure is written before progress
        // reports 1.
        device.Flush();
        progress?.Invoke(1, "FAT32 file system written");
        return layout;
    }

    /// <summary>Re-reads the structures just written and checks them; returns a reason if they are off.</summary>
    public static (bool Ok, string Detail) Verify(IBlockDevice device, long partitionOffset, Layout expected)
    {
        ArgumentNullException.ThrowIfNull(device);
        ArgumentNullException.ThrowIfNull(expected);
        // 4096 bytes cover one sector at either supported sector size, and bytes 510/511 and the
        // BPB fields lie within it.
        using var buffer = new AlignedBuffer(4096);
        device.Read(partitionOffset, buffer.GetSpan());
        var boot = buffer.GetSpan();
        if (boot[510] != 0x55 || boot[511] != 0xAA) return (false, "boot signature missing");
        if (Encoding.ASCII.GetString(boot.Slice(82, 8)) != "FAT32   ") return (false, "file system type is not FAT32");
        byte spc = boot[13];
        uint total = BinaryPrimitives.ReadUInt32LittleEndian(boot[32..]);
        uint fatSectors = BinaryPrimitives.ReadUInt32LittleEndian(boot[36..]);
        if (spc != expected.SectorsPerCluster || total != expected.TotalSectors || fatSectors != expected.FatSectors)
            return (false, $"geometry differs (spc {spc}, total {total}, fat {fatSectors})");

        device.Read(partitionOffset + 6L * expected.BytesPerSector, buffer.GetSpan());
        var backup = buffer.GetSpan();
        // The backup is judged by byte 510 and its sector size and reserved count; the geometry
        // check applies only to sector 0.
        if (backup[510] != 0x55) return (false, "backup boot sector missing");
        if (BinaryPrimitives.ReadUInt16LittleEndian(backup[11..]) != expected.BytesPerSector ||
            BinaryPrimitives.ReadUInt16LittleEndian(backup[14..]) != expected.ReservedSectorCount)
            return (false, "sector size or reserved area differs");

        device.Read(partitionOffset + (long)expected.ReservedSectorCount * expected.BytesPerSector, buffer.GetSpan());
        // A FAT is taken as present only if its first entry holds the 0x0FFFFFF8 media value.
        return BinaryPrimitives.ReadUInt32LittleEndian(buffer.GetSpan()) == 0x0FFF_FFF8
            ? (true, "FAT32 structures verified")
            : (false, "FAT header missing");
    }

    /// <summary>The usable bytes-per-sector for a device.</summary>
    public static int SectorBytesFor(int deviceSectorBytes)
        => deviceSectorBytes == 4096 ? 4096 : 512;

    public static string NormalizeLabel(string? label)
    {
        // Null or blank labels become the 11-character "NO NAME" default. Other characters outside
        // the allowed set, including non-ASCII letters, become '_'.
        string upper = (label ?? string.Empty).Trim().ToUpperInvariant();
        if (upper.Length == 0) return "NO NAME    ";
        var sb = new StringBuilder();
        foreach (char c in upper)
            sb.Append(((c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') ||
                       c is ' ' or '!' or '#' or '$' or '%' or '&' or '\'' or '(' or ')' or '-' or '@' or '_' or '`' or '{' or '}' or '~')
                ? c : '_');
        // The label field is exactly 11 bytes: "my usb" becomes "MY USB" plus five spaces, and
        // longer names are cut.
        return sb.ToString().PadRight(11)[..11];
    }

    /// <summary>Writes <paramref name="data"/> at a byte offset that need not be sector-aligned.</summary>
    static void WriteAligned(IBlockDevice device, long offset, ReadOnlySpan<byte> data, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        int sector = device.SectorSize;
        // When offset and length are whole device sectors, the data is written as is, with no
        // read.
        if (offset % sector == 0 && data.Length % sector == 0)
        {
            using var direct = new AlignedBuffer(data.Length);
            data.CopyTo(direct.GetSpan());
            device.Write(offset, direct.GetSpan());
            return;
        }
        // Otherwise the covering sectors are read, patched and written back. With 4096-byte
        // sectors, 512 bytes at offset 1000 read and rewrite bytes 0–4095.
        long start = offset / sector * sector;
        long end = (offset + data.Length + sector - 1) / sector * sector;
        using var span = new AlignedBuffer((int)(end - start));
        device.Read(start, span.GetSpan());
        data.CopyTo(span.GetSpan()[(int)(offset - start)..]);
        device.Write(start, span.GetSpan());
    }
}
