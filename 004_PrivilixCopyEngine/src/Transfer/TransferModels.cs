namespace Privilix.CopyEngine.Transfer;

/// <summary>One file of a transfer: its source and its path under the destination folder.</summary>
public sealed record TransferFile(string Source, string RelativePath);

/// <summary>What a transfer put on the target for one file. ResumedAt is the offset a resumed copy continued from.</summary>
public sealed record TransferredFile(string Source, string Destination, long Length, string Hash, bool Verified, long ResumedAt);

public sealed record TransferOptions
{
    /// <summary>Unit of commit and resume: each segment is flushed and journalled. Default 64 MiB.</summary>
    public int SegmentBytes { get; init; } = 64 << 20;

    /// <summary>Read and write size; must divide SegmentBytes and be a multiple of 4 KiB. Default 4 MiB.</summary>
    public int ChunkBytes { get; init; } = 4 << 20;

    /// <summary>Read every file back from the target after copying.</summary>
    public bool Verify { get; init; } = true;

    public TargetOptions Target { get; init; } = new();
}

public enum TransferStage
{
    Copying,
    Verifying,
    WaitingForDevice,
    Completed,
    Waiting = WaitingForDevice,
}

/// <summary>How the target device is behaving. Struggling is the name the package steps use for Pacing.</summary>
public enum TargetCondition
{
    Normal,
    Pacing,
    WaitingForDevice,
    Struggling = Pacing,
}

/// <summary>One snapshot of a transfer; ResumedBytes were already on the target from an earlier run.</summary>
public sealed record TransferProgress(
    TransferStage Stage,
    long BytesDone,
    long BytesTotal,
    int FileIndex,
    int FileCount,
    string CurrentFile,
    double BytesPerSecond,
    double InstantBytesPerSecond,
    TimeSpan? Eta,
    int Retries,
    int Reconnects,
    TargetCondition Condition,
    double LatencyMs,
    long ResumedBytes,
    double OverallFraction);
