/*
 * Records that carry a rename through its stages: a plan of old and new names, roots and touched
 * items with blockers and warnings, a progress report per step, and the final result. The plan's
 * derived flags read only its own fields, so CanRun holds exactly when Blockers is empty, and both
 * file-moving flags stay false whenever the request does not ask to rename files.
 */
namespace Privilix.Core.Renaming;

/// <summary>What a rename will change; built again right before it runs.</summary>
public sealed record RenamePlan
{
    public required RenameRequest Request { get; init; }
    public string OldName { get; init; } = string.Empty;
    public string NewName { get; init; } = string.Empty;
    public string OldRoot { get; init; } = string.Empty;
    public string NewRoot { get; init; } = string.Empty;
    public string OldSnapshotRoot { get; init; } = string.Empty;
    public string NewSnapshotRoot { get; init; } = string.Empty;
    public string OldSmartPagingRoot { get; init; } = string.Empty;
    public string NewSmartPagingRoot { get; init; } = string.Empty;
    /// <summary>Every folder and file the rename touches.</summary>
    public IReadOnlyList<RenameItem> Items { get; init; } = [];
    public IReadOnlyList<string> Blockers { get; init; } = [];
    public IReadOnlyList<string> Warnings { get; init; } = [];

    /// <summary>
    /// Filtered from Items again on every read, so each access builds a new list.
    /// </summary>
    public IReadOnlyList<RenameItem> Disks => Items.Where(i => i.Kind == RenameItemKind.Disk).ToList();
    public bool RenamesDisplayName => !string.Equals(OldName, NewName, StringComparison.Ordinal);
    /// <summary>
    /// Only non-disk items count here, while MovesFiles below also counts disks, so a plan whose
    /// only change is a disk moves files but not configuration.
    /// </summary>
    public bool MovesConfiguration => Request.RenameFiles && Items.Any(i => i.Kind != RenameItemKind.Disk && i.Changes);
    public bool MovesFiles => Request.RenameFiles && Items.Any(i => i.Changes);
    public bool CanRun => Blockers.Count == 0;
}

public sealed record RenameProgress(RenameStep Step, string Message, double Fraction = 0);

public sealed record RenameResult(
    Guid VmId,
    string OldName,
    string NewName,
    IReadOnlyList<RenameItem> Moved,
    IReadOnlyList<string> NotRemoved,
    IReadOnlyList<string> Warnings,
    string? UndoScriptPath,
    TimeSpan Elapsed);
