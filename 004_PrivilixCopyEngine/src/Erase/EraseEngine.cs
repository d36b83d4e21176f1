/*
 * Defines the settings for an erase run as an immutable record with defaults, and a progress
 * snapshot record with stage, pass, byte counts, speeds, ETA, retries and overall fraction.
 */
using System.Threading.Channels;
using Privilix.Core.Deletion;

namespace Privilix.CopyEngine.Erase;

public sealed record EraseOptions
{
    /// <summary>8 MiB blocks — large enough to drive a removable drive at its best
    /// write speed.</summary>
    public int ChunkBytes { get; init; } = 8 << 20;
    public int QueueDepth { get; init; } = 4;
    public bool Verify { get; init; } = true;
    public int MaxRetries { get; init; } = 5;
    public bool DeleteAfterErase { get; init; } = true;
}

/// <summary>
/// As a positional record, every value is set once in constructor order, and two snapshots compare
/// equal when all their fields match.
/// </summary>
public sealed record EraseProgress(
    EraseStage Stage,
    int Pass,
    int PassCount,
    ErasePattern Pattern,
    long BytesDone,
    long BytesTotal,
    int FileIndex,
    int FileCount,
    string? CurrentFile,
    double BytesPerSecond,
    double InstantBytesPerSecond,
    TimeSpan? Eta,
    int Retries,
    double OverallFraction);
