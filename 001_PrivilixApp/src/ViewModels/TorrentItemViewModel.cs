using Privilix.App.Helpers;
using Privilix.Torrent;
using CommunityToolkit.Mvvm.ComponentModel;
using Privilix.Core.Utilities;

namespace Privilix.App.ViewModels;

/// <summary>One connected peer, as shown in the Peers detail tab.</summary>
public sealed record PeerRow(string Address, string Client, string Flags, double Progress, string Down, string Up, string Kind);

/// <summary>One file inside a torrent, as shown in the Files detail tab.</summary>
public sealed record FileRow(string Path, string Size, double Progress, string Priority, int Index);

/// <summary>One tracker of a torrent, as shown in the Trackers detail tab.</summary>
public sealed record TrackerRow(string Url, string Status, string Kind);

/// <summary>One entry of the VPN state history, as shown in the Log tab.</summary>
public sealed record EventRow(string Time, string Text, string Kind);

/// <summary>Display model for one torrent row.</summary>
public sealed partial class TorrentItemViewModel : ObservableObject
{
    /// <summary>The live session driving this torrent.</summary>
    public TorrentSession Session { get; }
    /// <summary>Torrent name.</summary>
    public string Name { get; }
    /// <summary>Total size, formatted.</summary>
    public string Size { get; }
    /// <summary>Info hash, hex.</summary>
    public string Hash { get; }
    /// <summary>Most recent engine snapshot (drives the detail tabs).</summary>
    public TorrentStatus Last { get; private set; } = new(TorrentState.Stopped, 0, 0, 0, 0, 0, 0, 0, 0, 0, false, null, System.Array.Empty<PeerInfo>());
    /// <summary>Progress 0–1 (0.70 shown as 70%).</summary>
    [ObservableProperty] public partial double Progress { get; private set; }
    /// <summary>Status text shown for the row.</summary>
    [ObservableProperty] public partial string StateText { get; private set; } = string.Empty;
    /// <summary>Status kind (brush key: "r"/"m"/"b"/"g"/"a").</summary>
    [ObservableProperty] public partial string Kind { get; private set; } = "m";
    /// <summary>Transfer rates as shown in the column ("↓ 1.2 MB/s  ↑ 0 B/s").</summary>
    [ObservableProperty] public partial string Rates { get; private set; } = string.Empty;
    /// <summary>Formatted size/peers/ratio detail line.</summary>
    [ObservableProperty] public partial string Detail { get; private set; } = string.Empty;
    /// <summary>True while the torrent is stopped (drives the Play/Pause button).</summary>
    [ObservableProperty] public partial bool IsPaused { get; private set; }
    /// <summary>Category name from the library; empty/null means "no category".</summary>
    [ObservableProperty] public partial string Category { get; set; } = string.Empty;
    /// <summary>When the torrent was added — drives "sort by date added".</summary>
    public System.DateTimeOffset Added { get; set; }

    /// <summary>Creates a row for a session.</summary>
    public TorrentItemViewModel(TorrentSession session)
    {
        Session = session;
        Name = session.Meta.Name;
        Size = ByteFormatter.Format(session.Meta.TotalLength);
        Hash = session.Meta.InfoHashHex;
    }

    /// <summary>Applies a fresh status snapshot.</summary>
    public void Update(TorrentStatus s, bool paused, bool waitingForVpn, bool queued = false, bool goalMet = false)
    {
        // The snapshot is stored even when a flag overrides the label, so the detail tabs always
        // reflect the engine.
        Last = s;
        // IsPaused follows the caller's flag, not s.State.
        IsPaused = paused;
        Progress = s.Progress;
        // Downloading time remaining, when a rate is measured.
        var eta = s.DownloadRate > 1 && s.State == TorrentState.Downloading
            ? TimeSpan.FromSeconds((s.PiecesTotal - s.PiecesHave) * (double)Session.Meta.PieceLength / s.DownloadRate) : (TimeSpan?)null;
        // Precedence runs goal reached, then paused, queued and waiting for VPN, so the engine
        // state only shows when none of these flags is set. The eta above only appears in the
        // Downloading label. For example, 100 pieces left of 262,144 bytes at 1,048,576 B/s gives
        // 25 seconds. Rates of 1 B/s or less leave it null.
        if (goalMet)
        {
            StateText = "Seeding goal reached"; Kind = "g";
        }
        else if (paused)
        {
            StateText = "Paused"; Kind = "a";
        }
        else if (queued)
        {
            StateText = "Queued";
            Kind = "a";
        }
        else if (waitingForVpn)
        {
            StateText = "Waiting for VPN"; Kind = "a";
        }
        else
        {
            (StateText, Kind) = s.State switch
            {
                TorrentState.Seeding => ("Seeding", "g"),
                TorrentState.Downloading => (eta is null ? "Downloading" : $"Downloading · {ByteFormatter.FormatUptime(eta.Value)} left", "b"),
                TorrentState.Checking => ("Checking files", "m"),
                TorrentState.Error => ("Error", "r"),
                _ => ("Stopped", "a"),
            };
        }

        // Seeding rows show only the upload rate; every other state shows both directions.
        Rates = s.State == TorrentState.Seeding ? $"↑ {ByteFormatter.FormatRate(s.UploadRate)}" : $"↓ {ByteFormatter.FormatRate(s.DownloadRate)}  ↑ {ByteFormatter.FormatRate(s.UploadRate)}";
        // Guards against dividing by zero, which on doubles would give NaN or Infinity. For
        // example, 3 GB uploaded over 1.5 GB downloaded is 2.00.
        var ratio = s.Downloaded > 0 ? (double)s.Uploaded / s.Downloaded : 0;
        // Invariant culture keeps the ratio as "2.00" under every locale. The error text is
        // appended only when the snapshot carries one.
        Detail = $"{Size} · {Formatters.Count(s.Peers, "peer", "peers")} ({Formatters.Count(s.Seeds, "seed", "seeds")}) · ratio {ratio.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)}" + (s.Error is null ? "" : $" · {s.Error}");
    }
}
