using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Privilix.Torrent;

/// <summary>The VPN tunnel as it stands: whether it is up, the address it gives this PC and the resolvers it hands out.</summary>
public sealed record TunnelInfo(bool Up, IPAddress Address, IReadOnlyList<IPAddress> Dns);

/// <summary>Where the engine reads the tunnel from.</summary>
public interface ITunnelSource
{
    /// <summary>The tunnel now, or null when there is none configured.</summary>
    TunnelInfo? Current();
}

/// <summary>
/// Reads the tunnel off a local network adapter, found by its name (or description): up while the adapter
/// is up and holds a unicast address.
/// </summary>
public sealed class AdapterTunnelSource(string adapterName) : ITunnelSource
{
    /// <summary>The adapter the BelviRa VPN app installs.</summary>
    internal const string AppAdapter = "BelviRa VPN";

    public string AdapterName { get; } = adapterName;

    /// <summary>Whether the VPN app's adapter exists on this PC, connected or not.</summary>
    public static bool AppInstalled => Find(AppAdapter) is not null;

    public TunnelInfo? Current()
    {
        if (Find(AdapterName) is not { } adapter)
            return null;
        IPInterfaceProperties props = adapter.GetIPProperties();
        // IPv4 first: the engine binds every socket to this one address.
        IPAddress? address = props.UnicastAddresses.Select(u => u.Address)
            .OrderBy(a => a.AddressFamily == AddressFamily.InterNetwork ? 0 : 1)
            .FirstOrDefault(a => !a.IsIPv6LinkLocal);
        bool up = adapter.OperationalStatus == OperationalStatus.Up && address is not null;
        return new TunnelInfo(up, address ?? IPAddress.None, props.DnsAddresses.ToList());
    }

    private static NetworkInterface? Find(string name) => NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n =>
        string.Equals(n.Name, name, StringComparison.OrdinalIgnoreCase) ||
        string.Equals(n.Description, name, StringComparison.OrdinalIgnoreCase));
}

/// <summary>Polls a tunnel source and says when the tunnel changes: up, down, or another address or resolver.</summary>
public sealed class TunnelWatch(ITunnelSource source, TimeSpan interval) : IDisposable
{
    private Timer? _timer;
    private volatile TunnelInfo? _current;
    private int _polling;

    /// <summary>Raised on the poll thread with the new tunnel (null once it is gone); awaited before the next poll.</summary>
    public event Func<TunnelInfo?, Task>? Changed;

    public TunnelInfo? Current => _current;
    public bool IsUp => _current is { Up: true };

    /// <summary>Reads the tunnel once now, so <see cref="IsUp"/> is right at once, then keeps polling.</summary>
    public void Start()
    {
        _current = source.Current();
        _timer = new Timer(_ => _ = PollAsync(), null, interval, interval);
    }

    private async Task PollAsync()
    {
        // A slow read is not overlapped by the next tick.
        if (Interlocked.Exchange(ref _polling, 1) == 1)
            return;
        try
        {
            TunnelInfo? next = source.Current();
            if (Same(next, _current))
                return;
            _current = next;
            if (Changed is { } changed)
                await changed(next).ConfigureAwait(false);
        }
        finally { Volatile.Write(ref _polling, 0); }
    }

    private static bool Same(TunnelInfo? a, TunnelInfo? b) => a is null || b is null
        ? a is null && b is null
        : a.Up == b.Up && a.Address.Equals(b.Address) && a.Dns.SequenceEqual(b.Dns);

    public void Dispose() => _timer?.Dispose();
}
