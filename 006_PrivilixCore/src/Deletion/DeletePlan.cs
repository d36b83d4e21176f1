using Privilix.Core.Models;

namespace Privilix.Core.Deletion;

/// <summary>
/// A planned deletion: the VM, its files (each with keep/erase/remove
/// classification), the folders, the overwrite schedule,
/// and what blocked or warned around it.
/// </summary>
public sealed record DeletePlan
{
    /// <summary>The request this plan answers.</summary>
    public required DeleteRequest Request { get; init; }

    public required string VmName { get; init; }

    /// <summary>
    /// Left at the enum default when not set.
    /// </summary>
    public VmState State { get; init; }

    /// <summary>
    /// Empty string when no configuration location was given.
    /// </summary>
    public string ConfigurationLocation { get; init; } = string.Empty;

    public int CheckpointCount { get; init; }

    public IReadOnlyList<DeletionFile> Files { get; init; } = Array.Empty<DeletionFile>();
    public IReadOnlyList<string> Folders { get; init; } = Array.Empty<string>();
    public IReadOnlyList<ErasePattern> Passes { get; init; } = Array.Empty<ErasePattern>();

    /// <summary>
    /// What stops the run; empty when the plan may run.
    /// </summary>
    public IReadOnlyList<string> Blockers { get; init; } = Array.Empty<string>();

    /// <summary>What to know.</summary>
    public IReadOnlyList<string> Warnings { get; init; } = Array.Empty<string>();

    /// <summary>
    /// The plan may run only when no blocker was recorded; warnings never stop it.
    /// </summary>
    public bool CanRun => Blockers.Count == 0;

    public DeleteMethod Method => Request.Method;

    /// <summary>Verification runs only when there are overwrite passes.</summary>
    public bool Verify => Request.VerifyErase && Passes.Count > 0;

    /// <summary>
    /// Counts every file whose IsRemoved is set, so this can include erased files as well as plain
    /// removals.
    /// </summary>
    public long RemoveBytes => Files.Where(f => f.IsRemoved).Sum(f => f.Bytes);

    /// <summary>
    /// Only files marked Erase are overwritten, so this is the base that WriteBytes multiplies.
    /// </summary>
    public long EraseBytes => Files.Where(f => f.Action == DeletionAction.Erase).Sum(f => f.Bytes);

    /// <summary>Erased bytes times the number of overwrite passes.</summary>
    public long WriteBytes => EraseBytes * Passes.Count;

    public int RemoveCount => Files.Count(f => f.IsRemoved);

    public int KeepCount => Files.Count(f => f.Action == DeletionAction.Keep);
}
