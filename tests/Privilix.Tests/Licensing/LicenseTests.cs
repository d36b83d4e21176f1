/*
 * Tests LicenseManager against an in-memory store and a fixed device fingerprint, with no server,
 * a PlatformServer on the loopback, or a closed port. It covers the local trial and its end, the
 * feature-to-edition table, a refused trial, activation and heartbeat, an unreachable server,
 * unverified tokens and the VPN leak check. Each test asserts the resulting standing, feature
 * gates or stored token.
 */
using Privilix.Licensing;
using Privilix.Licensing.Api;
using Privilix.Stubs;

namespace Privilix.Tests.Licensing;

public sealed class LicenseTests
{
    private sealed class Fingerprint : IFingerprintProvider
    {
        /// <summary>
        /// Every fingerprint part is the hash of "test-" plus its name, so the device looks the
        /// same on every run.
        /// </summary>
        public DeviceFingerprint Collect() => new() { Parts = DeviceFingerprint.PartNames.ToDictionary(n => n, n => DeviceFingerprint.Hash("test-" + n)) };
    }

    /// <summary>
    /// A null BaseUrl leaves the manager without a server, which the local-trial test relies on.
    /// </summary>
    private static LicenseManager Manager(ISecureStore store, string? baseUrl = null) =>
        new(new LicenseOptions { BaseUrl = baseUrl, AppVersion = "1.0.0" }, store, new Fingerprint());

    [Fact]
    public async Task LocalTrialWithoutServerGivesProThenFree()
    {
        using var fresh = Manager(new MemoryStore());
        await fresh.InitializeAsync();
        Assert.Equal(LicenseStanding.Trial, fresh.State.Standing);
        // A fresh store gives a 14-day local trial with Clone and Usb enabled.
        Assert.Equal(14, fresh.State.DaysLeft);
        Assert.True(fresh.IsEnabled(Features.Clone) && fresh.IsEnabled(Features.Usb));

        var store = new MemoryStore();
        // Backdating the trial start by 15 days puts it past the 14 days, so the manager falls
        // back to Free: Inventory stays, Clone goes.
        store.Save(store.Load()! with { LocalTrialStarted = DateTimeOffset.UtcNow.AddDays(-15) });
        using var ended = Manager(store);
        await ended.InitializeAsync();
        Assert.Equal(LicenseStanding.Free, ended.State.Standing);
        Assert.True(ended.IsEnabled(Features.Inventory));
        Assert.False(ended.IsEnabled(Features.Clone));
    }

    [Fact]
    public void FeatureGateFollowsEditions()
    {
        Assert.DoesNotContain(Features.Delete, Features.ForEdition(Edition.Free));
        Assert.Contains(Features.Delete, Features.ForEdition(Edition.Pro));
        // Advanced grants exactly Pro's feature set, and Scheduler lies outside it.
        Assert.Equal(Features.ForEdition(Edition.Pro), Features.ForEdition(Edition.Advanced));
        Assert.DoesNotContain(Features.Scheduler, Features.ForEdition(Edition.Pro));
        Assert.Equal(Edition.Pro, Features.RequiredEdition(Features.Archive));
        Assert.Equal(Edition.Site, Features.RequiredEdition(Features.RemoteHosts));
        Assert.Equal(Edition.Free, Features.RequiredEdition(Features.Power));
    }

    [Fact]
    public async Task RefusingServerLeavesFreeEdition()
    {
        await using var server = new PlatformServer();
        using var license = Manager(new MemoryStore(), server.BaseUrl);
        await license.InitializeAsync();
        // The server refuses the trial, so a fresh store ends up Free with a detail that mentions
        // the trial, and all three paid features stay off.
        Assert.Equal(LicenseStanding.Free, license.State.Standing);
        Assert.False(license.IsEnabled(Features.Clone) || license.IsEnabled(Features.Delete) || license.IsEnabled(Features.Restore));
        Assert.Contains("trial", license.State.Detail, StringComparison.OrdinalIgnoreCase);

        var activation = await license.ActivateAsync("ABCD-EFGH");
        // An unknown key comes back InvalidKey and leaves the standing unchanged.
        Assert.Equal(LicenseStatus.InvalidKey, activation.Status);
        Assert.Equal(LicenseStanding.Free, license.State.Standing);
    }

    [Fact]
    public async Task HeartbeatRefusalDropsTheToken()
    {
        await using var server = new PlatformServer();
        var store = new MemoryStore();
        // A token is stored along with a heartbeat time of now. When the server rejects the token
        // as InvalidToken, it must be removed from the store and Clone turned off.
        store.Save(store.Load()! with { Token = "a.b.c", LastHeartbeat = DateTimeOffset.UtcNow });
        using var license = Manager(store, server.BaseUrl);
        var answer = await license.HeartbeatAsync();
        Assert.Equal(LicenseStatus.InvalidToken, answer.Status);
        Assert.Null(store.Load()!.Token);
        Assert.False(license.IsEnabled(Features.Clone));
    }

    [Fact]
    public async Task ServerCannotBeReachedStartsLocalTrial()
    {
        // A port that was free a moment ago: the connection is refused.
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        // Binding to port 0 lets the OS pick a free port; stopping the listener frees it again.
        listener.Start();
        var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        using var license = Manager(new MemoryStore(), $"http://127.0.0.1:{port}/");
        var answer = await license.StartTrialAsync();
        // The server is reported unreachable, yet the manager still starts a local trial.
        Assert.Equal(LicenseStatus.ServerUnreachable, answer.Status);
        Assert.Equal(LicenseStanding.Trial, license.State.Standing);
    }

    [Fact]
    public void TokensThatDoNotVerifyAreRefused()
    {
        var store = new MemoryStore();
        using var license = Manager(store);
        // Not signed by any trusted key, or not a token at all.
        var header = JwsCodec.Base64Url("{\"alg\":\"none\",\"typ\":\"JWT\"}"u8.ToArray());
        var body = JwsCodec.Base64Url("{\"edition\":3,\"features\":[\"clone\"]}"u8.ToArray());
        // Both an alg none token with an empty signature and plain text throw TokenException, and
        // nothing reaches the store.
        Assert.Throws<TokenException>(() => license.ImportOfflineToken(header + "." + body + "."));
        Assert.Throws<TokenException>(() => license.ImportOfflineToken("not a token"));
        Assert.Null(store.Load()!.Token);
    }

    [Fact]
    public async Task VpnLeakCheckReportsTheCallersAddress()
    {
        await using var server = new PlatformServer();
        using var license = Manager(new MemoryStore(), server.BaseUrl);
        using var http = new HttpClient();
        // The leak check uses the caller's HttpClient; the server sees the loopback address, which
        // does not count as coming through a VPN.
        var result = await license.VpnLeakAsync(http);
        Assert.True(result.Ok);
        Assert.Equal("127.0.0.1", result.RemoteAddress);
        Assert.False(result.ViaVpn);
    }
}
