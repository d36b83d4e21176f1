using System;
using System.IO;
using Privilix.Torrent;

namespace Privilix.App.Services;

/// <summary>
/// What the Torrents panel is backed by: where finished files land, which port peers reach, whether it carries on only
/// inside the VPN, and the usual protocol and bandwidth knobs.
/// </summary>
public sealed record TorrentSettings
{
    /// <summary>The default downloads folder, under the user's Downloads.</summary>
    public static string RecommendedFolder =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads", "XeroGent Torrents");

    /// <summary>TCP that peers dial into; a random high port picked once per run.</summary>
    public static int RecommendedPort { get; } = Random.Shared.Next(49152, 65000);

    /// <summary>
    /// This is read when an instance is created, so each new instance takes the folder from the
    /// current user profile unless init sets another.
    /// </summary>
    public string DownloadFolder { get; init; } = RecommendedFolder;

    /// <summary>
    /// Random.Shared.Next excludes its upper bound, so the port falls in 49152–64999. It is drawn
    /// once, so every instance made in the same run shares it unless init sets another.
    /// </summary>
    public int ListenPort { get; init; } = RecommendedPort;

    /// <summary>Transfer only while the VPN is up.</summary>
    public bool RequireVpn { get; init; } = true;

    public EncryptionMode Encryption { get; init; } = EncryptionMode.Preferred;

    public bool Dht { get; init; } = true;

    /// <summary>No peer-id, client-name or listen-port markers in transfers — distinctive values a client normally sends.</summary>
    public bool Anonymous { get; init; }

    /// <summary>Bytes per second, 0 for unlimited.</summary>
    public long DownloadLimit { get; init; }

    /// <summary>Bytes per second, 0 for unlimited.</summary>
    public long UploadLimit { get; init; }

    /// <summary>0 for the engine default.</summary>
    public int MaxPeersPerTorrent { get; init; } = 50;

    /// <summary>Sequential piece order for every torrent — preview while it downloads, at a small rate cost.</summary>
    public bool Sequential { get; init; }

    /// <summary>How many download at once; the rest wait in the engine's queue.</summary>
    public int MaxActiveDownloads { get; init; } = 3;

    /// <summary>Stop seeding once this ratio is reached, 0 for never.</summary>
    public double SeedRatioGoal { get; init; }

    /// <summary>Stop seeding after this many minutes, 0 for never.</summary>
    public int SeedMinutesGoal { get; init; }
}
