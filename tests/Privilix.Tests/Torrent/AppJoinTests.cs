/*
 * Drives TorrentEngine the way the app's torrent service does, with a seeding and a downloading
 * engine from TorrentFixtures on loopback. One test resolves a magnet through MetadataExchange
 * with the leecher's own settings and adds the returned bytes. Others pause and resume a
 * rate-limited download, and pass a block larger than one second's allowance through a
 * RateLimiter. The last skips a file and then sets it back to normal. Waits go through
 * TorrentFixtures.WaitAsync, and downloads end compared with the source folder.
 */
using System.Net;
using Privilix.Torrent;

namespace Privilix.Tests.Torrent;

/// <summary>The engine as the Torrents page drives it through TorrentService.</summary>
public sealed class AppJoinTests
{
    [Fact]
    public async Task A_magnet_resolved_as_the_app_does_is_added_from_its_bytes_and_signals_its_completion_once()
    {
        await using var t = new TorrentFixtures();
        string share = t.Share();
        Metainfo meta = await TorrentFixtures.CreateAsync(share, TorrentVersion.V1);
        TorrentEngine seeder = await t.EngineAsync(), leecher = await t.EngineAsync();
        await seeder.AddAsync(meta, t.Root);
        // The link carries only the info hash and a peer hint at the seeder's port, so the
        // metadata has to come from that peer.
        var link = MagnetLink.Parse($"magnet:?xt=urn:btih:{meta.InfoHashHex}&x.pe=127.0.0.1:{seeder.ListenPort}");

        // TorrentService.ResolveMagnetAsync: the engine's port, address, DHT and resolver; a client of its own.
        using var http = new HttpClient();
        var options = new SessionOptions { ListenPort = leecher.ListenPort!.Value, BindAddress = leecher.BoundTo, Dht = leecher.Dht, Resolver = leecher.ResolveAsync };
        // The first tuple element is discarded; only the returned torrent bytes are used, parsed
        // and added like a torrent file.
        var (_, torrent) = await MetadataExchange.ResolveMagnetAsync(link, options, http, link.Peers, null, null, CancellationToken.None);
        // TorrentsViewModel.CompleteAddAsync: the bytes are added, then the link's peers are handed over.
        TorrentSession download = await leecher.AddAsync(Metainfo.Parse(torrent), Path.Combine(t.Root, "dl"));
        // The handler increments this with Interlocked, so a raise from the engine's thread is not
        // lost against the test's reads.
        int completions = 0;
        // TorrentService.Watch raises the torrent.complete alert on piece -1.
        download.PieceVerified += piece => { if (piece == -1) Interlocked.Increment(ref completions); };
        foreach (IPEndPoint peer in link.Peers)
            download.AddPeer(peer);

        await TorrentFixtures.WaitAsync(() => completions == 1);
        TorrentFixtures.AssertSameFiles(share, Path.Combine(t.Root, "dl", "share"));
        // After a further 300 ms the count must still be 1, so completion is signalled once and
        // not again.
        await Task.Delay(300);
        Assert.Equal(1, completions);
    }

    [Fact]
    public async Task A_paused_download_holds_still_and_finishes_after_resume()
    {
        await using var t = new TorrentFixtures();
        string share = t.Share();
        Metainfo meta = await TorrentFixtures.CreateAsync(share, TorrentVersion.V1);
        TorrentEngine seeder = await t.EngineAsync(), leecher = await t.EngineAsync();
        await seeder.AddAsync(meta, t.Root);
        var seed = new IPEndPoint(IPAddress.Loopback, seeder.ListenPort!.Value);
        TorrentSession download = await leecher.AddAsync(meta, Path.Combine(t.Root, "dl"));
        // TorrentService.SetLimits: the torrent's own limit, slow enough to pause halfway.
        download.DownloadLimit.BytesPerSecond = 24_000;
        // At 24,000 bytes per second the 143,000-byte share takes about six seconds, which leaves
        // time to stop after the first piece.
        download.AddPeer(seed);
        await TorrentFixtures.WaitAsync(() => download.Status.PiecesHave > 0);

        // TorrentService.PauseAsync and ResumeAsync.
        await download.StopAsync();
        int have = download.Status.PiecesHave;
        // A whole second while stopped must add no piece, and the state must stay Stopped.
        await Task.Delay(1000);
        Assert.Equal(TorrentState.Stopped, download.State);
        Assert.Equal(have, download.Status.PiecesHave);
        Assert.False(download.IsComplete);

        download.DownloadLimit.BytesPerSecond = 0;
        await download.StartAsync();
        // The seed is handed over again after StartAsync, so the test does not depend on the
        // stopped session keeping its peer.
        download.AddPeer(seed);
        await TorrentFixtures.WaitAsync(() => download.IsComplete);
        TorrentFixtures.AssertSameFiles(share, Path.Combine(t.Root, "dl", "share"));
    }

    [Fact]
    public async Task A_limit_below_one_block_still_lets_each_block_through()
    {
        // TorrentService.SetLimits takes any bytes per second; a block is 16 KiB.
        var limit = new RateLimiter(10_000);
        // 16,384 bytes exceed the 10,000-byte allowance for one second; the ten-second token
        // bounds how long the wait may take.
        using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10));
        await limit.WaitAsync(16_384, cts.Token);
    }

    [Fact]
    public async Task A_skipped_file_is_left_out_and_the_rest_downloads_then_set_back_to_normal_it_arrives()
    {
        await using var t = new TorrentFixtures();
        string share = t.Share(), folder = Path.Combine(t.Root, "dl");
        Metainfo meta = await TorrentFixtures.CreateAsync(share, TorrentVersion.V1);
        TorrentEngine seeder = await t.EngineAsync(), leecher = await t.EngineAsync();
        await seeder.AddAsync(meta, t.Root);
        TorrentSession download = await leecher.AddAsync(meta, folder);
        // TorrentService.SetFilePriority with priority 0, as the Files tab's Skip does.
        TorrentFile file = meta.Files.Single(f => f.Path[^1] == "a.bin");
        download.SetFilePriority(file, 0);
        download.AddPeer(new IPEndPoint(IPAddress.Loopback, seeder.ListenPort!.Value));

        await TorrentFixtures.WaitAsync(() => download.Picker.Wanted == 0);
        // With 16 KiB pieces, a.bin's 100,000 bytes fill pieces 0 to 5 alone and end inside piece
        // 6, which also holds c.txt; since c.txt must arrive whole, that shared piece cannot be
        // among the skipped ones.
        var skipped = Enumerable.Range(0, meta.PieceCount).Where(p => download.Picker.Priority(p) == 0).ToList();
        Assert.NotEmpty(skipped);
        Assert.All(skipped, p => Assert.False(download.Picker.Have[p]));
        Assert.False(download.IsComplete);
        // Both other files must match the source byte for byte even though the torrent is not
        // complete.
        foreach (string name in new[] { "c.txt", Path.Combine("sub", "b.bin") })
            Assert.Equal(File.ReadAllBytes(Path.Combine(share, name)), File.ReadAllBytes(Path.Combine(folder, "share", name)));

        // Normal again once the rest is in, as the Files tab's Normal does: the peer is asked for it.
        download.SetFilePriority(file, 1);
        // Setting the priority back to 1 must be enough to bring the rest in; no peer is added
        // again.
        await TorrentFixtures.WaitAsync(() => download.IsComplete);
        TorrentFixtures.AssertSameFiles(share, Path.Combine(folder, "share"));
    }
}
