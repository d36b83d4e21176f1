/*
 * Checks two Settings steps against LicenseManager instances over one in-memory store. The first
 * test stores a chosen channel and reopens a second manager on the same store to show it
 * persisted. It then wires an UpdateManager to read channel and device id from the licence
 * manager, and expects the served manifest to carry that channel. The second test deactivates a
 * seeded activation, then asks for a trial, and expects the seat released and no trial granted.
 */
using Privilix.Licensing;
using Privilix.Licensing.Api;
using Privilix.Stubs;

namespace Privilix.Tests.Licensing;

/// <summary>The Settings page's licence and channel steps, joined as PlatformService joins them.</summary>
public sealed class SettingsJobTests
{
    /// <summary>
    /// Hashes each part name with a fixed prefix, so every Collect returns the same fingerprint and
    /// a reopened manager sees the same device.
    /// </summary>
    private sealed class Fingerprint : IFingerprintProvider
    {
        public DeviceFingerprint Collect() => new() { Parts = DeviceFingerprint.PartNames.ToDictionary(n => n, n => DeviceFingerprint.Hash("settings-" + n)) };
    }

    [Fact]
    public async Task ChannelChosenInSettingsIsKeptAndGoesWithTheUpdateCheck()
    {
        var served = Directory.CreateTempSubdirectory("privilix-channel-");
        try
        {
            File.WriteAllBytes(Path.Combine(served.FullName, "3.0.0.msi"), [1, 2, 3]);
            await using var server = new PlatformServer(served.FullName);
            var store = new MemoryStore();
            using var license = new LicenseManager(new LicenseOptions { BaseUrl = server.BaseUrl }, store, new Fingerprint());
            license.SetChannel("beta");
            // A second manager over the same store reads "beta" back, so the channel lives in the
            // store and not just in the first instance.
            using (var reopened = new LicenseManager(new LicenseOptions { BaseUrl = server.BaseUrl }, store, new Fingerprint()))
                Assert.Equal("beta", reopened.Channel);

            // The providers are lambdas, so each check reads the licence manager's channel and
            // device id at the moment it runs.
            using var updates = new UpdateManager(
                new UpdateOptions { BaseUrl = server.BaseUrl, TrustedKeys = [server.ManifestKey], CurrentVersion = new Version(2, 0, 0),
                    DownloadFolder = Path.Combine(served.FullName, "downloads") },
                channelProvider: () => license.Channel, deviceIdProvider: () => license.State.DeviceId);
            var state = await updates.CheckAsync();
            Assert.Equal(UpdatePhase.Available, state.Phase);
            Assert.Equal("beta", state.Manifest!.Channel);
        }
        finally
        {
            served.Delete(recursive: true);
        }
    }

    [Fact]
    public async Task DeactivationReleasesTheSeatAndDoesNotReviveTheTrial()
    {
        var store = new MemoryStore();
        // Seeds an activated state, a three-part token and a fresh heartbeat, on top of whatever a
        // fresh store loads.
        store.Save(store.Load()! with { Token = "a.b.c", LastHeartbeat = DateTimeOffset.UtcNow });
        using var license = new LicenseManager(new LicenseOptions(), store, new Fingerprint());
        var answer = await license.DeactivateAsync();
        Assert.Equal(LicenseStatus.Ok, answer.Status);
        Assert.Null(store.Load()!.Token);

        await license.StartTrialAsync();
        Assert.Equal(LicenseStanding.Free, license.State.Standing);
        Assert.False(license.IsEnabled(Features.Clone));
    }
}
