namespace Privilix.Licensing;

/// <summary>The signed description of a release: the package is accepted only if its size and SHA-256 match.</summary>
public sealed record UpdateManifest
{
    public string Version { get; init; } = string.Empty;
    public long SizeBytes { get; init; }

    /// <summary>SHA-256 of the package, hex.</summary>
    public string Sha256 { get; init; } = string.Empty;

    /// <summary>Unix seconds.</summary>
    public long PublishedAt { get; init; }
    public string Channel { get; init; } = "stable";
    public bool Mandatory { get; init; }
    public string? Notes { get; init; }
}
