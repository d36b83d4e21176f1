/*
 * Exercises UpdateManager against a local PlatformServer that serves the package placed in a
 * per-test temp folder. Each test builds a manager through Updates and runs CheckAsync. Where a
 * download starts, SettledAsync polls the state until it leaves the in-flight phases. The tests
 * cover a full download, resuming a partial file, refusing a manifest signed by a key the manager
 * does not trust, and refusing an edited manifest. They also check a package against the
 * manifest's size and hash.
 */
using System.Net.Http.Json;
using System.Security.Cryptography;
using Privilix.Licensing;
using Privilix.Licensing.Api;
using Privilix.Stubs;

namespace Privilix.Tests.Licensing;

public sealed class UpdateTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own root, and Dispose
    /// deletes it.
    /// </summary>
    private readonly string _root = Directory.CreateTempSubdirectory("privilix-updates-").FullName;
    /// <summary>
    /// 300,000 random bytes, so 100,000 of them can be written ahead as a partial download.
    /// </summary>
    private readonly byte[] _package = RandomNumberGenerator.GetBytes(300_000);

    public UpdateTests()
    {
        Directory.CreateDirectory(Path.Combine(_root, "served"));
        File.WriteAllBytes(Path.Combine(_root, "served", "2.1.0.msi"), _package);
    }

    public void Dispose() => Directory.Delete(_root, recursive: true);

    /// <summary>
    /// Every manager reports channel "stable" and device "DEVICE" and downloads into one folder
    /// under the root.
    /// </summary>
    private UpdateManager Updates(PlatformServer server, string version, params TrustedKey[] keys) =>
        new(new UpdateOptions
        {
            BaseUrl = server.BaseUrl,
            TrustedKeys = keys,
            CurrentVersion = Version.Parse(version),
            DownloadFolder = Path.Combine(_root, "downloads"),
        }, () => "stable", () => "DEVICE");

    private static async Task<UpdateState> SettledAsync(UpdateManager updates, UpdateState state)
    {
        // At most 200 polls of 25 ms, about five seconds; the last state comes back even if still
        // in flight, so the caller's phase assertion fails instead of hanging.
        for (var i = 0; i < 200 && state.Phase is UpdatePhase.Available or UpdatePhase.Downloading or UpdatePhase.Verifying; i++)
        {
            await Task.Delay(25);
            state = updates.State;
        }
        return state;
    }

    [Fact]
    public async Task CheckDownloadsAndVerifiesTheNewerPackage()
    {
        await using var server = new PlatformServer(Path.Combine(_root, "served"));
        using var updates = Updates(server, "2.0.5", server.ManifestKey);
        var ready = await SettledAsync(updates, await updates.CheckAsync(true));
        Assert.Equal(UpdatePhase.Ready, ready.Phase);
        Assert.Equal("2.1.0", ready.Manifest!.Version);
        Assert.Equal(_package, File.ReadAllBytes(ready.PackagePath!));
        Assert.NotNull(updates.LastCheckedAt);

        using var current = Updates(server, "2.1.0", server.ManifestKey);
        var upToDate = await current.CheckAsync(true);
        Assert.Equal(UpdatePhase.UpToDate, upToDate.Phase);
        Assert.Null(upToDate.Manifest);
    }

    [Fact]
    public async Task PartialDownloadIsResumed()
    {
        await using var server = new PlatformServer(Path.Combine(_root, "served"));
        using var updates = Updates(server, "2.0.0", server.ManifestKey);
        var sha = Convert.ToHexString(SHA256.HashData(_package)).ToLowerInvariant();
        Directory.CreateDirectory(Path.Combine(_root, "downloads"));
        // The partial file is named from the version and the first 8 characters of the lowercase
        // package SHA-256, and holds the first 100,000 of 300,000 bytes; the settled state must
        // still hold the whole package.
        File.WriteAllBytes(Path.Combine(_root, "downloads", $"Privilix-2.1.0-{sha[..8]}.msi.part"), _package[..100_000]);
        var ready = await SettledAsync(updates, await updates.CheckAsync(true));
        Assert.Equal(UpdatePhase.Ready, ready.Phase);
        Assert.Equal(_package, File.ReadAllBytes(ready.PackagePath!));
    }

    [Fact]
    public async Task ManifestFromAnUntrustedKeyIsRefused()
    {
        await using var server = new PlatformServer(Path.Combine(_root, "served"));
        await using var other = new PlatformServer();
        using var updates = Updates(server, "2.0.0", other.ManifestKey);
        var state = await updates.CheckAsync(true);
        Assert.Equal(UpdatePhase.Failed, state.Phase);
        Assert.Null(state.Manifest);
        // The downloads folder not existing shows that nothing was fetched once the manifest was
        // refused.
        Assert.False(Directory.Exists(Path.Combine(_root, "downloads")));
    }

    [Fact]
    public async Task TamperedManifestAndManifestAsLicenceAreRefused()
    {
        await using var server = new PlatformServer(Path.Combine(_root, "served"));
        using var http = new HttpClient();
        var response = await http.GetFromJsonAsync<UpdateCheckResponse>(server.BaseUrl + "v1/update/check?version=1.0.0");
        // The manifest is a compact JWS: header, payload and signature joined by dots.
        var parts = response!.Manifest!.Split('.');
        // Only the payload is edited, 2.1.0 becoming 9.9.9, and the original signature is kept, so
        // verification must throw.
        var forged = JwsCodec.Base64Url(System.Text.Encoding.UTF8.GetBytes(
            System.Text.Encoding.UTF8.GetString(JwsCodec.FromBase64Url(parts[1])).Replace("2.1.0", "9.9.9")));
        Assert.Throws<TokenException>(() => JwsCodec.Verify<UpdateManifest>(parts[0] + "." + forged + "." + parts[2], [server.ManifestKey]));

        // The licence manager never trusts the update key, so a genuine manifest is no licence.
        using var license = new LicenseManager(new LicenseOptions(), new MemoryStore(), new FixedFingerprint());
        Assert.Throws<TokenException>(() => license.ImportOfflineToken(response.Manifest));
    }

    [Fact]
    public async Task CorruptPackageIsRefused()
    {
        await using var server = new PlatformServer();
        using var updates = Updates(server, "2.0.0");
        var path = Path.Combine(_root, "package.msi");
        // Convert.ToHexString gives uppercase hex while the partial-download name uses lowercase,
        // so the final null result shows the hash comparison accepts either case.
        var manifest = new UpdateManifest { Version = "2.1.0", SizeBytes = _package.Length, Sha256 = Convert.ToHexString(SHA256.HashData(_package)) };
        var corrupt = (byte[])_package.Clone();
        // Flipping every bit of one byte keeps the size at 300,000, so only the hash check can
        // catch it.
        corrupt[1234] ^= 0xFF;
        File.WriteAllBytes(path, corrupt);
        Assert.Contains("SHA-256", await updates.VerifyPackageAsync(path, manifest, default));
        // A 1,000-byte file fails on size, with a message containing "should be".
        File.WriteAllBytes(path, _package[..1000]);
        Assert.Contains("should be", await updates.VerifyPackageAsync(path, manifest, default));
        File.WriteAllBytes(path, _package);
        Assert.Null(await updates.VerifyPackageAsync(path, manifest, default));
    }

    private sealed class FixedFingerprint : IFingerprintProvider
    {
        public DeviceFingerprint Collect() => new();
    }
}
