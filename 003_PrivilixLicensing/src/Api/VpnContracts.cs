/*
 * Immutable records carrying VPN site lists, protection settings and torrent activity reports;
 * each request identifies itself by token, install id and host.
 */
namespace Privilix.Licensing.Api;

public sealed record VpnSitesResponse
{
    public bool Ok { get; init; }
    public string Message { get; init; } = string.Empty;
    /// <summary>
    /// Defaults to an empty array, so readers never see null when no sites are set.
    /// </summary>
    public IReadOnlyList<VpnSite> Sites { get; init; } = Array.Empty<VpnSite>();
    public string? Dns { get; init; }
    public int BlockedAds { get; init; }
    public int BlockedThreats { get; init; }
    public bool EncryptedUpstream { get; init; }
}

public sealed record VpnProtectionRequest(
    string Token, string InstallId, HostInfo Host, bool BlockAds, bool BlockThreats);

public sealed record VpnTorrentReport(
    string Token, string InstallId, HostInfo Host,
    int Active, int Downloading, int Seeding,
    long DownBytes, long UpBytes, double DownRate, double UpRate,
    bool ViaVpn, bool RuleOn, string EngineState);

public sealed record VpnTorrentResponse(bool Ok, string Message)
{
    /// <summary>
    /// Set only by initializer, outside the positional constructor; stays false unless given.
    /// </summary>
    public bool PauseTorrents { get; init; }
}
