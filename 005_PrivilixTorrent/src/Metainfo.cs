using System.Security.Cryptography;
using System.Text;

namespace Privilix.Torrent;

/// <summary>
/// A torrent's metainfo: the info dictionary's content, named and addressed.
/// </summary>
public sealed class Metainfo
{
    /// <summary>The display name: the torrent's directory, or its one file.</summary>
    public required string Name { get; init; }

    public required TorrentVersion Version { get; init; }

    /// <summary>SHA-1 of the bencoded info dictionary (V1 and hybrid).</summary>
    public byte[]? InfoHashV1 { get; init; }

    /// <summary>SHA-256 of the same (V2 and hybrid).</summary>
    public byte[]? InfoHashV2 { get; init; }

    public required long PieceLength { get; init; }

    /// <summary>In torrent order: V1 order, V2 tree order — they agree.</summary>
    public required IReadOnlyList<TorrentFile> Files { get; init; }

    /// <summary>
    /// V1's 20-byte SHA-1 piece hashes, concatenated; null in pure V2. One per
    /// piece of the file space, pad files included.
    /// </summary>
    public byte[]? PieceHashesV1 { get; init; }

    /// <summary>
    /// V2 file piece layers: each file's pieces root → its piece hashes, one
    /// 32-byte hash per piece of the file. Only files spanning more than one
    /// piece need a layer (below, the root IS the hash); null in pure V1.
    /// Keyed by the root itself.
    /// </summary>
    public IReadOnlyDictionary<byte[], byte[]>? PieceLayers { get; init; }

    /// <summary>
    /// The info's trackers, by announce tier (BEP 12's announce-list when the
    /// torrent has one, else its single announce). The list can be empty.
    /// </summary>
    public IReadOnlyList<IReadOnlyList<string>> AnnounceTiers { get; init; } = [];

    /// <summary>
    /// BEP 19 webseed URLs: plain HTTP(S) mirrors of the torrent.
    /// </summary>
    public IReadOnlyList<string> WebSeeds { get; init; } = [];

    public string? Comment { get; init; }

    public string? CreatedBy { get; init; }

    public DateTimeOffset? CreationDate { get; init; }

    /// <summary>A private torrent's peers come from its metainfo alone.</summary>
    public bool Private { get; init; }

    /// <summary>
    /// The info dictionary's encoding as it is on the wire: what an info hash
    /// is OF, and what metadata exchange serves.
    /// </summary>
    public required byte[] InfoBytes { get; init; }

    /// <summary>
    /// -1 means "not computed yet". Zero is a real length for an empty torrent, so it cannot serve
    /// as the marker.
    /// </summary>
    private long _totalLength = -1;
    private long _pieceSpace = -1;

    /// <summary>The content's length, every file end to end.</summary>
    public long TotalLength =>
        _totalLength < 0 ? _totalLength = Files.Sum(f => f.Length) : _totalLength;

    /// <summary>
    /// The file space the pieces cover: the furthest end of any file, pad
    /// spans included.
    /// </summary>
    public long PieceSpaceLength =>
        _pieceSpace < 0 ? _pieceSpace = Files.Count == 0 ? 0 : Files.Max(f => f.Offset + f.Length) : _pieceSpace;

    /// <summary>
    /// The pieces cover the file space end to end.
    /// </summary>
    public int PieceCount => (int)((PieceSpaceLength + PieceLength - 1) / PieceLength);

    /// <summary>
    /// The 20-byte info hash: V1's, else V2's truncated to 20 bytes.
    /// </summary>
    public byte[] InfoHash => InfoHashV1 ?? InfoHashV2![..20];

    public string InfoHashHex => Convert.ToHexStringLower(InfoHash);

    /// <summary>
    /// A torrent is "multifile" when its content is not one file — even a
    /// directory with one entry keeps its directory as its name.
    /// </summary>
    public bool IsMultiFile => Files.Count > 1 || (Files.Count == 1 && Files[0].Path.Count > 1);

    /// <summary>One piece's length: PieceLength, but the piece is cut at a
    /// file boundary in V2 (a block belongs to one file's Merkle tree).</summary>
    public long PieceSize(int index)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(index);
        ArgumentOutOfRangeException.ThrowIfGreaterThanOrEqual(index, PieceCount);
        long start = index * PieceLength;
        long length = Math.Min(start + PieceLength, PieceSpaceLength);
        // Only a pure v2 piece is cut at the file end. A v1 or hybrid piece runs across file
        // boundaries. A v2 file starts on a piece boundary, so a piece that starts inside a file
        // ends no later than that file. When no file covers the start, the length is not cut.
        if (!Version.HasFlag(TorrentVersion.V1) && FileAt(start) is { } file)
            length = Math.Min(length, file.Offset + file.Length);
        return length - start;
    }

    /// <summary>
    /// The file at a position of the torrent's content — the file whose span
    /// [Offset, Offset + Length) covers it; null within a pad span or past
    /// every file. Files is in torrent order (Offsets ascending).
    /// </summary>
    public TorrentFile? FileAt(long position)
    {
        // This binary search depends on Files having ascending offsets.
        int lo = 0, hi = Files.Count - 1, index = -1;
        while (lo <= hi) // last offset at or under position
        {
            int mid = (lo + hi) / 2;
            if (Files[mid].Offset <= position)
            {
                index = mid;
                lo = mid + 1;
            }
            else
            {
                hi = mid - 1;
            }
        }
        while (index > 0 && Files[index].Length == 0) index--; // an empty file covers nothing
        return index >= 0 && position < Files[index].Offset + Files[index].Length ? Files[index] : null;
    }

    /// <summary>The V1 piece hash at an index, or empty in a pure V2 torrent.</summary>
    public ReadOnlySpan<byte> PieceHashV1(int index) =>
        PieceHashesV1 is null ? default : PieceHashesV1.AsSpan(index * 20, 20);

    /// <summary>Parses metainfo bytes: a .torrent file's, or the ut_metadata
    /// exchange's result (whose dictionary IS the info dictionary).</summary>
    public static Metainfo Parse(ReadOnlySpan<byte> bytes) => Parse(bytes, out _);

    /// <param name="root">The whole dictionary — its web seeds and piece layers, and a .torrent's trackers, all above "info".</param>
    public static Metainfo Parse(ReadOnlySpan<byte> bytes, out BDict root)
    {
        if (BValue.Parse(bytes) is not BDict dict)
            throw new MetainfoException("The file is not a bencoded dictionary.");
        root = dict;

        BDict? info = dict.Dict("info");
        if (info is null)
            throw new MetainfoException("The file has no info dictionary.");
        // Both info hashes below are computed over these bytes, and InfoBytes keeps them.
        byte[] infoBytes = info.Encode();
        Metainfo metainfo = FromInfo(info, infoBytes);

        // The torrent's own trackers: BEP 12's tiers, or a lone "announce"
        // as a tier of its own.
        List<IReadOnlyList<string>> tiers = [];
        // Within a tier, URLs are trimmed, empty ones dropped and repeats removed. A tier left
        // empty is not added.
        if (dict.List("announce-list") is { } list)
            foreach (BList tier in list.Items.OfType<BList>())
            {
                var urls = tier.Items.OfType<BString>().Select(s => s.Text.Trim()).Where(u => u.Length > 0)
                    .Distinct(StringComparer.Ordinal).ToList();
                if (urls.Count > 0)
                    tiers.Add(urls);
            }
        // The lone "announce" is used only when announce-list yields no usable tier.
        if (tiers.Count == 0 && dict.Text("announce") is { Length: > 0 } announce)
            tiers.Add([announce.Trim()]);

        // BEP 19: webseed URLs, a plain string or a list of them.
        List<string> seeds = [];
        switch (dict["url-list"])
        {
            // An empty string means no webseed.
            case BString one when one.Bytes.Length > 0:
                seeds.Add(one.Text);
                break;
            case BList several:
                seeds.AddRange(several.Items.OfType<BString>().Select(s => s.Text).Where(s => s.Length > 0));
                break;
        }

        // The properties are init-only, so this builds a new instance that copies the info-level
        // fields and adds the ones read from the root.
        return new Metainfo
        {
            Name = metainfo.Name,
            Version = metainfo.Version,
            InfoHashV1 = metainfo.InfoHashV1,
            InfoHashV2 = metainfo.InfoHashV2,
            PieceLength = metainfo.PieceLength,
            Files = metainfo.Files,
            PieceHashesV1 = metainfo.PieceHashesV1,
            PieceLayers = ReadPieceLayers(dict.Dict("piece layers")),
            AnnounceTiers = tiers,
            WebSeeds = seeds,
            Comment = dict.Text("comment"),
            CreatedBy = dict.Text("created by"),
            CreationDate = dict.Number("creation date") is { } date and > 0 and < 4_102_444_800
                ? DateTimeOffset.FromUnixTimeSeconds(date)
                : null,
            Private = metainfo.Private,
            InfoBytes = infoBytes,
        };
    }

    /// <summary>
    /// Reads a parsed info dictionary: the v1 `length` / `files`, the v2
    /// `file tree`, either, or both. Every length parsed here comes off a
    /// torrent file — untrusted — so inconsistencies surface as
    /// MetainfoException, not an overflow or a division by zero.
    /// </summary>
    public static Metainfo FromInfo(BDict info, byte[] infoBytes)
    {
        ArgumentNullException.ThrowIfNull(info);
        ArgumentNullException.ThrowIfNull(infoBytes);

        string name = info.Text("name") ?? throw new MetainfoException("The torrent has no name.");
        if (info.Number("piece length") is not { } pieceLength)
            throw new MetainfoException("The torrent has no piece length.");

        // 16 KiB ≤ piece length ≤ 256 MiB, a power of two in v2 (BEP 3, 52).
        if (pieceLength is < 16 * 1024 or > 256 * 1024 * 1024 || ((pieceLength & (pieceLength - 1)) != 0 && info.Number("meta version") == 2))
            throw new MetainfoException($"The piece length {pieceLength} is not usable (16 KiB to 256 MiB; a power of two for v2).");

        // V2 needs both meta version 2 and a file tree. V1 needs pieces plus either length or
        // files. A torrent with both is a hybrid.
        bool isV2 = info.Number("meta version") == 2 && info.Dict("file tree") is not null;
        bool isV1 = info.ContainsKey("pieces") && (info.ContainsKey("length") || info.ContainsKey("files"));
        if (!isV1 && !isV2)
            throw new MetainfoException("The torrent has neither v1 pieces nor a v2 file tree.");

        List<TorrentFile> files = isV1 ? ReadV1Files(info, name) : ReadV2Files(info.Dict("file tree")!, name, pieceLength);
        // A hybrid keeps the v1 list's order and offsets. Pieces roots are matched by relative
        // path, ordinally, and a file whose path has no v2 match keeps a null root.
        if (isV1 && isV2) // A hybrid: the v2 file tree supplies the pieces roots the V1 list lacks.
        {
            var roots = ReadV2Files(info.Dict("file tree")!, name, pieceLength).Where(f => f.PiecesRoot is not null)
                .ToDictionary(f => f.RelativePath, f => f.PiecesRoot!, StringComparer.Ordinal);
            files = [.. files.Select(f => roots.TryGetValue(f.RelativePath, out var root) ? f with { PiecesRoot = root } : f)];
        }

        byte[]? pieces = isV1 ? info.Bytes("pieces")! : null;
        if (pieces is not null)
        {
            long total = files.Sum(f => f.Length);
            // This is a ceiling division: a total of 100000 at 16384 per piece is 6 whole pieces
            // plus a remainder, so 7 pieces and 140 hash bytes. The bounds check above means
            // pieceLength is never zero here.
            long expected = total / pieceLength + (total % pieceLength != 0 ? 1 : 0);
            if (pieces.Length != expected * 20)
                throw new MetainfoException($"The torrent has {pieces.Length / 20} piece hashes but {expected} pieces.");
        }

        return new()
        {
            Name = CleanName(name),
            Version = (isV1 ? TorrentVersion.V1 : 0) | (isV2 ? TorrentVersion.V2 : 0),
            InfoHashV1 = isV1 ? SHA1.HashData(infoBytes) : null,
            InfoHashV2 = isV2 ? SHA256.HashData(infoBytes) : null,
            PieceLength = pieceLength,
            Files = files,
            PieceHashesV1 = pieces,
            Private = info.Number("private") == 1,
            InfoBytes = infoBytes,
        };
    }

    /// <summary>
    /// The info dictionary's v1 files, in the list's own order: each file's
    /// offset is the running sum of the lengths before it (BEP 3). A file
    /// flagged with attr "p", or under a ".pad" directory, is a BEP 47 pad
    /// file.
    /// </summary>
    private static List<TorrentFile> ReadV1Files(BDict info, string name)
    {
        List<TorrentFile> files = [];
        long offset = 0;
        if (info.List("files") is { } list)
            foreach (BDict entry in list.Items.OfType<BDict>())
            {
                if (entry.Number("length") is not { } length)
                    throw new MetainfoException("A file has no length.");
                // Keeps the running offset sum below long.MaxValue.
                if (length < 0 || length > long.MaxValue - offset)
                    throw new MetainfoException($"A file's length {length} is not usable.");

                // When both are present, "path.utf-8" wins over "path".
                IReadOnlyList<string> path = (entry.List("path.utf-8") ?? entry.List("path")
                    ?? throw new MetainfoException("A file has no path.")).Items.OfType<BString>().Select(s => s.Text).ToList();
                // Either the "p" attribute or a leading ".pad" directory marks a pad file.
                bool padding = entry.Text("attr")?.Contains('p') == true || (path.Count > 0 && path[0] == ".pad");
                files.Add(new(SafePath([CleanName(name), .. path]), length, offset, null, padding));
                offset += length; // offset is a sum of INPUT lengths: its running sum is where its bytes are, sorted or not
            }
        else
        {
            long length = info.Number("length") ?? throw new MetainfoException("The torrent has no length.");
            if (length < 0)
                throw new MetainfoException($"The torrent's length {length} is not usable.");
            // A single-file torrent's path is the name alone, one segment, so IsMultiFile stays
            // false.
            files.Add(new(SafePath([name]), length, 0, null, false));
        }
        return files;
    }

    /// <summary>
    /// The v2 file tree (BEP 52): nested dictionaries whose "" (empty key)
    /// leaf describes a file. Files are offset-consecutive in tree order,
    /// each one's span rounded up to whole pieces (pad files in between).
    /// </summary>
    private static List<TorrentFile> ReadV2Files(BDict tree, string name, long pieceLength)
    {
        var files = new List<TorrentFile>();
        long offset = 0;
        Descend(tree, []);
        return files;

        void Descend(BDict node, List<string> path)
        {
            foreach ((byte[] key, BValue value) in node.Items)
                // Dictionaries, not bytes: a v2 file tree leaf is a
                // dictionary under the empty key.
                if (value is BDict child)
                {
                    if (key.Length == 0) // the leaf
                    {
                        // A leaf without a length counts as an empty file.
                        long length = child.Number("length") ?? 0;
                        // Rounding up adds at most pieceLength - 1, so this bound keeps offset
                        // plus the rounded span inside a long.
                        if (length < 0 || length > long.MaxValue - offset - pieceLength)
                            throw new MetainfoException($"A file's length {length} is not usable.");
                        byte[]? root = child.Bytes("pieces root");
                        files.Add(new(SafePath(path.Count == 1 && path[0] == name && tree.Items.Count() == 1 ? [name] : [CleanName(name), .. path]), length, offset, root, false));
                        // Rounds the span up to whole pieces, so every v2 file starts on a piece
                        // boundary. With a piece length of 16384, a 40000-byte file takes 3 pieces
                        // and moves the offset by 49152. An empty file does not move it.
                        offset += (length + pieceLength - 1) / pieceLength * pieceLength; // the next file starts on its own piece
                    }
                    else
                    {
                        Descend(child, [.. path, Encoding.UTF8.GetString(key)]);
                    }
                }
        }
    }

    /// <summary>piece layers: a 32-byte pieces root (the dictionary key) to the file's piece hashes, 32 bytes each.</summary>
    private static Dictionary<byte[], byte[]>? ReadPieceLayers(BDict? layers)
    {
        if (layers is null)
            return null;
        var result = new Dictionary<byte[], byte[]>(ByteArrayEqualityComparer.Instance);
        foreach ((byte[] root, BValue value) in layers.Items)
            if (value is BString hashes && root.Length == 32 && hashes.Bytes.Length % 32 == 0)
                result[root] = hashes.Bytes;
        return result;
    }

    /// <summary>Drops hostile path segments: separators, dots-only, control characters.</summary>
    internal static IReadOnlyList<string> SafePath(IEnumerable<string> segments)
    {
        var path = new List<string>();
        foreach (var raw in segments)
        {
            string s = raw.Trim();
            if (s.Length == 0 || s == "." || s == "..")
                continue;
            // Separators are replaced, not split on, so "a/../b" stays one segment, "a_.._b", and
            // cannot climb out of the directory. A bare ".." segment is dropped above.
            if (s.Contains('/') || s.Contains('\\') || s.Contains(':')
                || s.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                s = string.Concat(s.Select(c => c is '/' or '\\' or ':' || Array.IndexOf(Path.GetInvalidFileNameChars(), c) >= 0 ? '_' : c));
            path.Add(s);
        }
        // Throws when every segment was dropped, so a file path is never empty.
        return path.Count > 0 ? path : throw new MetainfoException("A file path is empty.");
    }

    private static string CleanName(string name)
    {
        string trimmed = name.Trim();
        // An all-whitespace name becomes "torrent", so the root directory name is never empty.
        return trimmed.Length == 0 ? "torrent"
            : string.Concat(trimmed.Select(c => c is '/' or '\\' or ':' || Array.IndexOf(Path.GetInvalidFileNameChars(), c) >= 0 ? '_' : c));
    }

    public override string ToString() =>
        $"{Name} ({Files.Count} file(s), {TotalLength.ToString("N0", System.Globalization.CultureInfo.InvariantCulture)} bytes, {PieceCount} pieces of {PieceLength})";
}

/// <summary>
/// This derives from FormatException, so a handler for FormatException also catches metainfo
/// errors.
/// </summary>
public sealed class MetainfoException(string message) : FormatException(message);

/// <summary>Byte-string equality for byte-array keys (v2 piece layers need them).</summary>
internal sealed class ByteArrayEqualityComparer : IEqualityComparer<byte[]>
{
    public static readonly ByteArrayEqualityComparer Instance = new();
    /// <summary>
    /// A null array compares equal to an empty one.
    /// </summary>
    public bool Equals(byte[]? x, byte[]? y) => (x ?? []).AsSpan().SequenceEqual(y ?? []);

    // First four bytes: piece-hash elements are SHA-256, already uniform.
    public int GetHashCode(byte[] obj) => obj.Length < 4 ? obj.Length : BitConverter.ToInt32(obj, 0);
}
