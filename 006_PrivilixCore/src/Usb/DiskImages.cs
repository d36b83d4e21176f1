namespace Privilix.Core.Usb;

/// <summary>
/// What a file is, told by its first bytes.
///
/// The file is written like any other. The one structural trap there is, is the
/// Windows installation ISO, which carries a second, DVD-only file system and will not boot
/// from the stick it was put on; and a compressed file, which is not an image at all.
/// </summary>
public static class DiskImages
{
    /// <summary>Enough to see any partition table and the ISO signature.</summary>
    public const int HeadBytes = 64 * 1024;

    /// <summary>
    /// Wildcards for a file picker. Describe never looks at the extension; it goes by content only.
    /// </summary>
    public const string Patterns = "*.img;*.iso;*.bin;*.raw;*.dd";

    public static DiskImageInfo Describe(string path)
    {
        ArgumentNullException.ThrowIfNull(path);
        using var file = File.OpenRead(path);
        // A file shorter than 64 KiB is read whole, so every later check must cope with a short
        // head.
        var head = new byte[(int)Math.Min(HeadBytes, file.Length)];
        file.ReadExactly(head);
        return Describe(path, head, file.Length);
    }

    public static DiskImageInfo Describe(string path, ReadOnlySpan<byte> head, long length)
    {
        // An empty file would match no signature and fall through to "no partition table", so it
        // gets its own answer first.
        if (length <= 0)
            return new DiskImageInfo(path, length, DiskImageKind.Unknown, null, "an empty file", "The file is empty.", null);

        // Compression is what people reach for first when Windows says a file is too big.
        var compression = CompressionOf(head);
        // Archives are checked before partition tables so that compressed bytes that happen to
        // hold 0x55 0xAA at offset 510 are not taken for an MBR.
        if (compression is not null)
            return new DiskImageInfo(path, length, DiskImageKind.Compressed, null,
                $"a {compression} archive",
                $"This file is compressed ({compression}). Extract the .img or .iso inside it first (7-Zip opens every one of these), then choose that file.",
                null);

        var mbr = head.Length >= 512 && head[510] == 0x55 && head[511] == 0xAA;
        // The GPT header sits at LBA 1: byte 512 with 512-byte sectors, byte 4096 with 4 KiB ones.
        var gpt = Has(head, 512, "EFI PART") || Has(head, 4096, "EFI PART");
        // Sector 16 of 2048 bytes starts at 32768, and the identifier follows one type byte, hence
        // 32769.
        var iso = Has(head, 32769, "CD001");

        // GPT wins over MBR because a GPT disk also carries a protective MBR with the same 0x55
        // 0xAA signature.
        var scheme = gpt ? PartitionScheme.Gpt : (mbr ? PartitionScheme.Mbr : (PartitionScheme?)null);

        if (iso && scheme is null)
            return new DiskImageInfo(path, length, DiskImageKind.DvdOnlyIso, null, "an ISO made for DVDs",
                "This ISO is made for DVDs only (Windows installation ISOs are like this): written to a stick it would not boot. Linux ISOs and .img files work.",
                null);

        if (iso)
            return new DiskImageInfo(path, length, DiskImageKind.HybridIso, scheme, $"a bootable ISO ({scheme.ToString()!.ToUpperInvariant()})", null, null);

        if (scheme is not null)
            return new DiskImageInfo(path, length, DiskImageKind.RawDisk, scheme.Value, $"a disk image ({scheme.Value.ToString().ToUpperInvariant()})", null, null);

        // Nothing recognized. It may still be a good image (an unpartitioned one), but it is
        // no longer known to be one, and the warning says so.
        return new DiskImageInfo(path, length, DiskImageKind.Unknown, null, "an image without a partition table",
            null,
            "No partition table or ISO signature was found. It is written as is; Windows may not be able to read the drive afterwards.");
    }

    // Magic numbers are the stable API of these formats; linking a decompressor for a warning
    // would be out of proportion.
    private static string? CompressionOf(ReadOnlySpan<byte> h) =>
        h.StartsWith(new byte[] { 0xFD, 0x37, 0x7A, 0x58, 0x5A, 0x00 }) ? ".xz" :
        h.StartsWith(new byte[] { 0x1F, 0x8B }) ? ".gz" :
        h.StartsWith(new byte[] { 0x50, 0x4B, 0x03, 0x04 }) ? ".zip" :
        h.StartsWith(new byte[] { 0x37, 0x7A, 0xBC, 0xAF, 0x27, 0x1C }) ? ".7z" :
        h.StartsWith(new byte[] { 0x28, 0xB5, 0x2F, 0xFD }) ? ".zst" :
        h.StartsWith("BZh"u8) ? ".bz2" : null;

    private static bool Has(ReadOnlySpan<byte> head, int offset, string text)
    {
        // Offsets past the head give false instead of throwing.
        if (head.Length < offset + text.Length) return false;
        var wanted = System.Text.Encoding.ASCII.GetBytes(text);
        return head.Slice(offset, text.Length).SequenceEqual(wanted);
    }
}
