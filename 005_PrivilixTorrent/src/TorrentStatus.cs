namespace Privilix.Torrent;

using System.Net;

/// <summary>Observability record for one tracker in a multi-tracker torrent.</summary>
public sealed record TrackerStatus(
    string Url,
    DateTimeOffset? LastAnnounce,
    DateTimeOffset? NextAnnounce,
    int Peers,
    int Seeds,
    int Leechers,
    string? Error)
{
    /// <summary>True when the last announce completed without error.</summary>
    public bool Ok => LastAnnounce.HasValue && Error is null;
}

/// <summary>Observable snapshot of a torrent's state.</summary>
/// <param name="State">Current lifecycle state.</param>
/// <param name="Progress">Fraction of needed bytes already on disk in [0, 1].</param>
/// <param name="Downloaded">Total payload bytes received from peers.</param>
/// <param name="Uploaded">Total payload bytes sent to peers.</param>
/// <param name="DownloadRate">Recent download rate in bytes per second.</param>
/// <param name="UploadRate">Recent upload rate in bytes per second.</param>
/// <param name="Peers">Number of peers currently connected.</param>
/// <param name="Seeds">Number of connected peers that are seeds.</param>
/// <param name="PiecesHave">Pieces verified on disk.</param>
/// <param name="PiecesTotal">Total number of pieces in the torrent.</param>
/// <param name="EndGame">Whether endgame mode is active.</param>
/// <param name="Error">Human-readable error, when the torrent is in <see cref="TorrentState.Error"/>.</param>
/// <param name="PeerList">Per-peer observability rows for every connected peer.</param>
public sealed record TorrentStatus(
    TorrentState State,
    double Progress,
    long Downloaded,
    long Uploaded,
    double DownloadRate,
    double UploadRate,
    int Peers,
    int Seeds,
    int PiecesHave,
    int PiecesTotal,
    bool EndGame,
    string? Error,
    IReadOnlyList<PeerInfo> PeerList);

/// <summary>Tunables for a torrent session.</summary>
public sealed record SessionOptions
{
    /// <summary>TCP port for the accept loop. Defaults to 6881.</summary>
    public int ListenPort { get; init; } = 6_881;

    /// <summary>Local address the listener and outbound connections bind to.</summary>
    public IPAddress? BindAddress { get; init; }

    /// <summary>Soft cap on total open peer connections. Defaults to 50.</summary>
    public int MaxPeers { get; init; } = 50;

    /// <summary>Upload slots kept open to interested peers. Defaults to 4.</summary>
    public int MaxUploadSlots { get; init; } = 4;

    /// <summary>Pipelined block requests in flight per peer. Defaults to 32.</summary>
    public int PipelineDepth { get; init; } = 32;

    /// <summary>Timeout for outbound TCP connect and handshake. Defaults to 10 seconds.</summary>
    public TimeSpan ConnectTimeout { get; init; } = TimeSpan.FromSeconds(10);

    /// <summary>Idle peer timeout; peers silent this long are dropped. Defaults to 120 seconds.</summary>
    public TimeSpan PeerTimeout { get; init; } = TimeSpan.FromSeconds(120);

    /// <summary>Optional DHT node used to find peers alongside trackers.</summary>
    public DhtNode? Dht { get; init; }

    /// <summary>Interval between outbound peer exchange (PEX) broadcasts to extension-capable peers. Defaults to 60 seconds.</summary>
    public TimeSpan PexInterval { get; init; } = TimeSpan.FromSeconds(60);

    /// <summary>Optional custom hostname resolver for the outbound dial path.</summary>
    public NameResolver? Resolver { get; init; }

    /// <summary>Peer-wire encryption mode for this session. Defaults to <see cref="EncryptionMode.Preferred"/>.</summary>
    public EncryptionMode Encryption { get; init; } = EncryptionMode.Preferred;

    /// <summary>Optional peer allow/block list.</summary>
    public IpFilter? IpFilter { get; init; }

    /// <summary>When true, identifying client strings are not sent to peers and trackers.</summary>
    public bool Anonymous { get; init; }

    /// <summary>
    /// Optional shared download cap for attached torrents.
    /// </summary>
    public RateLimiter? SharedDownloadLimit { get; init; }

    /// <summary>
    /// Optional shared upload cap. Semantics mirror <see cref="SharedDownloadLimit"/>.
    /// </summary>
    public RateLimiter? SharedUploadLimit { get; init; }
}
