using Microsoft.Win32.SafeHandles;

namespace Privilix.CopyEngine.Usb;

/// <summary>
/// A block device backed by a file, with plain managed file I/O: the drive the demo USB lab and
/// the tests work on. The file is made blank (sparse where the file system allows) on first
/// use. It can behave like failing or counterfeit flash: past <see cref="WrapAt"/> addresses
/// wrap round onto the start, a bad range fails every read that touches it, and a slow range
/// delays those reads.
/// </summary>
public sealed class FileBlockDevice : IBlockDevice, IDisposable
{
    private readonly SafeFileHandle _file;
    private readonly bool _writable;
    private readonly List<(long Offset, long Length)> _bad = [];
    private readonly List<(long Offset, long Length, int Milliseconds)> _slow = [];

    public FileBlockDevice(string path, long length, int sectorSize, bool writable)
    {
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(length);
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(sectorSize);
        Name = Path.GetFileName(path);
        Length = length;
        SectorSize = sectorSize;
        _writable = writable;
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        _file = File.OpenHandle(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
        if (RandomAccess.GetLength(_file) < length)
        {
            RandomAccess.SetLength(_file, length);
        }
    }

    public string Name { get; }
    public long Length { get; }
    public int SectorSize { get; }

    /// <summary>0 for honest storage; otherwise the real size, where addresses wrap round to 0.</summary>
    public long WrapAt { get; init; }

    public bool SupportsTrim { get; init; }

    /// <summary>Makes reads touching the range fail as unreadable sectors do.</summary>
    public FileBlockDevice WithBadRange(long offset, long length)
    {
        _bad.Add((offset, length));
        return this;
    }

    /// <summary>Makes reads touching the range take <paramref name="milliseconds"/> longer.</summary>
    public FileBlockDevice WithSlowRange(long offset, long length, int milliseconds)
    {
        _slow.Add((offset, length, milliseconds));
        return this;
    }

    public int Read(long offset, Span<byte> buffer)
    {
        Check(offset, buffer.Length);
        var count = (int)Math.Min(buffer.Length, Length - offset);
        foreach (var slow in _slow.Where(s => Overlaps(s.Offset, s.Length, offset, count)))
        {
            Thread.Sleep(slow.Milliseconds);
        }
        if (_bad.Any(b => Overlaps(b.Offset, b.Length, offset, count)))
        {
            // ERROR_CRC, what Windows reports for an unreadable sector.
            throw new IOException($"Data error (cyclic redundancy check) reading {Name} at {offset:N0}.", unchecked((int)0x80070017));
        }
        for (var done = 0; done < count;)
        {
            var (at, piece) = Map(offset + done, count - done);
            var part = buffer.Slice(done, piece);
            var got = RandomAccess.Read(_file, part, at);
            part[got..].Clear();
            done += piece;
        }
        return count;
    }

    public void Write(long offset, ReadOnlySpan<byte> data)
    {
        if (!_writable)
        {
            // ERROR_WRITE_PROTECT.
            throw new IOException($"{Name} is open read-only.", unchecked((int)0x80070013));
        }
        Check(offset, data.Length);
        if (data.Length > Length - offset)
        {
            throw new ArgumentOutOfRangeException(nameof(data), $"Writing {data.Length:N0} bytes at {offset:N0} runs past the end of {Name}.");
        }
        for (var done = 0; done < data.Length;)
        {
            var (at, piece) = Map(offset + done, data.Length - done);
            RandomAccess.Write(_file, data.Slice(done, piece), at);
            done += piece;
        }
    }

    public void Flush()
    {
        if (!NativeMethods.FlushFileBuffers(_file))
        {
            throw new IOException($"Flushing {Name} failed (error {System.Runtime.InteropServices.Marshal.GetLastPInvokeError()}).");
        }
    }

    /// <summary>A trimmed range reads back as zeros, as on flash that reports deterministic reads after TRIM.</summary>
    public bool Trim(long offset, long length)
    {
        if (!SupportsTrim || !_writable)
        {
            return false;
        }
        var zeros = new byte[1 << 20];
        for (var at = offset; at < Math.Min(Length, offset + length);)
        {
            var piece = (int)Math.Min(zeros.Length, Math.Min(Length, offset + length) - at);
            Write(at, zeros.AsSpan(0, piece));
            at += piece;
        }
        return true;
    }

    public void Dispose() => _file.Dispose();

    private void Check(long offset, int count)
    {
        if (offset < 0 || offset > Length)
        {
            throw new ArgumentOutOfRangeException(nameof(offset), $"{offset:N0} is outside {Name} ({Length:N0} bytes).");
        }
        // Like a raw disk, the device moves whole sectors only.
        if (offset % SectorSize != 0 || count % SectorSize != 0)
        {
            throw new ArgumentException($"{Name} reads and writes whole {SectorSize}-byte sectors.");
        }
    }

    /// <summary>The file offset an address lands on, and how many bytes fit before the next wrap.</summary>
    private (long At, int Count) Map(long address, int count)
        => WrapAt > 0
            ? (address % WrapAt, (int)Math.Min(count, WrapAt - address % WrapAt))
            : (address, count);

    private static bool Overlaps(long start, long length, long offset, long count)
        => start < offset + count && offset < start + length;
}
