namespace Privilix.Core.Cloning;

/// <summary>What the clone dialog asks for.</summary>
public sealed record CloneRequest
{
    public required Guid SourceVmId { get; init; }
    public required string NewName { get; init; }
    public required string DestinationFolder { get; init; }
    public bool VerifyCopy { get; init; } = true;
    public bool RegenerateMacAddresses { get; init; } = true;
    public bool StartAfterClone { get; init; }
}

/// <summary>One file the clone will write.</summary>
public sealed record PlannedFile(string SourcePath, string DestinationPath, long Bytes, PlannedFileKind Kind)
{
    public string SourceName => Path.GetFileName(SourcePath);
    public string DestinationName => Path.GetFileName(DestinationPath);
}

/// <summary>A checked clone: the files, their size, the destination and what blocks or warns.</summary>
public sealed record ClonePlan
{
    public required CloneRequest Request { get; init; }
    public string SourceName { get; init; } = string.Empty;
    public IReadOnlyList<PlannedFile> Files { get; init; } = [];
    public long TotalBytes { get; init; }
    public long DestinationFreeBytes { get; init; } = -1;
    public string DestinationFileSystem { get; init; } = string.Empty;
    public IReadOnlyList<string> Blockers { get; init; } = [];
    public IReadOnlyList<string> Warnings { get; init; } = [];
    public bool CanRun => Blockers.Count == 0;
    /// <summary>Free space left after the copy; -1 when the free space is unknown.</summary>
    public long FreeBytesAfter => DestinationFreeBytes < 0 ? -1 : DestinationFreeBytes - TotalBytes;
}
