using System.Security.Cryptography;
using Microsoft.Win32.SafeHandles;

namespace Privilix.Torrent;

/// <summary>
/// A torrent's files on disk, seen as the one run of bytes the pieces cover. Pad files and the gaps
/// between v2 files are not stored: they read as zeros and writes to them are dropped.
/// </summary>
public sealed class TorrentStorage : IDisposable
{
    private readonly Metainfo _meta;
    private readonly object _gate = new();
    private readonly Dictionary<TorrentFile, (SafeFileHandle Handle, bool Writable)> _open = [];

    public TorrentStorage(Metainfo meta, string root)
    {
        ArgumentNullException.ThrowIfNull(meta);
        _meta = meta;
        Root = Path.GetFullPath(root);
    }

    /// <summary>The download folder; a file's path in the torrent (name first) is under it.</summary>
    public string Root { get; }

    public string PathOf(TorrentFile file) => Path.Combine([Root, .. file.Path]);

    /// <summary>Whether bytes hash to the piece's v1 hash, or else to its v2 piece layer.</summary>
    public bool HashMatches(int piece, ReadOnlySpan<byte> data) => _meta.PieceHashesV1 is not null
        ? SHA1.HashData(data).AsSpan().SequenceEqual(_meta.PieceHashV1(piece))
        : MerkleV2.PieceMatches(_meta, piece, data);

    /// <summary>Reads a piece back from disk and checks it.</summary>
    public bool Verify(int piece)
    {
        long start = piece * _meta.PieceLength;
        int size = (int)_meta.PieceSize(piece);
        // A piece whose file is not there cannot match; no need to read the rest.
        if (Spans(start, size).Any(s => !s.File.Padding && !File.Exists(PathOf(s.File))))
            return false;
        byte[] data = new byte[size];
        Read(piece, 0, data);
        return HashMatches(piece, data);
    }

    /// <summary>Checks every piece on disk.</summary>
    public Bitfield VerifyAll(IProgress<double>? progress = null, CancellationToken ct = default)
    {
        var have = new Bitfield(_meta.PieceCount);
        for (int piece = 0; piece < _meta.PieceCount; piece++)
        {
            ct.ThrowIfCancellationRequested();
            have[piece] = Verify(piece);
            progress?.Report((piece + 1.0) / _meta.PieceCount);
        }
        return have;
    }

    public void Read(int piece, int offset, Span<byte> destination)
    {
        destination.Clear();
        foreach (var (file, within, at, length) in Spans(piece * _meta.PieceLength + offset, destination.Length))
        {
            if (file.Padding || Handle(file, writable: false) is not { } handle)
                continue;
            Span<byte> part = destination.Slice(at, length);
            for (int done = 0; done < length;)
            {
                int n = RandomAccess.Read(handle, part[done..], within + done);
                if (n == 0)
                    break;  // a short file: the rest stays zero
                done += n;
            }
        }
    }

    public void Write(int piece, int offset, ReadOnlySpan<byte> data)
    {
        foreach (var (file, within, at, length) in Spans(piece * _meta.PieceLength + offset, data.Length))
            if (!file.Padding)
                RandomAccess.Write(Handle(file, writable: true)!, data.Slice(at, length), within);
    }

    /// <summary>
    /// Closes the write handles once the download is complete, so the files are open only for reading
    /// while seeding. Empty files, which no piece writes, are made here.
    /// </summary>
    public void ReopenReadOnly()
    {
        CloseAll();
        foreach (TorrentFile file in _meta.Files.Where(f => f.Length == 0 && !f.Padding && !File.Exists(PathOf(f))))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(PathOf(file))!);
            File.Create(PathOf(file)).Dispose();
        }
    }

    public void Flush()
    {
        lock (_gate)
            foreach (var (handle, writable) in _open.Values)
                if (writable)
                    RandomAccess.FlushToDisk(handle);
    }

    public void Dispose() => CloseAll();

    private void CloseAll()
    {
        lock (_gate)
        {
            foreach (var (handle, _) in _open.Values)
                handle.Dispose();
            _open.Clear();
        }
    }

    /// <summary>A read-only handle, or null when the file is not there; a writable one, made with its folder if need be.</summary>
    private SafeFileHandle? Handle(TorrentFile file, bool writable)
    {
        lock (_gate)
        {
            if (_open.TryGetValue(file, out var open) && (open.Writable || !writable))
                return open.Handle;
            string path = PathOf(file);
            if (!writable && !File.Exists(path))
                return null;
            if (writable)
                Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            open.Handle?.Dispose();
            SafeFileHandle handle = writable
                ? File.OpenHandle(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read)
                : File.OpenHandle(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            _open[file] = (handle, writable);
            return handle;
        }
    }

    /// <summary>
    /// The files a range of the piece space falls on: the file, the position within it, and where in the
    /// range that part starts and how long it is. Gaps covered by no file are left out.
    /// </summary>
    private IEnumerable<(TorrentFile File, long Within, int At, int Length)> Spans(long position, int count)
    {
        long end = position + count;
        foreach (TorrentFile file in _meta.Files)
        {
            long from = Math.Max(position, file.Offset), to = Math.Min(end, file.Offset + file.Length);
            if (from < to)
                yield return (file, from - file.Offset, (int)(from - position), (int)(to - from));
        }
    }
}
