using Privilix.Torrent;

namespace Privilix.Tests.Torrent;

public sealed class ResumeAndPickerTests
{
    [Fact]
    public async Task Resume_data_restores_a_half_done_download_and_is_dropped_when_the_files_moved()
    {
        await using var t = new TorrentFixtures();
        string share = t.Share();
        Metainfo meta = await TorrentFixtures.CreateAsync(share, TorrentVersion.V1);
        // Half done: the first two files are there, the last is still empty.
        string folder = Path.Combine(t.Root, "dl");
        Directory.CreateDirectory(Path.Combine(folder, "share", "sub"));
        foreach (string name in new[] { "a.bin", "c.txt" })
            File.Copy(Path.Combine(share, name), Path.Combine(folder, "share", name));
        File.WriteAllBytes(Path.Combine(folder, "share", "sub", "b.bin"), []);
        TorrentEngine engine = await t.EngineAsync();

        TorrentSession first = await engine.AddAsync(meta, folder);
        int have = first.Picker.Have.Count;
        Assert.InRange(have, 1, meta.PieceCount - 1);
        first.Picker.Mode = PickMode.Sequential;
        await engine.RemoveAsync(meta);   // stops the session, which saves its resume data

        TorrentSession second = await engine.AddAsync(meta, folder);
        Assert.Equal((have, PickMode.Sequential, TorrentState.Downloading), (second.Picker.Have.Count, second.Picker.Mode, second.State));
        await engine.RemoveAsync(meta);

        // Resume data that no longer matches the files is not trusted: the files are checked instead.
        File.Delete(Path.Combine(folder, "share", "a.bin"));
        TorrentSession third = await engine.AddAsync(meta, folder);
        Assert.Equal((0, PickMode.RarestFirst), (third.Picker.Have.Count, third.Picker.Mode));
    }

    [Theory]
    [InlineData(PickMode.RarestFirst, 5)]
    [InlineData(PickMode.Sequential, 0)]
    public async Task The_picker_takes_the_rarest_piece_or_the_first(PickMode mode, int expected)
    {
        await using var t = new TorrentFixtures();
        string folder = Path.Combine(t.Root, "eight");
        Directory.CreateDirectory(folder);
        File.WriteAllBytes(Path.Combine(folder, "data.bin"), new byte[8 * 16_384]);
        Metainfo meta = await TorrentFixtures.CreateAsync(folder, TorrentVersion.V1);
        var all = new Bitfield(meta.PieceCount);
        all.SetAll();
        var picker = new PiecePicker(meta, new Bitfield(meta.PieceCount)) { Mode = mode };
        // Every piece is on three peers, but piece 5 is on two.
        picker.PeerHas(all);
        picker.PeerHas(all);
        for (int piece = 0; piece < meta.PieceCount; piece++)
            if (piece != 5)
                picker.PeerHas(piece);

        Assert.Equal(expected, picker.Pick(all, new object(), 1).Single().Piece);
        // A piece we already have, or one the peer lacks, is never picked.
        picker.PieceDone(expected);
        var theirs = all.Clone();
        theirs[expected == 0 ? 1 : 4] = false;
        Assert.DoesNotContain(picker.Pick(theirs, new object(), 200), b => b.Piece == expected || !theirs[b.Piece]);
    }
}
