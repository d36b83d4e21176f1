/*
 * An immutable snapshot of a copy's progress. It holds totals for the whole job and the current
 * file, speed rates, an optional ETA, and a retry count.
 */
namespace Privilix.CopyEngine;

public sealed record CopyProgress(
    CopyStage Stage,
    long BytesDone,
    long BytesTotal,
    int FileIndex,
    int FileCount,
    string CurrentFile,
    long CurrentFileDone,
    long CurrentFileTotal,
    double BytesPerSecond,
    double InstantBytesPerSecond,
    TimeSpan? Eta,
    int Retries,
    double OverallFraction);
