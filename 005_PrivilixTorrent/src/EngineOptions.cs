namespace Privilix.Torrent
{
    /// <summary>
    /// Everything the engine needs that the caller owns: which port, whether to insist on a tunnel, where to keep the
    /// session state. Immutable.
    /// </summary>
    public sealed record EngineOptions
    {
        /// <summary>The port to listen on.</summary>
        public int ListenPort { get; init; } = 6881;

        /// <summary>
        /// If <see langword="true"/>, refuse to run without a tunnel. Default is <see langword="false"/>.
        /// </summary>
        public bool RequireVpn { get; init; }

        /// <summary>Where the tunnel comes from.</summary>
        public ITunnelSource? Tunnel { get; init; }

        /// <summary>How often to re-read the tunnel.</summary>
        public TimeSpan TunnelPollInterval { get; init; } = TimeSpan.FromSeconds(1);

        /// <summary>On by default.</summary>
        public bool EnableDht { get; init; } = true;

        /// <summary>
        /// Don't talk to the DHT bootstrap routers. Off by default.
        /// </summary>
        public bool NoRouters { get; init; }

        /// <summary>Caller-owned folder for session state.</summary>
        public string? StateFolder { get; init; }

        /// <summary>Per-torrent peer cap.</summary>
        public int MaxPeersPerTorrent { get; init; } = 50;

        /// <summary>How many peers we will upload to at once.</summary>
        public int MaxUploadSlots { get; init; } = 4;

        /// <summary>
        /// How often to tell a peer what else we know (PEX).
        /// </summary>
        public TimeSpan PexInterval { get; init; } = TimeSpan.FromSeconds(60);

        /// <summary>Protocol-encryption (MSE/PE) mode for new peer connections. Defaults to <see cref="EncryptionMode.Preferred"/>.</summary>
        public EncryptionMode Encryption { get; init; } = EncryptionMode.Preferred;

        /// <summary>IP/CIDR deny ranges.</summary>
        public IpFilter IpFilter { get; init; }

        /// <summary>
        /// Off by default, since it has no initializer. Like every property here it is init-only,
        /// so it can be set only in an object initializer or a with-expression, never after
        /// construction. It also takes part in the record's value equality, so two option sets that
        /// differ only in this flag compare unequal.
        /// </summary>
        public bool Anonymous { get; init; }

        /// <summary>Global download throttle, bytes per second.</summary>
        public long DownloadLimit { get; init; }

        /// <summary>Global upload throttle, bytes per second.</summary>
        public long UploadLimit { get; init; }
    }
}
