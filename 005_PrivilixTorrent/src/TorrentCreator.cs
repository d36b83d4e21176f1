using System.Globalization;
using System.Security.Cryptography;
using Microsoft.Win32.SafeHandles;

namespace Privilix.Torrent;

/// <summary>
/// Builds .torrent metainfo from files on disk. The v1 hash pass is the expensive part;
/// it reads files concurrently (RandomAccess takes an explicit offset, so sharing a
/// handle across threads is safe) and hashes each piece on a worker.
/// </summary>
public static class TorrentCreator
{
    /// <param name="PieceLength">
    /// 0 means pick from the total size: 16 KiB doubling until there are at most
    /// ~2000 pieces, capped at 16 MiB.
    /// </param>
    public sealed record Options(
        TorrentVersion Version = TorrentVersion.Hybrid,
        long PieceLength = 0,
        IReadOnlyList<string>? Trackers = null,
        IReadOnlyList<string>? WebSeeds = null,
        string? Comment = null,
        bool Private = false,
        string CreatedBy = "BelviRa Torrent");

    /// <summary>
    /// Piece length for a given total size.
    /// </summary>
    /// <param name="totalBytes">Combined size of every file in the torrent.</param>
    /// <returns>Chosen piece length in bytes (16 KiB .. 16 MiB).</returns>
    public static long SuggestPieceLength(long totalBytes)
    {
        // Starts at 16 KiB and doubles while the floor of totalBytes / pieceLength is above 2000, stopping
        // at 16 MiB. For example, 1 GiB gives 2048 pieces at 512 KiB, so it picks 1 MiB (1024
        // pieces).
        long pieceLength = 16 << 10;
        while (pieceLength < 16 << 20 && totalBytes / pieceLength > 2000) pieceLength *= 2;
        return pieceLength;
    }

    public static async Task<byte[]> CreateAsync(
        string path, Options options,
        IProgress<double>? progress = null, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(options);
        string full = Path.GetFullPath(path);
        bool isDir = Directory.Exists(full);
        if (!isDir && !File.Exists(full)) throw new FileNotFoundException("Nothing to make a torrent from.", full);

        // Trimming the separator lets a folder given with a trailing separator still yield its own
        // name rather than an empty one.
        string name = Path.GetFileName(full.TrimEnd(Path.DirectorySeparatorChar));
        // Paths are relative to the chosen folder, whose own name is the torrent name.
        List<(string[] Path, long Length, string? Full)> sources =
            isDir
                ? Directory.EnumerateFiles(full, "*", SearchOption.AllDirectories)
                    .Where(f => !IsHidden(f))
                    .OrderBy(f => f, StringComparer.Ordinal)
                    .Select(f => (
                        Path: Path.GetRelativePath(full, f).Split(Path.DirectorySeparatorChar),
                        Length: new FileInfo(f).Length,
                        Full: (string?)f))
                    .ToList()
                : new() { (new[] { name }, new FileInfo(full).Length, full) };

        // A zero total would give zero pieces, so it is rejected here.
        if (sources.Count == 0 || sources.Sum(s => s.Length) == 0)
            throw new InvalidOperationException("The folder has no files to share.");

        long total = sources.Sum(s => s.Length);
        long pieceLength = options.PieceLength > 0 ? options.PieceLength : SuggestPieceLength(total);
        bool v1 = options.Version.HasFlag(TorrentVersion.V1);
        bool v2 = options.Version.HasFlag(TorrentVersion.V2);
        // The expression pieceLength & (pieceLength - 1) is zero only for powers of two. For
        // example, 48 KiB is rejected and 64 KiB passes.
        if (v2 && (pieceLength < 16 << 10 || (pieceLength & (pieceLength - 1)) != 0))
            throw new ArgumentException(
                "v2 needs a piece length that is a power of two of at least 16 KiB.",
                nameof(options));

        BDict info = new()
        {
            ["name"] = new BString(name),
            ["piece length"] = new BInteger(pieceLength)
        };
        if (options.Private) info["private"] = new BInteger(1);

        // v1 hashes the *padded* stream, so hash first and write the structure second.
        if (v1)
        {
            List<(string[] Path, long Length, string? Full)> v1Files = new();
            foreach (var s in sources)
            {
                v1Files.Add(s);
                // In a hybrid torrent, every file but the last is padded so the next file starts
                // on a piece boundary. That keeps v1 pieces aligned with the per-file v2 pieces.
                // For example, a 100 KiB file with 64 KiB pieces gets 28 KiB of padding.
                if (v2 && s.Length % pieceLength != 0 && s != sources[^1])
                {
                    long pad = pieceLength - s.Length % pieceLength;
                    // A null Full marks the entry as padding. ConcatReader reads it as zeros, and
                    // the files list tags it with attr "p".
                    v1Files.Add((new[] { ".pad", pad.ToString(CultureInfo.InvariantCulture) }, pad, null));
                }
            }

            info["pieces"] = new BString(await HashV1Async(v1Files, pieceLength, progress, ct).ConfigureAwait(false));
            // A single file uses a top-level "length". Folders always get a files list.
            if (isDir)
            {
                BList files = new();
                foreach (var f in v1Files)
                {
                    BDict e = new() { ["length"] = new BInteger(f.Length) };
                    BList p = new();
                    foreach (var part in f.Path) p.Add(new BString(part));
                    e["path"] = p;
                    if (f.Full == null) e["attr"] = new BString("p");
                    files.Add(e);
                }

                info["files"] = files;
            }
            else
            {
                info["length"] = new BInteger(total);
            }
        }

        BDict layers = new();
        if (v2)
        {
            // One merkle tree per file, placed in the file tree under its path.
            info["meta version"] = new BInteger(2);
            BDict tree = new();
            foreach (var s in sources)
            {
                ct.ThrowIfCancellationRequested();
                // Every entry in sources has a path, because padding exists only in v1Files.
                var (root, chunkLayer) = await HashV2Async(s.Full!, s.Length, pieceLength, ct).ConfigureAwait(false);
                BDict node = tree;
                foreach (string part in s.Path)
                    node = node.Dict(part) ?? NewChild(node, part);
                BDict leaf = new() { ["length"] = new BInteger(s.Length) };
                if (s.Length > 0) leaf["pieces root"] = new BString(root);
                node[[]] = leaf;
                // Empty files and single-piece files carry no layer (BEP 52).
                if (s.Length > pieceLength) layers[root] = new BString(chunkLayer);
            }

            info["file tree"] = tree;
        }

        BDict torrent = new() { ["info"] = info, ["created by"] = new BString(options.CreatedBy) };
        torrent["creation date"] = new BInteger(DateTimeOffset.UtcNow.ToUnixTimeSeconds());
        string? comment = options.Comment;
        if (!string.IsNullOrEmpty(comment)) torrent["comment"] = new BString(comment);

        // BEP 12: announce is the first tracker, announce-list puts every tracker in
        // a tier of its own.
        IReadOnlyList<string>? trackers = options.Trackers;
        if (trackers != null && trackers.Count > 0)
        {
            torrent["announce"] = new BString(trackers[0]);
            BList tiers = new();
            foreach (string t in trackers) tiers.Add(new BList { new BString(t) });
            torrent["announce-list"] = tiers;
        }

        IReadOnlyList<string>? webSeeds = options.WebSeeds;
        if (webSeeds != null && webSeeds.Count > 0)
        {
            BList seeds = new();
            foreach (string s in webSeeds) seeds.Add(new BString(s));
            torrent["url-list"] = seeds;
        }

        if (v2 && layers.Count > 0) torrent["piece layers"] = layers;
        return torrent.Encode();
    }

    private static BDict NewChild(BDict parent, string name)
    {
        BDict child = new();
        parent[name] = child;
        return child;
    }

    private static bool IsHidden(string path) =>
        Path.GetFileName(path).StartsWith('.') || (File.GetAttributes(path) & FileAttributes.Hidden) != 0;

    private static async Task<byte[]> HashV1Async(
        List<(string[] Path, long Length, string? Full)> files, long pieceLength,
        IProgress<double>? progress, CancellationToken ct)
    {
        long total = files.Sum(f => f.Length);
        // This is the ceiling division. For example, 100 KiB with 32 KiB pieces gives 4 pieces,
        // the last being 4 KiB. Each SHA-1 hash takes 20 bytes.
        int count = (int)((total + pieceLength - 1) / pieceLength);
        byte[] hashes = new byte[count * 20];
        using ConcatReader reader = new(files);
        int done = 0;

        // Pieces are independent, so they are hashed in parallel.
        await Parallel.ForEachAsync(
                Enumerable.Range(0, count),
                new ParallelOptions { CancellationToken = ct, MaxDegreeOfParallelism = Environment.ProcessorCount },
                async (i, token) =>
                {
                    // Every piece is pieceLength long except the last, which holds whatever
                    // remains.
                    int len = (int)Math.Min(pieceLength, total - i * pieceLength);
                    byte[] buffer = new byte[len];
                    await reader.ReadAsync(i * pieceLength, buffer, token).ConfigureAwait(false);
                    SHA1.HashData(buffer, hashes.AsSpan(i * 20, 20));
                    // Reports come from worker threads and may arrive out of order. Each report
                    // carries a distinct completed count, and the last one reaches 1.0.
                    progress?.Report((double)Interlocked.Increment(ref done) / count);
                })
            .ConfigureAwait(false);
        return hashes;
    }

    /// <summary>
    /// Hashes one v2 source file: returns its file root and the concatenated per-piece
    /// roots that form its piece layer.
    /// </summary>
    private static async Task<(byte[] Root, byte[] ChunkLayer)> HashV2Async(
        string path, long length, long pieceLength, CancellationToken ct)
    {
        // An empty file has no pieces. The caller writes no pieces root for it, so the zero root
        // is never emitted.
        if (length == 0) return (new byte[32], []);

        int leavesPerPiece = MerkleV2.LeavesPerPiece(pieceLength);
        int pieces = (int)((length + pieceLength - 1) / pieceLength);
        byte[][] pieceRoots = new byte[pieces][];

        using SafeFileHandle handle = File.OpenHandle(
            path, FileMode.Open, FileAccess.Read, FileShare.Read, FileOptions.SequentialScan);

        await Parallel.ForEachAsync(
                Enumerable.Range(0, pieces),
                new ParallelOptions { CancellationToken = ct, MaxDegreeOfParallelism = Environment.ProcessorCount },
                async (i, token) =>
                {
                    int size = (int)Math.Min(pieceLength, length - i * pieceLength);
                    byte[] buffer = new byte[size];
                    int read = 0;
                    while (read < size)
                    {
                        int n = await RandomAccess
                            .ReadAsync(handle, buffer.AsMemory(read), i * pieceLength + read, token)
                            .ConfigureAwait(false);
                        // The buffer starts zeroed, so any unread tail hashes as zeros.
                        if (n == 0) break; // file shrank since enumeration; hashes what exists
                        read += n;
                    }

                    // A file of one piece gets a tree sized by MerkleV2.LeavesForSmallFile rather
                    // than a full piece's leaf count.
                    pieceRoots[i] = MerkleV2.Root(buffer,
                        pieces == 1 ? MerkleV2.LeavesForSmallFile(length) : leavesPerPiece);
                })
            .ConfigureAwait(false);

        // The piece layer is the concatenated piece roots; the file root is built over
        // them, padded to a power of two with the root of an empty piece.
        byte[] layer = pieceRoots.SelectMany(r => r).ToArray();
        List<byte[]> fileLayer = new(pieceRoots);
        // This finds the next power of two at or above the piece count. For example, 5 pieces
        // gives 8, with 3 empty-piece roots appended.
        int fileLeaves = 1;
        while (fileLeaves < pieces) fileLeaves <<= 1;
        byte[] empty = MerkleV2.Root([], leavesPerPiece);
        while (fileLayer.Count < fileLeaves) fileLayer.Add(empty);
        return (MerkleV2.Reduce(fileLayer), layer);
    }

    /// <summary>
    /// Random access over a list of files seen as one contiguous stream.
    /// </summary>
    /// <remarks>
    /// Keeps one lazily opened file handle per source for the whole run, opened under a
    /// lock. Padding entries (no source file) read as zeros.
    /// </remarks>
    private sealed class ConcatReader : IDisposable
    {
        private List<(string[] Path, long Length, string? Full)> _files;
        private readonly long[] _offsets;
        private readonly SafeFileHandle?[] _handles;
        private readonly object _gate;

        public ConcatReader(List<(string[] Path, long Length, string? Full)> files)
        {
            _files = files;
            // Each offset is the file's start in the joined stream. For example, lengths 10, 0 and
            // 5 give offsets 0, 10 and 10.
            _offsets = Offsets(_files);
            _handles = new SafeFileHandle[_files.Count];
            _gate = new object();
        }

        public void Dispose()
        {
            foreach (SafeFileHandle? h in _handles) h?.Dispose();
        }

        private SafeFileHandle Handle(int i, string full)
        {
            lock (_gate)
            {
                // The lock ensures two workers reaching the same file at once open only one handle
                // for it.
                ref SafeFileHandle? slot = ref _handles[i];
                return slot ??= File.OpenHandle(full, FileMode.Open, FileAccess.Read);
            }
        }

        private static long[] Offsets(List<(string[] Path, long Length, string? Full)> files)
        {
            long[] o = new long[files.Count];
            long p = 0;
            for (int i = 0; i < files.Count; i++)
            {
                o[i] = p;
                p += files[i].Length;
            }

            return o;
        }

        public async Task ReadAsync(long position, Memory<byte> buffer, CancellationToken ct)
        {
            Memory<byte> remaining = buffer;
            while (remaining.Length > 0)
            {
                // A position on a boundary may land on an empty file; step forward to the
                // file that actually holds it.
                int i = Array.BinarySearch(_offsets, position);
                // Because empty files share an offset with their neighbour, the search may land on
                // any of them. A negative result maps to the last file starting before the
                // position, and the loop below moves past files that end at or before it.
                if (i < 0) i = ~i - 1;
                while (i + 1 < _files.Count && position >= _offsets[i] + _files[i].Length) i++;

                (string[] _, long length, string? full) = _files[i];
                long within = position - _offsets[i];
                int n = (int)Math.Min(remaining.Length, length - within);
                // This happens only when the read runs past the end of the last file. The rest is
                // zero-filled instead of failing.
                if (n <= 0)
                {
                    remaining.Span.Clear();
                    return;
                }

                if (full == null)
                {
                    remaining.Span[..n].Clear();
                }
                else
                {
                    SafeFileHandle handle = Handle(i, full);
                    int read = 0;
                    while (read < n)
                    {
                        int b = await RandomAccess.ReadAsync(handle, remaining.Slice(read, n - read),
                            within + read, ct).ConfigureAwait(false);
                        if (b == 0)
                        {
                            // File shrank since enumeration; the rest reads as zeros.
                            remaining.Span[read..n].Clear();
                            break;
                        }

                        read += b;
                    }
                }

                // This advances by the full n even after a short read, since the missing bytes
                // were already cleared.
                position += n;
                remaining = remaining[n..];
            }
        }
    }
}
