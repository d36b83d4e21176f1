using System.Security.Cryptography;

namespace Privilix.Torrent;

/// <summary>
/// BEP 52 piece layers: a torrent's metadata carries, for each file above one piece, the
/// merkle tree's hashes for its piece-sized subtrees, and this is how a downloader checks a
/// finished piece against those. Internal nodes are <c>SHA256(left ‖ right)</c>; subtrees
/// that would extend past the file's end are padded with the depth's zero hash.
/// </summary>
public static class MerkleV2
{
    /// <summary>
    /// Leaf size for BEP 52: each leaf is the SHA-256 of one 16 KiB block.
    /// </summary>
    public const int BlockSize = 16 * 1024;

    private static readonly byte[] Zero = new byte[32];

    /// <summary>
    /// Root of the subtree over <paramref name="data"/>, padded to <paramref name="leavesPow2"/>
    /// leaves (a power of two).
    /// </summary>
    public static byte[] Root(ReadOnlySpan<byte> data, int leavesPow2)
    {
        List<byte[]> layer = [];
        // The last block may be short and is hashed as it is, not zero-filled. If the data already
        // spans leavesPow2 leaves or more, no padding leaves are added.
        for (var o = 0; o < data.Length; o += BlockSize)
            layer.Add(SHA256.HashData(data.Slice(o, Math.Min(BlockSize, data.Length - o))));
        while (layer.Count < leavesPow2) layer.Add(Zero);
        return Reduce(layer);
    }

    /// <summary>
    /// Root of <paramref name="layer"/>: pairs hash as <c>SHA256(left ‖ right)</c>, and a row of
    /// odd length is padded with that depth's zero hash. The list passed in may be extended.
    /// </summary>
    public static byte[] Reduce(List<byte[]> layer)
    {
        ArgumentNullException.ThrowIfNull(layer);
        if (layer.Count == 0) return (byte[])Zero.Clone();
        // pad holds the zero-subtree hash for the current depth, starting at the leaf level.
        var pad = (byte[])Zero.Clone();
        Span<byte> h = stackalloc byte[64], z = stackalloc byte[64];
        List<byte[]> next;
        for (; layer.Count > 1; layer = next)
        {
            if (layer.Count % 2 == 1) layer.Add(pad);
            next = new List<byte[]>(layer.Count / 2);
            for (var i = 0; i < layer.Count; i += 2)
            {
                layer[i].CopyTo(h);
                layer[i + 1].CopyTo(h[32..]);
                next.Add(SHA256.HashData(h));
            }
            // Next row's pad is this row's pad climbed one level.
            pad.CopyTo(z); pad.CopyTo(z[32..]);
            pad = SHA256.HashData(z);
        }
        return layer[0];
    }

    /// <summary>Max leaves a piece region spans at this piece length.</summary>
    public static int LeavesPerPiece(long pieceLength) => (int)(pieceLength / BlockSize);

    /// <summary>Leaves for a file at or below one piece — one subtree ≈ one piece.</summary>
    public static int LeavesForSmallFile(long length)
    {
        // This rounds up to a power of two: 40,000 bytes is 3 blocks, padded to 4 leaves, and a
        // 0-byte file still gets 1 leaf.
        var n = (int)Math.Max(1, (length + BlockSize - 1) / BlockSize);
        var p = 1;
        while (p < n) p <<= 1;
        return p;
    }

    /// <summary>Whether a completed piece's bytes match known piece-layer hashes.</summary>
    public static bool PieceMatches(Metainfo meta, int piece, ReadOnlySpan<byte> data)
    {
        ArgumentNullException.ThrowIfNull(meta);
        if (meta.PieceLayers is null) return false;
        // Byte offset of the piece's start, computed in long so large torrents don't overflow int.
        var global = piece * meta.PieceLength;

        TorrentFile? file = null;
        foreach (var f in meta.Files)
            if (f.Offset <= global && global < f.Offset + f.Length && f.Length > 0) { file = f; break; }
        if (file?.PiecesRoot is null) return false;

        // The layer stores the LAST piece zero-padded — its data is a shorter view of the same
        // subtree, whose root by definition equals the stored hash. So hashing whatever bytes
        // we have is correct in every case; the leaf count just differs for small files.
        if (file.Length <= meta.PieceLength)
            return MemoryExtensions.SequenceEqual(Root(data, LeavesForSmallFile(file.Length)).AsSpan(), (ReadOnlySpan<byte>)file.PiecesRoot);

        // A file above one piece has its own entry in the piece layers, with 32 bytes per piece.
        var root = Root(data, LeavesPerPiece(meta.PieceLength));
        if (!meta.PieceLayers.TryGetValue(file.PiecesRoot, out var layer)) return false;

        // i is the piece's index within its file. For example, with 256 KiB pieces and a file at
        // offset 2 MiB, piece 10 is index 2, and its hash is layer bytes 64–95. A layer too short
        // for i gives false rather than throwing.
        var i = (int)((global - file.Offset) / meta.PieceLength);
        return i * 32 + 32 <= layer.Length && MemoryExtensions.SequenceEqual(root.AsSpan(), (ReadOnlySpan<byte>)layer.AsSpan(i * 32, 32));
    }
}
