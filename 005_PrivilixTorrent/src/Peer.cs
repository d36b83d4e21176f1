/*
 * Drives one peer connection. RunAsync first sends the extension handshake, our DHT port and our
 * piece summary. It then starts a writer loop and reads messages, dispatching each through
 * HandleAsync. The writer sends queued haves, serves queued block requests, and sends keep-alives
 * and PEX. The two loops share work through _havesToSend and _theirRequests, and _wake nudges the
 * writer when either gains an entry. Downloading goes through the session's picker:
 * FillPipelineAsync asks it for blocks, and Release and PeerGone hand back requests and
 * availability on choke, reject or close. A failure in either loop cancels the shared token, which
 * ends the other.
 */
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Extensions.Logging;

namespace Privilix.Torrent;

/// <summary>Runs one connection: the peer wire protocol in both directions.</summary>
internal sealed class Peer
{
    private readonly TorrentSession _session;
    private readonly PeerConnection _connection;
    private readonly ILogger _log;

    /// <summary>
    /// The peer's pieces. It is replaced whole by Bitfield or HaveAll, and the old set is first
    /// subtracted from the picker's availability so the counts stay balanced.
    /// </summary>
    private Bitfield _theirs;
    /// <summary>
    /// Both sides start choked and uninterested, as the wire protocol begins.
    /// </summary>
    private bool _amChoking = true;
    private bool _amInterested;
    private bool _peerChoking = true;
    private bool _peerInterested;
    /// <summary>
    /// Set by the read loop for every message, keep-alives included; the writer disconnects when it
    /// falls further behind than PeerTimeout.
    /// </summary>
    private DateTime _lastActivity = DateTime.UtcNow;
    /// <summary>
    /// Linked to RunAsync's token and null until RunAsync starts, hence the null checks in Close
    /// and WriterGuardAsync.
    /// </summary>
    private CancellationTokenSource? _cts;
    /// <summary>
    /// 0 while open; Close flips it to 1 with Interlocked.Exchange so its one-time work runs once.
    /// </summary>
    private int _closed;

    /// <summary>The extension message id we assign to <c>ut_pex</c>.</summary>
    internal const int PexId = 1;

    /// <summary>Have announcements the writer must send.</summary>
    private readonly ConcurrentQueue<int> _havesToSend = new();

    /// <summary>Requests the peer has sent that are waiting to be served.</summary>
    private readonly ConcurrentQueue<BlockRequest> _theirRequests = new();

    private readonly RateMeter _down = new();
    private readonly RateMeter _up = new();
    /// <summary>
    /// Filled from the peer's AllowedFast messages. It is consulted when picking while the peer
    /// chokes us and when deciding whether to serve a request while we choke the peer.
    /// </summary>
    private readonly HashSet<int> _allowedFast = [];
    /// <summary>
    /// Endpoints already advertised to this peer, so each PEX message carries only the difference.
    /// </summary>
    private readonly HashSet<IPEndPoint> _pexSent = [];
    private DateTime _lastPex = DateTime.UtcNow;
    /// <summary>
    /// Maximum count of 1, so several wakes before the writer waits collapse into one pending
    /// signal.
    /// </summary>
    private readonly SemaphoreSlim _wake = new(0, 1);

    public Peer(TorrentSession session, PeerConnection connection, ILogger log)
    {
        _session = session;
        _connection = connection;
        _log = log;
        // Sized to the torrent's piece count and all clear until the peer reports what it has.
        _theirs = new Bitfield(session.Meta.PieceCount);
    }

    public IPEndPoint EndPoint => _connection.EndPoint;

    /// <summary>
    /// The address to offer in PEX. The peer's connection port is an ephemeral
    /// outgoing one; the port it says it accepts on is the one worth sharing.
    /// </summary>
    public IPEndPoint ReachableEndPoint =>
        _connection.RemoteListenPort > 0
            ? new IPEndPoint(EndPoint.Address, _connection.RemoteListenPort)
            : EndPoint;

    public bool PeerInterested => _peerInterested;
    public bool AmChoking => _amChoking;
    public double DownloadRate => _down.BytesPerSecond;
    public double UploadRate => _up.BytesPerSecond;

    /// <summary>
    /// Set from outside this class; the Piece handler disconnects once it reaches 3.
    /// </summary>
    public int HashFailures { get; set; }

    /// <summary>
    /// The peer's completion is the fraction of set bits, e.g. 30 of 120 pieces gives 0.25. A
    /// zero-length bitfield gives 0 rather than dividing by zero.
    /// </summary>
    public PeerInfo Info() => new(
        EndPoint, _connection.ClientName, _theirs.Length == 0 ? 0 : (double)_theirs.Count / _theirs.Length,
        _down.BytesPerSecond, _up.BytesPerSecond,
        _amChoking, _amInterested, _peerChoking, _peerInterested, _down.Total, _up.Total, _connection.Encrypted);

    /// <summary>Queues a have for announcement. Cheap enough to do for every piece we ourselves finish.</summary>
    public void QueueHave(int piece) { _havesToSend.Enqueue(piece); Wake(); }

    /// <summary>
    /// Releases only when no signal is pending. The catch covers two callers both seeing a count of
    /// 0 and the second Release overflowing the maximum of 1.
    /// </summary>
    private void Wake()
    {
        if (_wake.CurrentCount == 0)
            try { _wake.Release(); } catch (SemaphoreFullException) { }
    }

    public void Close()
    {
        // Stops both loops, hands this peer's outstanding requests back to the picker and removes
        // its pieces from availability before the connection is disposed. StopAsync and
        // AttachAsync's finally may both close the same peer: the release is repeated, since the
        // read loop may pick again until it ends, the rest is done once.
        _cts?.Cancel();
        _session.Picker.Release(this);
        if (Interlocked.Exchange(ref _closed, 1) != 0)
            return;
        _session.Picker.PeerGone(_theirs);
        _connection.Dispose();
    }

    /// <summary>
    /// The piece summary is sent before the writer task starts, so any have queued earlier still
    /// goes out after the bitfield.
    /// </summary>
    public async Task RunAsync(CancellationToken ct)
    {
        // A linked source lets Close or a writer failure end this connection without cancelling
        // the caller's token.
        _cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        var token = _cts.Token;

        // The four options ride in one extension handshake.
        if (_connection.SupportsExtensions)
        {
            // ut_metadata is always offered; ut_pex is offered only for torrents not marked
            // private.
            var extensions = new BDict { ["ut_metadata"] = new BInteger(MetadataExchange.ExtensionId) };
            if (!_session.Meta.Private)
                extensions["ut_pex"] = new BInteger(PexId);

            var handshake = new BDict
            {
                ["m"] = extensions,
                ["metadata_size"] = new BInteger(_session.Meta.InfoBytes.Length),
            };
            // In anonymous mode the handshake carries no client version and no listen port, so the
            // peer learns neither.
            if (!_session.Options.Anonymous)
            {
                handshake["v"] = new BString("BelviRa Torrent 1.0");
                handshake["p"] = new BInteger(_session.Options.ListenPort);
            }
            await _connection.SendExtendedAsync(0, handshake, ReadOnlyMemory<byte>.Empty, token)
                .ConfigureAwait(false);
        }

        // The DHT port goes out only when the peer supports DHT, a DHT is configured and the
        // torrent is not private.
        if (_connection.SupportsDht && _session.Options.Dht is { } dht && !_session.Meta.Private)
            await _connection.SendPortAsync(dht.Port, token).ConfigureAwait(false);

        // Tell the peer what we have — compactly when we can.
        var have = _session.Picker.Have;
        // HaveAll and HaveNone need the fast extension. Without it, an empty piece set sends
        // nothing at all.
        if (_connection.SupportsFast && have.IsComplete) await _connection.SendAsync(PeerMessage.HaveAll, token).ConfigureAwait(false);
        else if (_connection.SupportsFast && have.Count == 0) await _connection.SendAsync(PeerMessage.HaveNone, token).ConfigureAwait(false);
        else if (have.Count > 0) await _connection.SendBitfieldAsync(have, token).ConfigureAwait(false);

        // The writer runs alongside this loop; it is awaited in the finally block so its errors
        // are observed.
        var writer = WriterGuardAsync(token);
        try
        {
            while (!token.IsCancellationRequested)
            {
                // With WaitAsync, a peer silent for PeerTimeout throws TimeoutException, which
                // ends the loop and RunAsync.
                var (id, payload) = await _connection.ReadAsync(token)
                    .WaitAsync(_session.Options.PeerTimeout, token).ConfigureAwait(false);
                _lastActivity = DateTime.UtcNow;
                if (id is null) continue;   // a keep-alive

                await HandleAsync(id.Value, payload, token).ConfigureAwait(false);
            }
        }
        finally
        {
            // Cancelling stops the writer. Its cancellation is swallowed here, while any other
            // error it raised propagates from RunAsync.
            _cts.Cancel();
            try { await writer.ConfigureAwait(false); } catch (OperationCanceledException) { }
        }
    }

    /// <summary>
    /// Protocol violations throw PeerException, which escapes RunAsync and ends the connection.
    /// </summary>
    private async Task HandleAsync(PeerMessage id, byte[] payload, CancellationToken ct)
    {
        switch (id)
        {
            case PeerMessage.Choke:
                _peerChoking = true;
                // A choking peer discards our pending requests, so the picker takes them back for
                // other peers.
                _session.Picker.Release(this);
                break;

            case PeerMessage.Unchoke:
                _peerChoking = false;
                await FillPipelineAsync(ct).ConfigureAwait(false);
                break;

            case PeerMessage.Interested:
                _peerInterested = true;
                await _session.OnPeerInterestedAsync(this, ct).ConfigureAwait(false);
                break;

            case PeerMessage.NotInterested:
                _peerInterested = false;
                break;

            case PeerMessage.Have:
            {
                // Out-of-range or repeated indexes are ignored, so PeerHas counts each piece at
                // most once for this peer.
                var piece = BinaryPrimitives.ReadInt32BigEndian(payload);
                if (piece < 0 || piece >= _theirs.Length || _theirs[piece]) break;
                _theirs[piece] = true;
                _session.Picker.PeerHas(piece);
                await UpdateInterestAsync(ct).ConfigureAwait(false);
                break;
            }

            case PeerMessage.Bitfield:
                // Removing the old set first keeps a repeated Bitfield message from counting its
                // pieces twice.
                _session.Picker.PeerGone(_theirs);
                _theirs = new Bitfield(_session.Meta.PieceCount, payload);
                _session.Picker.PeerHas(_theirs);
                await UpdateInterestAsync(ct).ConfigureAwait(false);
                break;

            case PeerMessage.HaveAll:
                _session.Picker.PeerGone(_theirs);
                _theirs = new Bitfield(_session.Meta.PieceCount);
                _theirs.SetAll();
                _session.Picker.PeerHas(_theirs);
                await UpdateInterestAsync(ct).ConfigureAwait(false);
                break;

            case PeerMessage.Request:
            {
                // The bounds checks work like this: with a piece of 65536 bytes, offset 49152 and
                // length 16384 pass (sum 65536), while offset 49153 fails. Any failing check
                // disconnects the peer.
                var block = PeerConnection.DecodeRequest(payload);
                // Requests while choked are ignored, unless the piece is one we allowed.
                if (_amChoking && !_allowedFast.Contains(block.Piece))
                {
                    // With the fast extension a refusal is explicit; without it the peer gets no
                    // answer.
                    if (_connection.SupportsFast)
                        await _connection.SendRejectAsync(block, ct).ConfigureAwait(false);
                    break;                                        // else silently drop
                }
                // A peer is not entitled to a block we do not have, or more than 128 KiB of it.
                if (block.Length <= 0 || block.Length > 131072 ||
                    block.Piece < 0 || block.Piece >= _session.Meta.PieceCount ||
                    block.Offset < 0 || (long)block.Offset + block.Length > _session.Meta.PieceSize(block.Piece) ||
                    !_session.Picker.Have[block.Piece])
                    throw new PeerException("A request for a block we do not have or that is not valid.");

                // The writer serves the block later; Wake ends its idle wait at once.
                _theirRequests.Enqueue(block);
                Wake();
                break;
            }

            case PeerMessage.Piece:
            {
                // Layout is a 4-byte piece index, a 4-byte offset, then the data; e.g. a
                // 16392-byte payload carries a 16384-byte block.
                if (payload.Length < 8) throw new PeerException("A piece message is too short.");
                var block = new BlockRequest(
                    BinaryPrimitives.ReadInt32BigEndian(payload),
                    BinaryPrimitives.ReadInt32BigEndian(payload.AsSpan(4)),
                    payload.Length - 8);
                // The rate meter counts bytes on arrival, before pacing delays them.
                _down.Add(block.Length);

                // Pace the bytes before doing anything with them. This is also the
                // pacing of our own requests: blocks arrive at the download rate.
                await _session.DownloadLimit.WaitAsync(block.Length, ct).ConfigureAwait(false);
                if (_session.Options.SharedDownloadLimit is { } shared)
                    await shared.WaitAsync(block.Length, ct).ConfigureAwait(false);

                // Whoever else was asked for this block has had it answered now.
                var others = _session.Picker.OthersRequesting(block, this).OfType<Peer>().ToList();

                // The data slice begins after the 8-byte header.
                _session.OnBlockReceived(this, block, payload[8..]);

                foreach (var other in others) await other.CancelAsync(block, ct).ConfigureAwait(false);

                // Checked after the block is delivered, so the block that pushes the count to 3 is
                // still handed to the session.
                if (HashFailures >= 3) throw new PeerException("Three bad pieces: disconnecting.");

                // Each received block frees a pipeline slot, which is refilled at once.
                await FillPipelineAsync(ct).ConfigureAwait(false);
                break;
            }

            case PeerMessage.Cancel:
            {
                var block = PeerConnection.DecodeRequest(payload);
                // A ConcurrentQueue cannot remove one item, so the queue is rebuilt from every
                // entry unequal to the cancelled block.
                var kept = _theirRequests.Where(q => q != block).ToList();
                _theirRequests.Clear();
                foreach (var q in kept) _theirRequests.Enqueue(q);
                break;
            }

            case PeerMessage.RejectRequest:
            {
                var block = PeerConnection.DecodeRequest(payload);
                // The peer will not send the rejected block, so this peer's requests return to the
                // picker through Release.
                _session.Picker.Release(this);
                _log.LogDebug("{Peer} rejected {Piece}/{Offset}", EndPoint, block.Piece, block.Offset);
                break;
            }

            case PeerMessage.AllowedFast:
                _allowedFast.Add(BinaryPrimitives.ReadInt32BigEndian(payload));
                break;

            case PeerMessage.Port:
                // The peer's DHT port.
                if (payload.Length >= 2 && _session.Options.Dht is { } dht && !_session.Meta.Private)
                {
                    // Port 0 is ignored; any other port is paired with the connection's address
                    // for the DHT.
                    var port = BinaryPrimitives.ReadUInt16BigEndian(payload);
                    if (port > 0) dht.AddNode(new IPEndPoint(EndPoint.Address, port));
                }
                break;

            case PeerMessage.Extended:
                await HandleExtendedAsync(payload, ct).ConfigureAwait(false);
                break;

            // Suggest and HaveNone change nothing here; _theirs already starts empty.
            case PeerMessage.Suggest:
            case PeerMessage.HaveNone:
                break;

            default:
                _log.LogDebug("{Peer} sent unknown message {Id}", EndPoint, (byte)id);
                break;
        }
    }

    /// <summary>
    /// Byte 0 is the extension id (0 for the handshake), followed by a bencoded dictionary. Short,
    /// malformed or non-dictionary bodies are dropped silently.
    /// </summary>
    private async Task HandleExtendedAsync(byte[] payload, CancellationToken ct)
    {
        if (payload.Length < 2) return;
        BDict body;
        int position = 1;
        try { if (BValue.Parse(payload, ref position) is BDict d) body = d; else return; }
        catch (BencodeException) { return; }

        switch (payload[0])
        {
            case 0:
                // Records the ids the peer chose for each extension name; messages sent to the
                // peer must use those ids, not ours.
                if (body.Dict("m") is { } map)
                    foreach (var (name, value) in map.Items)
                        if (value is BInteger id)
                            _connection.RemoteExtensions[Encoding.UTF8.GetString(name)] = (int)id.Value;
                _connection.RemoteMetadataSize = (int)(body.Number("metadata_size") ?? 0);
                {
                    var advertised = body.Number("p");
                    // Only ports 1 to 65535 are kept. Anything else becomes 0, so
                    // ReachableEndPoint falls back to the connection's port.
                    _connection.RemoteListenPort = advertised is > 0 and <= 65535 ? (int)advertised.Value : 0;
                }
                break;

            case MetadataExchange.ExtensionId:
            {
                // Only metadata requests are answered, and only when the peer has told us its own
                // ut_metadata id.
                if (body.Number("msg_type") != MetadataExchange.Request ||
                    !_connection.RemoteExtensions.TryGetValue("ut_metadata", out var theirId) || theirId <= 0)
                    break;

                // A missing piece number is passed as -1.
                var (reply, data) = MetadataExchange.Serve(_session.Meta.InfoBytes, (int)(body.Number("piece") ?? -1));
                await _connection.SendExtendedAsync(theirId, reply, data, ct).ConfigureAwait(false);
                break;
            }

            case PexId:
                if (!_session.Meta.Private)
                {
                    var added = 0;
                    // IPv4 entries are 6 bytes and IPv6 entries 18, both from compact lists; the
                    // two lists are read as one sequence.
                    foreach (var ep in Tracker.ParseCompact(body.Bytes("added") ?? [], 4)
                        .Concat(Tracker.ParseCompact(body.Bytes("added6") ?? [], 16)))
                    {
                        if (ep.Port <= 0) continue;
                        // Port-0 entries are skipped without counting. At most 50 endpoints are
                        // added, and the 51st ends the loop.
                        if (added++ >= 50) break;          // a malicious peer must not flood the set
                        _session.AddPeer(ep);
                    }
                }
                break;
        }
    }

    /// <summary>Exchanges peer lists with this one, keeping some for the next time. BEP 11.</summary>
    private async Task SendPexAsync(CancellationToken ct)
    {
        if (_session.Meta.Private ||
            !_connection.RemoteExtensions.TryGetValue("ut_pex", out var theirId) || theirId <= 0)
            return;

        // Each peer is offered at its reachable endpoint, and this peer itself is left out.
        var current = _session.Peers
            .Where(p => !ReferenceEquals(p, this))
            .Select(p => p.ReachableEndPoint)
            .ToHashSet();
        // Each side of the difference is capped at 50. Leftovers go in a later round, because
        // _pexSent records only what was sent.
        var added = current.Except(_pexSent).Take(50).ToList();
        var dropped = _pexSent.Except(current).Take(50).ToList();
        if (added.Count == 0 && dropped.Count == 0) return;

        // added.f holds one flag byte per IPv4 entry, in the same order as added; IPv6 entries get
        // no flags.
        var message = new BDict
        {
            ["added"] = new BString(Compact(added.Where(e => e.AddressFamily == AddressFamily.InterNetwork), 4)),
            ["added.f"] = new BString(added.Where(e => e.AddressFamily == AddressFamily.InterNetwork)
                .Select(_ => (byte)0x10).ToArray()),       // we accept connections
            ["added6"] = new BString(Compact(added.Where(e => e.AddressFamily == AddressFamily.InterNetworkV6), 16)),
            ["dropped"] = new BString(Compact(dropped.Where(e => e.AddressFamily == AddressFamily.InterNetwork), 4)),
            ["dropped6"] = new BString(Compact(dropped.Where(e => e.AddressFamily == AddressFamily.InterNetworkV6), 16)),
        };
        await _connection.SendExtendedAsync(theirId, message, ReadOnlyMemory<byte>.Empty, ct).ConfigureAwait(false);

        // Updated only after the send completes, so a failed send leaves these entries to be
        // offered again.
        foreach (var a in added) _pexSent.Add(a);
        foreach (var d in dropped) _pexSent.Remove(d);
    }

    /// <summary>
    /// Each entry is the address bytes followed by a 2-byte big-endian port; e.g. three IPv4
    /// endpoints give 18 bytes. Callers filter by family so each address is exactly addressLength
    /// bytes.
    /// </summary>
    private static byte[] Compact(IEnumerable<IPEndPoint> endPoints, int addressLength)
    {
        var list = endPoints.ToList();
        var result = new byte[list.Count * (addressLength + 2)];
        for (var i = 0; i < list.Count; i++)
        {
            list[i].Address.GetAddressBytes().CopyTo(result, i * (addressLength + 2));
            BinaryPrimitives.WriteUInt16BigEndian(result.AsSpan(i * (addressLength + 2) + addressLength),
                                                  (ushort)list[i].Port);
        }
        return result;
    }

    private async Task UpdateInterestAsync(CancellationToken ct)
    {
        // We want the peer if it has any piece we lack.
        var want = _session.Picker.Have.Missing(_theirs).Any();
        // Interested and NotInterested are sent only when our interest changes.
        if (want != _amInterested)
        {
            _amInterested = want;
            await _connection.SendAsync(want ? PeerMessage.Interested : PeerMessage.NotInterested, ct).ConfigureAwait(false);
        }
        // Being unchoked and interested means requests can go out now.
        if (want && !_peerChoking) await FillPipelineAsync(ct).ConfigureAwait(false);
    }

    /// <summary>Keeps <see cref="SessionOptions.PipelineDepth"/> requests outstanding.</summary>
    private async Task FillPipelineAsync(CancellationToken ct)
    {
        // While choked, picking continues only when the peer has allowed fast pieces, and Pick is
        // then limited to those pieces.
        if (_peerChoking && _allowedFast.Count == 0) return;

        var inFlight = _session.Picker.InFlight(this);
        // E.g. a depth of 16 with 10 blocks in flight asks for 6 more.
        var want = _session.Options.PipelineDepth - inFlight;
        if (want <= 0) return;

        var blocks = _session.Picker.Pick(_theirs, this, want, _peerChoking ? _allowedFast : null);
        foreach (var block in blocks)
            await _connection.SendRequestAsync(block, ct).ConfigureAwait(false);
    }

    private Task CancelAsync(BlockRequest block, CancellationToken ct) => _connection.SendCancelAsync(block, ct);

    public async Task SetChokedAsync(bool choke, CancellationToken ct)
    {
        if (choke == _amChoking) return;
        _amChoking = choke;
        // Choking discards queued requests, since the writer serves none while choked. Unchoking
        // wakes it to serve what arrives.
        if (choke) _theirRequests.Clear();
        else Wake();
        // I/O and disposal errors are ignored, because the connection may already be closing.
        try { await _connection.SendAsync(choke ? PeerMessage.Choke : PeerMessage.Unchoke, ct).ConfigureAwait(false); }
        catch (Exception ex) when (ex is IOException or ObjectDisposedException) { }
    }

    /// <summary>
    /// Re-evaluates interest after a file priority change, which no message from the peer reports.
    /// Errors from a closing connection are swallowed, as in SetChokedAsync.
    /// </summary>
    public async Task RefreshInterestAsync(CancellationToken ct)
    {
        try { await UpdateInterestAsync(ct).ConfigureAwait(false); }
        catch (Exception ex) when (ex is IOException or ObjectDisposedException or OperationCanceledException) { }
    }

    /// <summary>
    /// Cancelling _cts on a writer error makes the read loop end too; cancellation itself is
    /// rethrown unlogged.
    /// </summary>
    private async Task WriterGuardAsync(CancellationToken ct)
    {
        try { await WriterLoopAsync(ct).ConfigureAwait(false); }
        catch (OperationCanceledException) { throw; }
        catch (Exception ex)
        {
            _log.LogWarning("{Peer}: writer stopped: {Type}: {Message}", EndPoint, ex.GetType().Name, ex.Message);
            _cts?.Cancel();
            throw;
        }
    }

    private async Task WriterLoopAsync(CancellationToken ct)
    {
        // 131072 bytes matches the largest request the Request handler accepts, so every queued
        // block fits.
        var buffer = new byte[131072];
        var lastSent = DateTime.UtcNow;

        while (!ct.IsCancellationRequested)
        {
            var busy = false;

            // All pending haves are sent before at most one block per pass.
            while (_havesToSend.TryDequeue(out var piece))
            {
                await _connection.SendHaveAsync(piece, ct).ConfigureAwait(false);
                busy = true;
            }

            // Serve a block if we are unchoked and have one queued. The data is read
            // from storage at the last moment, so cancelled requests cost nothing.
            if (!_amChoking && _theirRequests.TryDequeue(out var block))
            {
                // Upload pacing happens before the storage read.
                await _session.UploadLimit.WaitAsync(block.Length, ct).ConfigureAwait(false);
                if (_session.Options.SharedUploadLimit is { } shared)
                    await shared.WaitAsync(block.Length, ct).ConfigureAwait(false);

                var data = buffer.AsMemory(0, block.Length);
                _session.Storage.Read(block.Piece, block.Offset, data.Span);
                await _connection.SendPieceAsync(block.Piece, block.Offset, data, ct).ConfigureAwait(false);
                _up.Add(block.Length);
                _session.OnBlockSent(block.Length);
                busy = true;
            }

            // While there is work the loop continues without waiting, and idle checks are skipped.
            if (busy) { lastSent = DateTime.UtcNow; continue; }

            // Idle: keep the link alive, and send PEX on its own, slower timer.
            if (DateTime.UtcNow - lastSent > TimeSpan.FromSeconds(100))
            {
                await _connection.SendKeepAliveAsync(ct).ConfigureAwait(false);
                lastSent = DateTime.UtcNow;
            }
            if (DateTime.UtcNow - _lastPex > _session.Options.PexInterval)
            {
                _lastPex = DateTime.UtcNow;
                await SendPexAsync(ct).ConfigureAwait(false);
            }
            // _lastActivity comes from the read loop, so this throws when nothing, not even a
            // keep-alive, has arrived within PeerTimeout.
            if (DateTime.UtcNow - _lastActivity > _session.Options.PeerTimeout)
                throw new PeerException("The peer went quiet.");

            // Waits up to 500 ms or until Wake. The timeout lets the keep-alive, PEX and silence
            // timers run while idle.
            await _wake.WaitAsync(TimeSpan.FromMilliseconds(500), ct).ConfigureAwait(false);
        }
    }
}
