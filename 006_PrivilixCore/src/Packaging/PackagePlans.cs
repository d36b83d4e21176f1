/*
 * These records pass between PackagePlanner and the code that runs archives, restores and USB
 * copies: requests, the plans built from them, and the results. Every plan carries blockers and
 * warnings, and its CanRun is true exactly when Blockers is empty, so warnings never stop a run.
 * Free-space fields default to -1, which the planner treats as unknown and does not check.
 */
using Privilix.Core.Models;

namespace Privilix.Core.Packaging;

/// <summary>One file of a package: where it is read from and its path inside the package.</summary>
public sealed record PackageFile(string Source, string RelativePath, long Bytes, PackageFileKind Kind, bool Compactable = false)
{
    /// <summary>
    /// The name comes from the path inside the package, not from Source.
    /// </summary>
    public string Name => Path.GetFileName(RelativePath);
}

public sealed record ArchivePlan
{
    public required ArchiveRequest Request { get; init; }
    public string VmName { get; init; } = string.Empty;
    public IReadOnlyList<PackageFile> Files { get; init; } = [];
    public long TotalBytes { get; init; }
    /// <summary>A rough size of the finished archive.</summary>
    public long EstimatedBytes { get; init; }
    /// <summary>
    /// -1 stands for an unknown free size, and the planner skips its space check for it.
    /// </summary>
    public long DestinationFreeBytes { get; init; } = -1;
    public string DestinationFileSystem { get; init; } = string.Empty;
    public bool WillCompact { get; init; }
    public IReadOnlyList<string> Blockers { get; init; } = [];
    public IReadOnlyList<string> Warnings { get; init; } = [];
    /// <summary>
    /// Warnings do not count here; only blockers stop the archive.
    /// </summary>
    public bool CanRun => Blockers.Count == 0;
}

public sealed record ArchiveResult(
    string Path,
    string VmName,
    long UncompressedBytes,
    long ArchiveBytes,
    long CompactionSavedBytes,
    bool Verified,
    TimeSpan Elapsed,
    int Reconnects,
    IReadOnlyList<string> Warnings)
{
    /// <summary>Archive size as a share of the machine's files.</summary>
    public double Ratio => UncompressedBytes > 0 ? (double)ArchiveBytes / UncompressedBytes : 1;
}

public sealed record RestoreRequest
{
    public required string SourcePath { get; init; }
    public string NewName { get; init; } = string.Empty;
    public string DestinationFolder { get; init; } = string.Empty;
    /// <summary>
    /// Verification and new MAC addresses are on unless the caller turns them off.
    /// </summary>
    public bool Verify { get; init; } = true;
    public bool RegenerateMacAddresses { get; init; } = true;
}

public sealed record RestorePlan
{
    public required RestoreRequest Request { get; init; }
    public RestoreSourceKind SourceKind { get; init; }
    public VmPackageManifest? Manifest { get; init; }
    public IReadOnlyList<PackageFile> Files { get; init; } = [];
    public long TotalBytes { get; init; }
    /// <summary>
    /// -1 means the free size is unknown, as in the other plans.
    /// </summary>
    public long DestinationFreeBytes { get; init; } = -1;
    public IReadOnlyList<string> Blockers { get; init; } = [];
    public IReadOnlyList<string> Warnings { get; init; } = [];
    public bool CanRun => Blockers.Count == 0;
}

public sealed record RestoreResult(
    Guid NewVmId,
    string NewName,
    string Location,
    long Bytes,
    bool Verified,
    TimeSpan Elapsed,
    IReadOnlyList<string> Warnings);

public sealed record UsbCopyRequest
{
    public required Guid VmId { get; init; }
    public required string DriveRoot { get; init; }
    public UsbCopyMode Mode { get; init; }
    /// <summary>
    /// PlanUsb reads Level only when Mode is Archive; a folder copy ignores it.
    /// </summary>
    public ArchiveLevel Level { get; init; } = ArchiveLevel.Balanced;
    public bool Verify { get; init; } = true;
    public bool CheckAuthenticity { get; init; }
    public bool EjectWhenDone { get; init; }
}

public sealed record UsbCopyPlan
{
    public required UsbCopyRequest Request { get; init; }
    public string VmName { get; init; } = string.Empty;
    /// <summary>
    /// Null when no drive was found; the plan then carries a blocker and an empty Destination.
    /// </summary>
    public UsbDrive? Drive { get; init; }
    public string Destination { get; init; } = string.Empty;
    public IReadOnlyList<PackageFile> Files { get; init; } = [];
    public long TotalBytes { get; init; }
    /// <summary>Bytes a previous, interrupted copy already committed to the drive.</summary>
    public long ResumableBytes { get; init; }
    /// <summary>Space the copy needs on the drive.</summary>
    public long RequiredBytes { get; init; }
    /// <summary>The drive is FAT32 and a file is too large for it: formatting it would let the copy run.</summary>
    public bool NeedsFormat { get; init; }
    public IReadOnlyList<string> Blockers { get; init; } = [];
    public IReadOnlyList<string> Warnings { get; init; } = [];
    public bool CanRun => Blockers.Count == 0;
}

/// <summary>
/// Reports both Bytes and BytesWritten, along with ResumedBytes, so a resumed copy can show what
/// was already on the drive.
/// </summary>
public sealed record UsbCopyResult(
    string Destination,
    string VmName,
    UsbCopyMode Mode,
    long Bytes,
    long BytesWritten,
    bool Verified,
    TimeSpan Elapsed,
    int Reconnects,
    int Retries,
    long ResumedBytes,
    bool Ejected,
    string? EjectMessage,
    string? Authenticity,
    IReadOnlyList<string> Warnings);
