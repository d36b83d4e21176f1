namespace Privilix.Licensing;

/// <summary>
/// What the licence manager needs from the app: the server, the keys its tokens must be signed
/// with, and the timings of the checks.
/// </summary>
public sealed record LicenseOptions
{
    /// <summary>Licence server root; empty means the local trial only.</summary>
    public string? BaseUrl { get; init; }

    /// <summary>The only keys a licence token or policy is accepted from.</summary>
    public IReadOnlyList<TrustedKey> TrustedKeys { get; init; } = [];

    /// <summary>The running version, sent with each request.</summary>
    public string AppVersion { get; init; } = string.Empty;

    /// <summary>The customer portal (buy / renew).</summary>
    public string PortalUrl { get; init; } = string.Empty;

    /// <summary>How long a confirmed licence waits before it is confirmed again.</summary>
    public TimeSpan HeartbeatInterval { get; init; } = TimeSpan.FromHours(24);

    /// <summary>How long a failed check waits before it is tried again (the check timer's own beat).</summary>
    public TimeSpan RetryInterval { get; init; } = TimeSpan.FromMinutes(15);

    /// <summary>How long a licence stays usable after its token expired without confirmation.</summary>
    public TimeSpan GracePeriod { get; init; } = TimeSpan.FromDays(30);

    /// <summary>Length of the offline trial that runs when no licence server can be asked.</summary>
    public TimeSpan LocalTrial { get; init; } = TimeSpan.FromDays(14);
}
