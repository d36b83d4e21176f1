/*
 * Runs a seeding engine and a downloading engine from TorrentFixtures against each other on
 * loopback. They run once through a local tracker under Preferred and Required encryption, and
 * once from a magnet link naming the seeder as a peer. A final case has a seeder that requires
 * encryption facing a peer with it disabled. The first two expect the downloaded folder to match
 * the source; the last expects no data and no connection.
 */
using Privilix.Stubs.Tracker;
using Privilix.Torrent;

namespace Privilix.Tests.Torrent;

/// <summary>A seeding engine and a downloading engine on 127.0.0.1.</summary>
public sealed class SwarmTests
{
    [Theory]
    [InlineData(EncryptionMode.Preferred)]
    [InlineData(EncryptionMode.Required)]
    public async Task Download_through_the_tracker_completes_with_the_source_files(EncryptionMode encryption)
    {
        using var tracker = new TrackerServer();
        await using var t = new TorrentFixtures();
        string share = t.Share();
        Metainfo meta = await TorrentFixtures.CreateAsync(share, TorrentVersion.V1, tracker.AnnounceUrl);
        TorrentEngine seeder = await t.EngineAsync(encryption), leecher = await t.EngineAsync(encryption);

        // The share already lies under Root, so the seeder finds it complete and starts as
        // Seeding.
        TorrentSession seed = await seeder.AddAsync(meta, t.Root);
        Assert.Equal(TorrentState.Seeding, seed.State);
        // Waiting for the seeder's announce first means the leecher's announce gets the seeder
        // back.
        await TorrentFixtures.WaitAsync(() => tracker.Peers(meta.InfoHashHex).Count == 1);
        TorrentSession download = await leecher.AddAsync(meta, Path.Combine(t.Root, "dl"));
        // The session turns to Seeding just after the last piece is marked done.
        await TorrentFixtures.WaitAsync(() => download.State == TorrentState.Seeding);

        Assert.True(download.IsComplete);
        TorrentFixtures.AssertSameFiles(share, Path.Combine(t.Root, "dl", "share"));
        if (encryption == EncryptionMode.Required)
        {
            // Peer lists from both sides; under Required every connection must report encryption.
            var peers = seeder.Sessions.Single().Status.PeerList.Concat(download.Status.PeerList).ToList();
            Assert.NotEmpty(peers);
            Assert.All(peers, p => Assert.True(p.Encrypted));
        }
        // The finished download told the tracker it has everything.
        await TorrentFixtures.WaitAsync(() => tracker.Peers(meta.InfoHashHex).Values.All(seedFlag => seedFlag));
    }

    [Fact]
    public async Task Magnet_with_a_peer_hint_fetches_the_metadata_and_downloads()
    {
        await using var t = new TorrentFixtures();
        string share = t.Share();
        Metainfo meta = await TorrentFixtures.CreateAsync(share, TorrentVersion.Hybrid);
        TorrentEngine seeder = await t.EngineAsync(), leecher = await t.EngineAsync();
        await seeder.AddAsync(meta, t.Root);

        var link = MagnetLink.Parse($"magnet:?xt=urn:btih:{meta.InfoHashHex}&dn=share&x.pe=127.0.0.1:{seeder.ListenPort}");
        // AddMagnetAsync returns the session and the torrent bytes built from the fetched
        // metadata.
        var (download, torrent) = await leecher.AddMagnetAsync(link, Path.Combine(t.Root, "dl"), link.Peers, null);

        // The fetched info dictionary must match the original byte for byte, hybrid fields
        // included.
        Assert.Equal(meta.InfoBytes, Metainfo.Parse(torrent).InfoBytes);
        await TorrentFixtures.WaitAsync(() => download.IsComplete);
        TorrentFixtures.AssertSameFiles(share, Path.Combine(t.Root, "dl", "share"));
    }

    [Fact]
    public async Task A_seeder_that_requires_encryption_refuses_a_plain_peer()
    {
        await using var t = new TorrentFixtures();
        Metainfo meta = await TorrentFixtures.CreateAsync(t.Share(), TorrentVersion.V1);
        TorrentEngine seeder = await t.EngineAsync(EncryptionMode.Required), leecher = await t.EngineAsync(EncryptionMode.Disabled);
        await seeder.AddAsync(meta, t.Root);
        TorrentSession download = await leecher.AddAsync(meta, Path.Combine(t.Root, "dl"));

        download.AddPeer(new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, seeder.ListenPort!.Value));
        // Three seconds for any handshake to get through; afterwards the leecher must have no
        // piece and the seeder no peer.
        await Task.Delay(3000);

        Assert.Equal(0, download.Status.PiecesHave);
        Assert.Empty(seeder.Sessions.Single().Status.PeerList);
    }
}
