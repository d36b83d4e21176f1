namespace Privilix.Core.Renaming;

/// <summary>Path rules shared by renaming and moving a machine's folders.</summary>
public static class RenamePlanner
{
    /// <summary>Hyper-V's own default folder for machines; many machines share it.</summary>
    private const string DefaultVmFolder = @"C:\ProgramData\Microsoft\Windows\Hyper-V";

    /// <summary>A path without surrounding spaces or trailing separators; empty for null or blank.</summary>
    public static string Clean(string? path) =>
        string.IsNullOrWhiteSpace(path) ? string.Empty : path.Trim().TrimEnd('\\', '/');

    /// <summary>True when <paramref name="path"/> lies strictly below <paramref name="root"/>, ignoring case.</summary>
    public static bool IsUnder(string path, string root)
    {
        path = Clean(path);
        root = Clean(root);
        return root.Length > 0
            && path.Length > root.Length + 1
            && path.StartsWith(root, StringComparison.OrdinalIgnoreCase)
            && path[root.Length] is '\\' or '/';
    }

    /// <summary>
    /// True when <paramref name="folder"/> belongs to one machine alone: it is not Hyper-V's default
    /// folder, and no other machine keeps its files in it or below it.
    /// </summary>
    public static bool OwnsFolder(string folder, IEnumerable<string> otherVmRoots)
    {
        folder = Clean(folder);
        if (folder.Length == 0 || string.Equals(folder, DefaultVmFolder, StringComparison.OrdinalIgnoreCase))
            return false;
        return !otherVmRoots.Select(Clean).Any(o =>
            string.Equals(o, folder, StringComparison.OrdinalIgnoreCase) || IsUnder(o, folder));
    }
}
