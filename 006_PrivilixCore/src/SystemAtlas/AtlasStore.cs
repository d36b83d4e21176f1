using System.Text.Json;

namespace Privilix.Core.SystemAtlas;

/// <summary>Reads and writes Atlas snapshots as JSON files in a folder.</summary>
/// <remarks>
/// Takes the folder rather than resolving it: the core library stays free of shell glue, so a test
/// can point it at a temporary directory and the app can point it at its local data folder.
/// </remarks>
public sealed class AtlasStore
{
    /// <summary>
    /// The same options are used for writing and reading, so saved files round-trip with one
    /// format.
    /// </summary>
    public static readonly JsonSerializerOptions Json = new() { WriteIndented = true };
    private string _folder;

    public AtlasStore(string folder)
    {
        _folder = folder;
    }

    public string Folder => _folder;

    /// <summary>Writes a snapshot to its own file, one per run, and returns its path.</summary>
    public string Save(AtlasSnapshot snapshot)
    {
        ArgumentNullException.ThrowIfNull(snapshot);
        Directory.CreateDirectory(_folder);
        // The name carries UTC time to the second. Two snapshots taken in the same second share a
        // path, and the later one overwrites the earlier.
        var path = Path.Combine(_folder, $"atlas-{snapshot.TakenAt.UtcDateTime:yyyyMMdd-HHmmss}.json");
        File.WriteAllText(path, JsonSerializer.Serialize(snapshot, Json));
        return path;
    }

    /// <summary>Every saved snapshot, newest first, each paired with the file it was read from.</summary>
    public IReadOnlyList<(string Path, AtlasSnapshot Snapshot)> List()
    {
        if (!Directory.Exists(_folder))
        {
            return [];
        }

        var found = new List<(string, AtlasSnapshot)>();
        var paths = Directory.EnumerateFiles(_folder, "atlas-*.json");
        foreach (var path in paths)
        {
            // Files that fail to read or parse are skipped instead of failing the whole listing.
            var snap = Load(path);
            if (snap is not null)
            {
                found.Add((path, snap));
            }
        }

        // Sorting uses TakenAt from inside each file, not the file name.
        return [.. found.OrderByDescending(x => x.Item2.TakenAt)];
    }

    /// <summary>Reads one snapshot, or returns null when the file is not a valid one.</summary>
    public static AtlasSnapshot? Load(string path)
    {
        try
        {
            return JsonSerializer.Deserialize<AtlasSnapshot>(File.ReadAllText(path), Json);
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    public static void Delete(string path)
    {
        // Deleting a file that is already gone does nothing.
        if (File.Exists(path))
        {
            File.Delete(path);
        }
    }
}
