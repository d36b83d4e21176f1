using System.Text.Json;
using System.Text.Json.Serialization;

namespace Privilix.App.Services;

/// <summary>
/// Saved state for one torrent, kept so the torrent and its settings survive a restart.
/// </summary>
public sealed record SavedTorrent(
    string InfoHash,
    string TorrentPath,
    string? Folder,
    DateTimeOffset Added,
    bool Paused)
{
    /// <summary>
    /// These init-only members sit outside the positional constructor, so they are set through
    /// initializers or with-expressions.
    /// </summary>
    public long DownloadLimit { get; init; }
    public long UploadLimit { get; init; }
    public bool Sequential { get; init; }
    /// <summary>
    /// Defaults to an empty array, so a record built without it holds no skipped files rather than
    /// null.
    /// </summary>
    public int[] Skipped { get; init; } = Array.Empty<int>();
    /// <summary>
    /// Empty rather than null when unset, unlike the nullable Category in AddOptions.
    /// </summary>
    public string Category { get; init; } = string.Empty;
    public int Order { get; init; }

    /// <summary>True once this torrent reached its seeding goal.</summary>
    public bool GoalMet { get; init; }

    /// <summary>When this torrent finished downloading (null = still downloading).</summary>
    public DateTimeOffset? CompletedAt { get; init; }
}

/// <summary>Options for adding a torrent. Leave <see cref="Sequential"/> null to keep the client's choice.</summary>
public sealed record AddOptions(
    string? Folder = null,
    bool StartPaused = false,
    bool? Sequential = null,
    IReadOnlyList<int>? SkippedFiles = null,
    string? Category = null);

/// <summary>
/// One piece of privacy diagnostic output: a <see cref="Label"/>, its <see cref="Text"/>
/// and a <see cref="Kind"/>.
/// </summary>
public sealed record LeakLine(string Label, string Text, string Kind);

/// <summary>A request to create a torrent.</summary>
public sealed record CreateRequest(
    string SourcePath,
    IReadOnlyList<string> Trackers,
    bool Private,
    Torrent.TorrentVersion Version,
    string Comment,
    bool StartSeeding);
