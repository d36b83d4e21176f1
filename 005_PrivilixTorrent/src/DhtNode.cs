/*
 * Runs an IPv4 UDP DHT node that answers other nodes' queries and also sends its own get_peers
 * lookups and announce_peer messages. Start launches a receive loop and a maintenance loop. The
 * receive loop matches each reply to the query waiting in _pending, using the transaction id plus
 * the sender's endpoint, and passes incoming queries to HandleQueryAsync. The maintenance loop
 * rotates the token secret, expires stored peers, re-pings stale nodes and bootstraps again when
 * the table is thin. The routing table _nodes is a flat list guarded by _gate, and nodes enter it
 * only through Touch once they have answered a query. GetPeersAsync keeps each lookup's responders
 * and their tokens, and AnnounceAsync sends to those responders, running a new lookup first when
 * none is recent.
 */
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Privilix.Torrent;

/// <summary>
/// A small Kademlia node (BEP 5). On its own it cannot find peers: it learns other nodes from
/// bootstrap routers and from the nodes it is handed, then answers
/// <c>get_peers</c> with whatever it was told about.
/// </summary>
public sealed partial class DhtNode : IDisposable
{
    /// <summary>
    /// K sets several sizes: nodes per find_node or get_peers reply, queries per lookup round and
    /// announce targets. K * 2 seeds a lookup, and fewer than K known nodes triggers another
    /// bootstrap.
    /// </summary>
    private const int K = 8;
    /// <summary>
    /// Once Touch adds a node that makes the list exceed this, it evicts one node, so the count
    /// never stays above 1600.
    /// </summary>
    private const int MaxNodes = 1600;
    private const int MaxPeersPerHash = 200;
    private const int MaxStoredHashes = 2000;
    private readonly ILogger _log;
    private readonly Socket _socket;
    private readonly string? _stateFile;
    private readonly object _gate = new();
    private readonly List<Node> _nodes = [];
    /// <summary>
    /// The key is the hex transaction id, then "@", then the endpoint, so a reply only counts when
    /// it comes from the address the query went to. QueryAsync removes its entry in finally,
    /// whatever the outcome.
    /// </summary>
    private readonly System.Collections.Concurrent.ConcurrentDictionary<string, Pending> _pending = new();
    /// <summary>
    /// Peers announced to this node, keyed by the hex info hash, each mapped to the time of its
    /// last announce. MaintainAsync drops entries older than PeerLifetime and removes hashes left
    /// empty.
    /// </summary>
    private readonly System.Collections.Concurrent.ConcurrentDictionary<string,System.Collections.Concurrent.ConcurrentDictionary<IPEndPoint,DateTime>> _peers =
        new(StringComparer.Ordinal);
    /// <summary>
    /// Write tokens made with either the current or the previous secret are accepted, so a token
    /// handed out stays valid across at least one rotation.
    /// </summary>
    private readonly byte[] _secret = new byte[16], _oldSecret = new byte[16];
    /// <summary>
    /// Incremented atomically for each query and cut to 16 bits, so ids wrap after 65536 queries.
    /// The endpoint in the pending key keeps equal ids sent to different nodes apart.
    /// </summary>
    private int _transaction;
    private DateTime _secretRotated = DateTime.UtcNow;
    private DateTime _lastSave = DateTime.UtcNow;
    private static readonly TimeSpan QueryTimeout = TimeSpan.FromSeconds(3);
    private static readonly TimeSpan NodeStale = TimeSpan.FromMinutes(15);
    private static readonly TimeSpan PeerLifetime = TimeSpan.FromMinutes(30);
    private static readonly string[] Routers =
    [
        "router.bittorrent.com:6881",
        "router.utorrent.com:6881",
        "dht.transmissionbt.com:6881",
        "dht.libtorrent.org:25401",
        "dht.aelitis.com:6881",
    ];
    private CancellationTokenSource? _cts;
    /// <summary>
    /// Start uses a non-null _loop as its "already started" flag.
    /// </summary>
    private Task? _loop;

    public DhtNode(int port, IPAddress? bindTo = null, string? stateFile = null, ILogger? log = null)
    {
        // The socket is bound right away. A bindTo that is not IPv4 falls back to any address, and
        // port 0 lets the system choose the port, which is then read back into Port.
        _log = log ?? NullLogger.Instance;
        _stateFile = stateFile;
        NodeId = new byte[20];
        RandomNumberGenerator.Fill(NodeId);
        RandomNumberGenerator.Fill(_secret);
        // Both secrets start out equal, so until the first rotation tokens are in effect checked
        // against one value.
        _secret.CopyTo(_oldSecret, 0);
        _socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        _socket.Bind(new IPEndPoint(bindTo is { AddressFamily: AddressFamily.InterNetwork } ? bindTo : IPAddress.Any, port));
        Port = ((IPEndPoint)_socket.LocalEndPoint!).Port;
        // Load may replace the random NodeId with the saved one, so NodeId is final only after the
        // constructor returns.
        Load();
    }

    public byte[] NodeId { get; private set; }
    public int Port { get; }
    public int NodeCount { get { lock (_gate) return _nodes.Count; } }

    /// <summary>Resolves the bootstrap routers' host names.</summary>
    public NameResolver Resolver { get; init; } = static (host, ct) => Dns.GetHostAddressesAsync(host, ct);

    /// <summary>Keeps the last lookup's nodes so announce_peer goes where get_peers got its tokens.</summary>
    private readonly System.Collections.Concurrent.ConcurrentDictionary<string,List<(Node Node,byte[] Token)>> _lastLookup = new(StringComparer.Ordinal);

    /// <summary>When each hash's entry in <see cref="_lastLookup"/> was taken, so stale tokens are not reused.</summary>
    private readonly System.Collections.Concurrent.ConcurrentDictionary<string,DateTime> _lastLookupAt = new(StringComparer.Ordinal);

    /// <summary>
    /// Endpoints read by Load, held until Start pings them and then cleared.
    /// </summary>
    private List<IPEndPoint> _saved = [];

    /// <summary>Skips the well-known bootstrap routers.</summary>
    public bool NoRouters { get; init; }

    /// <summary>What stopped the bootstrap from working, once it has tried: the router names resolve, but
    /// to a host that never answers, as a filtering resolver does. Absent when the node is joining,
    /// joined, or was told to stay off.</summary>
    public string? BootstrapProblem { get; private set; }

    /// <summary>
    /// The receive loop starts before the saved nodes are pinged, so their replies can be matched.
    /// The maintenance task is not awaited; it ends quietly on cancellation.
    /// </summary>
    public void Start(CancellationToken ct = default)
    {
        if (_loop is not null)
            return;
        _cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        _loop = ReceiveLoopAsync(_cts.Token);
        RestoreSavedNodes();
        _ = MaintainAsync(_cts.Token);
    }

    public void AddNode(IPEndPoint endPoint)
    {
        ArgumentNullException.ThrowIfNull(endPoint);
        if (endPoint.AddressFamily != AddressFamily.InterNetwork)
            return;                                                             // IPv6 DHT needs a separate node
        // Nothing is inserted here. The ping's reply reaches Touch with responded set to true, and
        // only then does the node join the table. Before Start no receive loop is running, so such
        // a ping ends in a timeout.
        _ = PingAsync(endPoint, _cts?.Token ?? CancellationToken.None);
    }

    /// <summary>Peers for <paramref name="infoHash"/>: the ones already known, plus what the swarm says.</summary>
    public async Task<IReadOnlyList<IPEndPoint>> GetPeersAsync(byte[] infoHash, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(infoHash);
        var found = new HashSet<IPEndPoint>();
        if (_peers.TryGetValue(Key(infoHash), out var known))
        {
            foreach (var peer in known.Keys)
                found.Add(peer);
        }
        // Peers found by the lookup go into the same set, so an endpoint that is both stored
        // locally and reported by the swarm appears once.
        var closest = await LookupAsync(infoHash, found, ct).ConfigureAwait(false);
        // The responder list is stored even when empty. AnnounceAsync treats an empty list as a
        // reason to run a new lookup.
        _lastLookup[Key(infoHash)] = closest;
        _lastLookupAt[Key(infoHash)] = DateTime.UtcNow;
        return found.ToList();
    }

    /// <summary>Announces ourselves as a source for <paramref name="infoHash"/> at <paramref name="port"/>.</summary>
    public async Task AnnounceAsync(byte[] infoHash, int port, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(infoHash);
        // Tokens are only sure to last one secret rotation, so an older lookup is done again.
        if (!_lastLookup.TryGetValue(Key(infoHash), out var closest) || closest.Count == 0 ||
            !_lastLookupAt.TryGetValue(Key(infoHash), out var lookedUp) || DateTime.UtcNow - lookedUp > TimeSpan.FromMinutes(5))
        {
            // Runs a fresh lookup when there is none, when it found no responders, or when it is
            // over five minutes old.
            await GetPeersAsync(infoHash, ct).ConfigureAwait(false);
            _lastLookup.TryGetValue(Key(infoHash), out closest);
        }
        // After a fresh lookup the list can still be empty, in which case the Take below sends
        // nothing.
        if (closest is null) return;
        // Sends to at most the K nearest responders in parallel, each with the token that node
        // gave. A failure is logged and does not stop the others. implied_port 0 tells receivers
        // to use the given port.
        await Task.WhenAll(closest.Take(K).Select(async t =>
        {
            var args = new BDict
            {
                ["id"] = new BString(NodeId),
                ["info_hash"] = new BString(infoHash),
                ["port"] = new BInteger(port),
                ["implied_port"] = new BInteger(0),
                ["token"] = new BString(t.Token),
            };
            try { await QueryAsync(t.Node.EndPoint, "announce_peer", args, ct).ConfigureAwait(false); }
            catch (Exception ex) when (ex is TimeoutException or DhtException or SocketException)
            { _log.LogDebug("announce_peer to {Node}: {Message}", t.Node.EndPoint, ex.Message); }
        })).ConfigureAwait(false);
    }

    /// <summary>Seeds the table from the well-known routers, resolving each name a few times.</summary>
    public async Task BootstrapAsync(CancellationToken ct)
    {
        // Returning here leaves BootstrapProblem at whatever value it had before.
        if (NoRouters)
            return;
        // Keep the first address of each router name: when several names all land on one address,
        // a filtering resolver is answering for them.
        var resolvedRouters = new Dictionary<string, IPAddress>(StringComparer.Ordinal);
        foreach (var router in Routers)
        {
            // The name is split at the last colon, so "host:6881" gives the host "host" and the
            // port 6881.
            var colon = router.LastIndexOf(':');
            try
            {
                // Pings at most two IPv4 addresses per name; only the first is recorded for the
                // check below. A resolution SocketException moves on to the next router, and other
                // exceptions, such as cancellation, propagate to the caller.
                foreach (var address in (await Resolver(router[..colon], ct).ConfigureAwait(false))
                    .Where(a => a.AddressFamily == AddressFamily.InterNetwork).Take(2))
                {
                    resolvedRouters.TryAdd(router, address);
                    AddNode(new IPEndPoint(address, int.Parse(router[(colon + 1)..], System.Globalization.CultureInfo.InvariantCulture)));
                }
            }
            catch (SocketException ex)
            { _log.LogDebug("Router {Router}: {Message}", router, ex.Message); }
        }
        // Several router names all resolving to the same host is the answer a filtering resolver
        // gives for BitTorrent names. Left alone, the maintenance loop then bootstraps every minute
        // for the rest of the run, adding nothing. One lone unresolvable router is not this: the
        // others still reach the network.
        if (resolvedRouters.Count >= 3 && resolvedRouters.Values.Distinct().Count() == 1)
        {
            var sinkhole = resolvedRouters.Values.First();
            // Not awaited, so BootstrapAsync returns before the 8-second check runs. The message
            // is set only if no node has answered by then. For example, three names all resolving
            // to one address give Count 3 and one distinct value.
            _ = Task.Run(async () =>
            {
                await Task.Delay(TimeSpan.FromSeconds(8), ct).ConfigureAwait(false);
                if (NodeCount == 0)
                {
                    BootstrapProblem = $"This network's DNS sends every DHT router name to {sinkhole}, "
                        + "which does not answer: a content filter is blocking BitTorrent names. "
                        + "Through the VPN the names resolve normally.";
                    _log.LogWarning("{Problem}", BootstrapProblem);
                }
            }, ct);
        }
        else if (resolvedRouters.Count == 0 && !NoRouters)
            BootstrapProblem = "No DHT router name could be resolved.";
        else
            BootstrapProblem = null;
    }

    /// <summary>Iterates get_peers toward <paramref name="target"/>, returning the closest responders.</summary>
    private async Task<List<(Node Node, byte[] Token)>> LookupAsync(byte[] target, HashSet<IPEndPoint> peersOut, CancellationToken ct)
    {
        // Sorted by XOR distance to the target and keyed by id. Equal ids compare as 0, so TryAdd
        // keeps one node per id.
        var shortlist = new SortedList<byte[], Node>(new DistanceComparer(target));
        foreach (var n in Closest(target, K * 2))
            shortlist.TryAdd(n.Id, n);
        // With an empty table the lookup bootstraps, then waits 1.5 s so that router ping replies
        // can reach Touch before the table is read again. If it is still empty, the loop below
        // stops at once and no responders are returned.
        if (shortlist.Count == 0)
        {
            await BootstrapAsync(ct).ConfigureAwait(false);
            await Task.Delay(TimeSpan.FromMilliseconds(1500), ct).ConfigureAwait(false);
            foreach (var n in Closest(target, K * 2))
                shortlist.TryAdd(n.Id, n);
        }
        var queried = new HashSet<IPEndPoint>();
        var responders = new List<(Node Node, byte[] Token)>();
        // At most 8 rounds of up to K parallel queries, so a lookup sends no more than 64
        // get_peers queries.
        for (var round = 0; round < 8 && !ct.IsCancellationRequested; round++)
        {
            var batch = shortlist.Values.Where(n => !queried.Contains(n.EndPoint)).Take(K).ToList();
            // Stops when nothing is left to ask or when the K nearest known nodes have all been
            // queried. Nearer nodes learned from replies reopen that second condition on the next
            // round.
            if (batch.Count == 0 || shortlist.Values.Take(K).All(n => queried.Contains(n.EndPoint))) break;
            var replies = await Task.WhenAll(batch.Select(async n =>
            {
                queried.Add(n.EndPoint);
                var args = new BDict { ["id"] = new BString(NodeId), ["info_hash"] = new BString(target) };
                try
                {
                    var r = await QueryAsync(n.EndPoint, "get_peers", args, ct).ConfigureAwait(false);
                    return (n, r);
                }
                catch (Exception ex) when (ex is TimeoutException or DhtException or SocketException)
                { return (n, (BDict?)null); }
            })).ConfigureAwait(false);
            foreach (var (node, reply) in replies)
            {
                if (reply is null) continue;
                // Any reply carrying a token makes its sender a responder, including a reply that
                // returned values.
                if (reply.Bytes("token") is { } token) responders.Add((node, token));
                if (reply.List("values") is { } values)
                    foreach (var item in values.Items.OfType<BString>())
                        foreach (var p in Tracker.ParseCompact(item.Bytes, 4))
                            peersOut.Add(p);
                // Nodes from replies enter only this shortlist. They join the routing table only
                // if they answer a query, through QueryAsync's Touch.
                if (ParseNodes(reply.Bytes("nodes")) is { } nodes)
                    foreach (var n in nodes)
                        shortlist.TryAdd(n.Id, n);
            }
        }
        // Nearest first, so the Take(K) in AnnounceAsync picks the closest responders.
        return responders.OrderBy(r => r.Node.Id, new DistanceComparer(target)).ToList();
    }

    /// <summary>Sends a query and waits for the matching response or its deadline.</summary>
    private async Task<BDict> QueryAsync(IPEndPoint to, string method, BDict args, CancellationToken ct)
    {
        var transaction = new byte[2];
        // The counter goes out big-endian. For example, counter 258 gives bytes 01 02 and the key
        // "0102@" followed by the endpoint.
        BinaryPrimitives.WriteUInt16BigEndian(transaction, (ushort)Interlocked.Increment(ref _transaction));
        var key = Convert.ToHexString(transaction) + "@" + to;
        // RunContinuationsAsynchronously keeps the receive loop from running the caller's
        // continuation inline when it completes the source.
        var pending = new Pending(new TaskCompletionSource<BDict>(TaskCreationOptions.RunContinuationsAsynchronously));
        // Registered before sending, so a fast reply still finds its entry.
        _pending[key] = pending;

        try
        {
            var message = new BDict { ["t"] = new BString(transaction), ["y"] = new BString("q"), ["q"] = new BString(method), ["a"] = args };
            await _socket.SendToAsync(message.Encode(), to, ct).ConfigureAwait(false);
            // WaitAsync throws TimeoutException after three seconds. Cancellation and a
            // DhtException from an error reply propagate without counting a failure.
            var reply = await pending.Source.Task.WaitAsync(QueryTimeout, ct).ConfigureAwait(false);
            // A reply marks its sender as answering, so the next Touch keeps it rather than counting a failure.
            if (reply.Bytes("id") is { Length: 20 } rid) Touch(rid, to, true);
            return reply;
        }
        catch (TimeoutException)
        {
            // A timeout adds one failure to a node in the table; MarkFailed removes the node on
            // its third failure.
            MarkFailed(to);
            throw;
        }
        finally
        {
            _pending.TryRemove(key, out _);
        }
    }

    private async Task PingAsync(IPEndPoint to, CancellationToken ct)
    {
        // Swallows every expected failure because callers fire it off without awaiting. Its only
        // effects come through QueryAsync: Touch on a reply, MarkFailed on a timeout.
        try { await QueryAsync(to, "ping", new BDict { ["id"] = new BString(NodeId) }, ct).ConfigureAwait(false); }
        catch (Exception ex) when (ex is TimeoutException or DhtException or SocketException or OperationCanceledException or ObjectDisposedException)
        { _log.LogTrace("ping {Node}: {Message}", to, ex.Message); }
    }

    private async Task ReceiveLoopAsync(CancellationToken ct)
    {
        // One buffer is reused for every datagram. Each packet is parsed, and any query handled
        // and awaited, before the next receive starts.
        var buffer = new byte[4096];
        while (!ct.IsCancellationRequested)
        {
            SocketReceiveFromResult result;
            try
            { result = await _socket.ReceiveFromAsync(buffer, SocketFlags.None, new IPEndPoint(IPAddress.Any, 0), ct).ConfigureAwait(false); }
            catch (OperationCanceledException) { break; }
            catch (ObjectDisposedException) { break; }
            catch (SocketException) { continue; }
            var from = (IPEndPoint)result.RemoteEndPoint;
            try
            {
                if (BValue.Parse(buffer.AsSpan(0, result.ReceivedBytes)) is not BDict message) continue;
                switch (message.Text("y"))
                {
                    // Responses and errors are used only when the transaction id and the sender
                    // endpoint both match a waiting query. Unmatched or late ones are dropped
                    // silently.
                    case "r" when message.Dict("r") is { } response && message.Bytes("t") is { } rt &&
                                  _pending.TryGetValue(Convert.ToHexString(rt) + "@" + from, out var waiter):
                        waiter.Source.TrySetResult(response);
                        break;
                    case "e" when message.Bytes("t") is { } rtError && _pending.TryGetValue(Convert.ToHexString(rtError) + "@" + from, out var failed):
                        // An error's "e" list holds a code and a text. The text is used when
                        // present, otherwise "error".
                        failed.Source.TrySetException(new DhtException(message.List("e") is { Count: > 1 } e && e[1] is BString s ? s.Text : "error"));
                        break;
                    case "q":
                        await HandleQueryAsync(message, from, ct).ConfigureAwait(false);
                        break;
                }
            }
            catch (Exception ex) when (ex is BencodeException or SocketException or ArgumentException or DhtException)
            { _log.LogTrace("DHT packet from {From} dropped: {Message}", from, ex.Message); }
        }
    }

    private async Task HandleQueryAsync(BDict message, IPEndPoint from, CancellationToken ct)
    {
        var args = message.Dict("a") ?? throw new DhtException("no arguments");
        var t = message.Bytes("t") ?? throw new DhtException("no transaction id");
        // The querier is touched with responded set to false. A known endpoint gets its LastSeen
        // refreshed, and an unknown one is only pinged, never added directly.
        if (args.Bytes("id") is { Length: 20 } from_id) Touch(from_id, from, false);
        var reply = new BDict { ["id"] = new BString(NodeId) };
        switch (message.Text("q"))
        {
            case "ping":
                break;
            case "find_node":
            {
                var target = args.Bytes("target") ?? throw new DhtException("no target");
                if (target.Length != 20) throw new DhtException("bad target");
                reply["nodes"] = new BString(CompactNodes(Closest(target, K)));
                break;
            }
            case "get_peers":
            {
                var hash = args.Bytes("info_hash") ?? throw new DhtException("no info_hash");
                if (hash.Length != 20) throw new DhtException("bad info_hash");
                // The token is sent in every get_peers reply, whether it carries values or nodes,
                // so the querier can announce later.
                reply["token"] = new BString(Token(from.Address, _secret));
                if (_peers.TryGetValue(Key(hash), out var known) && !known.IsEmpty)
                {
                    var values = new BList();
                    // Sends at most 50 peers, in dictionary order rather than by freshness.
                    foreach (var p in known.Keys.Take(50))
                        values.Add(new BString(Compact(p)));
                    reply["values"] = values;
                }
                else
                    reply["nodes"] = new BString(CompactNodes(Closest(hash, K)));
                break;
            }
            case "announce_peer":
            {
                var hash = args.Bytes("info_hash") ?? throw new DhtException("no info_hash");
                if (hash.Length != 20) throw new DhtException("bad info_hash");
                // A missing token becomes empty, which never equals a 4-byte token, so the
                // announce is rejected.
                var token = args.Bytes("token") ?? [];
                if (!token.AsSpan().SequenceEqual(Token(from.Address, _secret)) &&
                    !token.AsSpan().SequenceEqual(Token(from.Address, _oldSecret)))
                {
                    await SendErrorAsync(from, t, 203, "bad token", ct).ConfigureAwait(false);
                    return;
                }
                // With implied_port 1 the UDP source port is stored; otherwise the port argument
                // is used. A missing port becomes 0, which the check below rejects.
                var port = (int)(args.Number("implied_port") == 1 ? from.Port : (args.Number("port") ?? 0));
                if (port is <= 0 or > 65535)
                {
                    await SendErrorAsync(from, t, 203, "bad port", ct).ConfigureAwait(false);
                    return;
                }
                // Beyond 2000 hashes, announces for a new one are answered but not stored.
                if (_peers.Count >= MaxStoredHashes && !_peers.ContainsKey(Key(hash)))
                    break;
                var peers = _peers.GetOrAdd(Key(hash), _ => new System.Collections.Concurrent.ConcurrentDictionary<IPEndPoint,DateTime>());
                // Keyed by the sender's address and the announced port, so announcing again only
                // refreshes the time.
                peers[new IPEndPoint(from.Address, port)] = DateTime.UtcNow;
                // Trims by oldest timestamp. With 201 entries, the single earliest announce is
                // removed.
                if (peers.Count > MaxPeersPerHash)
                    foreach (var oldest in peers.OrderBy(p => p.Value).Take(peers.Count - MaxPeersPerHash).ToList())
                        peers.TryRemove(oldest.Key, out _);
                break;
            }
            default:
                await SendErrorAsync(from, t, 204, "method unknown", ct).ConfigureAwait(false);
                return;
        }
        var response = new BDict { ["t"] = new BString(t), ["y"] = new BString("r"), ["r"] = reply };
        await _socket.SendToAsync(response.Encode(), from, ct).ConfigureAwait(false);
    }

    private ValueTask<int> SendErrorAsync(IPEndPoint to, byte[] tid, int code, string text, CancellationToken ct)
    {
        var error = new BList();
        error.Add(new BInteger(code));
        error.Add(new BString(text));
        // Error codes follow BEP 5: 203 is a protocol error and 204 is an unknown method.
        return _socket.SendToAsync(new BDict { ["t"] = new BString(tid), ["y"] = new BString("e"), ["e"] = error }.Encode(), to, ct);
    }

    /// <summary>Records a node. Responders are kept; strangers are pinged first rather than trusted blindly.</summary>
    private void Touch(byte[] id, IPEndPoint endPoint, bool responded)
    {
        // Our own id and non-IPv4 endpoints are ignored.
        if (id.SequenceEqual(NodeId) || endPoint.AddressFamily != AddressFamily.InterNetwork) return;
        lock (_gate)
        {
            // Matches by endpoint with a linear scan under the lock. The stored id is replaced
            // with whatever id the node now reports.
            var existing = _nodes.FirstOrDefault(n => n.EndPoint.Equals(endPoint));
            if (existing is not null)
            {
                existing.Id = id;
                existing.LastSeen = DateTime.UtcNow;
                if (responded)
                    existing.Failures = 0;
                return;
            }
            if (!responded)
            {
                _ = PingAsync(endPoint, _cts?.Token ?? CancellationToken.None);
                return;
            }
            _nodes.Add(new Node(id, endPoint) { LastSeen = DateTime.UtcNow });
            if (_nodes.Count > MaxNodes)
            {
                var distance = new DistanceComparer(NodeId);
                // Evicts the node with the most failures, breaking ties by the greatest distance
                // from our id. The node just added can itself be the one removed.
                var farthest = _nodes.OrderByDescending(n => n.Failures).ThenByDescending(n => n.Id, distance).First();
                _nodes.Remove(farthest);
            }
        }
    }

    private void MarkFailed(IPEndPoint endPoint)
    {
        lock (_gate)
        {
            var node = _nodes.FirstOrDefault(n => n.EndPoint.Equals(endPoint));
            if (node is not null && ++node.Failures >= 3)
                _nodes.Remove(node);
        }
    }

    /// <summary>Nodes without failures nearest <paramref name="target"/>.</summary>
    private List<Node> Closest(byte[] target, int count)
    {
        lock (_gate)
        {
            var distance = new DistanceComparer(target);
            // Nodes with any failure are left out of answers and lookup seeds, but stay in the
            // table until their third failure.
            return _nodes.Where(n => n.Failures == 0).OrderBy(n => n.Id, distance).Take(count).ToList();
        }
    }

    /// <summary>A write token for the sender: the first four bytes of SHA-256 over its address and the secret.</summary>
    private static byte[] Token(IPAddress address, byte[] secret)
    {
        // The four IPv4 address bytes come first, then the 16 secret bytes, 20 bytes in all.
        var input = new byte[4 + secret.Length];
        address.GetAddressBytes().CopyTo(input, 0);
        secret.CopyTo(input, 4);
        // The token depends on the address and the secret, so it changes for everyone when the
        // secret rotates.
        return SHA256.HashData(input)[..4];
    }

    private static byte[] Compact(IPEndPoint p)
    {
        var c = new byte[6];
        p.Address.GetAddressBytes().CopyTo(c, 0);
        // Port in big-endian, so port 6881 is written as 0x1A 0xE1 after the four address bytes.
        BinaryPrimitives.WriteUInt16BigEndian(c.AsSpan(4), (ushort)p.Port);
        return c;
    }

    private static byte[] CompactNodes(List<Node> nodes)
    {
        // Each node takes 26 bytes: a 20-byte id followed by its 6-byte compact endpoint.
        var result = new byte[nodes.Count * 26];
        for (var i = 0; i < nodes.Count; i++)
        {
            nodes[i].Id.CopyTo(result, i * 26);
            Compact(nodes[i].EndPoint).CopyTo(result, i * 26 + 20);
        }
        return result;
    }

    private static IEnumerable<Node> ParseNodes(byte[]? bytes)
    {
        if (bytes is null) yield break;
        // Trailing bytes shorter than a full 26-byte entry are ignored, and entries with port 0
        // are skipped.
        for (var offset = 0; offset + 26 <= bytes.Length; offset += 26)
        {
            var id = bytes[offset..(offset + 20)];
            var address = new IPAddress(bytes.AsSpan(offset + 20, 4));
            var port = BinaryPrimitives.ReadUInt16BigEndian(bytes.AsSpan(offset + 24));
            if (port > 0) yield return new Node(id, new IPEndPoint(address, port));
        }
    }

    /// <summary>Restores the id and nodes written by <see cref="Save"/>, so the node keeps its place.</summary>
    private void Load()
    {
        // With no path or no file, the random id stays and there are no saved nodes.
        if (_stateFile is null || !File.Exists(_stateFile)) return;
        try
        {
            if (BValue.Parse(File.ReadAllBytes(_stateFile)) is not BDict dict) return;
            // The saved id is used only if it is exactly 20 bytes.
            if (dict.Bytes("id") is { Length: 20 } id) NodeId = id;
            _saved = ParseNodes(dict.Bytes("nodes")).Select(n => n.EndPoint).ToList();
        }
        catch (Exception ex) when (ex is BencodeException or IOException)
        { _log.LogDebug("DHT state not readable: {Message}", ex.Message); }
    }

    /// <summary>Pings the previous session's nodes, so a restart does not start from an empty table.</summary>
    private void RestoreSavedNodes()
    {
        // Each endpoint goes through AddNode, so it rejoins the table only if it answers.
        foreach (var endPoint in _saved)
            AddNode(endPoint);
        _saved = [];
    }

    private async Task MaintainAsync(CancellationToken ct)
    {
        try
        {
            if (NodeCount == 0)
                await BootstrapAsync(ct).ConfigureAwait(false);
            while (!ct.IsCancellationRequested)
            {
                await Task.Delay(TimeSpan.FromMinutes(1), ct).ConfigureAwait(false);
                // Checked once a minute, so the secret changes about every six minutes, and the
                // old one remains accepted until the next change.
                if (DateTime.UtcNow - _secretRotated > TimeSpan.FromMinutes(5))
                {
                    _secret.CopyTo(_oldSecret, 0);
                    RandomNumberGenerator.Fill(_secret);
                    _secretRotated = DateTime.UtcNow;
                }
                // Enumerating a ConcurrentDictionary tolerates removal during the loop.
                foreach (var (hash, peers) in _peers)
                {
                    foreach (var (p, time) in peers)
                        if (DateTime.UtcNow - time > PeerLifetime)
                            peers.TryRemove(p, out _);
                    if (peers.IsEmpty)
                        _peers.TryRemove(hash, out _);
                }
                List<Node> stale;
                lock (_gate)
                    stale = _nodes.Where(n => DateTime.UtcNow - n.LastSeen > NodeStale).Take(32).ToList();
                foreach (var n in stale)
                    _ = PingAsync(n.EndPoint, ct);
                // While fewer than K nodes are known, the routers are tried again every minute.
                if (NodeCount < K)
                    await BootstrapAsync(ct).ConfigureAwait(false);
                else if (Random.Shared.Next(10) == 0)
                {
                    var target = (byte[])NodeId.Clone();
                    // The target shares the first 19 bytes with our id, so about one minute in ten
                    // this lookup refreshes the nodes nearest us.
                    target[^1] ^= (byte)Random.Shared.Next(256);            // keeps the table spread around our own id
                    await LookupAsync(target, [], ct).ConfigureAwait(false);
                }
                // Save is called once _lastSave is more than ten minutes old.
                if (DateTime.UtcNow - _lastSave > TimeSpan.FromMinutes(10))
                    Save();
            }
        }
        catch (OperationCanceledException) { }
    }

    /// <summary>
    /// Uppercase hex of the hash, used as the key for _peers, _lastLookup and _lastLookupAt. For
    /// example, bytes AB 01 give "AB01".
    /// </summary>
    private static string Key(byte[] hash) => Convert.ToHexString(hash);

    public void Dispose()
    {
        // Cancelling first stops both loops. Save then runs before the socket is closed, and
        // closing the socket ends any receive still pending.
        _cts?.Cancel();
        Save();
        _socket.Dispose();
        _cts?.Dispose();
    }

    /// <summary>Orders ids by XOR distance to a target, nearest first.</summary>
    private sealed class DistanceComparer(byte[] target) : IComparer<byte[]>
    {
        public int Compare(byte[]? x, byte[]? y)
        {
            // A null id sorts before any non-null one, and two nulls are equal.
            if (x is null || y is null) { return (x is not null ? 1 : 0) - (y is not null ? 1 : 0); }
            // Compares the XOR distances byte by byte over 20 bytes. With a target whose first
            // byte is 0x00, an x starting 0x03 and a y starting 0x05 give 3 < 5, so x is nearer.
            for (var i = 0; i < 20; i++)
            {
                var dx = x[i] ^ target[i];
                var dy = y[i] ^ target[i];
                if (dx != dy) return dx < dy ? -1 : 1;
            }
            return 0;
        }
    }

    /// <summary>A known node.</summary>
    private sealed class Node(byte[] id, IPEndPoint endPoint)
    {
        /// <summary>
        /// Settable so that Touch can record a new id reported from the same endpoint.
        /// </summary>
        public byte[] Id { get; set; } = id;
        public IPEndPoint EndPoint { get; } = endPoint;
        public DateTime LastSeen { get; set; }
        public int Failures { get; set; }
    }

    /// <summary>A query out for a reply, keyed by transaction id and the endpoint it went to.</summary>
    private sealed record Pending(TaskCompletionSource<BDict> Source);
}
