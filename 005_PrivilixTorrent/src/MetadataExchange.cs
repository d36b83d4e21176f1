/*
 * Fetches a torrent's info dictionary from peers through ut_metadata extension messages, and
 * serves its pieces to peers that ask. ResolveMagnetAsync fills an unbounded channel with peer
 * endpoints from the caller, the magnet, tracker announces and repeated DHT lookups. It drains
 * that channel, running up to 24 FetchAsync calls at once until one returns bytes or five minutes
 * pass. FetchAsync exchanges extension handshakes, sizes a buffer from the peer's advertised
 * metadata_size, keeps up to four piece requests outstanding, and checks the assembled bytes with
 * Verify. A linked cancellation source shared by feeders and fetches is cancelled once the loop
 * ends, and the result is wrapped with the magnet's trackers into a torrent dictionary.
 */
using System.Net;
using System.Security.Cryptography;
using System.Threading.Channels;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Privilix.Torrent;

/// <summary>BEP 9/10: fetch a torrent's metadata from its peers.</summary>
public static class MetadataExchange
{
  /// <summary>
  /// Fetching and serving both split the info bytes on this boundary, so 40000 bytes make 3 pieces
  /// of 16384, 16384 and 7232 bytes.
  /// </summary>
  public const int PieceSize = 16384;
  /// <summary>
  /// Checked against the peer's advertised size before the buffer is allocated.
  /// </summary>
  const int MaxMetadataSize = 8 * 1024 * 1024;
  /// <summary>
  /// Peers send their ut_metadata messages to us with this value as the extended message's first
  /// byte, which FetchAsync matches.
  /// </summary>
  internal const int OurId = 2;
  /// <summary>The ut_metadata id a session advertises in its own extension handshake: the same as <see cref="OurId"/>.</summary>
  internal const int ExtensionId = OurId;
  /// <summary>msg_type of a ut_metadata request (1 is data, 2 is reject).</summary>
  internal const int Request = 0;

  /// <summary>Asks one peer for the `info` dictionary, checking it hashes to the info hash.</summary>
  public static async Task<byte[]> FetchAsync(IPEndPoint peer, byte[] infoHash, byte[] ourId, IPAddress? bindTo,
    TimeSpan timeout, CancellationToken ct, EncryptionMode encryption = EncryptionMode.Preferred)
  {
    ArgumentNullException.ThrowIfNull(infoHash);
    using var connection = await PeerConnection.ConnectAsync(peer, infoHash, ourId, bindTo, timeout, encryption, ct)
      .ConfigureAwait(false);
    if (!connection.SupportsExtensions)
    {
      throw new PeerException("The peer does not support the extension protocol.");
    }

    // The exchange after connecting gets twice the timeout; linking keeps the caller's
    // cancellation in force.
    using var timer = CancellationTokenSource.CreateLinkedTokenSource(ct);
    timer.CancelAfter(timeout + timeout);
    var token = timer.Token;

    var handshake = new BDict
    {
      ["m"] = new BDict { ["ut_metadata"] = new BInteger(OurId) },
      ["v"] = new BString("BelviRa Torrent 1.0"),
    };
    // Id 0 marks an extension handshake, and the peer's own handshake comes back with 0 in the
    // first payload byte.
    await connection.SendExtendedAsync(0, handshake, ReadOnlyMemory<byte>.Empty, token).ConfigureAwait(false);

    byte[]? data = null;
    // theirId is the peer's ut_metadata id, used for every request; next is the next piece to
    // request; received counts pieces copied in.
    int theirId = 0, pieces = 0, received = 0, next = 0;
    const int Window = 4;

    while (true)
    {
      var (message, payload) = await connection.ReadAsync(token).ConfigureAwait(false);
      // A usable extended payload needs the id byte plus at least one bencoded byte; anything else
      // is skipped.
      if (message != PeerMessage.Extended || payload.Length < 2)
      {
        continue;
      }

      // Parsing starts after the id byte and leaves position just past the dictionary, where a
      // data message's raw piece bytes begin.
      var position = 1;
      var body = BValue.Parse(payload, ref position) as BDict ?? throw new PeerException("A malformed extended message.");

      if (payload[0] == 0)  // their handshake
      {
        // A missing m dictionary or ut_metadata key gives 0, which counts as no support.
        theirId = (int)(body.Dict("m")?.Number("ut_metadata") ?? 0);
        var size = (int)(body.Number("metadata_size") ?? 0);
        if (theirId == 0 || size <= 0)
        {
          throw new PeerException("The peer has no metadata to share.");
        }
        if (size > MaxMetadataSize)
        {
          throw new PeerException($"The metadata is {size} bytes, more than the {MaxMetadataSize} byte limit.");
        }
        data = new byte[size];
        // Ceiling division: a size of 40000 gives (40000 + 16383) / 16384 = 3.
        pieces = (size + PieceSize - 1) / PieceSize;

        // Fills the window: with 3 pieces all three requests go out now and next ends at 3.
        for (; next < Math.Min(Window, pieces); next++)
        {
          await RequestAsync(connection, theirId, next, token).ConfigureAwait(false);
        }
        continue;
      }

      // Only messages sent to our id are data; anything before their handshake has set up the
      // buffer is ignored.
      if (payload[0] != OurId || data is null)
      {
        continue;
      }

      var type = body.Number("msg_type");
      if (type == 2)  // reject
      {
        throw new PeerException("The peer rejected the metadata request.");
      }
      if (type != 1)  // data
      {
        continue;
      }

      // A missing piece key becomes -1 and fails the range check.
      var piece = (int)(body.Number("piece") ?? -1);
      if (piece < 0 || piece >= pieces)
      {
        throw new PeerException("A metadata piece out of range.");
      }
      var offset = piece * PieceSize;
      // The last piece is shorter: with 40000 bytes, piece 2 starts at 32768 and holds 7232 bytes.
      var length = Math.Min(PieceSize, data.Length - offset);

      // The bytes after the dictionary must be exactly this piece; extra or missing bytes end the
      // fetch.
      if (payload.Length - position != length)
      {
        throw new PeerException($"Metadata piece {piece} is {payload.Length - position} bytes, expected {length}.");
      }
      payload.AsSpan(position, length).CopyTo(data.AsSpan(offset));
      received++;

      // Each arriving piece triggers one new request, so up to four stay outstanding until every
      // piece has been asked for.
      if (next < pieces)
      {
        await RequestAsync(connection, theirId, next++, token).ConfigureAwait(false);
      }
      if (received == pieces)
      {
        break;
      }
    }

    Verify(data, infoHash);
    return data;
  }

  static Task RequestAsync(PeerConnection connection, int theirId, int piece, CancellationToken ct)
  {
    var request = new BDict { ["msg_type"] = new BInteger(0), ["piece"] = new BInteger(piece) };
    return connection.SendExtendedAsync(theirId, request, ReadOnlyMemory<byte>.Empty, ct);
  }

  static void Verify(byte[] data, byte[] infoHash)
  {
    // A SHA-1 match is accepted, as are the first 20 bytes of SHA-256, the same truncation
    // ResolveMagnetAsync applies to a v2 hash.
    var sha1 = SHA1.HashData(data);
    var sha256 = SHA256.HashData(data).AsSpan(0, 20);
    if (!sha1.AsSpan().SequenceEqual(infoHash) && !sha256.SequenceEqual(infoHash))
    {
      throw new PeerException("The metadata does not hash to the info hash.");
    }
  }

  /// <summary>Serves one piece of `info`, for the peers that ask us.</summary>
  internal static (BDict Header, ReadOnlyMemory<byte> Body) Serve(byte[] infoBytes, int piece)
  {
    // Same ceiling division as fetching; an empty array gives 0 pieces, so every request is
    // rejected.
    var pieces = (infoBytes.Length + PieceSize - 1) / PieceSize;
    if (piece < 0 || piece >= pieces)
    {
      // msg_type 2 is a reject, echoing the requested piece with no body.
      return (new BDict { ["msg_type"] = new BInteger(2), ["piece"] = new BInteger(piece) }, ReadOnlyMemory<byte>.Empty);
    }
    // msg_type 1 carries the slice as the body, with total_size so the requester can size its
    // buffer.
    var offset = piece * PieceSize;
    return (new BDict
    {
      ["msg_type"] = new BInteger(1),
      ["piece"] = new BInteger(piece),
      ["total_size"] = new BInteger(infoBytes.Length),
    }, infoBytes.AsMemory(offset, Math.Min(PieceSize, infoBytes.Length - offset)));
  }

  /// <summary>Asks trackers, DHT and peers until one provides the metadata.</summary>
  public static async Task<(Metainfo Metainfo, byte[] InfoBytes)> ResolveMagnetAsync(MagnetLink magnet,
    SessionOptions options, HttpClient http, IEnumerable<IPEndPoint>? knownPeers, IProgress<string>? progress,
    ILogger? log, CancellationToken ct)
  {
    ArgumentNullException.ThrowIfNull(magnet);
    ArgumentNullException.ThrowIfNull(options);
    ArgumentNullException.ThrowIfNull(http);
    log ??= NullLogger.Instance;

    // The v1 hash is preferred; otherwise the v2 hash cut to 20 bytes serves for announces, DHT
    // lookups and Verify.
    var infoHash = magnet.InfoHashV1 ?? magnet.InfoHashV2?[..20] ??
      throw new ArgumentException("The magnet link has no info hash.", nameof(magnet));
    var ourId = PeerId.New();

    // Deduplicates endpoints across every source, so a peer found twice is asked once.
    var tried = new HashSet<IPEndPoint>();
    // Unbounded, so tracker and DHT feeders never wait to write.
    var pending = Channel.CreateUnbounded<IPEndPoint>();
    foreach (var peer in (knownPeers ?? []).Concat(magnet.Peers))
    {
      pending.Writer.TryWrite(peer);
    }

    // Cancelled after the main loop, which ends the feeders and any fetches still running.
    using var stop = CancellationTokenSource.CreateLinkedTokenSource(ct);
    var feeders = new List<Task>();

    // Trackers.
    foreach (var url in magnet.Trackers)
    {
      feeders.Add(Task.Run(async () =>
      {
        try
        {
          var tracker = new Tracker(url, http, options.BindAddress);
          var response = await tracker.AnnounceAsync(new AnnounceRequest(
            infoHash, ourId, options.ListenPort, 0, 0, 1, AnnounceEvent.Started), stop.Token).ConfigureAwait(false);
          progress?.Report($"{url}: {response.Peers.Count} peers");
          foreach (var peer in response.Peers)
          {
            pending.Writer.TryWrite(peer);
          }
        }
        catch (Exception error) when (error is TrackerException or HttpRequestException or TaskCanceledException
          or System.Net.Sockets.SocketException or UriFormatException)
        {
          // Tracker failures are only logged; other sources keep supplying peers.
          log.LogDebug("{Tracker}: {Message}", url, error.Message);
        }
      }, stop.Token));
    }

    // The DHT.
    if (options.Dht is { } dht)
    {
      feeders.Add(Task.Run(async () =>
      {
        // Up to 20 lookups, 5 seconds apart when none were found and 30 seconds apart otherwise.
        for (var attempt = 0; attempt < 20 && !stop.IsCancellationRequested; attempt++)
        {
          try
          {
            var found = await dht.GetPeersAsync(infoHash, stop.Token).ConfigureAwait(false);
            progress?.Report($"DHT: {found.Count} peers from {dht.NodeCount} nodes");
            foreach (var peer in found)
            {
              pending.Writer.TryWrite(peer);
            }
            await Task.Delay(TimeSpan.FromSeconds(found.Count == 0 ? 5 : 30), stop.Token).ConfigureAwait(false);
          }
          catch (OperationCanceledException)
          {
            break;
          }
        }
      }, stop.Token));
    }

    // Ask peers, a handful at a time, until one answers.
    var fetchTimeout = options.ConnectTimeout > TimeSpan.FromSeconds(5) ? TimeSpan.FromSeconds(5) : options.ConnectTimeout;
    var inFlight = new List<Task<byte[]?>>();
    byte[]? infoBytes = null;
    var deadline = DateTime.UtcNow + TimeSpan.FromMinutes(5);

    // The deadline is only checked between waits, so the loop can run a little past five minutes.
    while (infoBytes is null && DateTime.UtcNow < deadline)
    {
      ct.ThrowIfCancellationRequested();

      while (inFlight.Count < 24 && pending.Reader.TryRead(out var peer))
      {
        // Filtered addresses are still added to tried, so they are skipped for good.
        if (!tried.Add(peer) || options.IpFilter?.Contains(peer.Address) == true)
        {
          continue;
        }
        var target = peer;
        inFlight.Add(Task.Run(async () =>
        {
          try
          {
            return await FetchAsync(target, infoHash, ourId, options.BindAddress, fetchTimeout,
              stop.Token, options.Encryption).ConfigureAwait(false);
          }
          catch (Exception error) when (error is PeerException or IOException or System.Net.Sockets.SocketException
            or OperationCanceledException or BencodeException)
          {
            log.LogDebug("Metadata from {Peer}: {Message}", target, error.Message);
            return null;
          }
        }, stop.Token));
      }

      // No peers yet: poll the channel every 500 ms.
      if (inFlight.Count == 0)
      {
        progress?.Report($"Looking for peers… ({tried.Count} tried)");
        await Task.Delay(500, ct).ConfigureAwait(false);
        continue;
      }

      // Handles fetches one at a time as they finish; a null result moves on to the next.
      var finished = await Task.WhenAny(inFlight).ConfigureAwait(false);
      inFlight.Remove(finished);
      infoBytes = await finished.ConfigureAwait(false);
      progress?.Report(infoBytes is null ? $"Asking peers for the metadata… ({tried.Count} tried)" : "Metadata received");
    }

    await stop.CancelAsync().ConfigureAwait(false);
    if (infoBytes is null)
    {
      throw new TimeoutException($"No peer provided the metadata ({tried.Count} peers tried).");
    }

    // The bytes hashed to the hash, so they are what the torrent file would say.
    var position = 0;
    var info = BValue.Parse(infoBytes, ref position) as BDict ?? throw new MetainfoException("The metadata is not a dictionary.");
    // The verified info bytes are wrapped in a fresh root dictionary.
    var root = new BDict { ["info"] = info };
    // Each tracker gets its own tier, and the first one also serves as announce.
    if (magnet.Trackers.Count > 0)
    {
      root["announce"] = new BString(magnet.Trackers[0]);
      var tiers = new BList();
      foreach (var tracker in magnet.Trackers)
      {
        var tier = new BList();
        tier.Add(new BString(tracker));
        tiers.Add(tier);
      }
      root["announce-list"] = tiers;
    }

    // The returned bytes encode the whole rebuilt dictionary, not the info dictionary alone.
    var rebuilt = root.Encode();
    return (Metainfo.Parse(rebuilt), rebuilt);
  }
}
