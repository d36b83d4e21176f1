using Privilix.Core.Models;

namespace Privilix.Core.Moving;

/// <summary>
/// The outcome of a physical move.
/// </summary>
public sealed record MoveResult
{
    /// <summary>The VM this move belonged to.</summary>
    public required Guid VmId { get; init; }

    /// <summary>Name of the VM, for the operator's log.</summary>
    public required string VmName { get; init; }

    /// <summary>The method that ran.</summary>
    public MoveMethod Method { get; init; }

    /// <summary>Old VM-level folder.</summary>
    public string OldRoot { get; init; } = string.Empty;

    /// <summary>New VM-level folder.</summary>
    public string NewRoot { get; init; } = string.Empty;

    /// <summary>Bytes moved.</summary>
    public long Bytes { get; init; }

    /// <summary>Files moved.</summary>
    public int FileCount { get; init; }

    /// <summary>
    /// True when the moved files were verified.
    /// </summary>
    public bool Verified { get; init; }

    /// <summary>True when both folders were on one volume.</summary>
    public bool SameVolume { get; init; }

    /// <summary>How long the move took, end to end.</summary>
    public TimeSpan Elapsed { get; init; }

    /// <summary>
    /// Paths that could not be removed.
    /// </summary>
    public IReadOnlyList<string> Leftovers { get; init; } = [];

    /// <summary>Anything else worth telling the operator, in plain text.</summary>
    public IReadOnlyList<string> Warnings { get; init; } = [];
}
