using Privilix.Core.Models;

namespace Privilix.Core.Moving;

/// <summary>
/// Everything the move dialog needs to show before the operator commits: what would move, how much
/// space is required, whether that space is available, and whether either method is currently
/// available.
/// </summary>
public sealed record MovePlan
{
    /// <summary>
    /// The request this plan was built from.
    /// </summary>
    public required MoveRequest Request { get; init; }

    /// <summary>Name of the VM being moved, for display.</summary>
    public required string VmName { get; init; }

    /// <summary>The VM's state when the plan was taken.</summary>
    public VmState State { get; init; }

    /// <summary>Current VM-level folder.</summary>
    public string OldRoot { get; init; } = string.Empty;

    /// <summary>Destination VM-level folder.</summary>
    public string NewRoot { get; init; } = string.Empty;

    /// <summary>Current <c>Snapshots</c> folder, whether or not it exists.</summary>
    public string OldSnapshotRoot { get; init; } = string.Empty;

    /// <summary>Destination <c>Snapshots</c> folder.</summary>
    public string NewSnapshotRoot { get; init; } = string.Empty;

    /// <summary>Current <c>Smart Paging</c> folder, whether or not it exists.</summary>
    public string OldSmartPagingRoot { get; init; } = string.Empty;

    /// <summary>Destination <c>Smart Paging</c> folder.</summary>
    public string NewSmartPagingRoot { get; init; } = string.Empty;

    /// <summary>What would be moved.</summary>
    public IReadOnlyList<MoveFile> Files { get; init; } = [];

    /// <summary>Total bytes of the files to move.</summary>
    public long TotalBytes { get; init; }

    /// <summary>True when current and destination are on the same volume.</summary>
    public bool SameVolume { get; init; }

    /// <summary>
    /// Free space on the destination volume, or <c>-1</c> when it could not be read.
    /// </summary>
    public long DestinationFreeBytes { get; init; } = -1;

    /// <summary>File system of the destination volume, or empty when it could not be read.</summary>
    public string DestinationFileSystem { get; init; } = string.Empty;

    /// <summary>
    /// Why the verified move is blocked, or null when it is available.
    /// </summary>
    public string? VerifiedUnavailable { get; init; }

    /// <summary>Why the live move is blocked, or null when it is available.</summary>
    public string? LiveUnavailable { get; init; }

    /// <summary>The recommended method.</summary>
    public MoveMethod RecommendedMethod { get; init; }

    /// <summary>
    /// Reasons the move cannot run at all. Empty when <see cref="CanRun"/> is true.
    /// </summary>
    public IReadOnlyList<string> Blockers { get; init; } = [];

    /// <summary>Reasons worth showing that do not block.</summary>
    public IReadOnlyList<string> Warnings { get; init; } = [];

    /// <summary>
    /// True when no blockers were found and a method was chosen.
    /// </summary>
    public bool CanRun => Blockers.Count == 0 && Request.Method != MoveMethod.None;

    /// <summary>
    /// Bytes of <see cref="TotalBytes"/> that need free space. A same-volume verified move needs
    /// none.
    /// </summary>
    public long BytesNeeded => SameVolume && Request.Method == MoveMethod.Verified ? 0 : TotalBytes;

    /// <summary>Free space left on the destination volume after the move, or <c>-1</c> when the free space is unknown.</summary>
    public long FreeBytesAfter => DestinationFreeBytes < 0 ? -1 : DestinationFreeBytes - BytesNeeded;
}
