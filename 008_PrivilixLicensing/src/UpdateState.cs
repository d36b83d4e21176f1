namespace Privilix.Licensing;

/// <summary>
/// Immutable snapshot of the updater.
/// </summary>
public sealed record UpdateState(
    UpdatePhase Phase,
    UpdateManifest? Manifest,
    double Progress,
    string? Message,
    string? PackagePath = null,
    long BytesDone = 0,
    double BytesPerSecond = 0,
    DateTimeOffset? StartedAt = default)
{
    /// <summary>Verified package is on disk and ready to install.</summary>
    public bool IsReady => Phase == UpdatePhase.Ready && PackagePath is not null;

    /// <summary>The updater is working (checking, downloading, verifying or installing).</summary>
    public bool IsBusy => Phase is UpdatePhase.Checking or UpdatePhase.Downloading
        or UpdatePhase.Verifying or UpdatePhase.Installing;

    /// <summary>Total package size as declared by the manifest.</summary>
    public long BytesTotal => Manifest?.SizeBytes ?? 0;

    /// <summary>Estimated time remaining while downloading; null when not estimable.</summary>
    public TimeSpan? Remaining => Phase == UpdatePhase.Downloading && BytesPerSecond > 1 && BytesTotal > BytesDone
        ? TimeSpan.FromSeconds((BytesTotal - BytesDone) / BytesPerSecond)
        : null;

    /// <summary>Time since this phase began; null before any work started.</summary>
    public TimeSpan? Elapsed => StartedAt is { } started ? DateTimeOffset.UtcNow - started : null;
}
