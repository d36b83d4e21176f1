namespace Privilix.Torrent;

using System.Collections.Concurrent;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Sockets;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

/// <summary>
/// The whole torrent client, as a single constructed object the host wires together — the way this
/// solution keeps nothing in singletons: the network layer, the trackers, the peer protocol, the DHT
/// and disk I/O all answer to this class, and this class answers to the owner.
/// <para>
/// <b>Torrent traffic takes only that route.</b> When the VPN is wanted, torrent traffic does not exist
/// unless the VPN adapter has an address. The peer listener, the DHT node and every HTTP connection
/// are bound to that address. The moment the address goes — the tunnel drops, sleep wakes, the server
/// reconnects — every socket is closed, the DHT and the acceptor are torn down, and the engine waits
/// for the address to come back. Nothing is re-bound to whatever interface happens to be left.
/// </para>
/// <para>Two switches are not derived from the VPN because they are conscious decisions of this application:</para>
/// <list type="bullet">
/// <item><description><see cref="EngineOptions.EnableDht"/> turns serverless peer discovery on and off, independently of the router bootstrap.</description></item>
/// <item><description><see cref="EngineOptions.Anonymous"/> sends no client identification anywhere.</description></item>
/// </list>
/// </summary>
public sealed class TorrentEngine : IAsyncDisposable
{
    private readonly ILogger _log;
    /// <summary>
    /// Keys are hex strings, compared ordinally and case-sensitively.
    /// </summary>
    private readonly ConcurrentDictionary<string, Entry> _torrents = new(StringComparer.Ordinal);
    private readonly SemaphoreSlim _gate = new(1, 1);
    private TunnelWatch? _watch;
    private PeerListener? _listener;
    private DhtNode? _dht;
    private HttpClient? _http;
    private IPAddress? _boundTo;
    private VpnDns? _dns;
    private volatile EngineState _state = EngineState.Stopped;
    private CancellationTokenSource? _cts;

    public TorrentEngine(EngineOptions options, ILogger? log = null)
    {
        Options = options ?? throw new ArgumentNullException(nameof(options));
        _log = log ?? NullLogger.Instance;
        if (options.RequireVpn && options.Tunnel is null)
        {
            throw new ArgumentException("RequireVpn needs a tunnel source.", nameof(options));
        }
        DownloadLimit = new RateLimiter(options.DownloadLimit);
        UploadLimit = new RateLimiter(options.UploadLimit);
    }

    /// <summary>Engine-wide download/upload ceilings, consulted by every torrent's connections (0 = unthrottled). Adjustable while running.</summary>
    public RateLimiter DownloadLimit { get; }
    public RateLimiter UploadLimit { get; }
    public EngineOptions Options { get; }
    public EngineState State => _state;
    /// <summary>Raised whenever the state changes; the host re-reads <see cref="Sessions"/> and <see cref="Status"/> on receipt.</summary>
    public event Action<EngineState>? StateChanged;
    /// <summary>The port this client receives on, once the engine is running.</summary>
    public int? ListenPort => _listener?.Port;
    /// <summary>The address every torrent socket is bound to, or null when no VPN is wanted.</summary>
    public IPAddress? BoundTo => _boundTo;
    /// <summary>The DHT node, once the engine is running with DHT enabled — null otherwise.</summary>
    public DhtNode? Dht => _dht;
    /// <summary>The tunnel as it currently stands, including addresses the VPN assigns — null without a watch.</summary>
    public TunnelInfo? Tunnel => _watch?.Current;
    /// <summary>The client every HTTP request goes through; null while the engine is not running.</summary>
    public HttpClient? Http => _http;

    /// <summary>
    /// What is resolving names right now, worded for the UI. Host names inside torrents are rare —
    /// trackers are normally addresses — but the answer matters for one reason: an address the VPN's
    /// resolver will not answer must not be reachable at all.
    /// </summary>
    public string ResolverDescription => _dns is null
        ? "this PC's system resolver"
        : "the VPN's own resolver (" + string.Join(", ", _dns.Servers) + ")";

    /// <summary>Every torrent currently added, running or not.</summary>
    public IEnumerable<TorrentSession> Sessions => _torrents.Values.Select(e => e.Session).OfType<TorrentSession>();

    /// <summary>A point-in-time snapshot for the display.</summary>
    public EngineStatus Status
    {
        get
        {
            // Both rate totals are taken from one materialized pass, so they describe the same
            // moment.
            var statuses = Sessions.Select(s => s.Status).ToList();
            return new EngineStatus(
                _state, Tunnel, _boundTo, ListenPort,
                _dht?.NodeCount ?? 0, _torrents.Count,
                statuses.Sum(s => s.DownloadRate), statuses.Sum(s => s.UploadRate),
                _dht?.BootstrapProblem);
        }
    }

    // --- Lifecycle ------------------------------------------------------------------

    /// <summary>
    /// Start listening for the address and keep watching it. With <see cref="EngineOptions.RequireVpn"/>
    /// and no address this does not throw: the engine goes to <see cref="EngineState.WaitingForVpn"/>
    /// and starts by itself the moment the adapter has an address.
    /// </summary>
    public async Task StartAsync(CancellationToken ct = default)
    {
        // A second start is ignored while a token source exists. StopAsync clears it, and only
        // then can the engine be started again.
        if (_cts is not null)
        {
            return;
        }
        _cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        if (Options.Tunnel is { } source)
        {
            _watch = new TunnelWatch(source, Options.TunnelPollInterval);
            _watch.Changed += info => OnTunnelChangedAsync(info);
            _watch.Start();
        }
        // Without RequireVpn the engine opens even when no tunnel is known, and every socket is
        // then unbound.
        if (Options.RequireVpn && !(_watch?.IsUp ?? false))
        {
            SetState(EngineState.WaitingForVpn);
            _log.LogInformation("The VPN is not up; torrents wait for it");
            return;
        }
        await OpenAsync(_watch?.Current).ConfigureAwait(false);
    }

    /// <summary>Close every connection, stop listening, announcing, and discovering, and stop watching the VPN — torrents stay added.</summary>
    public async Task StopAsync()
    {
        if (_cts is null)
        {
            return;
        }
        // The watch goes first, so no tunnel change can reopen sockets while they are being
        // closed.
        _watch?.Dispose();
        _watch = null;
        await _gate.WaitAsync().ConfigureAwait(false);
        try
        {
            await CloseAsync().ConfigureAwait(false);
        }
        finally
        {
            _gate.Release();
        }
        // Cancellation comes after the close, so sessions are disposed through CloseAsync rather
        // than cut off mid-start.
        _cts.Cancel();
        _cts.Dispose();
        _cts = null;
        SetState(EngineState.Stopped);
    }

    /// <summary>Add a parsed torrent; it starts immediately if the engine is running.</summary>
    public async Task<TorrentSession> AddAsync(Metainfo meta, string downloadFolder, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(meta);
        var entry = new Entry(meta, downloadFolder);
        // Find looks torrents up by Convert.ToHexStringLower, so this key must be the same
        // lowercase hex form. Adding the same info hash again replaces the entry.
        // The replaced entry's running session is disposed, as RemoveAsync does.
        await RemoveAsync(meta).ConfigureAwait(false);
        _torrents[meta.InfoHashHex] = entry;
        if (_state == EngineState.Running)
        {
            await StartEntryAsync(entry, ct).ConfigureAwait(false);
        }
        return entry.Session;
    }

    /// <summary>
    /// Resolve a magnet link into a running torrent: ask the trackers, the known peers and the DHT for
    /// the info dictionary, verify it against the link's hash, and add the result. Returns the torrent
    /// together with the complete .torrent file assembled from the metadata — so it can be saved for a
    /// later start without asking the network again. The known peers are handed to the new torrent.
    /// </summary>
    public async Task<(TorrentSession Session, byte[] Torrent)> AddMagnetAsync(
        MagnetLink magnet, string downloadFolder, IEnumerable<IPEndPoint> knownPeers,
        IProgress<string>? progress, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(magnet);
        // Resolving a magnet is work the engine cannot do for itself — it needs sockets bound to the
        // VPN address and the peer gate open at the same time. The host may have started the adding
        // before the engine was ready (the dialog being open while the VPN came up, say); wait for
        // the engine rather than refusing, so the saved file is still produced afterwards.
        while (_state is EngineState.WaitingForVpn)
        {
            progress?.Report("Waiting for the VPN…");
            await Task.Delay(500, ct).ConfigureAwait(false);
        }
        // Stopped also leaves the loop, and it is refused here.
        if (_state is not EngineState.Running || _http is null)
        {
            throw new InvalidOperationException("The engine is not running.");
        }
        var (meta, torrent) = await MetadataExchange.ResolveMagnetAsync(
            magnet, SessionOptionsFor(), _http, knownPeers, progress, _log, ct).ConfigureAwait(false);
        // AddAsync returns the entry's session, which is null when the engine closed while the
        // metadata was being resolved.
        var session = await AddAsync(meta, downloadFolder, ct).ConfigureAwait(false)
            ?? throw new InvalidOperationException("The engine stopped while resolving the magnet.");
        // The known peers were used for the metadata exchange, and the same peers seed the new
        // session.
        foreach (var peer in knownPeers ?? [])
        {
            session.AddPeer(peer);
        }
        return (session, torrent);
    }

    /// <summary>Remove a torrent from the list; its file on disk is left alone.</summary>
    public async Task RemoveAsync(Metainfo meta)
    {
        ArgumentNullException.ThrowIfNull(meta);
        // A torrent that was never started has no session, and removing it only drops the entry.
        if (_torrents.TryRemove(meta.InfoHashHex, out var entry) && entry.Session is { } session)
        {
            await session.DisposeAsync().ConfigureAwait(false);
            entry.Session = null;
        }
    }

    /// <summary>The torrent with this info hash, or null — used by the peer acceptor to route incoming connections.</summary>
    public TorrentSession? Find(byte[] infoHash)
        => _torrents.TryGetValue(Convert.ToHexStringLower(infoHash), out var entry) ? entry.Session : null;

    // --- Opening and closing over the VPN -------------------------------------------

    private async Task OnTunnelChangedAsync(TunnelInfo? info)
    {
        if (!Options.RequireVpn)
        {
            return;   // A non-VPN engine has nothing to react to here.
        }
        // Tunnel changes are handled one at a time, so the close and open for one address cannot
        // interleave with those for another.
        await _gate.WaitAsync().ConfigureAwait(false);
        try
        {
            if (_watch is null)
            {
                return;   // The engine was stopped while this change waited.
            }
            if (info is { Up: true })
            {
                // If the same address is reported again while running, it must not cost a
                // teardown. Only a different address, or a return from waiting, gets past this
                // point.
                if (_state == EngineState.Running && info.Address.Equals(_boundTo))
                {
                    return;   // Nothing about the route changed.
                }
                if (_state == EngineState.Running)
                {
                    // The address itself moved (reconnected to another server): nothing may linger
                    // on the old one.
                    _log.LogInformation("The VPN address changed to {Address}; rebinding", info.Address);
                    // Close comes before open, so no socket is still bound to the old address
                    // while the new listener, DHT and HTTP client come up.
                    await CloseAsync().ConfigureAwait(false);
                }
                else
                {
                    _log.LogInformation("The VPN is up at {Address}; torrents resume", info.Address);
                }
                await OpenAsync(info).ConfigureAwait(false);
                return;
            }
            if (_state == EngineState.Running)
            {
                _log.LogWarning("The VPN dropped; every connection is closed until it is back");
                await CloseAsync().ConfigureAwait(false);
                SetState(EngineState.WaitingForVpn);
            }
        }
        catch (Exception ex) when (ex is IOException or SocketException or InvalidOperationException)
        {
            _log.LogError(ex, "Tunnel change failed");
            await CloseAsync().ConfigureAwait(false);
            SetState(EngineState.WaitingForVpn);
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Bring the listener, the DHT, the routers and every torrent up on the tunnel address.
    /// </summary>
    private async Task OpenAsync(TunnelInfo? tunnel)
    {
        var ct = _cts?.Token ?? CancellationToken.None;
        // OpenAsync is reached with RequireVpn only after the watch has reported the tunnel up,
        // either from StartAsync or from a change with Up set. That is why the tunnel is not null
        // here.
        _boundTo = Options.RequireVpn ? tunnel!.Address : null;
        // Names inside torrents are resolved through the address the traffic leaves on: an address
        // only the VPN's own resolver answers must not be reachable by any other lookup. With the
        // VPN off, names are the system's business.
        _dns = Options.RequireVpn && tunnel!.Dns.Count > 0
            ? new VpnDns(tunnel.Dns, _boundTo)
            : null;

        var handler = new SocketsHttpHandler
        {
            ConnectTimeout = TimeSpan.FromSeconds(15),
            // Pooled connections are not tied to today's address; let them expire so a reconnect that
            // kept the same address still re-dials.
            PooledConnectionLifetime = TimeSpan.FromMinutes(5)
        };
        if (_boundTo is not null)
        {
            // Every HTTP connection — trackers, web seeds — goes through here.
            handler.ConnectCallback = async (context, token) =>
            {
                var addresses = await ResolveAsync(context.DnsEndPoint.Host, token).ConfigureAwait(false);
                // Only an address of the bound address's own family: its source is this address,
                // and it leaves through the tunnel.
                var target = addresses.FirstOrDefault(a => a.AddressFamily == _boundTo.AddressFamily)
                    ?? throw new SocketException((int)SocketError.HostNotFound);
                var socket = new Socket(target.AddressFamily, SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
                try
                {
                    // Port 0 lets the OS pick an ephemeral port. Only the source address is
                    // pinned.
                    socket.Bind(new IPEndPoint(_boundTo, 0));
                    await socket.ConnectAsync(new IPEndPoint(target, context.DnsEndPoint.Port), token).ConfigureAwait(false);
                    return new NetworkStream(socket, ownsSocket: true);
                }
                catch
                {
                    // This runs only when bind or connect fails. On success the NetworkStream owns
                    // the socket and closes it.
                    socket.Dispose();
                    throw;
                }
            };
        }
        _http = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(30) };
        if (!Options.Anonymous)
        {
            // HttpClient sends none by default; the tracker protocol wants an identification, and the
            // engine's own name is the least it can offer. Anonymous sends nothing at all.
            _http.DefaultRequestHeaders.UserAgent.ParseAdd("BelviRa-Torrent/1.0");
        }

        // The info hashes are passed as a delegate, so the listener sees torrents added after it
        // started.
        _listener = new PeerListener(Options.ListenPort, _boundTo, Find, _log,
            () => _torrents.Values.Select(e => e.Meta.InfoHash).ToList(),
            Options.Encryption, Options.IpFilter);
        _listener.Start(ct);

        if (Options.EnableDht)
        {
            // The NoRouters setting gets its own state file, so a node table saved in one mode is
            // never loaded in the other.
            var statePath = Options.StateFolder is null ? null
                : Path.Combine(Options.StateFolder, Options.NoRouters ? "dht-closed.dat" : "dht.dat");
            // The DHT takes the port the listener actually holds. This is why it must be created
            // after the listener.
            _dht = new DhtNode(_listener.Port, _boundTo, statePath, _log)
            {
                NoRouters = Options.NoRouters,
                Resolver = new NameResolver(ResolveAsync)
            };
            _dht.Start(ct);
        }

        // StartEntryAsync skips entries that already have a session. An entry that AddAsync starts
        // once the state reads Running is therefore not started a second time here.
        SetState(EngineState.Running);
        // Torrents added while the VPN was down start here, and so do the previously added ones.
        foreach (var entry in _torrents.Values)
        {
            await StartEntryAsync(entry, ct).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Close every connection and give up the old address. Torrents go back to detached, not stopped:
    /// they are the user's and their progress is on disk. The listener, the DHT node and the HTTP
    /// client are disposed.
    /// </summary>
    private async Task CloseAsync()
    {
        foreach (var entry in _torrents.Values)
        {
            if (entry.Session is { } session)
            {
                // The session is cleared before disposal. Even if disposal throws, the entry is
                // detached and OpenAsync can start it again.
                entry.Session = null;
                try
                {
                    await session.DisposeAsync().ConfigureAwait(false);
                }
                catch (Exception ex) when (ex is IOException or SocketException or ObjectDisposedException)
                {
                    _log.LogDebug("{Name}: {Message}", session.Meta.Name, ex.Message);
                }
            }
        }
        _listener?.Dispose();
        _listener = null;
        _dht?.Dispose();
        _dht = null;
        _http?.Dispose();
        _http = null;
        _dns = null;
        // BoundTo and ResolverDescription read as "no VPN" while waiting, until the next open sets
        // them again.
        _boundTo = null;
    }

    private async Task StartEntryAsync(Entry entry, CancellationToken ct)
    {
        // A null client means the engine is closed. The entry stays detached, and the next
        // OpenAsync starts it.
        if (entry.Session is not null || _http is null)
        {
            return;   // Already running, or there is no open engine to run it in.
        }
        var session = new TorrentSession(entry.Meta, entry.Folder, SessionOptionsFor(), _http, _log);
        entry.Session = session;
        await session.StartAsync(ct).ConfigureAwait(false);
    }

    private SessionOptions SessionOptionsFor() => new()
    {
        ListenPort = _listener?.Port ?? Options.ListenPort,
        BindAddress = _boundTo,
        Dht = _dht,
        MaxPeers = Options.MaxPeersPerTorrent,
        MaxUploadSlots = Options.MaxUploadSlots,
        PexInterval = Options.PexInterval,
        Resolver = new NameResolver(ResolveAsync),
        // The security settings travel with the session options, so every torrent started from
        // here is governed by them.
        Encryption = Options.Encryption,
        IpFilter = Options.IpFilter,
        Anonymous = Options.Anonymous,
        // One pair of buckets in the engine, handed to every session: aggregate speeds and global
        // limits, while reciprocation and every per-torrent statistic stay what they were.
        SharedDownloadLimit = DownloadLimit,
        SharedUploadLimit = UploadLimit
    };

    /// <summary>
    /// Host-name lookups for torrents — trackers, mostly, and BEP 19 web seeds. Without a VPN they use
    /// the system's own resolver; with one they go through the VPN's, because a tracker reached by an
    /// address only the VPN's DNS answers must not resolve to that address at all.
    /// </summary>
    public Task<IPAddress[]> ResolveAsync(string host, CancellationToken ct)
        => _dns is not null ? _dns.ResolveAsync(host, ct) : Dns.GetHostAddressesAsync(host, ct);

    private void SetState(EngineState state)
    {
        // Repeated transitions to the same state, such as a second drop while already waiting,
        // raise no event.
        if (_state == state)
        {
            return;
        }
        _state = state;
        StateChanged?.Invoke(state);
    }

    public async ValueTask DisposeAsync()
    {
        await StopAsync().ConfigureAwait(false);
        // The gate is disposed only after StopAsync has disposed the watch and any handler already
        // holding or awaiting it has finished.
        await _gate.WaitAsync().ConfigureAwait(false);
        _gate.Dispose();
    }

    /// <summary>A torrent as the engine keeps it: its parsed description and its (possibly absent) running session.</summary>
    private sealed class Entry(Metainfo meta, string folder)
    {
        public Metainfo Meta { get; } = meta;
        public string Folder { get; } = folder;
        public TorrentSession? Session { get; set; }
    }
}
