using System;
using System.IO;

namespace Privilix.App.Services;

/// <summary>
/// Persists the version that last triggered the "what's new" poup so the dialog appears
/// exactly once per release rather than on every launch. Fire-and-forget: any I/O failure
/// falls back to "not shown", which merely risks showing the popup once more.
/// </summary>
public static class UpdatePopupMemory
{
    private static readonly string FilePath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "Privilix", "update-popup.txt");

    /// <summary>True when a popup has already been shown for <paramref name="version"/>.</summary>
    public static bool WasShown(string version)
    {
        try
        {
            // Trimming tolerates a trailing newline or spaces in the file, and case is ignored, so
            // "1.2.0-RC" matches "1.2.0-rc".
            return File.Exists(FilePath)
                && string.Equals(File.ReadAllText(FilePath).Trim(), version, StringComparison.OrdinalIgnoreCase);
        }
        catch (IOException) { return false; }
        catch (UnauthorizedAccessException) { return false; }
    }

    /// <summary>Records that a popup was shown for <paramref name="version"/>.</summary>
    public static void MarkShown(string version)
    {
        try
        {
            // WriteAllText does not create missing folders, so the directory is created first;
            // this does nothing if it already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
            // This overwrites the file, so only the latest version is remembered.
            File.WriteAllText(FilePath, version);
        }
        catch (IOException) { /* best-effort: a lost marker only means the popup may reappear */ }
        catch (UnauthorizedAccessException) { /* best-effort */ }
    }
}
