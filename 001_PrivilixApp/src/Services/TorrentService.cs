using System.Collections.Concurrent;
using System.Text.Json;
using Privilix.Alerts;
using Privilix.Core.Utilities;
using Privilix.Torrent;
using Microsoft.Extensions.Logging;

namespace Privilix.App.Services;

/// <summary>
/// The tray's view of the torrent engine: what is downloading, where it goes, and whether the
/// traffic is behind the VPN — plus the settings bar that sets all three.
/// </summary>
/// <remarks>
/// <para>The engine lives for the whole session, not per page, so downloads keep going whichever
/// page is open.</para>
/// <para>The VPN rule is not advice. When it is on and no tunnel is configured, every torrent waits:
/// no socket is ever created, and there is no fall-back to the clear connection.</para>
/// </remarks>
public sealed class TorrentService : IAsyncDisposable
{
    private readonly ILogger<TorrentService> _logger;
    private readonly AlertService _alerts;
    private readonly PlatformService _platform;
    private TorrentEngine? _engine;
    private Task? _scheduler;

    /// <summary>The torrents the user added, keyed by info hash.</summary>
    private readonly ConcurrentDictionary<string, SavedTorrent> _saved = new(StringComparer.Ordinal);
    private readonly HashSet<string> _completedAnnounced = new(StringComparer.Ordinal);
    private readonly SemaphoreSlim _gate = new(1, 1);

    public TorrentService(AlertService alerts, PlatformService platform, ILogger<TorrentService> logger)
    {
        _alerts = alerts;
        _platform = platform;
        _logger = logger;
        Settings = LoadSettings();
    }

    public static string StateFolder => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Privilix", "torrent");

    private static string SettingsPath => Path.Combine(StateFolder, "settings.json");
    private static string ListPath => Path.Combine(StateFolder, "torrents.json");

    public TorrentSettings Settings { get; private set; }
    public TorrentEngine? Engine => _engine;
    public EngineState State => _engine?.State ?? EngineState.Stopped;
    public TunnelInfo? Tunnel => _engine?.Tunnel;
    public bool HasVpnConfiguration => AdapterTunnelSource.AppInstalled;
    /// <summary>
    /// A snapshot list, so callers may enumerate it while torrents are added or removed.
    /// </summary>
    public IReadOnlyCollection<SavedTorrent> Saved => _saved.Values.ToList();

    /// <summary>Raised when torrents are added, removed or change state; the page refreshes.</summary>
    public event Action? Changed;

    /// <summary>Start the engine and restore what the last session left downloading.</summary>
    public void Start() => _ = StartEngineAsync();

    private async Task StartEngineAsync()
    {
        // Serialises the start against ApplySettingsAsync tearing the engine down.
        await _gate.WaitAsync();
        try
        {
            // A second Start, or one racing ApplySettingsAsync, finds the engine already built and
            // does nothing.
            if (_engine is not null) return;
            Directory.CreateDirectory(StateFolder);
            var tunnel = new AdapterTunnelSource("BelviRa VPN");
            var requireVpn = Settings.RequireVpn;
            // Only a warning: the engine is still built with the rule on, and it waits for the
            // tunnel.
            if (requireVpn && tunnel.Current() is null)
                _logger.LogWarning("Torrents: the VPN rule is on but no tunnel is configured; torrents wait");
            _engine = new TorrentEngine(new EngineOptions
            {
                ListenPort = Settings.ListenPort,
                RequireVpn = requireVpn,
                Tunnel = requireVpn ? tunnel : null,
                EnableDht = Settings.Dht,
                StateFolder = StateFolder,
                Encryption = Settings.Encryption,
                Anonymous = Settings.Anonymous,
                MaxPeersPerTorrent = Settings.MaxPeersPerTorrent,
            }, _logger);
            // Subscribed before StartAsync so the first change to Running is not missed.
            _engine.StateChanged += OnEngineState;
            _engine.DownloadLimit.BytesPerSecond = Settings.DownloadLimit;
            _engine.UploadLimit.BytesPerSecond = Settings.UploadLimit;
            // Records are loaded before the start, so a failed start does not leave the next
            // SaveList writing an empty list over them. Every record is kept, including paused ones
            // and ones whose .torrent file is gone, so the next SaveList does not drop them.
            var records = LoadList();
            foreach (var saved in records) _saved[saved.InfoHash] = saved;

            await _engine.StartAsync();

            // Restore what was downloading before. Paused torrents are added but kept stopped.
            foreach (var saved in records.OrderBy(s => s.Order).ThenBy(s => s.Added))
            {
                if (!File.Exists(saved.TorrentPath)) continue;
                try
                {
                    var meta = Metainfo.Parse(await File.ReadAllBytesAsync(saved.TorrentPath));
                    var session = await _engine.AddAsync(meta, saved.Folder);
                    Watch(session);
                    if (saved.Paused && session is not null) await session.StopAsync();
                }
                catch (Exception ex) when (ex is IOException or MetainfoException or BencodeException)
                {
                    // One unreadable torrent must not keep the rest from restoring.
                    _logger.LogWarning(ex, "Torrent {Hash} could not be restored", saved.InfoHash);
                }
            }

            // ??= keeps a single scheduler across engine restarts from ApplySettingsAsync. The
            // scheduler reads _engine on every tick, so it follows the new engine.
            _scheduler ??= RunSchedulerAsync();
            Changed?.Invoke();
        }
        catch (Exception ex) when (ex is IOException or System.Net.Sockets.SocketException or InvalidOperationException or ArgumentException)
        {
            _logger.LogError(ex, "The torrent engine could not start");
        }
        finally { _gate.Release(); }
    }

    private void OnEngineState(EngineState state)
    {
        _logger.LogInformation("Torrent engine: {State}", state);
        if (state == EngineState.Running)
        {
            // Re-apply each session's saved settings and keep paused torrents stopped.
            var engine = _engine;
            if (engine is not null)
                foreach (var session in engine.Sessions)
                {
                    Watch(session);
                    // Sessions the engine brings up again are stopped if the user had paused them.
                    if (_saved.TryGetValue(session.Meta.InfoHashHex, out var saved) && saved.Paused)
                        _ = session.StopAsync();
                }
        }
        Changed?.Invoke();
    }

    /// <summary>Apply the per-torrent settings a session was created with and watch its completion.</summary>
    private void Watch(TorrentSession session)
    {
        if (session is null) return;
        var saved = _saved.GetValueOrDefault(session.Meta.InfoHashHex);
        // The ?? binds tighter than ?:, so this reads (saved?.Sequential ?? Settings.Sequential) ?
        // Sequential : RarestFirst; the global setting applies only when there is no saved record.
        session.Picker.Mode = saved?.Sequential ?? Settings.Sequential ? PickMode.Sequential : PickMode.RarestFirst;
        // A torrent with no saved record gets no limit of its own.
        session.DownloadLimit.BytesPerSecond = saved?.DownloadLimit ?? 0;
        session.UploadLimit.BytesPerSecond = saved?.UploadLimit ?? 0;
        // Indexes outside the torrent's file list are ignored, since the saved list is read from
        // disk.
        foreach (var skipped in saved?.Skipped ?? Array.Empty<int>())
            if (skipped >= 0 && skipped < session.Meta.Files.Count)
                session.Picker.SetFilePriority(session.Meta.Files[skipped], 0);
        // A verified index of -1 is taken as the whole torrent finishing. Watch runs again for
        // every session each time the engine reaches Running, so a session can carry several of
        // these handlers; OnCompleted's hash set keeps that to one alert.
        session.PieceVerified += index => { if (index == -1) OnCompleted(session); };
    }

    /// <summary>Change a torrent's own speed limits (0 = unlimited); saved with the torrent so they
    /// survive a restart.</summary>
    public void SetLimits(TorrentSession session, long downloadBytesPerSecond, long uploadBytesPerSecond)
    {
        // Negative values become 0, which means unlimited.
        session.DownloadLimit.BytesPerSecond = Math.Max(0, downloadBytesPerSecond);
        session.UploadLimit.BytesPerSecond = Math.Max(0, uploadBytesPerSecond);
        Update(session, s => s with
        {
            DownloadLimit = session.DownloadLimit.BytesPerSecond,
            UploadLimit = session.UploadLimit.BytesPerSecond,
        });
    }

    /// <summary>Download pieces in order instead of the rarest-first mode BitTorrent does well with.</summary>
    public void SetSequential(TorrentSession session, bool sequential)
    {
        session.Picker.Mode = sequential ? PickMode.Sequential : PickMode.RarestFirst;
        Update(session, s => s with { Sequential = sequential });
    }

    /// <summary>Set one file's priority (0 = do not download); remembered across restarts because the
    /// picker rebuilds on every start.</summary>
    public void SetFilePriority(TorrentSession session, int fileIndex, int priority)
    {
        // An index outside the file list is ignored, with nothing changed or saved.
        if (fileIndex < 0 || fileIndex >= session.Meta.Files.Count) return;
        session.SetFilePriority(session.Meta.Files[fileIndex], priority);
        Update(session, s => s with
        {
            Skipped = priority == 0
                ? s.Skipped.Append(fileIndex).Distinct().ToArray()
                : s.Skipped.Where(i => i != fileIndex).ToArray(),
        });
    }

    /// <summary>Set a torrent's category.</summary>
    public void SetCategory(TorrentSession session, string category)
        => Update(session, s => s with { Category = category.Trim() });

    /// <summary>The saved record for a session: the per-torrent settings and an editable name.</summary>
    public SavedTorrent? SavedOf(TorrentSession session)
        => _saved.GetValueOrDefault(session.Meta.InfoHashHex);

    /// <summary>Move a torrent up or down the start order the queue uses.</summary>
    public void Move(TorrentSession session, int delta)
    {
        var ordered = _saved.Values.OrderBy(s => s.Order).ThenBy(s => s.Added).ToList();
        var index = ordered.FindIndex(s => s.InfoHash == session.Meta.InfoHashHex);
        // Clamped to the list's ends, e.g. index 1 with delta -3 in a five-item list gives 0. A
        // hash that is not found (index -1) is rejected on the next line.
        var to = Math.Clamp(index + delta, 0, ordered.Count - 1);
        if (index < 0 || to == index) return;
        var item = ordered[index];
        ordered.RemoveAt(index);
        ordered.Insert(to, item);
        // Every record is renumbered 0..n-1, so gaps left by removed torrents close.
        for (var i = 0; i < ordered.Count; i++) _saved[ordered[i].InfoHash] = ordered[i] with { Order = i };
        SaveList();
        Changed?.Invoke();
    }

    private void Update(TorrentSession session, Func<SavedTorrent, SavedTorrent> change)
    {
        // Sessions with no saved record are changed in memory only by the callers; nothing is
        // stored for them here.
        if (_saved.TryGetValue(session.Meta.InfoHashHex, out var saved))
        {
            _saved[session.Meta.InfoHashHex] = change(saved);
            SaveList();
        }
    }

    /// <summary>Whether a torrent is waiting for a download slot rather than stopped by the user.</summary>
    public bool IsQueued(TorrentSession session)
    {
        lock (_queued) return _queued.Contains(session.Meta.InfoHashHex);
    }

    private readonly HashSet<string> _queued = new(StringComparer.Ordinal);

    /// <summary>
    /// Keeps the download queue and the seed goals, every five seconds.
    /// </summary>
    /// <remarks>
    /// Unfinished downloads start in order up to the active-download limit; the rest wait. A finished
    /// torrent that reaches the seed goal is stopped and stays stopped. Finished torrents do not count
    /// against the limit.
    /// </remarks>
    private async Task RunSchedulerAsync()
    {
        using var timer = new PeriodicTimer(TimeSpan.FromSeconds(5));
        // The first pass runs five seconds after start, not immediately.
        while (await timer.WaitForNextTickAsync())
        {
            // Only IO and invalid-operation failures are logged and skipped; the loop then waits
            // for the next tick.
            try { await ScheduleAsync(); }
            catch (Exception ex) when (ex is IOException or InvalidOperationException)
            { _logger.LogDebug(ex, "Scheduler tick failed"); }
        }
    }

    private async Task ScheduleAsync()
    {
        var engine = _engine;
        if (engine is null || engine.State != EngineState.Running) return;
        var sessions = engine.Sessions.ToList();
        var ordered = sessions
            .Select(s => (Session: s, Saved: _saved.GetValueOrDefault(s.Meta.InfoHashHex)))
            .Where(x => x.Saved is { Paused: false })   // the user's own pause beats the queue
            .OrderBy(x => x.Saved!.Order).ThenBy(x => x.Saved!.Added)
            .ToList();
        var changed = false;

        // A paused torrent that the engine brought up again, as it does when the VPN comes back, is stopped.
        foreach (var session in sessions.Where(s => _saved.GetValueOrDefault(s.Meta.InfoHashHex) is { Paused: true } && s.State != TorrentState.Stopped))
        {
            await session.StopAsync();
            changed = true;
        }

        // Queue: downloading torrents get slots in order; the rest wait in line.
        var slots = Settings.MaxActiveDownloads <= 0 ? int.MaxValue : Settings.MaxActiveDownloads;
        foreach (var (session, _) in ordered)
        {
            // Finished torrents take no slot, so a long seed never holds back a download.
            if (session.IsComplete) continue;              // seeding is the seed goal's business
            var hash = session.Meta.InfoHashHex;
            if (slots > 0)
            {
                slots--;
                lock (_queued) { if (_queued.Remove(hash)) changed = true; }
                if (session.State == TorrentState.Stopped)
                {
                    await session.StartAsync();
                    changed = true;
                }
            }
            else
            {
                lock (_queued) { if (_queued.Add(hash)) changed = true; }
                // A running torrent that has lost its slot, for example after another was moved
                // ahead of it, is stopped here and marked as queued.
                if (session.State != TorrentState.Stopped)
                {
                    await session.StopAsync();
                    changed = true;
                }
            }
        }

        // Seed goals: a finished torrent that reached its ratio or its time stops seeding.
        if (Settings.SeedRatioGoal > 0 || Settings.SeedMinutesGoal > 0)
        {
            foreach (var (session, saved) in ordered)
            {
                if (!session.IsComplete || session.State == TorrentState.Stopped) continue;
                var status = session.Status;
                // Divides by the larger of bytes downloaded and the torrent's size, and by at
                // least 1. A 2 GiB torrent that was already on disk (0 downloaded) with 3 GiB
                // uploaded gives 3 / 2 = 1.5; an empty torrent never divides by zero.
                var ratio = (double)status.Uploaded / Math.Max(1, Math.Max(status.Downloaded, session.Meta.TotalLength));
                // With no CompletedAt yet, the time goal counts from this moment and cannot be met
                // on this tick; only the ratio goal can stop the torrent.
                var done = saved?.CompletedAt ?? DateTimeOffset.Now;
                var goalReached = (Settings.SeedRatioGoal > 0 && ratio >= Settings.SeedRatioGoal)
                    || (Settings.SeedMinutesGoal > 0 && DateTimeOffset.Now - done >= TimeSpan.FromMinutes(Settings.SeedMinutesGoal));
                if (!goalReached) continue;
                _logger.LogInformation("{Name}: seeding goal reached (ratio {Ratio:0.00}); stopping", session.Meta.Name, ratio);
                // The user did not pause it: the flag says "goal met", so the app can later resume
                // the torrent against a raised goal instead of calling it a deliberate pause.
                _saved[session.Meta.InfoHashHex] = saved! with { Paused = true, GoalMet = true };
                SaveList();
                await session.StopAsync();
                changed = true;
            }
        }

        if (changed) Changed?.Invoke();
    }

    private void OnCompleted(TorrentSession session)
    {
        // One completion alert per info hash for the life of this service, however many
        // PieceVerified handlers fire or how often the engine restarts.
        lock (_completedAnnounced)
            if (!_completedAnnounced.Add(session.Meta.InfoHashHex)) return;

        // The date the finished torrent's seed goal is measured from.
        Update(session, s => s with { CompletedAt = s.CompletedAt ?? DateTimeOffset.Now });
        _alerts.Publish(new Alert
        {
            Event = "torrent.complete",
            Severity = AlertSeverity.Success,
            Title = $"Torrent complete: {session.Meta.Name}",
            Facts =
            [
                new AlertFact("Size", ByteFormatter.Format(session.Meta.TotalLength)),
                new AlertFact("Folder", session.Storage.Root, Link: true),
                new AlertFact("Through the VPN", _engine?.BoundTo?.ToString() ?? "no (rule off)"),
            ],
            Detail = "Every piece verified. The torrent is seeding.",
        });
        Changed?.Invoke();
    }

    // ---------------------------------------------------------------- adding

    /// <summary>Add a torrent from a .torrent file.</summary>
    public async Task<TorrentSession> AddTorrentFileAsync(string path, AddOptions? options = null,
        CancellationToken ct = default)
    {
        var bytes = await File.ReadAllBytesAsync(path, ct);
        return await AddTorrentBytesAsync(bytes, options, ct);
    }

    /// <summary>Add a torrent from the raw bytes of a .torrent file.</summary>
    public Task<TorrentSession> AddTorrentBytesAsync(byte[] torrent, AddOptions? options = null,
        CancellationToken ct = default)
    {
        var meta = Metainfo.Parse(torrent);
        return AddAsync(meta, torrent, options ?? new AddOptions(), ct);
    }

    /// <summary>
    /// Resolve a magnet link's metadata without starting a download.
    /// </summary>
    /// <remarks>
    /// <para>Runs the metadata exchange with the engine's own port, bind address and resolver, so the
    /// lookup goes through the tunnel like a download does, and waits while the engine waits for the
    /// VPN. Nothing is stored; the caller decides what to do with the metadata.</para>
    /// </remarks>
    public async Task<(Metainfo Meta, byte[] Torrent)> ResolveMagnetAsync(string magnet,
        IProgress<string>? progress, CancellationToken ct = default)
    {
        if (!MagnetLink.TryParse(magnet, out var link))
            throw new FormatException("That is not a magnet link.");
        var engine = _engine ?? throw new InvalidOperationException("The torrent engine is not running.");
        // Loops while the engine waits for the tunnel; cancelling ct ends the wait with an
        // exception.
        while (engine.State == EngineState.Bound)
        {
            progress?.Report("Waiting for the VPN…");
            await Task.Delay(500, ct);
        }
        // The lookup keeps nothing: no state folder and no restore entry.
        var options = new SessionOptions
        {
            ListenPort = engine.ListenPort ?? Settings.ListenPort,
            BindAddress = engine.BoundTo,
            Dht = engine.Dht,
            Encryption = Settings.Encryption,
            Anonymous = Settings.Anonymous,
            Resolver = engine.ResolveAsync,
        };
        // The engine's own client, so the lookup's HTTP traffic leaves the way tracker traffic does;
        // only when the engine has none is a client made for this lookup, disposed when it ends.
        using var own = engine.Http is null ? new HttpClient() : null;
        var http = engine.Http ?? own!;
        return await MetadataExchange.ResolveMagnetAsync(link, options, http, link.Peers, progress,
            _logger, ct);
    }

    /// <summary>
    /// Download a .torrent file from a URL: the HTTP(S) links share sites hand out.
    /// </summary>
    /// <remarks>
    /// <para>Downloads through the engine's own HTTP client when it has one, so on a VPN-only client
    /// the request goes through the tunnel like the engine's tracker traffic.</para>
    /// <para>Site links very often redirect to a `magnet:` URI instead of a file. That comes back
    /// as a string so the caller can route it through the magnet path.</para>
    /// </remarks>
    public async Task<(byte[]? Torrent, string? RedirectedTo)> FetchTorrentAsync(string url,
        IProgress<string>? progress, CancellationToken ct = default)
    {
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri)
            || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
            throw new FormatException("That is not an http(s) link.");
        var engine = _engine ?? throw new InvalidOperationException("The torrent engine is not running.");
        while (engine.State == EngineState.Bound)
        {
            progress?.Report("Waiting for the VPN…");
            await Task.Delay(500, ct);
        }
        progress?.Report("Downloading the .torrent…");
        // The fallback client follows ordinary redirects; a redirect to a magnet link is not followed
        // and arrives here as a 3xx answer.
        HttpClient? own = null;
        // own is set only when the fallback is made, so the finally disposes that client and never
        // the engine's.
        var http = engine.Http ?? (own = new HttpClient(new SocketsHttpHandler { AllowAutoRedirect = true })
        { Timeout = TimeSpan.FromSeconds(30) });
        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, uri);
            request.Headers.Accept.ParseAdd("application/x-bittorrent, */*;q=0.5");
            using var response = await http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, ct);
            // .NET follows redirects only to http and https, so a redirect to magnet: comes back
            // here as a 3xx answer with its Location header intact.
            if ((int)response.StatusCode is >= 300 and < 400 &&
                response.Headers.Location is { OriginalString: var target } &&
                target.StartsWith("magnet:", StringComparison.OrdinalIgnoreCase))
            {
                return (null, target);
            }
            if (!response.IsSuccessStatusCode)
                throw new InvalidOperationException(
                    $"The site answered {(int)response.StatusCode} {response.ReasonPhrase} for that link.");
            // 32L << 20 is 32 MiB. The header is checked first, and the running total again while
            // reading, because Content-Length may be missing or wrong.
            if (response.Content.Headers.ContentLength is > 32L << 20)
                throw new InvalidOperationException("That link points at something far larger than a .torrent file.");
            await using var stream = await response.Content.ReadAsStreamAsync(ct);
            using var buffer = new MemoryStream();
            var chunk = new byte[64 * 1024];
            int read;
            while ((read = await stream.ReadAsync(chunk, ct)) > 0)
            {
                buffer.Write(chunk, 0, read);
                if (buffer.Length > 32L << 20)
                    throw new InvalidOperationException("That link points at something far larger than a .torrent file.");
            }
            var bytes = buffer.ToArray();
            // A .torrent file is a bencoded dictionary, so its first byte is always 'd'.
            if (bytes.Length == 0 || bytes[0] != (byte)'d')
                throw new FormatException(response.Content.Headers.ContentType?.MediaType
                    ?.StartsWith("text/html", StringComparison.OrdinalIgnoreCase) == true
                    ? "That link opens a web page, not a .torrent file. Copy the page's magnet link or its download link instead."
                    : "That link did not return a .torrent file.");
            return (bytes, null);
        }
        catch (HttpRequestException ex)
        { throw new InvalidOperationException("Downloading the .torrent failed: " + ex.Message, ex); }
        catch (TaskCanceledException) when (!ct.IsCancellationRequested)
        { throw new TimeoutException("The site took too long to answer."); }
        finally { own?.Dispose(); }
    }

    /// <summary>
    /// Add a magnet link: resolve its metadata from peers, then start the download.
    /// </summary>
    /// <remarks>
    /// <para>The torrent is recorded and its saved settings applied after the metadata arrives, not
    /// at add time, because the session does not exist until the info dictionary has been fetched.
    /// From then on a magnet download behaves like one started from a .torrent file.</para>
    /// </remarks>
    public async Task<TorrentSession> AddMagnetAsync(string magnet, IProgress<string>? progress,
        AddOptions? options = null, CancellationToken ct = default)
    {
        if (!MagnetLink.TryParse(magnet, out var link))
            throw new FormatException("That is not a magnet link.");
        var engine = _engine ?? throw new InvalidOperationException("The torrent engine is not running.");
        // Hex of the v1 hash, or of the first 20 bytes of the v2 hash, in lower case to match the
        // keys of _saved.
        var hash = Convert.ToHexString(link.InfoHashV1 ?? link.InfoHashV2!.AsSpan(0, 20)).ToLowerInvariant();
        // A magnet that is already recorded returns the existing session; nothing is resolved or
        // added again.
        if (_saved.ContainsKey(hash)) return engine.Find(Convert.FromHexString(hash))!;
        options ??= new AddOptions();
        var folder = options.Folder ?? Settings.DownloadFolder;
        var (session, torrentBytes) = await engine.AddMagnetAsync(link, folder, link.Peers, progress, ct);
        // Recorded only once the metadata has arrived, so a cancelled or failed lookup leaves no
        // record and no .torrent file. Remember must come before Watch, because Watch reads the
        // saved settings.
        Remember(session.Meta, torrentBytes, folder, options);
        Watch(session);
        if (options.StartPaused)
            await PauseAsync(session);
        Changed?.Invoke();
        return session;
    }

    private async Task<TorrentSession> AddAsync(Metainfo meta, byte[] torrent, AddOptions options,
        CancellationToken ct)
    {
        var engine = _engine ?? throw new InvalidOperationException("The torrent engine is not running.");
        if (_saved.ContainsKey(meta.InfoHashHex)) return engine.Find(meta.InfoHash)!;
        var folder = options.Folder ?? Settings.DownloadFolder;
        // Remember must come before Watch, because Watch reads the record to apply the add
        // options.
        Remember(meta, torrent, folder, options);
        var session = await engine.AddAsync(meta, folder, ct);
        Watch(session);
        if (options.StartPaused && session is not null)
            await PauseAsync(session);
        Changed?.Invoke();
        return session!;
    }

    /// <summary>Record a newly added torrent: the .torrent file (everything the client needs to
    /// restart without a trip to a tracker) and the settings it was added with.</summary>
    private void Remember(Metainfo meta, byte[] torrent, string folder, AddOptions options)
    {
        Directory.CreateDirectory(StateFolder);
        var path = Path.Combine(StateFolder, meta.InfoHashHex + ".torrent");
        File.WriteAllBytes(path, torrent);
        // One past the highest order; DefaultIfEmpty(-1) gives the first torrent 0.
        var order = (_saved.Values.Select(s => s.Order).DefaultIfEmpty(-1).Max()) + 1;
        _saved[meta.InfoHashHex] = new SavedTorrent(meta.InfoHashHex, path, folder, DateTimeOffset.Now, false)
        {
            Sequential = options.Sequential ?? Settings.Sequential,
            Skipped = options.SkippedFiles?.ToArray() ?? Array.Empty<int>(),
            Category = options.Category ?? "",
            Order = order,
        };
        SaveList();
    }

    // --------------------------------------------------------- removing/pausing

    /// <summary>Make a .torrent file from a file or folder: the request from the Create a torrent
    /// page.</summary>
    /// <remarks>
    /// The .torrent is saved next to the shared file, not in the engine's state folder: the user may
    /// want to send it to other people too, and the created file is then already where it belongs.
    /// </remarks>
    public async Task<string> CreateTorrentAsync(CreateRequest request, IProgress<double>? progress,
        CancellationToken ct = default)
    {
        // Trimming the trailing separator makes "D:\Share\Movie\" give the file name "Movie"
        // rather than an empty one.
        var source = Path.GetFullPath(request.SourcePath.TrimEnd(Path.DirectorySeparatorChar));
        if (!File.Exists(source) && !Directory.Exists(source))
            throw new FileNotFoundException("The file or folder to share was not found.", source);
        var bytes = await TorrentCreator.CreateAsync(source, new TorrentCreator.Options(
            request.Version, 0, request.Trackers,
            null, request.Comment, request.Private, "BelviRa Torrent"), progress, ct);
        // D:\Share\Movie becomes D:\Share\Movie.torrent.
        var output = Path.Combine(Path.GetDirectoryName(source)!,
            Path.GetFileName(source) + ".torrent");
        await File.WriteAllBytesAsync(output, bytes, ct);
        if (request.StartSeeding)
            await AddTorrentBytesAsync(bytes, new AddOptions(Folder: Path.GetDirectoryName(source)), ct);
        return output;
    }

    /// <summary>Remove a torrent; optionally delete what it downloaded (never anything else).</summary>
    public async Task RemoveAsync(TorrentSession session, bool deleteFiles)
    {
        var engine = _engine;
        // Removed from the engine first, so no session is still writing to the files deleted
        // below.
        if (engine is not null) await engine.RemoveAsync(session.Meta);
        if (_saved.TryRemove(session.Meta.InfoHashHex, out var saved))
        {
            try { File.Delete(saved.TorrentPath); } catch (IOException) { }
        }
        if (deleteFiles)
        {
            // Skip padding files: they belong to the torrent, not the user.
            foreach (var file in session.Meta.Files.Where(f => !f.Padding))
            {
                try { File.Delete(session.Storage.PathOf(file)); }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                { _logger.LogDebug(ex, "Could not delete {File}", file.RelativePath); }
            }
            // An empty folder left behind by the deletion is rubbish, not data: take it away.
            try
            {
                // Only multi-file torrents own a folder named after the torrent, and it is deleted
                // only when empty, so anything the user put there stays.
                var folder = Path.Combine(session.Storage.Root, session.Meta.Name);
                if (session.Meta.IsMultiFile && Directory.Exists(folder)
                    && !Directory.EnumerateFileSystemEntries(folder).Any())
                    Directory.Delete(folder);
                File.Delete(Path.Combine(session.Storage.Root, "." + session.Meta.InfoHashHex + ".resume"));
            }
            catch (IOException) { }
        }
        // The list is written even when no record was removed.
        SaveList();
        Changed?.Invoke();
    }

    /// <summary>Stop downloading/seeding now and keep the torrent stopped across restarts.</summary>
    public async Task PauseAsync(TorrentSession session)
    {
        if (_saved.TryGetValue(session.Meta.InfoHashHex, out var saved))
        {
            // The flag is saved before stopping, so the scheduler's next tick already skips this
            // torrent and does not restart it.
            _saved[session.Meta.InfoHashHex] = saved with { Paused = true };
            SaveList();
        }
        await session.StopAsync();
        Changed?.Invoke();
    }

    /// <summary>Start a paused torrent again; the picker picks up from the bytes already on disk.</summary>
    public async Task ResumeAsync(TorrentSession session)
    {
        if (_saved.TryGetValue(session.Meta.InfoHashHex, out var saved))
        {
            // Resuming clears the goal-met flag too: the next start is a normal one.
            _saved[session.Meta.InfoHashHex] = saved with { Paused = false, GoalMet = false };
            SaveList();
        }
        // When the engine is not running, only the flag changes; the scheduler starts the torrent
        // once the engine runs, if a slot is free and the download is unfinished.
        if (State == EngineState.Running)
            await session.StartAsync();
        Changed?.Invoke();
    }

    public bool IsPaused(TorrentSession session)
        => _saved.TryGetValue(session.Meta.InfoHashHex, out var s) && s.Paused;

    /// <summary>Whether the last pause was the seed goal stopping the seeding, not the user's
    /// choice — the Torrents page lets the user raise the goal and resume.</summary>
    public bool IsGoalMet(TorrentSession session)
        => _saved.TryGetValue(session.Meta.InfoHashHex, out var s) && s.GoalMet;

    // ----------------------------------------------------------------- settings

    /// <summary>Apply the Settings bar: the settings are saved and the engine restarts with them.</summary>
    public async Task ApplySettingsAsync(TorrentSettings settings)
    {
        Settings = settings;
        Directory.CreateDirectory(StateFolder);
        await File.WriteAllTextAsync(SettingsPath, JsonSerializer.Serialize(settings, JsonOptions));
        // An engine-level setting (port, encryption, anonymity, per-torrent peer limit) means a new
        // engine for everyone: tear the running one down and start over.
        await _gate.WaitAsync();
        try
        {
            if (_engine is { } engine)
            {
                // Unsubscribe before disposing, so state changes from the dying engine do not
                // re-watch sessions or raise Changed.
                engine.StateChanged -= OnEngineState;
                await engine.DisposeAsync();
                _engine = null;
            }
        }
        finally { _gate.Release(); }
        // Called only after the gate is released: StartEngineAsync takes the same SemaphoreSlim,
        // and that semaphore is not re-entrant.
        await StartEngineAsync();
    }

    private TorrentSettings LoadSettings()
    {
        try
        {
            if (File.Exists(SettingsPath))
                return JsonSerializer.Deserialize<TorrentSettings>(File.ReadAllText(SettingsPath)) ?? new();
        }
        catch (Exception ex) when (ex is IOException or JsonException)
        {
            _logger.LogWarning(ex, "Torrent settings could not be read; using the defaults");
        }
        // First run: the rule is on unless this is the demo without a VPN configuration, which must
        // not depend on a tunnel that isn't present.
        return new TorrentSettings { RequireVpn = HasVpnConfiguration || !_platform.IsDemo };
    }

    private List<SavedTorrent> LoadList()
    {
        try
        {
            if (File.Exists(ListPath))
                return JsonSerializer.Deserialize<List<SavedTorrent>>(File.ReadAllText(ListPath)) ?? new();
        }
        catch (Exception ex) when (ex is IOException or JsonException)
        {
            _logger.LogWarning(ex, "The torrent list could not be read");
        }
        return new();
    }

    private void SaveList()
    {
        try
        {
            Directory.CreateDirectory(StateFolder);
            // Sorted by Added, not Order; each record carries its own Order, and the restore sorts
            // by it.
            File.WriteAllText(ListPath, JsonSerializer.Serialize(_saved.Values.OrderBy(s => s.Added).ToList(), JsonOptions));
        }
        catch (IOException ex)
        {
            _logger.LogWarning(ex, "The torrent list could not be saved");
        }
    }

    // ----------------------------------------------------------------- leak test

    /// <summary>
    /// The existing VPN leak audit, pointed at the torrent engine's own sockets: what address the
    /// tracker/peer traffic shows when seen from outside, what its DNS points at, and what the
    /// peers themselves see.
    /// </summary>
    /// <remarks>
    /// The audit request goes through the engine's own HTTP client, so it leaves the way the tracker
    /// traffic does: through the tunnel when the rule is on.
    /// </remarks>
    public async Task<IReadOnlyList<LeakLine>> LeakTestAsync(Privilix.Licensing.LicenseManager license,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(license);
        var lines = new List<LeakLine>();
        var engine = _engine;
        // The audit runs only while the engine is Running and has an HTTP client, because only
        // then does traffic leave the way tracker traffic does.
        var http = engine?.State == EngineState.Running ? engine.Http : null;
        if (http is null)
        {
            lines.Add(new LeakLine("Engine",
                engine?.State == EngineState.Bound
                    ? "Waiting for the VPN: no socket exists, so nothing can leak — and nothing can be tested until the tunnel is up."
                    : "The engine is not running.", "a"));
            return lines;
        }
        var bound = engine!.BoundTo;
        lines.Add(new LeakLine("Rule", bound is not null
            ? $"VPN only: every socket is bound to {bound}."
            : "With or without VPN: the engine uses this PC's own connection.", bound is not null ? "g" : "a"));

        var result = await license.VpnLeakAsync(http, ct);
        if (!result.Ok)
        {
            lines.Add(new LeakLine("Exit address", result.Message, "a"));
        }
        else
        {
            // With city and country this gives " (City, Country)", with country only " (Country)",
            // and with neither an empty string.
            var where = result.CallerCity is null
                ? result.CallerCountry is null ? "" : $" ({result.CallerCountry})"
                : $" ({result.CallerCity}{(result.CallerCountry is null ? "" : $", {result.CallerCountry}")})";
            lines.Add(new LeakLine("Exit address", result.ViaVpn
                ? $"Peers and trackers see {result.RemoteAddress}{where}: the VPN server's address. No leak."
                : $"Peers and trackers see {result.RemoteAddress}{where}: this PC's own address, not the VPN server's.",
                result.ViaVpn ? "g" : "r"));
            if (result.ExitCity is not null || result.ExitCountry is not null)
                lines.Add(new LeakLine("Expected exit",
                    $"The VPN server is in {string.Join(", ", new[] { result.ExitCity, result.ExitCountry }.Where(s => !string.IsNullOrEmpty(s)))}.",
                    "m"));
            lines.Add(new LeakLine("IPv6", result.Ipv6
                ? "The request travelled over IPv6."
                : bound is not null
                    ? "Over IPv4 only: the engine binds to the tunnel's IPv4 address, so no IPv6 path exists to leak through."
                    : "Over IPv4.",
                result.Ipv6 && bound is not null ? "a" : "g"));
        }
        lines.Add(new LeakLine("DNS", $"Tracker and router names resolve through {engine.ResolverDescription}.",
            bound is null ? "a" : engine.ResolverDescription.StartsWith("the VPN", StringComparison.Ordinal) ? "g" : "a"));
        lines.Add(new LeakLine("Peers", $"{engine.Sessions.Sum(s => s.Status.Peers)} peer connections open, " +
            $"{engine.Sessions.Sum(s => s.Status.PeerList.Count(p => p.Encrypted))} encrypted, all through {(bound is null ? "this PC's own connection" : bound.ToString())}.", "m"));
        return lines;
    }

    public async ValueTask DisposeAsync()
    {
        var engine = _engine;
        if (engine is not null) await engine.DisposeAsync();
        // The gate is disposed only after the engine has finished disposing.
        _gate.Dispose();
    }

    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };
}
