/*
 * Gives each test its own temp Root with a reproducible shared folder, and builds torrents from it
 * with 16 KiB pieces. It starts engines that are disposed, along with Root, when the fixture is.
 * Tests poll for asynchronous outcomes with WaitAsync and compare folders with AssertSameFiles.
 */
using Privilix.Torrent;

namespace Privilix.Tests.Torrent;

/// <summary>Temp folders with a small shared folder, engines on loopback, and waiting with a limit.</summary>
internal sealed class TorrentFixtures : IAsyncDisposable
{
    private readonly List<TorrentEngine> _engines = [];

    public string Root { get; } = Directory.CreateTempSubdirectory("privilix-torrent-").FullName;

    /// <summary>A folder "share" under Root: three files over two folders, 143,000 bytes.</summary>
    public string Share()
    {
        string share = Path.Combine(Root, "share");
        Directory.CreateDirectory(Path.Combine(share, "sub"));
        // Seed 7 makes the bytes the same on every run; the three files total 100,000 + 3,000 +
        // 40,000 = 143,000 bytes.
        var random = new Random(7);
        foreach (var (name, size) in new[] { ("a.bin", 100_000), ("c.txt", 3_000), (Path.Combine("sub", "b.bin"), 40_000) })
        {
            byte[] data = new byte[size];
            random.NextBytes(data);
            File.WriteAllBytes(Path.Combine(share, name), data);
        }
        return share;
    }

    public static async Task<Metainfo> CreateAsync(string share, TorrentVersion version, params string[] trackers) =>
        Metainfo.Parse(await TorrentCreator.CreateAsync(share, new TorrentCreator.Options(version, 16_384, trackers)));

    /// <summary>An engine as the app builds it, with DHT and the VPN rule off and a free port.</summary>
    public async Task<TorrentEngine> EngineAsync(EncryptionMode encryption = EncryptionMode.Preferred)
    {
        // Port 0 asks for a free port, so several engines in one test do not collide.
        var engine = new TorrentEngine(new EngineOptions { ListenPort = 0, EnableDht = false, Encryption = encryption });
        // Recorded before StartAsync, so an engine whose start throws is still disposed.
        _engines.Add(engine);
        await engine.StartAsync();
        return engine;
    }

    public static async Task WaitAsync(Func<bool> done, int seconds = 25)
    {
        DateTime until = DateTime.UtcNow.AddSeconds(seconds);
        // Checks the condition before each 100 ms pause and throws TimeoutException once the
        // deadline has passed, 25 seconds by default.
        while (!done())
        {
            if (DateTime.UtcNow > until)
                throw new TimeoutException("Not done in time.");
            await Task.Delay(100);
        }
    }

    public static void AssertSameFiles(string expected, string actual)
    {
        // Sorted relative paths must match first, so a missing or extra file fails before any
        // content is compared.
        var names = Directory.EnumerateFiles(expected, "*", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(expected, f)).Order().ToList();
        Assert.Equal(names, Directory.EnumerateFiles(actual, "*", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(actual, f)).Order());
        foreach (string name in names)
            Assert.Equal(File.ReadAllBytes(Path.Combine(expected, name)), File.ReadAllBytes(Path.Combine(actual, name)));
    }

    public async ValueTask DisposeAsync()
    {
        // Engines are disposed before Root is deleted, since their downloads lie under Root.
        foreach (TorrentEngine engine in _engines)
            await engine.DisposeAsync();
        Directory.Delete(Root, recursive: true);
    }
}
