/*
 * Immutable records that hold the outcome of a surface read scan with its failed ranges and
 * latency figures, a capacity probe comparing claimed and real size, and an erase run with its
 * passes and verification.
 */
using System.Buffers.Binary;
using System.Security.Cryptography;

namespace Privilix.Core.Usb;

public sealed record BadRange(long Offset, long Length, string Error);

public sealed record SurfaceScanResult(
    long BytesRead,
    IReadOnlyList<BadRange> BadRanges,
    int SlowCells,
    double MinLatencyMs,
    double AverageLatencyMs,
    double MaxLatencyMs,
    double BytesPerSecond,
    TimeSpan Elapsed)
{
    /// <summary>
    /// Sums every bad range's Length; ranges of 512 and 4096 bytes give 4608.
    /// </summary>
    public long BadBytes => BadRanges.Sum(r => r.Length);
    /// <summary>
    /// Only failed ranges count, so slow cells alone still leave the scan healthy.
    /// </summary>
    public bool IsHealthy => BadRanges.Count == 0;
}

public sealed record CapacityProbeResult(
    CapacityVerdict Verdict,
    long ClaimedBytes,
    long RealBytes,
    long TestedBytes,
    int BlocksTested,
    string Message,
    TimeSpan Elapsed);

public sealed record DeviceEraseResult(
    IReadOnlyList<global::Privilix.Core.Deletion.ErasePattern> Passes,
    long BytesWritten,
    bool Verified,
    long VerifyMismatches,
    bool TrimUsed,
    TimeSpan Elapsed);
