using Privilix.Core.Moving;
using Privilix.Core.Utilities;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Privilix.App.ViewModels;

/// <summary>
/// One drive offered by the Move dialog's target picker.
/// </summary>
public sealed partial class MoveTargetItem : ObservableObject
{
    /// <summary>
    /// Everything but IsSelected is fixed here, and only IsSelected raises change notifications. A
    /// new problem or recommendation therefore needs a new item. When both flags are true, Tag
    /// shows "THIS VM'S DRIVE".
    /// </summary>
    public MoveTargetItem(MoveTarget target, string? problem, bool isCurrent, bool isRecommended)
    {
        Target = target;
        Problem = problem;
        IsCurrent = isCurrent;
        IsRecommended = isRecommended;
    }

    /// <summary>
    /// Letter, Name, FileSystem, SpaceText and UsedFraction read this on every access rather than
    /// copying it.
    /// </summary>
    public MoveTarget Target { get; }

    /// <summary>
    /// Why this drive cannot be chosen, or null when it can. Shown under
    /// the name instead of a separate "Blocked" tag, because a reason
    /// tells the user what to DO and a label does not.
    /// </summary>
    public string? Problem { get; }

    /// <summary>
    /// The drive this VM already lives on. The verified move renames
    /// inside it instead of copying.
    /// </summary>
    public bool IsCurrent { get; }

    /// <summary>
    /// The one the system chose when this list was built.
    /// </summary>
    public bool IsRecommended { get; }

    /// <summary>
    /// Only Problem decides this. The current drive or the Windows drive stays selectable unless a
    /// problem is given. Tag also outranks the system flag: a recommended Windows drive shows
    /// "RECOMMENDED".
    /// </summary>
    public bool IsUsable => Problem is null;

    /// <summary>Drive letter.</summary>
    public string Letter => Target.Letter;

    /// <summary>The volume label (e.g. "OSDisk", "Data"), or "Local Disk"
    /// for one that has none, which every Windows user reads.</summary>
    public string Name =>
        string.IsNullOrWhiteSpace(Target.Label) ? "Local Disk" : Target.Label!;

    /// <summary>NTFS / ReFS / FAT32, or "?" when it is not known.</summary>
    public string FileSystem => string.IsNullOrEmpty(Target.FileSystem) ? "?" : Target.FileSystem!;

    /// <summary>
    /// "115.1 GB free of 126.4 GB". Free space is the figure that
    /// decides everything, so it leads.
    /// </summary>
    public string SpaceText =>
        $"{ByteFormatter.Format(Target.FreeBytes, 1)} free of {ByteFormatter.Format(Target.TotalBytes, 1)}";

    /// <summary>How full the volume already is, for the bar.</summary>
    public double UsedFraction => Target.UsedFraction;

    /// <summary>
    /// The single word that states what the drive means, or empty for a
    /// plain one.
    /// </summary>
    public string Tag =>
        IsCurrent ? "THIS VM'S DRIVE" :
        IsRecommended ? "RECOMMENDED" :
        Target.IsSystem ? "WINDOWS" :
        string.Empty;

    /// <summary>
    /// The line under the counts. A problem wins over everything.
    /// </summary>
    public string Note =>
        Problem ??
        (IsCurrent ? "Another folder here: the verified move renames, nothing is copied" :
        Target.IsSystem ? "Windows is installed here" :
        "Ready");

    /// <summary>Whether this drive is the selected one.</summary>
    [ObservableProperty]
    public partial bool IsSelected { get; set; }
}
