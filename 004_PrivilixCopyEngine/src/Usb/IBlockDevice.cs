namespace Privilix.CopyEngine.Usb;

/// <summary>
/// A device read and written in whole sectors at byte offsets. A read or write of a range the
/// device cannot serve throws <see cref="IOException"/>; a device that has gone away throws
/// <see cref="DeviceLostException"/>.
/// </summary>
public interface IBlockDevice
{
    string Name { get; }
    long Length { get; }
    int SectorSize { get; }

    /// <summary>Reads at <paramref name="offset"/>; returns the bytes read, fewer only at the end of the device.</summary>
    int Read(long offset, Span<byte> buffer);

    void Write(long offset, ReadOnlySpan<byte> data);

    /// <summary>Makes every write so far durable on the device.</summary>
    void Flush();

    /// <summary>Asks the device to discard a range; false when it cannot.</summary>
    bool Trim(long offset, long length);
}
