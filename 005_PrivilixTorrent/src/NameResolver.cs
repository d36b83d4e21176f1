using System.Net;

namespace Privilix.Torrent;

/// <summary>Turns a host name into addresses, the way the engine wants names resolved (over the VPN's resolver, or the system's).</summary>
public delegate Task<IPAddress[]> NameResolver(string host, CancellationToken ct);
