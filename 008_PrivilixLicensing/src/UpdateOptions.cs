namespace Privilix.Licensing;

/// <summary>
/// Everything the signed-update pipeline needs. No hardcoded keys or URLs:
/// the consuming app supplies its trust anchors, publisher, version and
/// install target.
/// </summary>
public sealed record UpdateOptions
{
    /// <summary>Update server root.</summary>
    public string BaseUrl { get; init; } = string.Empty;

    /// <summary>Client-pinned trust anchors.</summary>
    public IReadOnlyList<TrustedKey> TrustedKeys { get; init; } = Array.Empty<TrustedKey>();

    /// <summary>Running version.</summary>
    public Version CurrentVersion { get; init; } = new(0, 0, 0);

    /// <summary>Required payload publisher.</summary>
    public string RequiredPublisher { get; init; } = string.Empty;

    /// <summary>Folder verified packages are staged in.</summary>
    public string DownloadFolder { get; init; } =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Privilix", "Updates");

    /// <summary>How often the background loop re-checks for updates.</summary>
    public TimeSpan CheckInterval { get; init; } = TimeSpan.FromHours(6);

    /// <summary>Executable to relaunch after install; default is the running process.</summary>
    public string AppPath { get; init; } = Environment.ProcessPath ?? string.Empty;
}
