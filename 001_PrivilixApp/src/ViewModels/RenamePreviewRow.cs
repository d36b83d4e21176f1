using Privilix.Core.Renaming;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Privilix.App.ViewModels;

/// <summary>
/// One renamed item, for the review dialog. The name box is plain text so the
/// user can edit it.
/// </summary>
public sealed partial class RenamePreviewRow : ObservableObject
{
    /// <summary>
    /// May be null, in which case edits are still marked but nobody is told.
    /// </summary>
    private readonly Action<RenamePreviewRow>? _edited;
    private bool _quiet;

    /// <param name="item">The item to show.</param>
    /// <param name="edited">Called, with this row, when the user edits the name.</param>
    public RenamePreviewRow(RenameItem item, Action<RenamePreviewRow>? edited)
    {
        // Kind is set before Update runs, because Update reads IsDisk.
        Kind = item.Kind;
        OldPath = item.OldPath;
        _edited = edited;
        Update(item, keepUserEdit: false);
    }

    /// <summary>What the item is. Not changed by the user.</summary>
    public RenameItemKind Kind { get; }

    /// <summary>The path now. Not changed by the user.</summary>
    public string OldPath { get; }

    /// <summary>Whether this is a virtual disk (name only, path fixed below).</summary>
    public bool IsDisk => Kind == RenameItemKind.Disk;

    /// <summary>Whether this is not a virtual disk (the whole path editable).</summary>
    public bool IsNotDisk => !IsDisk;

    /// <summary>The kind shown as words.</summary>
    public string Label => Kind switch
    {
        RenameItemKind.VirtualMachine => "VM folder",
        RenameItemKind.Checkpoint => "Checkpoint files",
        RenameItemKind.SmartPaging => "Smart paging",
        _ => "Virtual disk",
    };

    /// <summary>The icon glyph for the kind.</summary>
    public string Glyph => Kind switch
    {
        RenameItemKind.VirtualMachine => "\uE8B7",
        RenameItemKind.Checkpoint => "\uE81C",
        RenameItemKind.SmartPaging => "\uE7C3",
        _ => "\uEDA2",
    };

    /// <summary>The name now, on its own, for a disk.</summary>
    public string OldText => IsDisk ? Path.GetFileName(OldPath) : OldPath;

    /// <summary>The folder of a disk, for the line above its name.</summary>
    public string OldFolder => IsDisk ? Path.GetDirectoryName(OldPath) ?? string.Empty : string.Empty;

    /// <summary>
    /// The planner's new name: the file name for a disk, the full path otherwise.
    /// </summary>
    [ObservableProperty]
    public partial string NewText { get; private set; } = string.Empty;

    [ObservableProperty]
    public partial string NewFolder { get; private set; } = string.Empty;

    /// <summary>
    /// Copied from the planner: whether this item's path will change.
    /// </summary>
    [ObservableProperty]
    public partial bool Changes { get; private set; }

    /// <summary>The name the user can change.</summary>
    [ObservableProperty]
    private string _editableName = string.Empty;

    /// <summary>Whether the name box was changed by the user since it was last filled in by the planner.</summary>
    public bool IsUserEdited { get; private set; }

    /// <summary>
    /// Fills the preview in from the planner's answer.
    /// </summary>
    /// <param name="item">The planner's item.</param>
    /// <param name="keepUserEdit">Leave the user's own name in the box if there is one.</param>
    public void Update(RenameItem item, bool keepUserEdit)
    {
        ArgumentNullException.ThrowIfNull(item);
        // A disk shows and edits its file name only, with the folder on a separate line; every
        // other kind uses the full path.
        NewText = IsDisk ? Path.GetFileName(item.NewPath) : item.NewPath;
        NewFolder = IsDisk ? (Path.GetDirectoryName(item.NewPath) ?? string.Empty) : string.Empty;
        Changes = item.Changes;
        // The planner's name replaces the box unless the caller asks to keep edits and the user
        // has made one; the constructor always fills it.
        if (!keepUserEdit || !IsUserEdited)
        {
            // Muted so a value filled in by the planner is neither marked as the user's nor
            // reported through the callback.
            _quiet = true;
            EditableName = NewText;
            _quiet = false;
        }
    }

    partial void OnEditableNameChanged(string value)
    {
        if (_quiet)
        {
            return;
        }
        // The flag stays set for the life of the row; only the planner refilling the box with
        // keepUserEdit false overwrites the text, and the flag stays even then.
        IsUserEdited = true;
        _edited?.Invoke(this);
    }
}
