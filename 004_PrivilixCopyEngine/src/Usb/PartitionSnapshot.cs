using System.IO;
using Privilix.Core.Usb;

namespace Privilix.CopyEngine.Usb;

/// <summary>
/// A backup of the partition-table regions of a removable medium — the first mebibyte and the last 64 KiB —
/// written to a file and restored from it later.
///
/// <para>The head covers the MBR, the primary GPT and the partition entries; the tail covers the backup
/// GPT.</para>
/// </summary>
public static class PartitionSnapshot
{
    /// <summary>The span copied from and restored to the start of the device.</summary>
    public const int HeadBytes = 1 << 20;
    /// <summary>The span copied from and restored to the end of the device.</summary>
    public const int TailBytes = 64 << 10;

    /// <summary>Copies the mutable regions into <paramref name="folder"/> and returns the written file.</summary>
    public static string Save(IBlockDevice device, string folder, string stem)
    {
        ArgumentNullException.ThrowIfNull(device);
        Directory.CreateDirectory(folder);
        string path = Path.Combine(folder, stem + ".ptbak");

        using var head = new AlignedBuffer(HeadBytes);
        using var tail = new AlignedBuffer(TailBytes);
        // The head is capped at the device length rounded down to whole sectors, so devices under
        // 1 MiB save less.
        int headTake = (int)Math.Min(HeadBytes, device.Length / device.SectorSize * device.SectorSize);
        device.Read(0, head.GetSpan().Slice(0, headTake));
        // The tail ends at the last whole sector. On devices under 64 KiB it starts at 0 and
        // overlaps the head.
        long tailStart = Math.Max(0, device.Length / device.SectorSize * device.SectorSize - TailBytes);
        int tailTake = (int)Math.Min(TailBytes, device.Length - tailStart);
        device.Read(tailStart, tail.GetSpan().Slice(0, tailTake));

        using var stream = File.Create(path);
        using var writer = new BinaryWriter(stream);
        // File layout: 5-byte magic, length (int64), sector size (int32), head length (int32),
        // tail start (int64), tail length (int32), then head bytes and tail bytes, all
        // little-endian.
        writer.Write("XGPT1"u8);
        writer.Write(device.Length);
        writer.Write(device.SectorSize);
        writer.Write(headTake);
        writer.Write(tailStart);
        writer.Write(tailTake);
        writer.Write(head.GetSpan().Slice(0, headTake));
        writer.Write(tail.GetSpan().Slice(0, tailTake));
        return path;
    }

    public static (long Length, int HeadBytes) Describe(string path) => PartitionBackupFile.Describe(path);

    /// <summary>Writes the head and tail back to the device and flushes. The device must be the same size.</summary>
    public static void Restore(IBlockDevice device, string path)
    {
        ArgumentNullException.ThrowIfNull(device);
        using var stream = File.OpenRead(path);
        using var reader = new BinaryReader(stream);
        if (!reader.ReadBytes(5).AsSpan().SequenceEqual("XGPT1"u8)) throw new InvalidDataException("Not a BelviRa partition snapshot.");
        long imagedLength = reader.ReadInt64();
        // The stored sector size is skipped; only the length must match.
        reader.ReadInt32();
        int headTake = reader.ReadInt32();
        long tailStart = reader.ReadInt64();
        int tailTake = reader.ReadInt32();
        // The tail start was computed from the imaged length, so any other size would write the
        // tail to the wrong place.
        if (imagedLength != device.Length)
            throw new InvalidOperationException($"The snapshot was taken from a {imagedLength / 1e9:0.0} GB device; this one is {device.Length / 1e9:0.0} GB.");
        // Header values are bounded before buffers are sized from them or anything is written.
        if (headTake < 0 || headTake > HeadBytes || headTake > device.Length ||
            tailTake < 0 || tailTake > TailBytes ||
            tailStart < 0 || tailStart > device.Length - tailTake)
            throw new InvalidDataException("The partition snapshot header is out of range for this device.");

        using var head = new AlignedBuffer(headTake);
        using var tail = new AlignedBuffer(Math.Max(tailTake, 4096));
        reader.BaseStream.ReadExactly(head.GetSpan().Slice(0, headTake));
        reader.BaseStream.ReadExactly(tail.GetSpan().Slice(0, tailTake));
        // The head is written before the tail, and the flush follows both.
        device.Write(0, head.GetSpan().Slice(0, headTake));
        device.Write(tailStart, tail.GetSpan().Slice(0, tailTake));
        device.Flush();
    }
}
