/*
 * Mirrors the torrent engine's sessions as row models and derives everything the Torrents page
 * draws from them. `Sync` reconciles `_all` with the engine's sessions whenever the service
 * reports a change, and `ApplyView` turns `_all` into the bound `Torrents` list through search,
 * filter and sort. A 500 ms dispatcher timer calls `Refresh`, which reads each session's status
 * once per tick and derives the page-wide summaries, the rate history, the event log and, for the
 * selected torrent, the gauge, chart samples, block map and the peer, file and tracker panels. The
 * shared `_tick` counter paces the slower parts of that work. Adding a torrent takes two calls:
 * `PrepareAddAsync` resolves the pasted text into metadata, and `CompleteAddAsync` adds it with
 * the chosen options. The settings form is copied in by `LoadSettings` and written back through
 * `ApplySettingsAsync`, except for the VPN rule, which applies as soon as it changes.
 */
using System.Collections.ObjectModel;
using System.Net;
using Privilix.App.Controls.Mission;
using Privilix.App.Helpers;
using Privilix.App.Services;
using Privilix.Core.Jobs;
using Privilix.Core.Usb;
using Privilix.Core.Utilities;
using Privilix.Licensing;
using Privilix.Torrent;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;
using Microsoft.UI.Dispatching;

namespace Privilix.App.ViewModels;

/// <summary>
/// The Torrents page: the library of torrents, the selected torrent's bytes as a block map (bright
/// where they are in hand, dim where they are not yet), its peers, files and trackers, and the
/// engine's settings. The engine is the <c>TorrentEngine</c> behind <see cref="TorrentService"/>.
/// </summary>
public sealed partial class TorrentsViewModel : ObservableObject
{
    /// <summary>
    /// Source of the engine, its state, the settings and each torrent's saved record; every change
    /// this page makes goes through it.
    /// </summary>
    private readonly TorrentService _service;
    /// <summary>
    /// Used to post `Sync` from the service's `Changed` event onto the dispatcher queue, so it runs
    /// on the same thread as the timer's ticks and the bound collections.
    /// </summary>
    private readonly DispatcherQueue _dispatcher;
    private readonly ILogger<TorrentsViewModel> _logger;
    private readonly DispatcherQueueTimer _timer;
    /// <summary>
    /// Zero point of the throughput chart's time axis: each sample's seconds are measured from
    /// here.
    /// </summary>
    private readonly DateTime _started = DateTime.UtcNow;
    /// <summary>
    /// One row per engine session, whatever the search or filter hides. Rows are made once per
    /// session and reused, so references (the selection, `_completed`) stay valid across reorders.
    /// </summary>
    private readonly List<TorrentItemViewModel> _all = new();
    /// <summary>
    /// Hash of the torrent the current `Map` was built for; null makes the next `RefreshSelected`
    /// build a fresh map.
    /// </summary>
    private string? _mapHash;
    /// <summary>
    /// Refresh counter. It advances once per `Refresh`, either in the overview branch when nothing
    /// is selected or in `RefreshSelected`. The modulo checks on it pace slower work, so `% 2` is
    /// about once a second at the 500 ms interval.
    /// </summary>
    private int _tick;
    /// <summary>
    /// Null until the first `Refresh`, which only records the state, so the log starts with no
    /// entry for the engine's initial state.
    /// </summary>
    private EngineState? _lastEngineState;
    /// <summary>
    /// True only while `LoadSettings` copies settings into the form, so that `OnRequireVpnChanged`
    /// does not re-apply the value being loaded.
    /// </summary>
    private bool _loadingSettings;
    /// <summary>
    /// The order matters. The change subscription and the timer are set up before `LoadSettings`
    /// fills the form, and the first `Sync` builds the rows and picks an initial selection.
    /// </summary>
    public TorrentsViewModel(TorrentService service, DispatcherQueue dispatcher, ILogger<TorrentsViewModel> logger)
    {
        _service = service;
        _dispatcher = dispatcher;
        _logger = logger;
        // The service's event may come on any thread. `TryEnqueue` moves the `Sync` call to the
        // dispatcher queue, where the bound collections may be changed.
        _service.Changed += () => _dispatcher.TryEnqueue(() => { Sync(); });
        _timer = dispatcher.CreateTimer();
        // Two ticks a second. This sets the scale of every `_tick` check below and of the
        // 120-sample rate history, which spans one minute.
        _timer.Interval = TimeSpan.FromMilliseconds(500);
        _timer.Tick += (_, _) => Refresh();
        _timer.Start();
        LoadSettings();
        Sync();
    }

    /// <summary>
    /// The list the page binds to. `ApplyView` edits it in place and never replaces it.
    /// </summary>
    public ObservableCollection<TorrentItemViewModel> Torrents { get; } = new();
    [ObservableProperty] public partial string SearchText { get; set; } = string.Empty;

    /// <summary>all / downloading / seeding / paused.</summary>
    [ObservableProperty] public partial string Filter { get; set; } = "all";

    /// <summary>
    /// How the library is ordered: 0 is queue order (the priority list the queue works through),
    /// 1 is name, 2 is progress, 3 is speed, 4 is most recently added.
    /// </summary>
    [ObservableProperty] public partial int SortIndex { get; set; }
    /// <summary>
    /// Set by `ApplyView`, for example "LIBRARY · 5" or "LIBRARY · 2 OF 5".
    /// </summary>
    [ObservableProperty] public partial string LibraryCaption { get; private set; } = "LIBRARY";

    /// <summary>
    /// Search, filter and sort each reapply the view at once.
    /// </summary>
    partial void OnSearchTextChanged(string value) => ApplyView();

    partial void OnFilterChanged(string value) => ApplyView();

    partial void OnSortIndexChanged(int value) => ApplyView();

    // The library shows what the engine has now, in the queue's order unless another sort is
    // chosen. ApplyView moves the collection's OWN items rather than rebuilding it, so a selection
    // the virtualised list had not yet realised does not fall off its own list.
    private void ApplyView()
    {
        // Starts from every row. The search, filter and order below are layered on as lazy
        // queries.
        IEnumerable<TorrentItemViewModel> shown = _all;
        if (!string.IsNullOrWhiteSpace(SearchText))
        {
            // A trimmed query matches a substring of the name or category, or the start of the hex
            // hash, ignoring case. For example, "ab12" finds a torrent whose hash begins with
            // ab12.
            string q = SearchText.Trim();
            shown = shown.Where(t => t.Name.Contains(q, StringComparison.OrdinalIgnoreCase)
                || t.Category.Contains(q, StringComparison.OrdinalIgnoreCase)
                || t.Hash.StartsWith(q, StringComparison.OrdinalIgnoreCase));
        }
        // "downloading" means not complete and not paused, and "seeding" means complete and not
        // paused. Any other filter value shows everything.
        shown = Filter switch
        {
            "downloading" => shown.Where(t => !t.Session.IsComplete && !t.IsPaused),
            "seeding" => shown.Where(t => t.Session.IsComplete && !t.IsPaused),
            "paused" => shown.Where(t => t.IsPaused),
            _ => shown,
        };
        // Index 0 and any unknown index use the saved queue order. Torrents with no saved record
        // sort last (`int.MaxValue`), and ties fall back to the time added.
        IOrderedEnumerable<TorrentItemViewModel> ordered = SortIndex switch
        {
            1 => shown.OrderBy(t => t.Name, StringComparer.CurrentCultureIgnoreCase),
            2 => shown.OrderByDescending(t => t.Progress),
            3 => shown.OrderByDescending(t => t.Last.DownloadRate + t.Last.UploadRate),
            4 => shown.OrderByDescending(t => t.Added),
            _ => shown.OrderBy(t => _service.SavedOf(t.Session)?.Order ?? int.MaxValue).ThenBy(t => t.Added),
        };
        // Materialised once, so the loop below compares against a fixed target order.
        List<TorrentItemViewModel> wanted = ordered.ToList();
        // Walks the target order and brings `Torrents` to match position by position. For example,
        // with [A,B,C] shown and [C,A] wanted: at i=0, C is moved from 2 to 0, giving [C,A,B]; at
        // i=1, A already matches; the trailing B is removed below.
        for (int i = 0; i < wanted.Count; i++)
        {
            if (i < Torrents.Count)
            {
                if (ReferenceEquals(Torrents[i], wanted[i]))
                {
                    continue;
                }
                // Positions before i already match `wanted`. The wanted row is therefore either
                // further down the list, where it is moved up, or not shown yet, where it is
                // inserted.
                int at = Torrents.IndexOf(wanted[i]);
                if (at >= 0)
                {
                    Torrents.Move(at, i);
                }
                else
                {
                    Torrents.Insert(i, wanted[i]);
                }
            }
            else
            {
                Torrents.Add(wanted[i]);
            }
        }
        // Rows past the wanted count are ones that were filtered out or removed; they are dropped
        // from the end.
        while (Torrents.Count > wanted.Count)
        {
            Torrents.RemoveAt(Torrents.Count - 1);
        }
        // The "N OF M" form appears only when search or filter hides some rows.
        LibraryCaption = _all.Count == wanted.Count ? "LIBRARY · " + _all.Count : "LIBRARY · " + wanted.Count + " OF " + _all.Count;
    }

    /// <summary>
    /// The derived `Selected…` properties are recomputed from `Selected`, so they are notified
    /// along with it.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasSelection), nameof(SelectedName),
        nameof(SelectedHash), nameof(SelectedFolder), nameof(SelectedSize), nameof(SelectedPieces))]
    public partial TorrentItemViewModel? Selected { get; set; }
    /// <summary>
    /// Resets everything that belongs to one torrent: the chart, the map and the per-torrent form.
    /// It loads the form from the saved record, fills files and trackers at once instead of waiting
    /// for the tenth tick, and then refreshes.
    /// </summary>
    partial void OnSelectedChanged(TorrentItemViewModel? value)
    {
        Samples.Clear();
        Spans = Array.Empty<PhaseSpan>();
        // Clearing the hash makes `RefreshSelected` build a new map sized for the new torrent.
        _mapHash = null;
        if (value != null)
        {
            TorrentItemViewModel item = value;
            // This triggers `OnSelectedIsSequentialChanged`, but that handler writes only when the
            // value differs from the picker's mode. Loading the value therefore sends nothing to
            // the service.
            SelectedIsSequential = item.Session.Picker.Mode == PickMode.Sequential;
            SavedTorrent? saved = _service.SavedOf(item.Session);
            // Saved limits are bytes per second, and the boxes show whole KiB/s. For example,
            // 1,536,000 shows as "1500". A zero or missing limit shows a blank box.
            SelectedDownLimitText = saved is { DownloadLimit: > 0 } ? (saved.DownloadLimit / 1024).ToString(System.Globalization.CultureInfo.InvariantCulture) : string.Empty;
            SelectedUpLimitText = saved is { UploadLimit: > 0 } ? (saved.UploadLimit / 1024).ToString(System.Globalization.CultureInfo.InvariantCulture) : string.Empty;
            SelectedCategory = saved?.Category ?? string.Empty;
            // Clears the previous torrent's "Limited to…" message.
            SelectedLimitStatus = string.Empty;
            RefreshFiles(item.Session);
            RefreshTrackers(item.Session);
        }
        else
        {
            // With no selection, the panels are emptied. The map is dropped and `MapChanged` is
            // raised so the view lets go of it.
            Files.Clear();
            Trackers.Clear();
            Peers.Clear();
            Map = null;
            MapChanged?.Invoke(this, EventArgs.Empty);
        }
        // Updates the gauge and panels for the new selection now, instead of up to 500 ms later.
        Refresh();
    }
    public bool HasSelection => Selected != null;
    public string SelectedName => Selected?.Name ?? "No torrent selected";
    public string SelectedHash => Selected?.Hash ?? string.Empty;
    /// <summary>
    /// The folder, size and piece figures come straight from the session. Each is empty when
    /// nothing is selected.
    /// </summary>
    public string SelectedFolder => Selected?.Session.Storage.Root ?? string.Empty;
    public string SelectedSize => Selected is { } t ? $"{t.Size} in {t.Session.Meta.PieceCount:N0} pieces of {ByteFormatter.Format(t.Session.Meta.PieceLength, decimals: 0)}" : string.Empty;
    /// <summary>
    /// Shown as pieces held over total pieces, with thousands separators. `RefreshSelected` raises
    /// its change every tick, because nothing else notifies it.
    /// </summary>
    public string SelectedPieces => Selected is { } t ? $"{t.Session.Picker.Have.Count:N0} / {t.Session.Meta.PieceCount:N0}" : string.Empty;

    /// <summary>
    /// Page-level engine status, all rewritten by `Refresh` on every tick.
    /// </summary>
    [ObservableProperty] public partial bool HasTorrents { get; private set; }
    [ObservableProperty] public partial string EngineCaption { get; private set; } = "STARTING";
    [ObservableProperty] public partial string EngineKind { get; private set; } = "m";
    [ObservableProperty] public partial bool WaitingForVpn { get; private set; }
    [ObservableProperty] public partial bool RuleOff { get; private set; }
    [ObservableProperty] public partial bool NoVpnConfigured { get; private set; }
    [ObservableProperty] public partial string TotalDown { get; private set; } = "—";
    [ObservableProperty] public partial string TotalUp { get; private set; } = "—";
    [ObservableProperty] public partial string PeerSummary { get; private set; } = "—";
    [ObservableProperty] public partial string DhtSummary { get; private set; } = "—";
    [ObservableProperty] public partial string EncryptedSummary { get; private set; } = "—";
    [ObservableProperty] public partial string BoundTo { get; private set; } = string.Empty;
    [ObservableProperty] public partial string HeroHeadline { get; private set; } = "Starting";
    [ObservableProperty] public partial string HeroDetail { get; private set; } = string.Empty;
    [ObservableProperty] public partial string HeroKind { get; private set; } = "m";
    /// <summary>
    /// This initial glyph equals the one `Refresh` uses in its stopped branch, so the page looks
    /// the same before the first tick.
    /// </summary>
    [ObservableProperty] public partial string HeroGlyph { get; private set; } = "\uE896";

    // The overview's column: the library's whole shape. A library of torrents is many missions
    // at once, so what the column draws is the library itself, not one job's number.
    [ObservableProperty] public partial bool IsBusyState { get; private set; }
    [ObservableProperty] public partial bool IsProtectedState { get; private set; }
    /// <summary>
    /// The mean progress of the downloading torrents, or 1 when none is downloading but some are
    /// seeding.
    /// </summary>
    [ObservableProperty] public partial double ActiveProgress { get; private set; }
    [ObservableProperty] public partial string ActiveCountText { get; private set; } = "0";
    [ObservableProperty] public partial string LibrarySummary { get; private set; } = "No torrents yet";
    [ObservableProperty] public partial string BoundLine { get; private set; } = string.Empty;
    [ObservableProperty] public partial string PeakDownText { get; private set; } = string.Empty;
    [ObservableProperty] public partial string PeakUpText { get; private set; } = string.Empty;
    [ObservableProperty] public partial string DhtKind { get; private set; } = "m";
    [ObservableProperty] public partial string DhtNote { get; private set; } = string.Empty;
    [ObservableProperty] public partial bool ShowSettings { get; set; }
    /// <summary>
    /// The library's total down and up rates, one entry each per tick, capped at 120 entries
    /// together.
    /// </summary>
    public ObservableCollection<double> DownHistory { get; } = new();
    public ObservableCollection<double> UpHistory { get; } = new();
    /// <summary>
    /// Newest entry first, at most 30, kept by `Note`.
    /// </summary>
    public ObservableCollection<EventRow> Events { get; } = new();

    // The overview's orbit: every peer of every torrent, around the whole library's rate as core.
    public IReadOnlyList<FleetNode> OverviewNodes { get; private set; } = Array.Empty<FleetNode>();
    /// <summary>
    /// The whole library's rate on a 0–100 scale.
    /// </summary>
    public double OverviewCore { get; private set; }
    public event EventHandler? OverviewChanged;
    /// <summary>
    /// The last DHT problem text seen, so only a new or changed problem is logged.
    /// </summary>
    private string _lastNetworkProblem = string.Empty;
    /// <summary>
    /// Hashes of torrents already counted as finished, so each completion is logged once.
    /// </summary>
    private readonly HashSet<string> _completed = new(StringComparer.Ordinal);
    /// <summary>
    /// Inserts at the top with the local time of day, then drops the oldest entries beyond 30.
    /// </summary>
    private void Note(string text, string kind)
    {
        Events.Insert(0, new EventRow(DateTime.Now.ToString("HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), text, kind));
        while (Events.Count > 30)
        {
            Events.RemoveAt(Events.Count - 1);
        }
    }
    [ObservableProperty] public partial string NetworkProblem { get; private set; } = string.Empty;
    /// <summary>
    /// The selected torrent's rate over the last `ChartDomainSeconds`. It is cleared when the
    /// selection changes, so one torrent's curve never runs into another's.
    /// </summary>
    public ObservableCollection<ThroughputSample> Samples { get; } = new();
    /// <summary>
    /// One span covering the sample window, in the current phase.
    /// </summary>
    public IReadOnlyList<PhaseSpan> Spans { get; private set; } = Array.Empty<PhaseSpan>();
    public event EventHandler? SamplesChanged;

    /// <summary>
    /// The block map: the selected torrent's own pieces, using the same <c>CellState</c> palette
    /// the mission block reads. The payload is the engine's own "have"/"active"
    /// bitfields, so this is the truth, not a progress approximation.
    /// </summary>
    public BlockMap? Map { get; private set; }
    public event EventHandler? MapChanged;
    /// <summary>
    /// The chart keeps 120 seconds of samples.
    /// </summary>
    public double ChartDomainSeconds => 120;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(PercentText))]
    public partial double Fraction { get; private set; }
    /// <summary>
    /// Floors to tenths of a percent, so nearly complete never rounds up. For example, 0.9999 gives
    /// 99.9% and 0.12345 gives 12.3%.
    /// </summary>
    public string PercentText => $"{Math.Floor(Fraction * 1000) / 10:0.0}%";
    [ObservableProperty] public partial GaugeMode GaugeMode { get; private set; } = GaugeMode.Stopped;
    [ObservableProperty] public partial string SelectedRateText { get; private set; } = string.Empty;
    [ObservableProperty] public partial string SelectedStateLine { get; private set; } = string.Empty;
    [ObservableProperty] public partial bool SelectedIsPaused { get; private set; }

    // The selected torrent's own view flags. One engine here holds many torrents, so each flag
    // follows the selection rather than being a global.
    [ObservableProperty] public partial bool SelectedIsSequential { get; set; }
    /// <summary>
    /// True only when the torrent has peers and every one of them is encrypted; no peers gives
    /// false.
    /// </summary>
    [ObservableProperty] public partial bool SelectedEncryptedOnly { get; private set; }
    [ObservableProperty] public partial string SelectedDownLimitText { get; set; } = string.Empty;
    [ObservableProperty] public partial string SelectedUpLimitText { get; set; } = string.Empty;
    [ObservableProperty] public partial string SelectedCategory { get; set; } = string.Empty;
    [ObservableProperty] public partial string SelectedLimitStatus { get; private set; } = string.Empty;
    /// <summary>
    /// Writes only when the picker's mode differs from the new value, so loading the flag on a
    /// selection change does not call the service.
    /// </summary>
    partial void OnSelectedIsSequentialChanged(bool value)
    {
        if (Selected is { } t && (t.Session.Picker.Mode == PickMode.Sequential) != value)
        {
            _service.SetSequential(t.Session, value);
        }
    }

    /// <summary>
    /// Applies the three per-torrent boxes: the limits in KiB/s (blank a box to take that limit
    /// off) and the category.
    /// </summary>
    public void ApplySelectedLimits()
    {
        // Nothing to apply without a selection.
        if (Selected is not { } t)
        {
            return;
        }
        // `NumberStyles.None` accepts digits only, so a sign, spaces or separators fail the parse
        // and the limit becomes 0. For example, "500" gives 512,000 bytes per second, while "-5"
        // or " 5" give 0.
        long down = long.TryParse(SelectedDownLimitText, System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out long kb) ? kb * 1024 : 0;
        long up = long.TryParse(SelectedUpLimitText, System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out long ub) ? ub * 1024 : 0;
        // The limits go first and the category second. The row's own category is then set
        // (trimmed), so search sees it before the next `Sync`.
        _service.SetLimits(t.Session, down, up);
        _service.SetCategory(t.Session, SelectedCategory);
        t.Category = SelectedCategory.Trim();
        // A zero side shows as ∞. For example, down 0 and up 102,400 give "Limited to ↓ ∞ ↑ …".
        SelectedLimitStatus = down != 0 || up != 0
            ? $"Limited to ↓ {(down == 0 ? "∞" : ByteFormatter.FormatRate(down, decimals: 2))} ↑ {(up == 0 ? "∞" : ByteFormatter.FormatRate(up, decimals: 2))}."
            : "No limits of its own; the global limits still apply.";
        // Reapplied because the new category can change which rows a search matches.
        ApplyView();
    }

    /// <summary>Moves the selected torrent along the queue (0 is highest), and the library with it.</summary>
    public void MoveSelected(int delta)
    {
        // After the service moves the torrent, `ApplyView` reorders the list. With sort index 0
        // the row visibly changes place.
        if (Selected is { } t)
        {
            _service.Move(t.Session, delta);
            ApplyView();
        }
    }
    /// <summary>
    /// The detail panels, updated through `Replace` so rows that did not change stay in place.
    /// </summary>
    public ObservableCollection<PeerRow> Peers { get; } = new();
    public ObservableCollection<FileRow> Files { get; } = new();
    public ObservableCollection<TrackerRow> Trackers { get; } = new();

    /// <summary>The swarm of the selected torrent, as the orbit draws it.</summary>
    public IReadOnlyList<FleetNode> OrbitNodes { get; private set; } = Array.Empty<FleetNode>();
    /// <summary>
    /// The selected torrent's rate on a 0–100 scale.
    /// </summary>
    public double OrbitCore { get; private set; }
    public event EventHandler? OrbitChanged;

    /// <summary>
    /// Which of the active torrent's inventories its panel shows: peers / files / trackers. All
    /// three keep refreshing whatever is selected: a hidden panel's collection is replaced either
    /// way, and `Replace` moves no item a tab holds.
    /// </summary>
    [ObservableProperty] public partial string DetailTab { get; set; } = "peers";

    /// <summary>
    /// Host portions of peer addresses, kept out of the page's text: the port stays, the last
    /// part of the address does not. On unless switched off; purely what is drawn, never a
    /// screenshot-proof promise.
    /// </summary>
    [ObservableProperty] public partial bool MaskAddresses { get; set; } = true;

    /// <summary>
    /// Splits at the last colon into host and port, then hides the last part of the host. For
    /// example, "a.b.c.d:p" becomes "a.b.c.•••:p". A bracketed IPv6 host is cut at its last inner
    /// colon, so "[2001:db8::1]:6881" becomes "[2001:db8::•••]:6881".
    /// </summary>
    private string Mask(string endPoint)
    {
        if (!MaskAddresses)
        {
            return endPoint;
        }
        // A string with no colon past position 0 is treated as all host with no port.
        int colon = endPoint.LastIndexOf(':');
        string host = colon > 0 ? endPoint[..colon] : endPoint;
        string port = colon > 0 ? endPoint[colon..] : string.Empty;
        if (host.StartsWith('['))
        {
            int end = host.LastIndexOf(':');
            // A bracketed host with no inner colon is returned unchanged.
            return end <= 0 ? endPoint : host[..end] + ":•••]" + port;
        }
        int dot = host.LastIndexOf('.');
        // A host with no dot past position 0 is returned unchanged.
        return dot <= 0 ? endPoint : host[..dot] + ".•••" + port;
    }

    /// <summary>Magnet link, link to a .torrent file, or a .torrent file's path, pasted by the user.</summary>
    [ObservableProperty] public partial string MagnetText { get; set; } = string.Empty;
    [ObservableProperty] public partial string AddStatus { get; private set; } = string.Empty;
    [ObservableProperty] public partial bool IsAdding { get; private set; }
    [ObservableProperty] public partial string LastError { get; private set; } = string.Empty;
    [ObservableProperty] public partial string DefaultAppText { get; private set; } = string.Empty;
    [ObservableProperty] public partial string DefaultAppKind { get; private set; } = "m";
    [ObservableProperty] public partial bool IsDefaultApp { get; private set; }

    /// <summary>
    /// Reads whether this app is the Windows default for `.torrent` files and for magnet links.
    /// </summary>
    public void RefreshDefaultApp()
    {
        (bool mine, bool scheme) = TorrentAssociation.IsDefault();
        // Counts as default only when both the file type and the link scheme belong to this app;
        // either alone gives the amber text.
        IsDefaultApp = mine && scheme;
        (string text, string kind) = mine && scheme
            ? ("VM GEM opens .torrent files and magnet links on this PC.", "g")
            : mine
                ? ("VM GEM opens .torrent files; magnet links still open elsewhere.", "a")
                : scheme
                    ? ("VM GEM opens magnet links; .torrent files still open elsewhere.", "a")
                    : ("Another app opens .torrent files and magnet links on this PC.", "a");
        DefaultAppText = text;
        DefaultAppKind = kind;
    }
    /// <summary>
    /// Tries the text as a local file first, then as an http(s) link, then as a magnet link. It
    /// returns null for empty text or for any of the caught failures, with `LastError` set.
    /// </summary>
    public async Task<PendingAdd?> PrepareAddAsync(string text)
    {
        // Whitespace is trimmed first and then surrounding quote marks, so a quoted path still
        // finds its file.
        text = text.Trim().Trim('"');
        if (text.Length == 0)
        {
            return null;
        }
        // `IsAdding` also feeds `IsBusyState` in `Refresh`.
        IsAdding = true;
        LastError = string.Empty;
        try
        {
            Metainfo meta;
            byte[] torrent;
            // An existing path wins before any link parsing.
            if (File.Exists(text))
            {
                torrent = await File.ReadAllBytesAsync(text);
                meta = Metainfo.Parse(torrent);
                // A .torrent file names no peers, so the peer list is empty.
                return new PendingAdd(meta, torrent, Array.Empty<IPEndPoint>());
            }
            if (text.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
                || text.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                (byte[]? file, string link) = await _service.FetchTorrentAsync(
                    text, new Progress<string>(s => AddStatus = s));
                // The fetch returns either the file's bytes or, for a redirect, a link. Progress
                // messages go to `AddStatus`.
                if (file != null)
                {
                    return new PendingAdd(Metainfo.Parse(file), file, Array.Empty<IPEndPoint>());
                }
                text = link; // a redirect to a magnet link: the same flow the clicked one takes
            }
            // Parsed to validate the text and collect the peers it names. Resolution itself works
            // from the text.
            if (!MagnetLink.TryParse(text, out MagnetLink magnet))
            {
                throw new FormatException("That is neither a magnet link, a link to a .torrent file, nor a .torrent file on this PC.");
            }
            AddStatus = "Finding peers with the metadata…";
            (meta, torrent) = await _service.ResolveMagnetAsync(
                text, new Progress<string>(s => AddStatus = s));
            // The magnet's peers travel with the result so that `CompleteAddAsync` can hand them
            // to the new session.
            return new PendingAdd(meta, torrent, magnet.Peers);
        }
        catch (Exception ex) when (ex is FormatException or InvalidOperationException
            or TimeoutException or IOException or OperationCanceledException)
        {
            // Only these exception types are turned into `LastError`. Any other type propagates to
            // the caller after the `finally` has run.
            LastError = ex.Message;
            _logger.LogWarning(ex, "Preparing a torrent failed");
            return null;
        }
        finally
        {
            // Runs on every path, including the early returns inside the `try`, so the busy flag
            // and status never stay set.
            IsAdding = false;
            AddStatus = string.Empty;
        }
    }

    /// <summary>What <see cref="PrepareAddAsync"/> found, handed back to `CompleteAddAsync`.</summary>
    public sealed record PendingAdd(Metainfo Meta, byte[] Torrent, IReadOnlyList<IPEndPoint> Peers);

    /// <summary>
    /// Adds the prepared torrent with the chosen options, hands it the peers its magnet link
    /// named, and selects it.
    /// </summary>
    public async Task CompleteAddAsync(PendingAdd pending, AddOptions options)
    {
        // Busy again for the add itself. It is cleared in `finally` whatever happens.
        IsAdding = true;
        try
        {
            // The session may be null; the `?.` calls below then do nothing.
            TorrentSession? session = await _service.AddTorrentBytesAsync(pending.Torrent, options);
            foreach (IPEndPoint peer in pending.Peers)
            {
                session?.AddPeer(peer);
            }
            // A torrent that is already complete when added goes into `_completed`, so `Refresh`
            // does not log it as newly finished.
            if (session?.IsComplete == true)
            {
                _completed.Add(session.Meta.InfoHashHex);
            }
            // Logged and the box cleared only when the add did not throw.
            Note($"Added {pending.Meta.Name} ({ByteFormatter.Format(pending.Meta.TotalLength, 1)})", "b");
            MagnetText = string.Empty;
        }
        catch (Exception ex) when (ex is InvalidOperationException or IOException or MetainfoException or BencodeException)
        {
            LastError = ex.Message;
        }
        finally
        {
            IsAdding = false;
            // `Sync` first, so the new session has a row before the selection looks for it.
            Sync();
            // The new torrent is selected only when nothing was selected or it is the only
            // torrent. If its row is not found, the current selection stays.
            if (Selected == null || _all.Count == 1)
            {
                Selected = _all.FirstOrDefault(t => t.Hash == pending.Meta.InfoHashHex) ?? Selected;
            }
        }
    }

    /// <summary>Hashes the files of <paramref name="request"/> into a .torrent.</summary>
    public Task<string> CreateTorrentAsync(CreateRequest request, IProgress<double> progress, CancellationToken ct)
        => _service.CreateTorrentAsync(request, progress, ct);

    /// <summary>The engine's settings as they are on disk: the form's starting point.</summary>
    public TorrentSettings CurrentSettings => _service.Settings;
    [ObservableProperty] public partial bool LeakBusy { get; private set; }
    [ObservableProperty] public partial string LeakVerdict { get; private set; } = string.Empty;

    /// <summary>Red leak / amber unsure / green clean / muted (no run yet): the colour the verdict is drawn in.</summary>
    [ObservableProperty] public partial string LeakKind { get; private set; } = "m";
    public ObservableCollection<LeakLine> LeakLines { get; } = new();

    /// <summary>
    /// The leak check: `LeakVerdict` is the one-line answer, `LeakLines` the evidence it rests on.
    /// </summary>
    public async Task RunLeakTestAsync(LicenseManager license)
    {
        // The busy flag is cleared in `finally`, even if the test throws.
        LeakBusy = true;
        try
        {
            IReadOnlyList<LeakLine> lines = await _service.LeakTestAsync(license);
            LeakLines.Clear();
            foreach (LeakLine line in lines)
            {
                LeakLines.Add(line);
            }
            // Any red line makes the verdict red. Otherwise it is green only when the "Exit
            // address" line is green, and amber in every other case, including no lines at all.
            LeakKind = lines.Any(l => l.Kind == "r") ? "r"
                : lines.Any(l => l.Label == "Exit address" && l.Kind == "g") ? "g" : "a";
            LeakVerdict = LeakKind switch
            {
                "g" => "No leak: peers see the VPN server, names resolve through the VPN.",
                "r" => "Leak: peers see this PC's own address.",
                _ => "Could not tell; see the lines below.",
            };
        }
        finally
        {
            LeakBusy = false;
        }
    }

    /// <summary>
    /// Toggles by asking the service for the current state, then refreshes so the button and row
    /// change at once.
    /// </summary>
    public async Task PauseResumeAsync()
    {
        if (Selected is not { } t)
        {
            return;
        }
        if (_service.IsPaused(t.Session))
        {
            await _service.ResumeAsync(t.Session);
        }
        else
        {
            await _service.PauseAsync(t.Session);
        }
        Refresh();
    }

    /// <summary>
    /// The row is captured before the `await`. Clearing `Selected` and then calling `Sync` selects
    /// the first shown row, because no row matches a null hash.
    /// </summary>
    public async Task RemoveAsync(bool deleteFiles)
    {
        TorrentItemViewModel? item = Selected;
        if (item == null)
        {
            return;
        }
        await _service.RemoveAsync(item.Session, deleteFiles);
        Note($"Removed {item.Name}" + (deleteFiles ? " and its files" : string.Empty), "m");
        Selected = null;
        Sync();
    }

    /// <summary>
    /// The recheck runs on the thread pool and is not awaited, with no progress reporter and no
    /// cancellation. Its effect shows through later status reads.
    /// </summary>
    public void Recheck()
    {
        TorrentItemViewModel? item = Selected;
        if (item == null)
        {
            return;
        }
        _ = Task.Run(() => item.Session.Recheck(null, CancellationToken.None));
    }

    /// <summary>
    /// The index is checked against the current torrent's file count, so a row out of range for it
    /// does nothing.
    /// </summary>
    public void SetFilePriority(FileRow row, int priority)
    {
        TorrentItemViewModel? item = Selected;
        if (item == null || row.Index < 0 || row.Index >= item.Session.Meta.Files.Count)
        {
            return;
        }
        _service.SetFilePriority(item.Session, row.Index, priority);
        // Files are rebuilt at once so the new priority shows without waiting for the tenth tick.
        RefreshFiles(item.Session);
    }
    [ObservableProperty] public partial string DownloadFolder { get; set; } = string.Empty;
    [ObservableProperty] public partial string ListenPortText { get; set; } = string.Empty;
    [ObservableProperty] public partial bool RequireVpn { get; set; }
    /// <summary>
    /// Unlike the rest of the form, this switch applies as soon as it changes. It is skipped while
    /// loading and when the value already matches the stored setting.
    /// </summary>
    partial void OnRequireVpnChanged(bool value)
    {
        if (_loadingSettings || value == _service.Settings.RequireVpn)
        {
            return;
        }
        // Not awaited. `ApplyRuleAsync` reports through `RuleStatus` itself.
        _ = ApplyRuleAsync(value);
    }
    [ObservableProperty] public partial string RuleStatus { get; private set; } = string.Empty;
    /// <summary>
    /// Copies the stored settings with only `RequireVpn` changed, so other unapplied form edits are
    /// not sent. `Sync` runs afterwards, whether the apply succeeded or failed.
    /// </summary>
    private async Task ApplyRuleAsync(bool requireVpn)
    {
        RuleStatus = requireVpn ? "Switching to VPN only…" : "Switching to with or without VPN…";
        try
        {
            await _service.ApplySettingsAsync(_service.Settings with { RequireVpn = requireVpn });
            RuleStatus = requireVpn
                ? "VPN only: nothing runs while the tunnel is down, and every packet leaves through it."
                : "With or without VPN: torrents run on whatever connection this PC has. Your address is visible to peers.";
        }
        catch (Exception ex) when (ex is IOException or InvalidOperationException)
        {
            RuleStatus = ex.Message;
        }
        Sync();
    }
    public static string RuleOnLabel => "VPN ONLY";
    public static string RuleOffLabel => "WITH OR WITHOUT VPN";
    [ObservableProperty] public partial int EncryptionIndex { get; set; }
    [ObservableProperty] public partial bool Dht { get; set; }
    [ObservableProperty] public partial bool Anonymous { get; set; }
    [ObservableProperty] public partial string DownloadLimitText { get; set; } = string.Empty;
    [ObservableProperty] public partial string UploadLimitText { get; set; } = string.Empty;
    [ObservableProperty] public partial bool Sequential { get; set; }
    [ObservableProperty] public partial string MaxActiveText { get; set; } = string.Empty;
    [ObservableProperty] public partial string SeedRatioText { get; set; } = string.Empty;
    [ObservableProperty] public partial string SeedMinutesText { get; set; } = string.Empty;
    [ObservableProperty] public partial string SettingsStatus { get; private set; } = string.Empty;
    public string RecommendedFolder => TorrentSettings.RecommendedFolder;
    public string RecommendedPort => TorrentSettings.RecommendedPort.ToString(System.Globalization.CultureInfo.InvariantCulture);
    public static string RecommendedEncryption => "Preferred: encrypted with peers that can, plain with the rest";
    public static string RecommendedRule => "On: no VPN, no torrent";
    public static string RecommendedLimits => "No limits; the BelviRa VPN's own limits still apply";
    public static string RecommendedQueue => "3 downloads at once; seed to ratio 2.0, no time limit";
    /// <summary>
    /// The inverse of `ApplySettingsAsync`'s parsing. Byte limits show as whole KiB/s, zero values
    /// show as blank boxes, and the ratio uses one decimal, so 2 shows as "2.0".
    /// </summary>
    private void LoadSettings()
    {
        _loadingSettings = true;
        TorrentSettings s = _service.Settings;
        DownloadFolder = s.DownloadFolder;
        ListenPortText = s.ListenPort.ToString(System.Globalization.CultureInfo.InvariantCulture);
        RequireVpn = s.RequireVpn;
        // The encryption mode's underlying number is used as the picker's index.
        EncryptionIndex = (int)s.Encryption;
        Dht = s.Dht;
        Anonymous = s.Anonymous;
        DownloadLimitText = s.DownloadLimit > 0 ? (s.DownloadLimit / 1024).ToString(System.Globalization.CultureInfo.InvariantCulture) : string.Empty;
        UploadLimitText = s.UploadLimit > 0 ? (s.UploadLimit / 1024).ToString(System.Globalization.CultureInfo.InvariantCulture) : string.Empty;
        Sequential = s.Sequential;
        MaxActiveText = s.MaxActiveDownloads > 0 ? s.MaxActiveDownloads.ToString(System.Globalization.CultureInfo.InvariantCulture) : string.Empty;
        SeedRatioText = s.SeedRatioGoal > 0 ? s.SeedRatioGoal.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture) : string.Empty;
        SeedMinutesText = s.SeedMinutesGoal > 0 ? s.SeedMinutesGoal.ToString(System.Globalization.CultureInfo.InvariantCulture) : string.Empty;
        // Cleared only after the last property, so no change handler acts during the copy.
        _loadingSettings = false;
    }
    /// <summary>Fills every control with the recommended settings; nothing is applied until <see cref="ApplySettingsAsync"/>.</summary>
    public void UseRecommended()
    {
        DownloadFolder = RecommendedFolder;
        ListenPortText = RecommendedPort;
        // This goes through `OnRequireVpnChanged`, which applies the rule at once when it differs
        // from the stored value.
        RequireVpn = true;
        EncryptionIndex = 1;
        Dht = true;
        Anonymous = false;
        DownloadLimitText = string.Empty;
        UploadLimitText = string.Empty;
        Sequential = false;
        MaxActiveText = "3";
        SeedRatioText = "2.0";
        SeedMinutesText = string.Empty;
    }
    /// <summary>
    /// Builds the new settings from the stored ones with `with`, so any field the form lacks keeps
    /// its value. It then applies them and calls `Sync` in every case.
    /// </summary>
    public async Task ApplySettingsAsync()
    {
        // Digits only and greater than zero, converted from KiB/s to bytes per second. For
        // example, "250" gives 256,000, while blank, "0" or text that does not parse gives 0,
        // meaning no limit.
        static long Kb(string text)
            => long.TryParse(text, System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out long kb) && kb > 0 ? kb * 1024 : 0;
        // Every text box parses with the invariant culture. A failed parse or a non-positive
        // number becomes 0, so "2,5" as a ratio gives 0. The encryption index is clamped to 0–2.
        TorrentSettings next = _service.Settings with
        {
            DownloadFolder = DownloadFolder.Trim(),
            ListenPort = int.TryParse(ListenPortText.Trim(), System.Globalization.CultureInfo.InvariantCulture, out int port) ? port : 0,
            RequireVpn = RequireVpn,
            Encryption = (EncryptionMode)Math.Clamp(EncryptionIndex, 0, 2),
            Dht = Dht,
            Anonymous = Anonymous,
            DownloadLimit = Kb(DownloadLimitText),
            UploadLimit = Kb(UploadLimitText),
            Sequential = Sequential,
            MaxActiveDownloads = (int.TryParse(MaxActiveText.Trim(), System.Globalization.CultureInfo.InvariantCulture, out int concurrency) && concurrency > 0 ? concurrency : 0),
            SeedRatioGoal = double.TryParse(SeedRatioText.Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double ratio) && ratio > 0 ? ratio : 0,
            SeedMinutesGoal = int.TryParse(SeedMinutesText.Trim(), System.Globalization.CultureInfo.InvariantCulture, out int minutes) && minutes > 0 ? minutes : 0,
        };
        try
        {
            await _service.ApplySettingsAsync(next);
            // On success the form keeps the user's text; it is not reloaded from the applied
            // settings.
            SettingsStatus = "Applied. Encryption and downloads here follow these settings; anonymous mode starts once all torrents are removed.";
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException)
        {
            SettingsStatus = ex.Message;
        }
        Sync();
    }
    /// <summary>
    /// Reconciles `_all` with the engine's sessions by reference. With no engine, the list is empty
    /// and every row is dropped.
    /// </summary>
    private void Sync()
    {
        List<TorrentSession> sessions = _service.Engine?.Sessions.ToList() ?? new List<TorrentSession>();
        // The selection is remembered by hash before any rows change, so it can be found again
        // afterwards.
        string? selectedHash = Selected?.Hash;
        // Drops rows whose session the engine no longer has.
        _all.RemoveAll(t => !sessions.Contains(t.Session));
        foreach (TorrentSession session in sessions)
        {
            if (!_all.Any(t => ReferenceEquals(t.Session, session)))
            {
                SavedTorrent? saved = _service.SavedOf(session);
                // New rows take their category and added time from the saved record, falling back
                // to empty and now.
                _all.Add(new TorrentItemViewModel(session) { Category = saved?.Category ?? string.Empty, Added = saved?.Added ?? DateTimeOffset.Now });
            }
        }
        HasTorrents = _all.Count > 0;
        // `ApplyView` only reorders the collection's own items, so the list keeps its place.
        ApplyView();
        // When the selected row has gone, this reselects by hash, then falls back to the first
        // shown row, or null. Setting `Selected` runs `OnSelectedChanged`, which itself calls
        // `Refresh`.
        if (Selected == null || !_all.Contains(Selected))
        {
            Selected = _all.FirstOrDefault(t => t.Hash == selectedHash) ?? Torrents.FirstOrDefault();
        }
        Refresh();
    }
    /// <summary>
    /// Called by every timer tick and after most actions. It reads the engine state once and each
    /// session's status once, and derives every page-level figure from those readings.
    /// </summary>
    private void Refresh()
    {
        TorrentEngine? engine = _service.Engine;
        EngineState state = _service.State;
        WaitingForVpn = state == EngineState.WaitingForVpn;
        RuleOff = !_service.Settings.RequireVpn;
        NoVpnConfigured = _service.Settings.RequireVpn && !_service.HasVpnConfiguration;
        // Empty when the engine is not bound to a particular address.
        BoundTo = engine?.BoundTo?.ToString() ?? string.Empty;
        (EngineCaption, EngineKind) = state switch
        {
            EngineState.WaitingForVpn => (NoVpnConfigured ? "WAITING · NO BELVIRA VPN APP" : "WAITING FOR THE VPN", "a"),
            EngineState.Running when engine?.BoundTo is { } address => ($"PROTECTED · EVERY PACKET THROUGH THE VPN · {address}", "g"),
            EngineState.Running => ("RUNNING · WITH OR WITHOUT VPN", "a"),
            _ => ("STOPPED", "m"),
        };
        // One reading per torrent per tick: every summary below is about this same reading, so
        // the page cannot disagree with itself within a frame.
        List<(TorrentItemViewModel item, TorrentStatus status)> readings = new();
        foreach (TorrentItemViewModel item in _all)
        {
            // `Status` is read once here; everything below uses this value.
            TorrentStatus status = item.Session.Status;
            // Each row derives its text and colour from the same reading, with paused, queued and
            // goal-met flags from the service.
            item.Update(status, _service.IsPaused(item.Session), WaitingForVpn, _service.IsQueued(item.Session), _service.IsGoalMet(item.Session));
            readings.Add((item, status));
        }
        // About every five seconds at two ticks a second.
        if (_tick % 10 == 0)
        {
            RefreshDefaultApp();
        }
        // Only the progress and speed sorts change between ticks. This reorders at most every
        // fourth tick, about every two seconds.
        if (SortIndex is 2 or 3 && _tick % 4 == 0)
        {
            ApplyView(); // reorder when the keys move, slowly: at 2 ticks a second moving rows under the pointer is worse than the list being a moment stale
        }
        // The library-wide rates are sums of this tick's readings.
        double down = readings.Sum(x => x.status.DownloadRate);
        double up = readings.Sum(x => x.status.UploadRate);
        TotalDown = ByteFormatter.FormatRate(down, decimals: 2);
        TotalUp = ByteFormatter.FormatRate(up, decimals: 2);
        int peers = readings.Sum(x => x.status.Peers);
        int seeds = readings.Sum(x => x.status.Seeds);
        int encrypted = readings.Sum(x => x.status.PeerList.Count(p => p.Encrypted));
        PeerSummary = Formatters.Count(peers, "peer", "peers") + " · " + Formatters.Count(seeds, "seed", "seeds");
        DhtNode? dht = engine?.Dht;
        // There are three cases: no DHT node means "off", a bootstrap problem means "blocked", and
        // otherwise the node count is shown. `DhtKind` and `DhtNote` follow the same split.
        DhtSummary = dht == null ? "off" : dht.BootstrapProblem == null ? Formatters.Count(dht.NodeCount, "node", "nodes") : "blocked";
        DhtKind = dht == null ? "m" : dht.BootstrapProblem != null ? "r" : dht.NodeCount > 0 ? "g" : "a";
        DhtNote = dht == null ? "switched off in Settings" : dht.BootstrapProblem != null ? "this network's DNS blocks the routers" : dht.NodeCount > 0 ? "finding peers without a tracker" : "bootstrapping…";
        NetworkProblem = dht?.BootstrapProblem ?? string.Empty;
        EncryptedSummary = peers == 0 ? "no peers yet" : $"{encrypted} of {peers} encrypted";
        // Down and up are appended and trimmed together, so the two histories always have the same
        // length.
        DownHistory.Add(down);
        UpHistory.Add(up);
        // 120 entries at 500 ms cover 60 seconds, which is the "this minute" in the peak texts.
        while (DownHistory.Count > 120)
        {
            DownHistory.RemoveAt(0);
            UpHistory.RemoveAt(0);
        }
        // A peak is shown only once there are at least two samples.
        PeakDownText = DownHistory.Count > 1 ? "peak " + ByteFormatter.FormatRate(DownHistory.Max(), decimals: 2) + " this minute" : string.Empty;
        PeakUpText = UpHistory.Count > 1 ? "peak " + ByteFormatter.FormatRate(UpHistory.Max(), decimals: 2) + " this minute" : string.Empty;

        // The library's summary, both heroes, and the column's headline, all from the readings
        // above; `state` is this call's one reading of `_service.State`.
        List<(TorrentItemViewModel item, TorrentStatus status)> active = readings.Where(x => x.status.State == TorrentState.Downloading && !x.item.IsPaused).ToList();
        int seeding = readings.Count(x => x.status.State == TorrentState.Completed && !x.item.IsPaused);
        int paused = readings.Count(x => x.item.IsPaused);
        // For example, two downloads at 0.2 and 0.6 give 0.4. With none downloading but one
        // seeding, the result is 1.0.
        ActiveProgress = active.Count == 0 ? (seeding > 0 ? 1.0 : 0) : active.Average(x => x.status.Progress);
        ActiveCountText = active.Count != 0 ? active.Count.ToString(System.Globalization.CultureInfo.InvariantCulture) : seeding > 0 ? "✓" : "0";
        // The total count comes first. The other parts appear only when non-zero, because null
        // entries are filtered out before joining.
        LibrarySummary = _all.Count == 0 ? "No torrents yet" : string.Join(" · ", new[] { Formatters.Count(_all.Count, "torrent", "torrents"), active.Count > 0 ? $"{active.Count} downloading" : null, seeding > 0 ? $"{seeding} seeding" : null, paused > 0 ? $"{paused} paused" : null }.Where(s => s != null));
        BoundLine = engine?.BoundTo is { } bound ? $"bound to {bound} · port {engine.ListenPort}" : engine?.ListenPort is { } port ? $"port {port} · any interface" : string.Empty;
        IsProtectedState = state == EngineState.Running && engine?.BoundTo != null;
        // Busy while waiting for the VPN or while an add is in progress.
        IsBusyState = state == EngineState.WaitingForVpn || IsAdding;
        (HeroHeadline, HeroDetail, HeroKind, HeroGlyph) = state switch
        {
            EngineState.WaitingForVpn => (NoVpnConfigured ? "No BelviRa VPN app yet" : "Waiting for the VPN",
                NoVpnConfigured
                    ? "The rule is on but this PC has no BelviRa VPN app. Install it, turn it on, and torrents start by themselves; VM GEM has no VPN of its own."
                    : "The BelviRa VPN is off. Nothing leaves this PC; downloads carry on from where they were when it is back on.",
                "w", "\uE72E"),
            EngineState.Running when engine?.BoundTo != null =>
                ("Protected", $"Every packet leaves through the BelviRa VPN at {engine.BoundTo}. " +
                    (peers == 0 ? "No peer connections right now." : $"{Formatters.Count(peers, "peer connection", "peer connections")}, {encrypted} encrypted."), "g", "\uE72E"),
            EngineState.Running => ("Running without the VPN rule", "Torrents use this PC's own connection; its address is visible to every peer. Switch to VPN only when the BelviRa VPN app is installed.", "a", "\uE7BA"),
            _ => ("Stopped", "The engine is not running.", "m", "\uE896"),
        };
        // State changes are logged, but the first reading only sets `_lastEngineState`.
        if (_lastEngineState != state)
        {
            if (_lastEngineState != null)
            {
                Note(state switch
                {
                    EngineState.Running when engine?.BoundTo is { } vpnAddress => $"Engine running, bound to the VPN at {vpnAddress}",
                    EngineState.Running => "Engine running without the VPN rule",
                    EngineState.WaitingForVpn => "VPN down: every connection closed; waiting",
                    _ => "Engine stopped",
                }, state == EngineState.Running ? "g" : "a");
            }
            _lastEngineState = state;
        }
        // Logs when a non-empty problem appears or its text changes, but not when it clears.
        if (_lastNetworkProblem != NetworkProblem && NetworkProblem.Length > 0)
        {
            Note("This network's DNS blocks the DHT routers; the VPN avoids that", "r");
        }
        _lastNetworkProblem = NetworkProblem;
        foreach ((TorrentItemViewModel item, TorrentStatus status) in readings)
        {
            // `_completed.Add` is false for a hash already recorded, so each completion logs once.
            // Torrents added within the last minute, or when the log is empty, are recorded
            // silently. Leaving Completed removes the hash, so a later completion logs again.
            if (status.State == TorrentState.Completed && status.PiecesHave == status.PiecesTotal && _completed.Add(item.Hash))
            {
                if (!(item.Added > DateTimeOffset.Now.AddMinutes(-1)) && Events.Count > 0)
                {
                    Note(item.Name + " finished · seeding", "g");
                }
            }
            else if (status.State != TorrentState.Completed)
            {
                _completed.Remove(item.Hash);
            }
        }
        // With nothing selected, every torrent's peers around the whole library's rate, every
        // OTHER tick: a node array replaced wholesale is enough for an overview.
        if (Selected == null && _tick++ % 2 == 0)
        {
            // Every peer of every torrent in one list.
            List<PeerInfo> all = readings.SelectMany(x => x.status.PeerList).ToList();
            // The total is at least 1 so that an idle swarm does not divide by zero. A peer's
            // share is a percentage: 300 of a 1,200 total gives 25. Ring 0 is a complete peer, 1
            // is one moving data and 2 is idle. The size floor is 64 MiB (67,108,864 bytes).
            double total = Math.Max(1, all.Sum(p => p.DownloadRate + p.UploadRate));
            OverviewNodes = all.Select(p => new FleetNode(Mask(p.EndPoint.ToString()),
                p.Progress >= 1 ? 0 : p.DownloadRate + p.UploadRate > 0 ? 1 : 2,
                Math.Round((p.DownloadRate + p.UploadRate) / total * 100),
                Math.Max(64L << 20, p.Downloaded + p.Uploaded))).ToList();
            // 1e6 bytes per second is the full scale. For example, 250,000 gives 25, and anything
            // faster is capped at 100.
            OverviewCore = Math.Round(Math.Min(100, (down + up) / 1e6 * 100));
            OverviewChanged?.Invoke(this, EventArgs.Empty);
        }
        // The selected row's own reading is found by reference. If the row is not among the
        // readings, the selected-torrent views are left as they were.
        if (Selected is { } selected && readings.FirstOrDefault(x => ReferenceEquals(x.item, selected)) is { item: TorrentItemViewModel current } pair)
        {
            RefreshSelected(current, pair.status);
        }
    }
    /// <summary>
    /// Updates everything that belongs to the selected torrent from the same status reading
    /// `Refresh` used for its row.
    /// </summary>
    private void RefreshSelected(TorrentItemViewModel item, TorrentStatus s)
    {
        TorrentSession session = item.Session;
        Fraction = s.Progress;
        SelectedIsPaused = _service.IsPaused(session);
        // Paused, or waiting for the VPN, forces the stopped gauge whatever the torrent's state.
        GaugeMode = SelectedIsPaused || WaitingForVpn ? GaugeMode.Stopped : s.State switch
        {
            TorrentState.Completed => GaugeMode.Complete,
            TorrentState.Checking => GaugeMode.Verify,
            TorrentState.Downloading => GaugeMode.Copy,
            _ => GaugeMode.Stopped,
        };
        // A completed torrent shows its upload rate; any other state shows its download rate.
        SelectedRateText = s.State == TorrentState.Completed
            ? "↑ " + ByteFormatter.FormatRate(s.UploadRate, decimals: 2)
            : "↓ " + ByteFormatter.FormatRate(s.DownloadRate, decimals: 2);
        SelectedStateLine = $"{item.StateText} · {s.PiecesHave:N0} of {s.PiecesTotal:N0} pieces · {ByteFormatter.Format(s.Downloaded, 1)} down, {ByteFormatter.Format(s.Uploaded, 1)} up{(s.EndGame ? " · end-game" : string.Empty)}";
        SelectedEncryptedOnly = s.PeerList.Count > 0 && s.PeerList.All(p => p.Encrypted);
        OnPropertyChanged(nameof(SelectedPieces));

        // Throughput over time, as episodes the chart paints in one colour each: downloading as
        // copy, seeding as complete.
        double now = (DateTime.UtcNow - _started).TotalSeconds;
        JobPhase phase = s.State == TorrentState.Completed ? JobPhase.Complete : JobPhase.Copy;
        // The plotted value is the rate divided by 1e9, so 50,000,000 bytes per second plots as
        // 0.05.
        Samples.Add(new ThroughputSample(now, (s.State == TorrentState.Completed ? s.UploadRate : s.DownloadRate) / 1e9, phase, false));
        // Drops samples older than the 120-second window.
        while (Samples.Count > 0 && Samples[0].Seconds < now - ChartDomainSeconds)
        {
            Samples.RemoveAt(0);
        }
        // A single span from the oldest sample to now, so the whole window is painted in the
        // current phase.
        Spans = Samples.Count > 0 ? new[] { new PhaseSpan(phase, Samples[0].Seconds, now) } : Array.Empty<PhaseSpan>();
        SamplesChanged?.Invoke(this, EventArgs.Empty);

        // The block.
        Metainfo meta = session.Meta;
        // A new map is built on first use or when the selection changes. It spans at least 1 byte
        // and has 64 to 4,096 cells: 10 pieces give 64 cells and 20,000 pieces give 4,096.
        if (Map == null || _mapHash != item.Hash)
        {
            Map = new BlockMap(Math.Max(1, meta.PieceSpaceLength), Math.Min(4096, Math.Max(64, meta.PieceCount)));
            _mapHash = item.Hash;
            MapChanged?.Invoke(this, EventArgs.Empty);
        }
        Bitfield have = session.Picker.Have;
        HashSet<int> active = new(session.Picker.ActivePieces);
        BlockMap map = Map;
        for (int p = 0; p < meta.PieceCount; p++)
        {
            // The order of precedence is held, then in progress, then skipped (priority 0), then
            // pending.
            CellState state = have[p] ? CellState.Done
                : active.Contains(p) ? CellState.Active
                : session.Picker.Priority(p) == 0 ? CellState.Skipped
                : CellState.Pending;
            int cell = map.CellOf(p * meta.PieceLength);
            // Marks only when the cell at the piece's start differs. It never sets a cell back to
            // Pending unless that cell is Active, so a cell shared with a held piece is not
            // dimmed, while an abandoned active piece returns to Pending.
            if (map.States[cell] != state && (state != CellState.Pending || map.States[cell] == CellState.Active))
            {
                map.Mark(p * meta.PieceLength, meta.PieceLength, state);
            }
        }

        // The peer and file panels refresh a little slower than the numbers do, and `Replace`
        // below only replaces the rows that changed, so each list keeps its scroll position.
        // Which tab is showing decides nothing here: a hidden panel keeps current too, so
        // switching tabs shows live numbers, not ones that stopped a tick ago.
        if (_tick++ % 2 == 0)
        {
            RefreshPeers(s);
            RefreshOrbit(s);
        }
        // Files and trackers refresh every tenth tick, about every five seconds.
        if (_tick % 10 == 0)
        {
            RefreshFiles(session);
            RefreshTrackers(session);
        }
    }
    /// <summary>
    /// The same node scheme as the overview's orbit, but for one torrent's swarm.
    /// </summary>
    private void RefreshOrbit(TorrentStatus s)
    {
        double total = Math.Max(1, s.PeerList.Sum(p => p.DownloadRate + p.UploadRate));
        OrbitNodes = s.PeerList.Select(p => new FleetNode(Mask(p.EndPoint.ToString()), // ring: Complete 0, Running 1, Idle 2; what the connection does is the session core above, not a node's own
            p.Progress >= 1 ? 0 : p.DownloadRate + p.UploadRate > 0 ? 1 : 2,
            Math.Round((p.DownloadRate + p.UploadRate) / total * 100),
            Math.Max(64L << 20, p.Downloaded + p.Uploaded))).ToList();
        // `Math.Max(1, 1e6)` is 1e6, so 1e6 bytes per second is full scale here too, capped at
        // 100.
        OrbitCore = Math.Round(Math.Min(100, (s.DownloadRate + s.UploadRate) / Math.Max(1, 1e6) * 100));
        OrbitChanged?.Invoke(this, EventArgs.Empty);
    }
    /// <summary>
    /// Sorted by combined rate, fastest first. The flags are a lock when encrypted, then "I" for
    /// `PeerInterested`, "C" for `Choked` and "c" for `PeerChoked`, each "·" when false. For
    /// example, an encrypted, interested peer with neither choke flag reads "🔒 I··".
    /// </summary>
    private void RefreshPeers(TorrentStatus s)
    {
        List<PeerRow> rows = s.PeerList.OrderByDescending(p => p.DownloadRate + p.UploadRate).Select(p => new PeerRow(
            Mask(p.EndPoint.ToString()),
            p.Client,
            (p.Encrypted ? "🔒 " : string.Empty) +
            (p.PeerInterested ? "I" : "·") + (p.Choked ? "C" : "·") + (p.PeerChoked ? "c" : "·"),
            p.Progress,
            ByteFormatter.FormatRate(p.DownloadRate, decimals: 2),
            ByteFormatter.FormatRate(p.UploadRate, decimals: 2),
            p.Progress >= 1 ? "g" : p.DownloadRate > 0 ? "b" : "m")).ToList();
        Replace(Peers, rows);
    }
    /// <summary>
    /// Each file's progress is the share of the pieces it spans that are held. With 262,144-byte
    /// pieces, a file at offset 300,000 with 600,000 bytes spans pieces 1 to 3, so count is 3.
    /// Padding files are left out.
    /// </summary>
    private void RefreshFiles(TorrentSession session)
    {
        Metainfo meta = session.Meta;
        Bitfield have = session.Picker.Have;
        List<FileRow> rows = new();
        for (int i = 0; i < meta.Files.Count; i++)
        {
            TorrentFile file = meta.Files[i];
            if (file.Padding)
            {
                continue;
            }
            int first = (int)(file.Offset / meta.PieceLength);
            // A zero-length file spans just its first piece. The `Max` on the next line keeps the
            // count at least 1.
            int last = file.Length == 0 ? first : (int)((file.Offset + file.Length - 1) / meta.PieceLength);
            int count = Math.Max(1, last - first + 1);
            int piecesHeld = 0;
            // Pieces past the end of the torrent are not read from the bitfield.
            for (int p = first; p <= last && p < meta.PieceCount; p++)
            {
                if (have[p])
                {
                    piecesHeld++;
                }
            }
            // The priority shown is that of the file's first piece. A file starting past the last
            // piece shows as Normal (1).
            int priority = first < meta.PieceCount ? session.Picker.Priority(first) : 1;
            // In a multi-file torrent, the first path element is dropped from the displayed path.
            // Zero-length files show as complete.
            rows.Add(new FileRow(
                string.Join('/', file.Path.Skip(meta.IsMultiFile ? 1 : 0)),
                ByteFormatter.Format(file.Length, 1),
                file.Length == 0 ? 1.0 : (double)piecesHeld / count,
                priority switch { 0 => "Skip", 2 => "High", _ => "Normal" },
                i));
        }
        Replace(Files, rows);
    }
    /// <summary>
    /// A tracker with an error shows the error, shortened. One that has never announced shows
    /// "announcing…". Otherwise it shows the peer counts and the time to its next announce, clamped
    /// at zero once that time has passed.
    /// </summary>
    private void RefreshTrackers(TorrentSession session)
    {
        List<TrackerRow> rows = session.Trackers.Select(t =>
        {
            if (t.Error != null)
            {
                return new TrackerRow(t.Url, Shorten(t.Error), "r");
            }
            if (t.LastAnnounce == null)
            {
                return new TrackerRow(t.Url, "announcing…", "m");
            }
            string next = t.NextAnnounce is { } at ? " · next in " + ByteFormatter.FormatUptime((at - DateTimeOffset.Now) < TimeSpan.Zero ? TimeSpan.Zero : at - DateTimeOffset.Now) : string.Empty;
            return new TrackerRow(t.Url, $"{Formatters.Count(t.Peers, "peer", "peers")} · {t.Seeds} seeds · {t.Leechers} leechers{next}", "g");
        }).ToList();
        // Public torrents get extra rows for DHT and peer exchange; a private torrent gets one row
        // saying both are off.
        if (!session.Meta.Private)
        {
            DhtNode? dht = _service.Engine?.Dht;
            rows.Add(new TrackerRow(
                "DHT",
                dht == null ? "off" : dht.BootstrapProblem != null ? "blocked by this network's DNS" : Formatters.Count(dht.NodeCount, "node", "nodes"),
                dht == null ? "m" : dht.BootstrapProblem != null ? "r" : "g"));
            rows.Add(new TrackerRow("Peer exchange", "on", "g"));
        }
        else
        {
            rows.Add(new TrackerRow("DHT and peer exchange", "off: private torrent", "m"));
        }
        Replace(Trackers, rows);
    }
    /// <summary>
    /// Errors over 80 characters are cut to 77 plus an ellipsis, 78 characters in all.
    /// </summary>
    private static string Shorten(string error) => error.Length > 80 ? error[..77] + "…" : error;

    /// <summary>
    /// Makes a list's contents equal <paramref name="rows"/> while keeping every existing item
    /// where it still is: a `Clear` followed by re-adding snaps a virtualised list's scroll back
    /// to the top on every tick. Rows are records, so an unchanged item's equality check costs
    /// little and the UI thread repaints only what actually changed.
    /// </summary>
    private static void Replace<T>(ObservableCollection<T> target, List<T> rows)
    {
        // Overwrites a position only when the new row is not equal to the one there, and appends
        // past the end. For example, target [a,b,c] with rows [a,x] sets index 1 to x, and the
        // loop below then removes c.
        for (int i = 0; i < rows.Count; i++)
        {
            if (i < target.Count)
            {
                if (!Equals(target[i], rows[i]))
                {
                    target[i] = rows[i];
                }
            }
            else
            {
                target.Add(rows[i]);
            }
        }
        // Shrinks from the end until the list has exactly as many items as `rows`.
        while (target.Count > rows.Count)
        {
            target.RemoveAt(target.Count - 1);
        }
    }
}
