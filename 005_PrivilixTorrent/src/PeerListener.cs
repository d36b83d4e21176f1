using System.Net;
using System.Net.Sockets;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Privilix.Torrent;

/// <summary>
/// Accepts incoming peer connections on one port and hands each to the session
/// that owns its info-hash. There is a single listener for an engine, because
/// there is a single place behind the port mapping.
/// </summary>
public sealed class PeerListener : IDisposable
{
    private readonly ILogger _log;
    private readonly Func<byte[], TorrentSession?> _resolve;
    private readonly Func<IReadOnlyList<byte[]>>? _knownHashes;
    private readonly Socket _socket;
    private CancellationTokenSource? _cts;

    public PeerListener(int port, IPAddress? bindTo, Func<byte[], TorrentSession?> resolve,
        ILogger? log = null, Func<IReadOnlyList<byte[]>>? knownHashes = null,
        EncryptionMode encryption = EncryptionMode.Preferred, IpFilter? filter = null)
    {
        Filter = filter;
        _resolve = resolve;
        _knownHashes = knownHashes;
        Encryption = encryption;
        _log = log ?? NullLogger.Instance;
        // By default one dual-mode IPv6 socket takes both IPv4 and IPv6; an explicit address binds
        // only its own family.
        var address = bindTo ?? IPAddress.IPv6Any;
        _socket = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
        if (address.AddressFamily == AddressFamily.InterNetworkV6 && bindTo is null)
            _socket.DualMode = true;
        _socket.Bind(new IPEndPoint(address, port));
        _socket.Listen(backlog: 64);
        // Read back after binding, so asking for port 0 yields the port the system chose.
        Port = ((IPEndPoint)_socket.LocalEndPoint!).Port;
    }

    /// <summary>The port actually bound — useful when 0 was asked for.</summary>
    public int Port { get; }

    /// <summary>How incoming encryption is treated.</summary>
    public EncryptionMode Encryption { get; }

    /// <summary>Connections refused before the handshake, however they were encrypted.</summary>
    public IpFilter? Filter { get; }

    /// <summary>
    /// Incremented from concurrent handlers, hence Interlocked.
    /// </summary>
    private long _filtered;
    public long Filtered => Interlocked.Read(ref _filtered);

    public void Start(CancellationToken ct)
    {
        _cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        _ = AcceptLoopAsync(_cts.Token);
    }

    private async Task AcceptLoopAsync(CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            Socket accepted;
            // Disposing the listener surfaces here as ObjectDisposedException; any of these ends
            // accepting for good.
            try { accepted = await _socket.AcceptAsync(ct).ConfigureAwait(false); }
            catch (Exception ex) when (ex is SocketException or ObjectDisposedException or OperationCanceledException)
            { break; }

            // Not awaited, so one slow handshake does not hold up further accepts.
            _ = HandleAsync(accepted, ct);
        }
    }

    private async Task HandleAsync(Socket accepted, CancellationToken ct)
    {
        // A refused address ends the interest of this program in it — before a
        // single byte is answered, so it is harmless whatever protocol it speaks.
        if (Filter is not null && accepted.RemoteEndPoint is IPEndPoint remote && Filter.Contains(remote.Address))
        {
            Interlocked.Increment(ref _filtered);
            accepted.Dispose();
            return;
        }

        try
        {
            var (connection, infoHash) = await PeerConnection.AcceptAsync(
                accepted, TimeSpan.FromSeconds(10), _knownHashes, Encryption, ct).ConfigureAwait(false);

            var session = _resolve(infoHash);
            if (session is null)
            {
                // Not a torrent we are serving.
                connection.Dispose();
                return;
            }

            // Our handshake is sent only after the info-hash has been matched to a session we
            // serve.
            await connection.SendHandshakeAsync(session.Meta.InfoHash, session.PeerId, ct).ConfigureAwait(false);
            await session.AttachAsync(connection, ct).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is IOException or SocketException or OperationCanceledException or ObjectDisposedException)
        {
            // On these errors the accepted socket is disposed here.
            _log.LogDebug("Incoming peer dropped: {Message}", ex.Message);
            accepted.Dispose();
        }
    }

    public void Dispose()
    {
        _cts?.Cancel();
        _socket.Dispose();
        _cts?.Dispose();
    }
}
