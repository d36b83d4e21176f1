using Privilix.Core.Deletion;

namespace Privilix.Core.Usb;

public sealed record EraseRequest
{
    public required string Root { get; init; }
    public IReadOnlyList<ErasePattern> Passes { get; init; } = [ErasePattern.Zeros];
    public bool Verify { get; init; } = true;
    public bool TrimFirst { get; init; }
    /// <summary>Save the partition table first, so it can be written back.</summary>
    public bool Snapshot { get; init; } = true;
}

public sealed record FormatRequest
{
    public required string Root { get; init; }
    public UsbPreset Preset { get; init; }
    /// <summary>Used only with <see cref="UsbPreset.Custom"/>.</summary>
    public UsbFileSystem FileSystem { get; init; }
    /// <summary>Used only with <see cref="UsbPreset.Custom"/>.</summary>
    public PartitionScheme Scheme { get; init; }
    public string Label { get; init; } = string.Empty;
    /// <summary>0 picks the default for the size.</summary>
    public int ClusterBytes { get; init; }
    /// <summary>Write every sector instead of only the file system structures.</summary>
    public bool Full { get; init; }
    public bool Snapshot { get; init; } = true;
}

public sealed record FormatResult(
    string Root,
    UsbFileSystem FileSystem,
    PartitionScheme Scheme,
    int ClusterBytes,
    long VolumeBytes,
    string Label,
    string? SnapshotPath,
    bool Verified,
    TimeSpan Elapsed);

public sealed record ImageBackupRequest(string Root, string DestinationPath, bool Verify = true);

public sealed record ImageWriteRequest
{
    public required string Root { get; init; }
    public required string SourcePath { get; init; }
    public bool Verify { get; init; } = true;
    public bool Snapshot { get; init; } = true;
}

public sealed record BenchmarkResult(
    double SequentialReadBytesPerSecond,
    double? SequentialWriteBytesPerSecond,
    double RandomReadIops,
    double? RandomWriteIops,
    double RandomReadLatencyMs,
    double RandomReadLatencyP99Ms,
    string Classification,
    TimeSpan Duration);

/// <summary>What a file is, told by its first bytes. <see cref="Problem"/> blocks writing it; <see cref="Warning"/> does not.</summary>
public sealed record DiskImageInfo(
    string Path,
    long Bytes,
    DiskImageKind Kind,
    PartitionScheme? Scheme,
    string Description,
    string? Problem,
    string? Warning);
