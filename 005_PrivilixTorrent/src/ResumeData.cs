/*
 * Serializes a torrent's held pieces, transfer totals, folder, pick mode and per-file priorities
 * as a bencoded dictionary. Decode reads them back only when the format tag and piece count match
 * the given metainfo.
 */
namespace Privilix.Torrent;

/// <summary>State saved between sessions so a torrent skips its recheck at startup.</summary>
public sealed record ResumeData(
    Bitfield Have,
    long Uploaded,
    long Downloaded,
    string DownloadFolder,
    PickMode Mode,
    IReadOnlyList<int> FilePriorities)
{
    public byte[] Encode()
    {
        // The saved timestamp is written here but Decode never reads it.
        var root = new BDict
        {
            ["format"] = new BString("xerogent-resume-1"),
            ["have"] = new BString(Have.Bytes.ToArray()),
            ["pieces"] = new BInteger(Have.Length),
            ["uploaded"] = new BInteger(Uploaded),
            ["downloaded"] = new BInteger(Downloaded),
            ["folder"] = new BString(DownloadFolder),
            ["mode"] = new BInteger((int)Mode),
            ["saved"] = new BInteger(DateTimeOffset.UtcNow.ToUnixTimeSeconds()),
        };
        var priorities = new BList();
        foreach (var p in FilePriorities) priorities.Add(new BInteger(p));
        root["priorities"] = priorities;
        return root.Encode();
    }

    /// <summary>Returns null when the data is missing, corrupt, or for a different torrent.</summary>
    public static ResumeData? Decode(ReadOnlySpan<byte> bytes, Metainfo meta)
    {
        ArgumentNullException.ThrowIfNull(meta);
        try
        {
            // A different piece count rejects the data, since the stored bitfield would not line
            // up with this torrent's pieces.
            if (BValue.Parse(bytes) is not BDict root || root.Text("format") != "xerogent-resume-1" ||
                root.Number("pieces") != meta.PieceCount)
                return null;
            // A missing have entry yields an empty byte array, so no pieces are treated as held.
            var have = new Bitfield(meta.PieceCount, root.Bytes("have") ?? []);
            var priorities = root.List("priorities")?.Items.OfType<BInteger>().Select(i => (int)i.Value).ToList() ?? [];
            while (priorities.Count < meta.Files.Count) priorities.Add(1);
            return new ResumeData(
                have,
                root.Number("uploaded") ?? 0,
                root.Number("downloaded") ?? 0,
                root.Text("folder") ?? string.Empty,
                (PickMode)(root.Number("mode") ?? 0),
                priorities);
        }
        catch (Exception e) when (e is BencodeException or ArgumentException)
        {
            // Only bencode and argument errors become null; any other exception propagates to the
            // caller.
            return null;
        }
    }
}
