namespace Privilix.Licensing.Api;

/// <summary>
/// Only Ok and Message come from the constructor; every other property stays false or null unless
/// set.
/// </summary>
public sealed record VpnLeakResponse(bool Ok, string Message)
{
    // Does the caller's traffic exit through a VPN?
    public bool ViaVpn { get; init; }
    public string? RemoteAddress { get; init; }
    public bool Ipv6 { get; init; }
    // Geo of where the caller's traffic exits.
    public string? ExitCountry { get; init; }
    public string? ExitCity { get; init; }
    // Geo of the caller's own public address.
    public string? CallerCountry { get; init; }
    public string? CallerCity { get; init; }
    // Expected exit-node IP recorded server-side, if any.
    public string? DnsExpected { get; init; }
}
