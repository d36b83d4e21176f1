using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Privilix.Torrent;

/// <summary>
/// A connection to one peer: the handshake, then the messages that follow it.
/// </summary>
public sealed class PeerConnection : IDisposable
{
    private readonly Socket _socket;
    private Stream _stream;
    /// <summary>
    /// Sends can come from more than one caller; this keeps each frame's bytes together on the
    /// stream.
    /// </summary>
    private readonly SemaphoreSlim _sendLock = new(1, 1);
    /// <summary>
    /// Reused for every length prefix, so ReadAsync must not run twice at once on one connection.
    /// </summary>
    private readonly byte[] _header = new byte[4];

    private PeerConnection(Socket socket, IPEndPoint endPoint, bool incoming)
    {
        _socket = socket;
        // The stream does not own the socket, so replacing _stream with an MSE or prefixed stream
        // leaves the socket open, and Dispose closes the socket itself.
        _stream = new NetworkStream(socket, ownsSocket: false);
        EndPoint = endPoint;
        Incoming = incoming;
    }

    public byte[] RemoteId { get; private set; } = Array.Empty<byte>();
    public byte[] RemoteReserved { get; private set; } = new byte[8];

    /// <summary>True when the stream is MSE's RC4.</summary>
    public bool Encrypted { get; private set; }

    /// <summary>
    /// The extension ids the peer assigned itself, from its extended handshake. Without these no
    /// extension message can be addressed to the peer.
    /// </summary>
    public Dictionary<string, int> RemoteExtensions { get; } = new(StringComparer.Ordinal);

    public IPEndPoint EndPoint { get; }
    public bool Incoming { get; }

    public string ClientName => PeerId.ClientName(RemoteId);
    public bool SupportsExtensions => Reserved.Extensions(RemoteReserved);
    public bool SupportsFast => Reserved.Fast(RemoteReserved);
    public bool SupportsDht => Reserved.Dht(RemoteReserved);

    /// <summary>The size of the metadata, if the peer said; 0 while it had not.</summary>
    public int RemoteMetadataSize { get; set; }

    /// <summary>The peer's own listening port, from its extended handshake; 0 until it is known.</summary>
    public int RemoteListenPort { get; set; }

    public long BytesReceived { get; private set; }
    public long BytesSent { get; private set; }

    /// <summary>
    /// Connects to a peer and does the handshake.
    ///
    /// With encryption on, tries an encrypted connection first; if that fails at the socket
    /// level and encryption is only preferred, tries a plain one.
    /// </summary>
    public static Task<PeerConnection> ConnectAsync(
        IPEndPoint peer,
        byte[] infoHash,
        byte[] ourId,
        IPAddress? bindTo,
        TimeSpan timeout,
        CancellationToken ct) => ConnectAsync(peer, infoHash, ourId, bindTo, timeout, EncryptionMode.Preferred, ct);

    public static async Task<PeerConnection> ConnectAsync(
        IPEndPoint peer,
        byte[] infoHash,
        byte[] ourId,
        IPAddress? bindTo,
        TimeSpan timeout,
        EncryptionMode encryption,
        CancellationToken ct)
    {
        // Disabled skips MSE; Preferred lets the MSE exchange settle for plain, Required does not.
        if (encryption != EncryptionMode.Disabled)
        {
            try
            {
                return await ConnectOnceAsync(peer, infoHash, ourId, bindTo, timeout, encrypted: true, allowPlain: encryption != EncryptionMode.Required, ct)
                    .ConfigureAwait(false);
            }
            catch (SocketException) when (encryption != EncryptionMode.Required)
            {
                // The encrypted attempt never reached a peer at all, so a plain one may still
                // get through.
                return await ConnectOnceAsync(peer, infoHash, ourId, bindTo, timeout, encrypted: false, allowPlain: false, ct).ConfigureAwait(false);
            }
        }

        return await ConnectOnceAsync(peer, infoHash, ourId, bindTo, timeout, encrypted: false, allowPlain: false, ct).ConfigureAwait(false);
    }

    private static async Task<PeerConnection> ConnectOnceAsync(
        IPEndPoint peer,
        byte[] infoHash,
        byte[] ourId,
        IPAddress? bindTo,
        TimeSpan timeout,
        bool encrypted,
        bool allowPlain,
        CancellationToken ct)
    {
        var socket = new Socket(peer.AddressFamily, SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
        try
        {
            // Bind the source to the requested address, so a torrent bound to a VPN adapter
            // connects out through the VPN adapter. Port 0 lets the stack pick one.
            if (bindTo is not null)
            {
                socket.Bind(new IPEndPoint(bindTo, 0));
            }

            // One deadline covers the connect and the whole handshake, and still follows the
            // caller's token.
            using var timer = CancellationTokenSource.CreateLinkedTokenSource(ct);

            // A socket's own ConnectAsync has a timeout of its own, which is far too generous to
            // get over a few hundred dead peers with.
            timer.CancelAfter(timeout);

            await socket.ConnectAsync(peer, timer.Token).ConfigureAwait(false);

            var connection = new PeerConnection(socket, peer, incoming: false);

            if (encrypted)
            {
                // The handshake rides the same MSE exchange as the key, so it arrives with the
                // rest of the pads and is not a separate message.
                var stream = await Mse.ConnectAsync(
                    connection._stream, infoHash, Handshake(infoHash, ourId), allowPlain, timer.Token).ConfigureAwait(false);
                connection._stream = stream;
                // With allowPlain the exchange can end on a plain stream, so the flag comes from
                // the stream returned.
                connection.Encrypted = stream is Rc4Stream;
                // The 68-byte handshake went out inside the MSE exchange, not through
                // WriteHandshakeAsync, so it is counted here.
                connection.BytesSent += 68;

                // Only the reply is read; ours has already been sent.
                var reply = await connection.ReadHandshakeAsync(timer.Token).ConfigureAwait(false);
                if (!reply.AsSpan().SequenceEqual(infoHash))
                {
                    throw new PeerException("The peer answered for a different torrent.");
                }
            }
            else
            {
                await connection.HandshakeAsync(infoHash, ourId, infoHash, timer.Token).ConfigureAwait(false);
            }

            return connection;
        }
        catch
        {
            // Any failure, a timeout or a wrong hash included, closes the socket before the
            // exception goes on; only a finished connection keeps it.
            socket.Dispose();
            throw;
        }
    }

    /// <summary>
    /// Takes a connection a listener accepted and reads the peer's handshake off it, plain or
    /// encrypted.
    ///
    /// Does not answer. The listener needs to know which torrent is wanted before it can send the
    /// right hash back.
    /// </summary>
    public static Task<(PeerConnection Connection, byte[] InfoHash)> AcceptAsync(
        Socket accepted, TimeSpan timeout, CancellationToken ct) =>
        AcceptAsync(accepted, timeout, null, EncryptionMode.Preferred, ct);

    /// <summary>
    /// `knownInfoHashes` is a function the MSE acceptor calls between its two halves, because an
    /// encrypted opening carries no hash: this is what turns those bytes back into one of the
    /// torrents this client is serving.
    /// </summary>
    public static async Task<(PeerConnection Connection, byte[] InfoHash)> AcceptAsync(
        Socket accepted, TimeSpan timeout, Func<IReadOnlyList<byte[]>>? knownInfoHashes,
        EncryptionMode encryption, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(accepted);

        accepted.NoDelay = true;

        // An accepted socket is connected, so it has a remote end point.
        var endPoint = (IPEndPoint)accepted.RemoteEndPoint!;
        var connection = new PeerConnection(accepted, endPoint, incoming: true);
        using var timer = CancellationTokenSource.CreateLinkedTokenSource(ct);
        timer.CancelAfter(timeout);

        // A 68-byte plaintext handshake opens with <19> + "BitTorrent protocol"; an MSE opening never
        // does, which makes these twenty bytes enough to route the second step without asking twice.
        var first = new byte[20];
        await connection._stream.ReadExactlyAsync(first, timer.Token).ConfigureAwait(false);

        if (Mse.LooksLikePlaintext(first))
        {
            if (encryption == EncryptionMode.Required)
            {
                throw new PeerException("A plaintext peer; encryption is required.");
            }

            // The bytes already read go back in front, so ReadHandshakeAsync sees the whole
            // handshake.
            var pushed = new PrefixedStream(connection._stream);
            pushed.PushFront(first);
            connection._stream = pushed;
        }
        else
        {
            // Without a hash list an encrypted opening cannot be matched to any torrent, so it is
            // refused as if encryption were off.
            if (encryption == EncryptionMode.Disabled || knownInfoHashes is null)
            {
                throw new PeerException("An encrypted peer; encryption is off.");
            }

            // The hash list is taken once, here, so a torrent added during the exchange is not
            // seen.
            var (stream, _) = await Mse.AcceptAsync(
                connection._stream, first, knownInfoHashes(), allowPlain: encryption != EncryptionMode.Required, timer.Token).ConfigureAwait(false);
            connection._stream = stream;
            connection.Encrypted = stream is Rc4Stream;
        }

        // The hash comes back unchecked; the caller matches it and only then calls
        // SendHandshakeAsync.
        var incomingHash = await connection.ReadHandshakeAsync(timer.Token).ConfigureAwait(false);
        return (connection, incomingHash);
    }

    /// <summary>
    /// Answers an incoming connection. Call it once the hash has been checked against what is
    /// wanted, which is the whole point of reading it first.
    /// </summary>
    public Task SendHandshakeAsync(byte[] infoHash, byte[] ourId, CancellationToken ct) =>
        WriteHandshakeAsync(infoHash, ourId, ct);

    /// <summary>
    /// Ours goes first, and the peer's reply must name expectInfoHash or the connection fails.
    /// </summary>
    private async Task HandshakeAsync(byte[] infoHash, byte[] ourId, byte[] expectInfoHash, CancellationToken ct)
    {
        await WriteHandshakeAsync(infoHash, ourId, ct).ConfigureAwait(false);

        var hs = await ReadHandshakeAsync(ct).ConfigureAwait(false);
        if (!hs.AsSpan().SequenceEqual(expectInfoHash))
        {
            throw new PeerException("The peer answered for a different torrent.");
        }
    }

    /// <summary>
    /// 68 bytes: the handshake BEP 3 asks for, written as one unit.
    /// </summary>
    private async Task WriteHandshakeAsync(byte[] infoHash, byte[] ourId, CancellationToken ct)
    {
        await _stream.WriteAsync(Handshake(infoHash, ourId), ct).ConfigureAwait(false);
        BytesSent += 68;
    }

    private static byte[] Handshake(byte[] infoHash, byte[] ourId)
    {
        // One length byte, 19 protocol bytes, 8 reserved, 20 hash, 20 id: 68 in all.
        var hs = new byte[68];
        hs[0] = 19;
        Encoding.ASCII.GetBytes("BitTorrent protocol").CopyTo(hs, 1);

        // Reserved: the extension protocol, the fast extension, and the DHT.
        Reserved.Ours().CopyTo(hs, 20);
        // Only the first 20 bytes of infoHash are used; a shorter one throws.
        infoHash.AsSpan(0, 20).CopyTo(hs.AsSpan(28));
        // ourId is copied whole, so it must be 20 bytes: a longer one throws, a shorter one leaves
        // zeros at the end.
        ourId.CopyTo(hs, 48);
        return hs;
    }

    private async Task<byte[]> ReadHandshakeAsync(CancellationToken ct)
    {
        var hs = new byte[68];
        await _stream.ReadExactlyAsync(hs, ct).ConfigureAwait(false);
        BytesReceived += 68;

        // Checked before anything is stored, so a rejected handshake leaves RemoteId and
        // RemoteReserved as they were.
        if (hs[0] != 19 || Encoding.ASCII.GetString(hs, 1, 19) != "BitTorrent protocol")
        {
            throw new PeerException("Not a BitTorrent peer.");
        }

        RemoteReserved = hs[20..28];
        RemoteId = hs[48..68];
        // The hash is only the peer's claim; callers compare it.
        return hs[28..48];
    }

    /// <summary>
    /// The next message, or null for a keep-alive.
    /// </summary>
    public async Task<(PeerMessage? Id, byte[] Payload)> ReadAsync(CancellationToken ct)
    {
        await _stream.ReadExactlyAsync(_header, ct).ConfigureAwait(false);
        // Big-endian, counting the type byte and payload but not these four bytes.
        var length = BinaryPrimitives.ReadInt32BigEndian(_header);
        BytesReceived += 4;

        if (length == 0)
        {
            return (null, Array.Empty<byte>());
        }

        // Blocks are 16 KiB; a message beyond 80 KiB plus a header is a confused or hostile
        // peer and not worth buffering.
        if (length < 0 || length > 81920 + 13)
        {
            throw new PeerException($"A message of {length} bytes is not valid.");
        }

        var body = new byte[length];
        await _stream.ReadExactlyAsync(body, ct).ConfigureAwait(false);
        BytesReceived += length;

        // The first byte is the type, cast without a check, so an unknown type comes back as an
        // undefined PeerMessage value; the payload excludes it.
        return ((PeerMessage)body[0], body[1..]);
    }

    /// <summary>
    /// Four zero bytes are a length of 0, which ReadAsync returns as a null id.
    /// </summary>
    public Task SendKeepAliveAsync(CancellationToken ct) => SendRawAsync(new byte[4], ct);

    public Task SendAsync(PeerMessage id, CancellationToken ct) => SendAsync(id, ReadOnlyMemory<byte>.Empty, ct);

    public async Task SendAsync(PeerMessage id, ReadOnlyMemory<byte> payload, CancellationToken ct)
    {
        var frame = new byte[5 + payload.Length];
        // The prefix counts the type byte: an empty payload gives 1 and a five-byte frame.
        BinaryPrimitives.WriteInt32BigEndian(frame, payload.Length + 1);
        frame[4] = (byte)id;
        payload.Span.CopyTo(frame.AsSpan(5));
        await SendRawAsync(frame, ct).ConfigureAwait(false);
    }

    public Task SendHaveAsync(int piece, CancellationToken ct)
    {
        var payload = new byte[4];
        BinaryPrimitives.WriteInt32BigEndian(payload, piece);
        return SendAsync(PeerMessage.Have, payload, ct);
    }

    public Task SendBitfieldAsync(Bitfield have, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(have);
        return SendAsync(PeerMessage.Bitfield, have.Bytes.ToArray(), ct);
    }

    public Task SendRequestAsync(BlockRequest r, CancellationToken ct) => SendAsync(PeerMessage.Request, Encode(r), ct);
    public Task SendCancelAsync(BlockRequest r, CancellationToken ct) => SendAsync(PeerMessage.Cancel, Encode(r), ct);
    public Task SendRejectAsync(BlockRequest r, CancellationToken ct) => SendAsync(PeerMessage.Reject, Encode(r), ct);

    public async Task SendPieceAsync(int piece, int offset, ReadOnlyMemory<byte> data, CancellationToken ct)
    {
        // Length prefix, type, piece and offset, then the block.
        var payload = new byte[13 + data.Length];
        // The prefix counts type, piece and offset, 9 bytes, plus the block: a 16384-byte block
        // gives 16393 and a 16397-byte frame. Building it here copies the block once, not again in
        // SendAsync.
        BinaryPrimitives.WriteInt32BigEndian(payload, data.Length + 9);
        payload[4] = (byte)PeerMessage.Piece;
        BinaryPrimitives.WriteInt32BigEndian(payload.AsSpan(5), piece);
        BinaryPrimitives.WriteInt32BigEndian(payload.AsSpan(9), offset);
        data.Span.CopyTo(payload.AsSpan(13));
        await SendRawAsync(payload, ct).ConfigureAwait(false);
    }

    public Task SendPortAsync(int port, CancellationToken ct)
    {
        var payload = new byte[2];
        // The cast keeps the low 16 bits, so a port above 65535 wraps.
        BinaryPrimitives.WriteUInt16BigEndian(payload, (ushort)port);
        return SendAsync(PeerMessage.Port, payload, ct);
    }

    /// <summary>
    /// One extension message, of the kind the extension protocol names, whatever it says.
    /// </summary>
    public Task SendExtendedAsync(int extensionId, BDict dictionary, ReadOnlyMemory<byte> trailing, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(dictionary);

        var envelope = dictionary.Encode();
        var payload = new byte[1 + envelope.Length + trailing.Length];
        // The id is the one the peer assigned, from RemoteExtensions; the cast keeps the low byte,
        // so ids above 255 wrap.
        payload[0] = (byte)extensionId;
        envelope.CopyTo(payload, 1);
        trailing.Span.CopyTo(payload.AsSpan(1 + envelope.Length));
        return SendAsync(PeerMessage.Extended, payload, ct);
    }

    private async Task SendRawAsync(byte[] frame, CancellationToken ct)
    {
        // A cancelled wait throws before the try, so Release never runs without a matching wait.
        await _sendLock.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            await _stream.WriteAsync(frame, ct).ConfigureAwait(false);
            // Counted only once the write completes; a failed write adds nothing.
            BytesSent += frame.Length;
        }
        finally
        {
            _sendLock.Release();
        }
    }

    public static BlockRequest DecodeRequest(ReadOnlySpan<byte> payload)
    {
        // Bytes past the first twelve are ignored, and the three values come back as the peer sent
        // them.
        if (payload.Length < 12)
        {
            throw new PeerException("A request message is too short.");
        }

        return new BlockRequest(
            BinaryPrimitives.ReadInt32BigEndian(payload),
            BinaryPrimitives.ReadInt32BigEndian(payload[4..]),
            BinaryPrimitives.ReadInt32BigEndian(payload[8..]));
    }

    private static byte[] Encode(BlockRequest r)
    {
        var bytes = new byte[12];
        BinaryPrimitives.WriteInt32BigEndian(bytes, r.Piece);
        BinaryPrimitives.WriteInt32BigEndian(bytes.AsSpan(4), r.Offset);
        BinaryPrimitives.WriteInt32BigEndian(bytes.AsSpan(8), r.Length);
        return bytes;
    }

    public void Dispose()
    {
        // The stream goes first; since it does not own the socket, the socket is shut down and
        // disposed after.
        _stream.Dispose();
        try
        {
            // Throws when the peer has already reset or the socket never finished connecting.
            _socket.Shutdown(SocketShutdown.Both);
        }
        catch (SocketException)
        {
            // Already gone.
        }

        _socket.Dispose();
        _sendLock.Dispose();
    }
}

public sealed class PeerException : IOException
{
    public PeerException(string message) : base(message)
    {
    }
}
