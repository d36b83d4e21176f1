namespace Privilix.Core.Renaming;

/// <summary>Parametre for en omdøbningsoperation.</summary>
public sealed record RenameRequest(Guid VmId, string NewName, bool RenameFiles = true)
{
    /// <summary>Diskfilnavne; nøgler sammenlignes uden hensyn til store/små bogstaver.</summary>
    public IReadOnlyDictionary<string, string> DiskFileNames { get; init; }
        = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
}

/// <summary>Element-ændring ved omdøbning.</summary>
public sealed record RenameItem(RenameItemKind Kind, string OldPath, string NewPath, long Bytes = 0)
{
    /// <summary>Sand hvis stien ændres.</summary>
    public bool Changes => !string.Equals(OldPath, NewPath, StringComparison.Ordinal);
    /// <summary>Kun filnavn ved diskfil; ellers fuld sti.</summary>
    public string OldName => Kind == RenameItemKind.Disk ? Path.GetFileName(OldPath) : OldPath;
    /// <summary>Filnavn ved diskfil; ellers fuld sti.</summary>
    public string NewName => Kind == RenameItemKind.Disk ? Path.GetFileName(NewPath) : NewPath;
}
