using Privilix.CopyEngine.Transfer;

namespace Privilix.CopyEngine.Zip;

/// <summary>
/// Snapshot of a zip operation, in either direction. Byte counts are the
/// <b>uncompressed</b> (tree) sizes, and <see cref="BytesTotal"/> is the sum of the
/// entries' lengths. <see cref="CompressedBytes"/> is the archive bytes moved and
/// <see cref="Ratio"/> is the saving. <see cref="EntryIndex"/> is the 0-based index
/// of the entry being produced/consumed, <see cref="CurrentEntry"/> its archive path.
/// </summary>
/// <remarks>
/// <para>
/// Speeds are <b>uncompressed bytes per second</b>. <see cref="BytesPerSecond"/> is the
/// average since the operation started; <see cref="InstantBytesPerSecond"/> is a
/// short-window rate. <see cref="Eta"/> may be null when no estimate is available.
/// </para>
/// <para>
/// <see cref="Condition"/>, <see cref="LatencyMs"/>, <see cref="Retries"/>,
/// <see cref="Reconnects"/> and <see cref="OverallFraction"/> are the shared
/// transfer signal (see <see cref="TargetCondition"/>), the same ones a copy reports.
/// </para>
/// </remarks>
public sealed record ZipProgress(
    ZipStage Stage,
    long BytesDone,
    long BytesTotal,
    long CompressedBytes,
    int EntryIndex,
    int EntryCount,
    string CurrentEntry,
    double BytesPerSecond,
    double InstantBytesPerSecond,
    TimeSpan? Eta,
    int Retries,
    int Reconnects,
    TargetCondition Condition,
    double LatencyMs,
    double OverallFraction)
{
    /// <summary>Compressed/Uncompressed; 0 before any bytes are known.</summary>
    public double Ratio =>
        BytesDone > 0L ? (double)CompressedBytes / BytesDone : 0.0;
}

/// <summary>Outcome of a zip operation (write <b>or</b> restore).</summary>
/// <param name="Entries">What was written, in archive order.</param>
/// <param name="Uncompressed">Uncompressed bytes; 0 when unknown.</param>
/// <param name="Compressed">Archive bytes moved.</param>
public sealed record ZipWriteResult(
    string Path,
    IReadOnlyList<ZipEntryInfo> Entries,
    long Uncompressed,
    long Compressed,
    TimeSpan Elapsed,
    int Retries,
    int Reconnects);

/// <summary>
/// What a restore put on disk for one zip entry: its archive name, destination path,
/// length, CRC-32 and tree hash.
/// </summary>
public sealed record ZipExtractedEntry(
    string Name,
    string Destination,
    long Length,
    uint Crc32,
    string TreeHash,
    bool Parallel);
