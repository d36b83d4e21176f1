using System.Collections.Concurrent;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using Microsoft.Extensions.Logging;

namespace Privilix.Torrent;

/// <summary>
/// One download: the peers, the trackers, the storage and the bookkeeping that ties
/// them together. Everything here is safe to call from a UI thread — long-running
/// work happens on the threads the session owns.
/// </summary>
public sealed class TorrentSession : IAsyncDisposable
{
    private readonly ConcurrentDictionary<IPEndPoint, Peer> _peers = new();
    private readonly ConcurrentDictionary<IPEndPoint, DateTime> _known = new();
    private readonly ConcurrentDictionary<IPEndPoint, int> _failures = new();
    private readonly List<Tracker> _trackers = [];
    private readonly ConcurrentDictionary<string, TrackerStatus> _trackerStatus = new(StringComparer.Ordinal);
    private readonly ILogger _log;
    private readonly HttpClient _http;
    private readonly string _resumePath;
    private readonly RateMeter _down = new(), _up = new();
    private CancellationTokenSource? _cts;
    private Task? _main;
    private long _uploaded, _downloaded;
    private volatile string? _error;
    private volatile TorrentState _state;

    public TorrentSession(Metainfo meta, string downloadFolder, SessionOptions options, HttpClient http, ILogger? log = null, string? resumeFolder = null)
    {
        ArgumentNullException.ThrowIfNull(meta);
        ArgumentNullException.ThrowIfNull(options);
        Meta = meta;
        Options = options;
        _http = http ?? throw new ArgumentNullException(nameof(http));
        _log = log ?? Microsoft.Extensions.Logging.Abstractions.NullLogger.Instance;

        Storage = new TorrentStorage(meta, downloadFolder);
        PeerId = options.Anonymous ? global::Privilix.Torrent.PeerId.Anonymous() : global::Privilix.Torrent.PeerId.New();
        _resumePath = Path.Combine(resumeFolder ?? downloadFolder, "." + meta.InfoHashHex + ".resume");
        Picker = new PiecePicker(meta, new Bitfield(meta.PieceCount));
        DownloadLimit = new RateLimiter();
        UploadLimit = new RateLimiter();

        // The same URL in several tiers is announced to only once.
        foreach (string url in meta.AnnounceTiers.SelectMany(t => t).Distinct(StringComparer.Ordinal))
        {
            // Unsupported schemes are dropped without a warning.
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri? uri) ||
                uri.Scheme is not ("http" or "https" or "udp"))
                continue;
            _trackers.Add(new Tracker(url, _http, options.BindAddress, options.Resolver));
        }
    }

    public Metainfo Meta { get; }
    public SessionOptions Options { get; }
    public TorrentStorage Storage { get; }
    public PiecePicker Picker { get; }
    public byte[] PeerId { get; }
    public RateLimiter DownloadLimit { get; }
    public RateLimiter UploadLimit { get; }
    /// <summary>
    /// Trackers that have not answered yet show an empty status.
    /// </summary>
    public IReadOnlyList<TrackerStatus> Trackers => _trackers.Select(t =>
        _trackerStatus.TryGetValue(t.Url, out TrackerStatus? s) ? s
            : new TrackerStatus(t.Url, null, null, 0, 0, 0, null)).ToList();

    public TorrentState State => _state;
    public bool IsComplete => Picker.Have.IsComplete;

    /// <summary>Raised after a piece has been verified and written, and with -1 once the whole download is complete.</summary>
    public event Action<int>? PieceVerified;

    /// <summary>Adds a peer found out-of-band (LSD, magnet trackers, manual addition).</summary>
    public void AddPeer(IPEndPoint endPoint)
    {
        ArgumentNullException.ThrowIfNull(endPoint);
        // TryAdd below does not overwrite, so a peer already waiting on a backoff keeps its time;
        // its failure count is reset, though.
        if (_peers.ContainsKey(endPoint) || Options.IpFilter?.Contains(endPoint.Address) == true)
            return;
        _failures.TryRemove(endPoint, out _);
        _known.TryAdd(endPoint, DateTime.UtcNow);
    }

    /// <summary>
    /// Sets one file's priority (0 = skip). The connected peers re-evaluate their interest at once;
    /// otherwise only their next Have or Bitfield would request a file set back from skip.
    /// </summary>
    public void SetFilePriority(TorrentFile file, int priority)
    {
        Picker.SetFilePriority(file, priority);
        // Not awaited, as the caller may be a UI thread; PeerConnection's send lock keeps these
        // writes apart from the peer's own.
        foreach (Peer p in _peers.Values)
            _ = p.RefreshInterestAsync(_cts?.Token ?? CancellationToken.None);
    }

    public TorrentStatus Status
    {
        get
        {
            List<PeerInfo> infos = _peers.Values.Select(p => p.Info()).ToList();
            int done = Picker.Have.Count;
            return new TorrentStatus(
                _state,
                Meta.PieceCount == 0 ? 1 : (double)done / Meta.PieceCount,
                Interlocked.Read(ref _downloaded),
                Interlocked.Read(ref _uploaded),
                _down.BytesPerSecond,
                _up.BytesPerSecond,
                infos.Count,
                infos.Count(p => p.Progress >= 1),
                done,
                Meta.PieceCount,
                Picker.EndGame,
                _error,
                infos);
        }
    }

    /// <summary>Checks the data, announces and starts talking to peers.</summary>
    public async Task StartAsync(CancellationToken ct = default)
    {
        // A second start while starting or running does nothing. StopAsync clears _cts, so the
        // session can be started again.
        if (_cts is not null)
            return;
        CancellationTokenSource cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        _cts = cts;
        _state = TorrentState.Checking;
        // The check runs on the thread pool, so a caller on a UI thread is not blocked.
        try
        {
            await Task.Run(() => LoadOrCheck(cts.Token), cts.Token).ConfigureAwait(false);
        }
        catch
        {
            if (ReferenceEquals(_cts, cts))
            {
                _cts = null;
                cts.Dispose();
            }
            throw;
        }
        _state = IsComplete ? TorrentState.Seeding : TorrentState.Downloading;
        if (IsComplete)
            Storage.ReopenReadOnly();
        _main = RunAsync(_cts.Token);
    }

    /// <summary>Stops, announces "stopped", saves resume data and closes the connections.</summary>
    public async Task StopAsync()
    {
        // Does nothing if the session was never started; DisposeAsync relies on this.
        if (_cts is null)
            return;
        await _cts.CancelAsync().ConfigureAwait(false);
        try
        {
            if (_main is not null)
                await _main.ConfigureAwait(false);
        }
        catch (OperationCanceledException) { }

        // Peers are closed before resume data is saved and the storage flushed.
        foreach (Peer p in _peers.Values)
            p.Close();
        _peers.Clear();

        SaveResume();
        Storage.Flush();

        // Tell the trackers we are gone, but do not make the UI wait for a dead tracker.
        try
        {
            // The session token is already cancelled here, so a fresh one is used, and the 5 s
            // limit bounds the wait.
            await AnnounceAllAsync(AnnounceEvent.Stopped, CancellationToken.None).WaitAsync(TimeSpan.FromSeconds(5)).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is TimeoutException or TrackerException or HttpRequestException or OperationCanceledException) { }

        _state = TorrentState.Stopped;
        _main = null;
        _cts.Dispose();
        _cts = null;
    }

    /// <summary>Reads everything back from disk and rebuilds the picture of what is there.</summary>
    public void Recheck(IProgress<double>? progress = null, CancellationToken ct = default)
    {
        Bitfield have = Storage.VerifyAll(progress, ct);
        // Unverified pieces are cleared directly, because PieceDone only ever marks pieces as
        // present.
        for (int piece = 0; piece < have.Length; piece++)
        {
            if (have[piece])
                Picker.PieceDone(piece);
            else
                Picker.Have[piece] = false;
        }
    }

    private void LoadOrCheck(CancellationToken ct)
    {
        ResumeData? resume = File.Exists(_resumePath)
            ? ResumeData.Decode(File.ReadAllBytes(_resumePath), Meta)
            : null;
        // Resume data with no pieces falls through to the disk check below.
        if (resume is not null && resume.Have.Count > 0 &&
            // A sample is enough: a moved or truncated file is common, random corruption is not.
            Enumerable.Range(0, resume.Have.Length).Where(i => resume.Have[i]).Take(3).ToList().All(Storage.Verify))
        {
            for (int piece = 0; piece < resume.Have.Length; piece++)
                if (resume.Have[piece])
                    Picker.PieceDone(piece);
            Interlocked.Exchange(ref _uploaded, resume.Uploaded);
            Interlocked.Exchange(ref _downloaded, resume.Downloaded);
            Picker.Mode = resume.Mode;
            return;
        }
        if (resume is not null && resume.Have.Count > 0)
            _log.LogWarning("Resume data of {Name} did not match the files; checking them", Meta.Name);

        // No usable resume: if anything is already there, trust the disk, not the file modification times.
        if (Meta.Files.Any(f => !f.Padding && File.Exists(Storage.PathOf(f))))
        {
            Recheck(ct: ct);
            // Estimated from whole pieces, so it can overshoot by the amount the last piece is
            // short.
            Interlocked.Exchange(ref _downloaded, Picker.Have.Count * Meta.PieceLength);
        }
    }

    private void SaveResume()
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_resumePath)!);
            var data = new ResumeData(
                Picker.Have.Clone(),
                Interlocked.Read(ref _uploaded),
                Interlocked.Read(ref _downloaded),
                Storage.Root,
                Picker.Mode,
                Meta.Files.Select(_ => 1).ToList());
            File.WriteAllBytes(_resumePath, data.Encode());
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _log.LogWarning(ex, "Resume data of {Name} could not be saved", Meta.Name);
        }
    }

    private async Task RunAsync(CancellationToken ct)
    {
        Task announce = AnnounceLoopAsync(ct);
        Task dht = DhtLoopAsync(ct);
        // MinValue makes the choker run on the first tick, while the first save waits 30 s.
        DateTime lastSave = DateTime.UtcNow, lastChoke = DateTime.MinValue;
        try
        {
            while (!ct.IsCancellationRequested)
            {
                ConnectToKnownPeers(ct);
                if (DateTime.UtcNow - lastChoke > TimeSpan.FromSeconds(10))
                {
                    await RunChokerAsync(ct).ConfigureAwait(false);
                    lastChoke = DateTime.UtcNow;
                }
                if (DateTime.UtcNow - lastSave > TimeSpan.FromSeconds(30))
                {
                    SaveResume();
                    lastSave = DateTime.UtcNow;
                }
                await Task.Delay(1000, ct).ConfigureAwait(false);
            }
        }
        finally
        {
            // Both loops end on the same token; they are awaited here so RunAsync does not
            // complete before they do.
            try { await Task.WhenAll(announce, dht).ConfigureAwait(false); }
            catch (OperationCanceledException) { }
        }
    }

    /// <summary>Asks the DHT for peers and announces to it, for as long as it is running and needed.</summary>
    private async Task DhtLoopAsync(CancellationToken ct)
    {
        DhtNode? dht = Options.Dht;
        // Private torrents stay off the DHT.
        if (dht is null || Meta.Private)
            return;
        while (!ct.IsCancellationRequested)
        {
            int found = 0;
            try
            {
                IReadOnlyList<IPEndPoint> peers = await dht.GetPeersAsync(Meta.InfoHash, ct).ConfigureAwait(false);
                foreach (IPEndPoint p in peers)
                {
                    // Port 0 cannot be dialed.
                    if (p.Port <= 0 || Options.IpFilter?.Contains(p.Address) == true)
                        continue;
                    _known.TryAdd(p, DateTime.UtcNow);
                    found++;
                }
                await dht.AnnounceAsync(Meta.InfoHash, Options.ListenPort, ct).ConfigureAwait(false);
                _log.LogInformation("DHT: {Peers} peers for {Name} from {Nodes} nodes", peers.Count, Meta.Name, dht.NodeCount);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex) when (ex is SocketException or DhtException or TimeoutException or ObjectDisposedException)
            {
                _log.LogDebug("DHT: {Message}", ex.Message);
            }
            // Poll every 15 s while the table is small and nothing has turned up yet; otherwise
            // wait 5 minutes.
            await Task.Delay(found == 0 && !IsComplete && dht.NodeCount < 20
                ? TimeSpan.FromSeconds(15) : TimeSpan.FromMinutes(5), ct).ConfigureAwait(false);
        }
    }

    private async Task AnnounceLoopAsync(CancellationToken ct)
    {
        bool first = true;
        TimeSpan wait = TimeSpan.FromMinutes(30);
        while (!ct.IsCancellationRequested)
        {
            try
            {
                // first is cleared only after some tracker answered, so "started" is sent again
                // until one does.
                wait = await AnnounceAllAsync(first ? AnnounceEvent.Started : AnnounceEvent.None, ct).ConfigureAwait(false);
                first = false;
                _error = null;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex) when (ex is TrackerException or HttpRequestException or TaskCanceledException or SocketException)
            {
                _log.LogWarning("Announce failed: {Message}", ex.Message);
                // The error is shown only while there are no peers, since peers from other sources
                // mean the download still works.
                _error = _peers.IsEmpty ? ex.Message : null;
                wait = TimeSpan.FromMinutes(2);
            }
            await Task.Delay(wait, ct).ConfigureAwait(false);
        }
    }

    /// <summary>Announces to every tracker and returns the shortest interval any of them asked for.</summary>
    private async Task<TimeSpan> AnnounceAllAsync(AnnounceEvent evt, CancellationToken ct)
    {
        // No usable tracker is not an error; the loop just checks again in five minutes.
        if (_trackers.Count == 0)
            return TimeSpan.FromMinutes(5);
        // This is an estimate from whole pieces. The last piece is usually shorter, so the result
        // can dip below zero and is clamped. For example, 10 pieces of 100 with a total of 950
        // gives -50, which is clamped to 0.
        long left = Math.Max(0, Meta.TotalLength - Picker.Have.Count * Meta.PieceLength);
        var request = new AnnounceRequest(Meta.InfoHash, PeerId, Options.ListenPort, Interlocked.Read(ref _uploaded), Interlocked.Read(ref _downloaded),
            IsComplete ? 0 : left, evt);
        // This is also the upper bound: a tracker asking for more than 30 minutes is still
        // announced to after 30.
        TimeSpan shortest = TimeSpan.FromMinutes(30);
        bool any = false;
        foreach (Tracker tracker in _trackers)
        {
            ct.ThrowIfCancellationRequested();
            try
            {
                AnnounceResponse reply = await tracker.AnnounceAsync(request, ct).ConfigureAwait(false);
                any = true;
                foreach (IPEndPoint p in reply.Peers)
                {
                    if (Options.IpFilter?.Contains(p.Address) == true)
                        continue;
                    _known.TryAdd(p, DateTime.UtcNow);
                }
                if (reply.Interval < shortest)
                    shortest = reply.Interval;
                _trackerStatus[tracker.Url] = new TrackerStatus(tracker.Url, DateTimeOffset.Now, DateTimeOffset.Now + reply.Interval,
                    reply.Peers.Count, reply.Seeders, reply.Leechers, null);
                _log.LogInformation("{Tracker}: {Peers} peers, {Seeds} seeds, {Leechers} leechers", tracker.Url, reply.Peers.Count, reply.Seeders, reply.Leechers);
            }
            catch (Exception ex) when (ex is TrackerException or HttpRequestException or TaskCanceledException or SocketException or UriFormatException)
            {
                TrackerStatus? old = _trackerStatus.GetValueOrDefault(tracker.Url);
                // A failed tracker keeps its last counts and shows a retry in two minutes.
                _trackerStatus[tracker.Url] = new TrackerStatus(tracker.Url, old?.LastAnnounce, DateTimeOffset.Now.AddMinutes(2),
                    old?.Peers ?? 0, old?.Seeds ?? 0, old?.Leechers ?? 0, ex.Message);
                _log.LogDebug("{Tracker}: {Message}", tracker.Url, ex.Message);
            }
        }
        // A stopped announce is best effort, so silence from every tracker is not an error then.
        if (!any && evt != AnnounceEvent.Stopped)
            throw new TrackerException("No tracker answered.");
        return shortest;
    }

    private void ConnectToKnownPeers(CancellationToken ct)
    {
        if (_peers.Count >= Options.MaxPeers)
            return;
        DateTime now = DateTime.UtcNow;
        // The value is the earliest time a dial may happen, so endpoints still waiting out a
        // backoff are skipped. The oldest entries go first, and no more are taken than the free
        // slots.
        foreach (KeyValuePair<IPEndPoint, DateTime> k in _known.Where(k => k.Value <= now).OrderBy(k => k.Value).Take(Options.MaxPeers - _peers.Count))
        {
            IPEndPoint endPoint = k.Key;
            if (_peers.ContainsKey(endPoint))
                continue;
            // Removed before dialing, so the next tick cannot dial the same endpoint twice;
            // ConnectAsync puts it back on failure.
            _known.TryRemove(endPoint, out _);
            // Not awaited, so a slow connect timeout does not hold up the main loop.
            _ = ConnectAsync(endPoint, ct);
        }
    }

    private async Task ConnectAsync(IPEndPoint endPoint, CancellationToken ct)
    {
        try
        {
            PeerConnection connection = await PeerConnection.ConnectAsync(endPoint, Meta.InfoHash, PeerId,
                Options.BindAddress, Options.ConnectTimeout, Options.Encryption, ct).ConfigureAwait(false);
            await AttachAsync(connection, ct).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is SocketException or PeerException or IOException or OperationCanceledException)
        {
            int failures = _failures.AddOrUpdate(endPoint, 1, (_, n) => n + 1);
            // With the backoff below, the first failure retries after 5 s, the second after 10 s
            // and the third after 20 s; the fourth is not queued again. Only AddPeer clears the
            // count, and a successful connection does not.
            _log.LogDebug("{Peer}: {Message}", endPoint, ex.Message);
            // Try again later, but not forever: a host that refuses four times is not there.
            if (failures < 4 && !ct.IsCancellationRequested)
                _known.TryAdd(endPoint, DateTime.UtcNow.AddSeconds(5 * (1 << (failures - 1))));
        }
    }

    /// <summary>Attaches an already connected peer (used for incoming connections too).</summary>
    public async Task AttachAsync(PeerConnection connection, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(connection);
        if (Options.IpFilter?.Contains(connection.EndPoint.Address) == true)
        {
            connection.Dispose();
            return;
        }
        // The session token is preferred, so incoming peers stop with the session; the caller's
        // token is used only when the session has not started.
        CancellationToken sessionCt = _cts?.Token ?? ct;
        var peer = new Peer(this, connection, _log);
        bool added = _peers.TryAdd(connection.EndPoint, peer);
        // The limit is checked after TryAdd rather than before, because connections attach
        // concurrently and could all pass a check made earlier. A second connection from an
        // endpoint that is already present is dropped, and the existing peer is kept.
        if (!added || _peers.Count > Options.MaxPeers)
        {
            // Remove only what this call added, or the existing peer for the same endpoint would
            // be taken out.
            if (added)
                _peers.TryRemove(connection.EndPoint, out _);
            connection.Dispose();
            return;
        }
        try
        {
            await peer.RunAsync(sessionCt).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is IOException or OperationCanceledException or SocketException or ObjectDisposedException)
        {
            _log.LogDebug("{Peer} left: {Message}", connection.EndPoint, ex.Message);
        }
        catch (Exception ex)
        {
            _log.LogWarning(ex, "{Peer} dropped after an unexpected error", connection.EndPoint);
        }
        finally
        {
            // Runs on every exit path, so a peer never stays listed after its connection ends.
            _peers.TryRemove(connection.EndPoint, out _);
            peer.Close();
        }
    }

    /// <summary>Tit for tat: keep the peers that move the most data unchoked, and rotate one optimistically.</summary>
    private async Task RunChokerAsync(CancellationToken ct)
    {
        List<Peer> interested = _peers.Values.Where(p => p.PeerInterested).ToList();
        // A seeder has nothing to gain from rewarding downloaders; it serves those who give nothing back.
        List<Peer> byUpload = (IsComplete ? interested.OrderByDescending(p => p.UploadRate) : interested.OrderByDescending(p => p.DownloadRate)).ToList();
        // With MaxUploadSlots of 4, the three fastest peers keep their slots and one of the rest
        // is picked at random.
        var unchoke = new HashSet<Peer>(byUpload.Take(Options.MaxUploadSlots - 1));
        Peer? optimistic = byUpload.Skip(Options.MaxUploadSlots - 1).OrderBy(_ => Random.Shared.Next()).FirstOrDefault();
        if (optimistic is not null)
            unchoke.Add(optimistic);
        // Every peer is set, not only interested ones, so anything outside the set is choked.
        foreach (Peer p in _peers.Values)
            await p.SetChokedAsync(!unchoke.Contains(p), ct).ConfigureAwait(false);
    }

    internal async Task OnPeerInterestedAsync(Peer peer, CancellationToken ct)
    {
        // An interested peer is unchoked at once if a slot is free; the next choker round can take
        // it back.
        if (_peers.Values.Count(p => !p.AmChoking) < Options.MaxUploadSlots)
            await peer.SetChokedAsync(false, ct).ConfigureAwait(false);
    }

    internal void OnBlockReceived(Peer from, BlockRequest block, byte[] data)
    {
        // Counted before the hash check, so data from failed pieces is still included in the
        // downloaded total.
        _down.Add(data.Length);
        Interlocked.Add(ref _downloaded, data.Length);
        // Returns false until every block of the piece is in.
        if (!Picker.BlockReceived(block, data, out byte[]? full))
            return;
        if (Storage.HashMatches(block.Piece, full!))
        {
            // Nothing reaches the disk before the whole piece matches its hash.
            Storage.Write(block.Piece, 0, full!);
            Picker.PieceDone(block.Piece);
            PieceVerified?.Invoke(block.Piece);
            foreach (Peer p in _peers.Values)
                p.QueueHave(block.Piece);
            if (IsComplete)
            {
                Storage.ReopenReadOnly();
                _state = TorrentState.Seeding;
                SaveResume();
                PieceVerified?.Invoke(-1);
                // The token may be None if the session has not been started.
                _ = AnnounceAllAsync(AnnounceEvent.Completed, _cts?.Token ?? CancellationToken.None);
                _log.LogInformation("{Name} is complete", Meta.Name);
            }
        }
        else
        {
            _log.LogWarning("Piece {Piece} from {Peer} failed its hash", block.Piece, from.EndPoint);
            Picker.PieceFailed(block.Piece);
            from.HashFailures++;
        }
    }

    internal void OnBlockSent(int bytes)
    {
        _up.Add(bytes);
        Interlocked.Add(ref _uploaded, bytes);
    }

    internal IEnumerable<Peer> Peers => _peers.Values;

    public async ValueTask DisposeAsync()
    {
        await StopAsync().ConfigureAwait(false);
        // Disposed only after StopAsync has flushed it.
        Storage.Dispose();
    }
}
