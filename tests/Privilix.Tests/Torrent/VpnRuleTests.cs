/*
 * Checks the RequireVpn rule. The engine needs a tunnel source and waits with no HTTP client, port
 * or bound address while the tunnel is down. It binds to the tunnel's address when the tunnel
 * comes up and drops back when it goes.
 */
using System.Net;
using Privilix.Torrent;

namespace Privilix.Tests.Torrent;

public sealed class VpnRuleTests
{
    private sealed class Tunnel : ITunnelSource
    {
        /// <summary>
        /// Volatile because the test writes it while the engine reads it on each poll.
        /// </summary>
        public volatile TunnelInfo? Info;
        public TunnelInfo? Current() => Info;
    }

    [Fact]
    public async Task With_the_vpn_rule_the_engine_opens_only_while_the_tunnel_is_up_and_binds_to_it()
    {
        Assert.Throws<ArgumentException>(() => new TorrentEngine(new EngineOptions { RequireVpn = true }));
        var tunnel = new Tunnel();
        // Polling every 50 ms keeps the wait for each change short.
        await using var engine = new TorrentEngine(new EngineOptions
        {
            ListenPort = 0, EnableDht = false, RequireVpn = true, Tunnel = tunnel, TunnelPollInterval = TimeSpan.FromMilliseconds(50),
        });

        await engine.StartAsync();
        Assert.Equal((EngineState.WaitingForVpn, null, null), (engine.State, engine.Http, engine.ListenPort));

        // The loopback address stands in for the tunnel's.
        tunnel.Info = new TunnelInfo(true, IPAddress.Loopback, []);
        await TorrentFixtures.WaitAsync(() => engine.State == EngineState.Running);
        Assert.Equal(IPAddress.Loopback, engine.BoundTo);
        Assert.NotNull(engine.ListenPort);

        tunnel.Info = null;
        await TorrentFixtures.WaitAsync(() => engine.State == EngineState.WaitingForVpn);
        Assert.Equal((null, null, null), (engine.Http, engine.ListenPort, engine.BoundTo));
    }
}
