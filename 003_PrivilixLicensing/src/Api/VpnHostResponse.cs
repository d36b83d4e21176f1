using System.Collections.Generic;
using System.Linq;

namespace Privilix.Licensing.Api;

/// <summary>Response of /api/vpn/host.</summary>
public sealed record VpnHostResponse
{
    public bool Ok { get; init; }
    public string Message { get; init; } = string.Empty;
    /// <summary>
    /// When a string field is missing from the JSON, the initializer leaves it empty rather than
    /// null.
    /// </summary>
    public string Config { get; init; } = string.Empty;
    public string DeviceName { get; init; } = string.Empty;
    public string Address { get; init; } = string.Empty;
    public string Endpoint { get; init; } = string.Empty;
    public bool Configured { get; init; }
    public bool Online { get; init; }
    /// <summary>
    /// Null means no handshake was reported, which is different from a zero value.
    /// </summary>
    public long? LastHandshake { get; init; }
    public long ReceivedBytes { get; init; }
    public long SentBytes { get; init; }
    /// <summary>
    /// Either end may be null when no location came back.
    /// </summary>
    public VpnGeo? Server { get; init; }
    public VpnGeo? Client { get; init; }
    public int DevicesOnline { get; init; }
    public int DevicesActive { get; init; }

    /// <summary>Hostname of the DNS server (for experimental filtering and capture).</summary>
    public string Dns { get; init; } = string.Empty;

    /// <summary>A third-level toggle: the user's ad-blocking preference (the feature is <see cref="ProtectionAvailable"/>).</summary>
    public bool BlockAds { get; init; }

    /// <summary>A third-level toggle: the user's threat-feed preference (the feature is <see cref="ProtectionAvailable"/>).</summary>
    public bool BlockThreats { get; init; }

    /// <summary>Protection availability — false hides the subsection in EVERY view. Defaults to `true`.</summary>
    public bool ProtectionAvailable { get; init; } = true;

    /// <summary>Server time (ms) of the last key issuance — the freshness signal of the encrypted body.</summary>
    public long? KeysIssuedAt { get; init; }

    /// <summary>Is the server on the command hardening path? (<c>false</c> is the fail-open state — see
    /// <c>VpnClient.Hardened</c>.)</summary>
    public bool Hardened { get; init; }

    /// <summary>
    /// Only Ok and Message are set, so a failure still carries the defaults: empty strings,
    /// ProtectionAvailable true, Hardened false.
    /// </summary>
    public static VpnHostResponse Fail(string message) => new() { Ok = false, Message = message };
}

/// <summary>Geolocation of an endpoint (ip-api.com via the server proxy; cached).</summary>
public sealed record VpnGeo
{
    /// <summary>
    /// Ip is never null by default while the rest is nullable, so an empty lookup can still carry
    /// the address.
    /// </summary>
    public string Ip { get; init; } = string.Empty;
    public string? Country { get; init; }
    public string? CountryCode { get; init; }
    public string? Region { get; init; }
    /// <summary>
    /// City and Country feed Place, which drops blank parts and gives an empty string when both are
    /// blank.
    /// </summary>
    public string? City { get; init; }
    public string? Continent { get; init; }
    public double? Latitude { get; init; }
    public double? Longitude { get; init; }
    public string? Isp { get; init; }
    public int? Asn { get; init; }
    public string? TimeZone { get; init; }
    public string? UtcOffset { get; init; }

    /// <summary>"City, Country" (what the client card shows).</summary>
    public string Place => string.Join(", ",
        new[] { City, Country }.Where(p => !string.IsNullOrWhiteSpace(p)));
}

/// <summary>DNS visit journal group (catalog/: share helpers over /api/vpn/lockdown/events).</summary>
public sealed record VpnSite(
    string Name,
    int Count,
    long FirstSeen,
    long LastSeen,
    IReadOnlyList<string> Addresses,
    bool Failed,
    bool Blocked = false,
    string? BlockedBy = null);
