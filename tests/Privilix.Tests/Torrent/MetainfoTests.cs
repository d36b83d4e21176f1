/*
 * Checks torrent metadata end to end. Torrents made by TorrentCreator for v1, v2 and hybrid, from
 * a folder or from one file, are parsed back and verified on disk through TorrentStorage. It also
 * checks that damaged metainfo is refused, that magnet links parse, and that bencode round trips
 * and refuses malformed input.
 */
using System.Text;
using Privilix.Torrent;

namespace Privilix.Tests.Torrent;

public sealed class MetainfoTests
{
    [Theory]
    [InlineData(TorrentVersion.V1)]
    [InlineData(TorrentVersion.V2)]
    [InlineData(TorrentVersion.Hybrid)]
    public async Task A_torrent_made_from_a_folder_parses_back_and_its_pieces_verify(TorrentVersion version)
    {
        await using var t = new TorrentFixtures();
        // The tracker URL is only read back as text; this test never announces to it.
        Metainfo meta = await TorrentFixtures.CreateAsync(t.Share(), version, "http://127.0.0.1:9/announce");

        Assert.Equal(("share", version), (meta.Name, meta.Version));
        Assert.Equal(version.HasFlag(TorrentVersion.V1), meta.InfoHashV1 is not null);
        Assert.Equal(version.HasFlag(TorrentVersion.V2), meta.InfoHashV2 is not null);
        Assert.Equal([["http://127.0.0.1:9/announce"]], meta.AnnounceTiers);
        // Padding files, which the v2 and hybrid checks also filter out, are dropped so only the
        // three real files are compared.
        var files = meta.Files.Where(f => !f.Padding).Select(f => (f.RelativePath, f.Length));
        // Sizes and order match TorrentFixtures.Share: a.bin, then c.txt, then sub/b.bin.
        Assert.Equal([(P("share", "a.bin"), 100_000L), (P("share", "c.txt"), 3_000L), (P("share", "sub", "b.bin"), 40_000L)], files);
        // v2 files (and so hybrid ones) start on a piece boundary.
        if (version.HasFlag(TorrentVersion.V2))
            Assert.All(meta.Files.Where(f => !f.Padding), f => Assert.Equal(0, f.Offset % meta.PieceLength));

        using var storage = new TorrentStorage(meta, t.Root);
        Assert.True(storage.VerifyAll().IsComplete);
        // The overwrite keeps c.txt at 3,000 bytes, so only a piece hash mismatch can make the
        // second check fail.
        File.WriteAllBytes(Path.Combine(t.Root, "share", "c.txt"), new byte[3_000]);
        Assert.False(storage.VerifyAll().IsComplete);
    }

    private static string P(params string[] parts) => Path.Combine(parts);

    [Theory]
    [InlineData(TorrentVersion.V2)]
    [InlineData(TorrentVersion.Hybrid)]
    public async Task A_torrent_made_from_one_file_holds_that_file_alone_where_it_lies(TorrentVersion version)
    {
        await using var t = new TorrentFixtures();
        string file = Path.Combine(t.Share(), "a.bin");
        Metainfo meta = await TorrentFixtures.CreateAsync(file, version);

        Assert.False(meta.IsMultiFile);
        // A single-file torrent lists the file under its bare name, with no folder in front.
        Assert.Equal([("a.bin", 100_000L)], meta.Files.Select(f => (f.RelativePath, f.Length)));
        // TorrentService.CreateTorrentAsync seeds it from the file's own folder.
        using var storage = new TorrentStorage(meta, Path.GetDirectoryName(file)!);
        Assert.True(storage.VerifyAll().IsComplete);
    }

    [Fact]
    public void Damaged_metainfo_is_refused()
    {
        // An info dictionary with only a name has no length, piece length or pieces, and must be
        // refused.
        Assert.Throws<MetainfoException>(() => Metainfo.Parse("d4:infod4:name1:xee"u8));
        // Five pieces' worth of data but one piece hash.
        string info = "d6:lengthi81920e4:name1:x12:piece lengthi16384e6:pieces20:" + new string('h', 20) + "e";
        Assert.Throws<MetainfoException>(() => Metainfo.Parse(Encoding.ASCII.GetBytes("d4:info" + info + "e")));
    }

    [Fact]
    public void Magnet_links_parse_hashes_trackers_and_peer_hints()
    {
        string hex = "0123456789abcdef0123456789abcdef01234567";
        // The "+" in the name reads as a space and the tracker is percent-decoded; the second x.pe
        // has no port and does not appear in Peers.
        var link = MagnetLink.Parse($"magnet:?xt=urn:btih:{hex}&dn=My+File&tr=http%3A%2F%2F127.0.0.1%3A9%2Fannounce&x.pe=127.0.0.1:6881&x.pe=127.0.0.1");
        Assert.Equal(Convert.FromHexString(hex), link.InfoHash);
        Assert.Equal("My File", link.Name);
        Assert.Equal(["http://127.0.0.1:9/announce"], link.Trackers);
        Assert.Equal([new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, 6881)], link.Peers);

        // Base 32 names the same hash; a v2-only link uses the first 20 bytes of its hash.
        Assert.Equal(link.InfoHash, MagnetLink.Parse("magnet:?xt=urn:btih:AERUKZ4JVPG66AJDIVTYTK6N54ASGRLH").InfoHash);
        // After the multihash prefix 1220 (SHA-256, 32 bytes) come 64 hex digits; InfoHash must be
        // their first 20 bytes and InfoHashV1 absent.
        var v2 = MagnetLink.Parse("magnet:?xt=urn:btmh:1220" + hex + "89abcdef0123456789abcdef");
        Assert.Null(v2.InfoHashV1);
        Assert.Equal(Convert.FromHexString(hex), v2.InfoHash);

        // A link without an xt hash and a URL that is not a magnet link both fail TryParse.
        Assert.False(MagnetLink.TryParse("magnet:?dn=no-hash", out _));
        Assert.False(MagnetLink.TryParse("http://127.0.0.1/x.torrent", out _));
    }

    [Fact]
    public void Bencode_round_trips_and_refuses_broken_input()
    {
        // Its keys list, nested and z are already in byte order, so re-encoding must give back the
        // same bytes.
        byte[] canonical = "d4:listli-3ei0e4:spame6:nestedd1:xi1ee1:zi42ee"u8.ToArray();
        var dict = Assert.IsType<BDict>(BValue.Parse(canonical));
        Assert.Equal(42, dict.Number("z"));
        Assert.Equal(canonical, dict.Encode());
        // Keys are written in byte order whatever order they were given in.
        Assert.Equal("d1:ai1e1:bi2ee"u8.ToArray(), new BDict { ["b"] = new BInteger(2), ["a"] = new BInteger(1) }.Encode());

        // In turn: an unterminated integer, a leading zero, a string shorter than its stated
        // length, an unterminated list, data after one complete value, and an unknown type byte.
        foreach (string broken in new[] { "i12", "i012e", "5:abc", "l1:a", "i1ei2e", "x" })
            Assert.Throws<BencodeException>(() => BValue.Parse(Encoding.ASCII.GetBytes(broken)));
    }
}
