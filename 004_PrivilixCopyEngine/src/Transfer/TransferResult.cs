/*
 * Summarises a finished copy: per-file results, elapsed time, total bytes, retries, reconnects and
 * bytes resumed.
 */
namespace Privilix.CopyEngine.Transfer;

public sealed record TransferResult(
    IReadOnlyList<TransferredFile> Files,
    TimeSpan Elapsed,
    long Bytes,
    int Retries,
    int Reconnects,
    long ResumedBytes);
