using System.Text.Json;

namespace Privilix.CopyEngine.Transfer;

/// <summary>
/// One file's progress snapshot in a transfer journal.
/// </summary>
public sealed class JournalFile
{
    /// <summary>
    /// Compared case-insensitively against the batch when a journal is matched, so a path that
    /// differs only in case still resumes.
    /// </summary>
    public string RelativePath { get; set; } = string.Empty;
    public long Length { get; set; }
    /// <summary>
    /// Part of the match key together with Length, so a source edited since the journal was written
    /// forces a fresh copy.
    /// </summary>
    public DateTime SourceWriteUtc { get; set; }

    /// <summary>Per-segment xxHash3 (16 hex digits), in order from the start.</summary>
    public List<string> Segments { get; set; } = [];

    /// <summary>The file is fully written and its length correct.</summary>
    public bool Complete { get; set; }

    /// <summary>The file's bytes on the target were re-read and matched.</summary>
    public bool Verified { get; set; }

    /// <summary>Whole-file hash over the segment hashes and length (lowercase hex), once Complete.</summary>
    public string Hash { get; set; } = string.Empty;
}

/// <summary>
/// The journal a copy keeps so an interrupted one can resume. Written to
/// <see cref="FileName"/> at the destination root.
/// </summary>
public sealed class TransferJournal
{
    public const string FileName = "privilix-transfer.json";
    private static readonly JsonSerializerOptions Json = new() { WriteIndented = true };

    /// <summary>
    /// Never checked on load; only the fields compared in Matches decide whether a journal is
    /// reused.
    /// </summary>
    public int Version { get; set; } = 1;

    /// <summary>"copying" | "complete".</summary>
    public string State { get; set; } = "copying";

    /// <summary>
    /// A journal only matches a copier using the same segment size, because segment hashes and
    /// resume offsets are counted in these units.
    /// </summary>
    public int SegmentBytes { get; set; }
    public DateTimeOffset Started { get; set; } = DateTimeOffset.Now;
    public DateTimeOffset Updated { get; set; } = DateTimeOffset.Now;
    public List<JournalFile> Files { get; set; } = [];

    /// <summary>Loads the journal in `folder`, or null if there isn't a usable one.</summary>
    public static TransferJournal? TryLoad(string folder)
    {
        var path = Path.Combine(folder, FileName);
        try
        {
            // A missing, unreadable or malformed journal yields null, and the caller treats that
            // as a new copy.
            return File.Exists(path)
                ? JsonSerializer.Deserialize<TransferJournal>(File.ReadAllBytes(path))
                : null;
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    /// <summary>Writes the journal atomically, so a kill mid-save keeps the old one.</summary>
    public void Save(string folder)
    {
        Updated = DateTimeOffset.Now;
        var path = Path.Combine(folder, FileName);
        // Writing to a side file and then moving it over the journal means a reader only ever sees
        // a complete old or new journal.
        var tmp = path + ".tmp";
        using (var stream = new FileStream(tmp, FileMode.Create, FileAccess.Write, FileShare.None, 4096, FileOptions.WriteThrough))
        {
            stream.Write(JsonSerializer.SerializeToUtf8Bytes(this, Json));
            // The flush to disk comes before the move, so the renamed file never points at
            // unwritten data after power loss or unplugging.
            stream.Flush(flushToDisk: true);
        }
        File.Move(tmp, path, overwrite: true);
    }

    /// <summary>True if this journal describes exactly this batch and segment size.</summary>
    public bool Matches(IReadOnlyList<(TransferFile File, long Length, DateTime Modified)> files, int segmentBytes)
    {
        // Count is checked first because Zip stops at the shorter list and would otherwise accept
        // a journal whose list is a prefix of the batch.
        if (SegmentBytes != segmentBytes || Files.Count != files.Count)
        {
            return false;
        }
        // Order matters: file i of the journal must be file i of the batch, because the copier
        // indexes both lists by the same position.
        return Files.Zip(files).All(p => string.Equals(p.First.RelativePath, p.Second.File.RelativePath, StringComparison.OrdinalIgnoreCase)
            && p.First.Length == p.Second.Length
            && p.First.SourceWriteUtc == p.Second.Modified);
    }
}
