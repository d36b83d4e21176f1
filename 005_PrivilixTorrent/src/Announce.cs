using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Privilix.Torrent;

/// <summary>A request to one tracker.</summary>
public sealed record AnnounceRequest(byte[] InfoHash, byte[] PeerId, int Port, long Uploaded, long Downloaded, long Left, AnnounceEvent Event, int NumWant = 80);

/// <summary>The tracker's answer.</summary>
public sealed record AnnounceResponse(IReadOnlyList<IPEndPoint> Peers, TimeSpan Interval, int Seeders, int Leechers, string? Warning);

/// <summary>One tracker: over HTTP(S) in bencode (BEP 3) or over UDP in binary (BEP 15).</summary>
public sealed class Tracker
{
    private readonly Uri _url;
    private readonly HttpClient _http;
    private readonly IPAddress? _bindTo;
    private readonly NameResolver _resolve;
    private long _udpConnectionId;
    private DateTime _udpConnectionAt;

    /// <param name="bindTo">Connect the UDP socket from this local address — so that the traffic goes out over the tunnel.</param>
    /// <param name="resolver">Name the tracker over the tunnel as well — so that the query does not climb out here. The default is a normal <see cref="System.Net.Dns"/>.</param>
    public Tracker(string url, HttpClient http, IPAddress? bindTo = null, NameResolver? resolver = null)
    {
        _url = new Uri(url);
        _http = http;
        _bindTo = bindTo;
        _resolve = resolver ?? ((host, ct) => Dns.GetHostAddressesAsync(host, ct));
    }

    /// <summary>For display and for errors.</summary>
    public string Url => _url.ToString();

    /// <summary>Whether this is a UDP tracker.</summary>
    public bool IsUdp => _url.Scheme.Equals("udp", StringComparison.OrdinalIgnoreCase);

    /// <summary>Announce. HTTP(S) and UDP, IPv4 and IPv6.</summary>
    public async Task<AnnounceResponse> AnnounceAsync(AnnounceRequest request, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(request);
        return IsUdp ? await AnnounceUdpAsync(request, ct).ConfigureAwait(false) : await AnnounceHttpAsync(request, ct).ConfigureAwait(false);
    }

    // -- HTTP (BEP 3 + 7 + 23) --------------------------------------------------------

    private async Task<AnnounceResponse> AnnounceHttpAsync(AnnounceRequest r, CancellationToken ct)
    {
        // `info_hash` and `peer_id` are *raw* bytes — they are not UTF-8, so each byte is percent-encoded on its own.
        var query = new StringBuilder();
        // Uri.Query keeps its leading '?', so a length above 1 means the URL already has
        // parameters. Those are kept in front of ours.
        query.Append(_url.Query.Length > 1 ? _url.Query + "&" : "?");
        query.Append("info_hash=").Append(UrlEncode(r.InfoHash));
        query.Append("&peer_id=").Append(UrlEncode(r.PeerId));
        query.Append("&port=").Append(r.Port.ToString(CultureInfo.InvariantCulture));
        query.Append("&uploaded=").Append(r.Uploaded.ToString(CultureInfo.InvariantCulture));
        query.Append("&downloaded=").Append(r.Downloaded.ToString(CultureInfo.InvariantCulture));
        query.Append("&left=").Append(r.Left.ToString(CultureInfo.InvariantCulture));
        query.Append("&compact=1&numwant=").Append(r.NumWant.ToString(CultureInfo.InvariantCulture));
        // `supportcrypto=1` — "we can do MSE".
        query.Append("&supportcrypto=1");
        if (r.Event != AnnounceEvent.None) query.Append("&event=").Append(r.Event.ToString().ToLowerInvariant());

        // UriBuilder adds the '?' itself, so the leading one is stripped to avoid doubling it.
        var uri = new UriBuilder(_url) { Query = query.ToString().TrimStart('?') };
        using var response = await _http.GetAsync(uri.Uri, ct).ConfigureAwait(false);
        var body = await response.Content.ReadAsByteArrayAsync(ct).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode) throw new TrackerException($"The tracker answered HTTP {(int)response.StatusCode}.");

        BDict answer;
        // The TrackerException for a non-dictionary is not caught below, because only
        // BencodeException is rewrapped.
        try { answer = BValue.Parse(body) as BDict ?? throw new TrackerException("The tracker's answer is not a dictionary."); }
        catch (BencodeException ex) { throw new TrackerException("The tracker's answer could not be read: " + ex.Message); }

        // A failure reason wins over any peers in the same answer.
        if (answer.Text("failure reason") is { } failure) throw new TrackerException(failure);

        var peers = new List<IPEndPoint>();
        switch (answer["peers"])
        {
            case BString compact:
                peers.AddRange(ParseCompact(compact.Bytes, 4));                       // BEP 23: six bytes per peer
                break;
            case BList list:
                foreach (var item in list.Items.OfType<BDict>())                      // the uncompact form
                {
                    var ip = item.Text("ip");
                    var p = item.Number("port");
                    // Entries without ip or port, or whose ip is not a literal address, are
                    // skipped.
                    if (ip is not null && p is { } port && IPAddress.TryParse(ip, out var a)) peers.Add(new IPEndPoint(a, (int)port));
                }
                break;
        }
        if (answer.Bytes("peers6") is { } compact6) peers.AddRange(ParseCompact(compact6, 16));   // BEP 7: eighteen bytes per peer

        // A missing interval means 1800 seconds. Any value is clamped to 60 to 86,400, so 10
        // becomes 60.
        var interval = TimeSpan.FromSeconds(Math.Clamp(answer.Number("interval") ?? 1800, 60, 86_400));
        // Missing counts are reported as 0.
        return new(peers, interval, (int)(answer.Number("complete") ?? 0), (int)(answer.Number("incomplete") ?? 0), answer.Text("warning message"));
    }

    /// <summary>RFC 3986: only the unreserved ones stay as they are — here as *bytes*, for every other one a <c>%XX</c>.</summary>
    private static string UrlEncode(byte[] bytes)
    {
        // Three characters per byte is the worst case, when every byte needs %XX.
        var sb = new StringBuilder(bytes.Length * 3);
        foreach (var b in bytes)
        {
            bool keep = b is (>= (byte)'A' and <= (byte)'Z') or (>= (byte)'a' and <= (byte)'z')
                               or (>= (byte)'0' and <= (byte)'9') or (byte)'-' or (byte)'_' or (byte)'.' or (byte)'~';
            // For example, bytes 0x12 0x41 0x7E encode as "%12A~". Hex digits are uppercase.
            if (keep) sb.Append((char)b);
            else sb.Append('%').Append(b.ToString("X2", CultureInfo.InvariantCulture));
        }
        return sb.ToString();
    }

    /// <summary>A compact peer list: address followed by big-endian port, <paramref name="addressLength"/> being 4 or 16.</summary>
    internal static IEnumerable<IPEndPoint> ParseCompact(byte[] bytes, int addressLength)
    {
        int stride = addressLength + 2;
        // A trailing partial entry is ignored. For example, 13 bytes at stride 6 give two peers
        // and drop the last byte.
        for (int i = 0; i + stride <= bytes.Length; i += stride)
        {
            var ip = new IPAddress(bytes.AsSpan(i, addressLength));
            ushort port = BinaryPrimitives.ReadUInt16BigEndian(bytes.AsSpan(i + addressLength));
            // A peer announcing port 0 is skipped.
            if (port != 0) yield return new IPEndPoint(ip, port);
        }
    }

    // -- UDP (BEP 15) -----------------------------------------------------------------

    private async Task<AnnounceResponse> AnnounceUdpAsync(AnnounceRequest r, CancellationToken ct)
    {
        var host = _url.Host;
        var port = _url.Port is > 0 ? _url.Port : 80;
        // On the tunnel's own resolver: the plain name would otherwise be looked up here — in the clear, at the operator.
        var addresses = await _resolve(host, ct).ConfigureAwait(false);
        // Prefers the bind address's family, or IPv4 when nothing is bound, then any address. An
        // empty result throws.
        var address = addresses.FirstOrDefault(a => a.AddressFamily == (_bindTo?.AddressFamily ?? AddressFamily.InterNetwork))
            ?? addresses.FirstOrDefault() ?? throw new TrackerException($"The tracker {host} has no address.");

        using var udp = new UdpClient(address.AddressFamily);
        // Port 0 lets the system pick the local port.
        if (_bindTo is not null) udp.Client.Bind(new IPEndPoint(_bindTo, 0));
        var target = new IPEndPoint(address, port);

        // BEP 15: wait 15·2ⁿ seconds per try — here at most 4 tries, so as not to freeze the announce loop.
        for (int attempt = 0; attempt < 4; attempt++)
        {
            try
            {
                // The waits are 15, 30, 60 and 120 seconds, so one announce can block for up to
                // 225 seconds.
                var timeout = TimeSpan.FromSeconds(15L * (1 << attempt));
                // The connection ID is renewed after 55 seconds, just under the one minute BEP 15
                // lets a tracker keep it. _udpConnectionAt starts at DateTime.MinValue, so the
                // first announce always connects first.
                if (DateTime.UtcNow - _udpConnectionAt > TimeSpan.FromSeconds(55))
                {
                    _udpConnectionId = await UdpConnectAsync(udp, target, timeout, ct).ConfigureAwait(false);
                    _udpConnectionAt = DateTime.UtcNow;
                }
                return await UdpAnnounceAsync(udp, target, r, timeout, ct).ConfigureAwait(false);
            }
            // No answer in time: the connection ID may have expired, so connect anew on the next try.
            catch (OperationCanceledException) when (!ct.IsCancellationRequested) { _udpConnectionAt = DateTime.MinValue; }
        }
        throw new TrackerException("The tracker did not answer.");
    }

    private static async Task<long> UdpConnectAsync(UdpClient udp, IPEndPoint target, TimeSpan timeout, CancellationToken ct)
    {
        // The ID lies in [0, int.MaxValue), and the matching reply must echo it at offset 4.
        int transaction = RandomNumberGenerator.GetInt32(int.MaxValue);
        var packet = new byte[16];
        BinaryPrimitives.WriteInt64BigEndian(packet, 0x41727101980L);                 // the fixed protocol ID
        BinaryPrimitives.WriteInt32BigEndian(packet.AsSpan(8), 0);                    // action: connect
        BinaryPrimitives.WriteInt32BigEndian(packet.AsSpan(12), transaction);

        var answer = await UdpExchangeAsync(udp, target, packet, transaction, timeout, ct).ConfigureAwait(false);
        // Action 0 is the connect reply, and bytes 8 to 15 carry the connection ID.
        if (answer.Length < 16 || BinaryPrimitives.ReadInt32BigEndian(answer) != 0)
            throw new TrackerException("The tracker's connect reply is not valid.");
        return BinaryPrimitives.ReadInt64BigEndian(answer.AsSpan(8));
    }

    private async Task<AnnounceResponse> UdpAnnounceAsync(UdpClient udp, IPEndPoint target, AnnounceRequest r, TimeSpan timeout, CancellationToken ct)
    {
        int transaction = RandomNumberGenerator.GetInt32(int.MaxValue);
        var packet = new byte[98];
        BinaryPrimitives.WriteInt64BigEndian(packet, _udpConnectionId);
        BinaryPrimitives.WriteInt32BigEndian(packet.AsSpan(8), 1);                    // action: announce
        BinaryPrimitives.WriteInt32BigEndian(packet.AsSpan(12), transaction);
        // InfoHash needs at least 20 bytes, or AsSpan throws. Only the first 20 are sent.
        r.InfoHash.AsSpan(0, 20).CopyTo(packet.AsSpan(16));
        // PeerId must be 20 bytes, filling offsets 36 to 55. A shorter one leaves zeros, and the
        // next write overwrites bytes past 56.
        r.PeerId.CopyTo(packet, 36);
        BinaryPrimitives.WriteInt64BigEndian(packet.AsSpan(56), r.Downloaded);
        BinaryPrimitives.WriteInt64BigEndian(packet.AsSpan(64), r.Left);
        BinaryPrimitives.WriteInt64BigEndian(packet.AsSpan(72), r.Uploaded);
        BinaryPrimitives.WriteInt32BigEndian(packet.AsSpan(80), r.Event switch
        {
            AnnounceEvent.Completed => 1, AnnounceEvent.Started => 2, AnnounceEvent.Stopped => 3, _ => 0,
        });
        BinaryPrimitives.WriteInt32BigEndian(packet.AsSpan(84), 0);                   // IP: the tracker takes ours
        // A fresh random key is sent with each announce.
        BinaryPrimitives.WriteInt32BigEndian(packet.AsSpan(88), RandomNumberGenerator.GetInt32(int.MaxValue));   // key
        BinaryPrimitives.WriteInt32BigEndian(packet.AsSpan(92), r.NumWant);
        // Only the low 16 bits of Port are sent.
        BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(96), (ushort)r.Port);

        var answer = await UdpExchangeAsync(udp, target, packet, transaction, timeout, ct).ConfigureAwait(false);
        int action = BinaryPrimitives.ReadInt32BigEndian(answer);
        // Action 3 is an error. Its text starts at byte 8 and is reported as the exception
        // message.
        if (action == 3) throw new TrackerException(Encoding.UTF8.GetString(answer, 8, answer.Length - 8));
        if (action != 1 || answer.Length < 20) throw new TrackerException("The tracker's announce reply is not valid.");

        // over IPv6 each peer has 16 bytes of address, otherwise 4
        var interval = TimeSpan.FromSeconds(Math.Clamp(BinaryPrimitives.ReadInt32BigEndian(answer.AsSpan(8)), 60, 86_400));
        int leechers = BinaryPrimitives.ReadInt32BigEndian(answer.AsSpan(12));
        int seeders = BinaryPrimitives.ReadInt32BigEndian(answer.AsSpan(16));
        return new(ParseCompact(answer[20..], target.AddressFamily == AddressFamily.InterNetworkV6 ? 16 : 4).ToList(), interval, seeders, leechers, null);
    }

    /// <summary>Send, then wait for the matching transaction ID — other datagrams are skipped. No answer in time: cancel.</summary>
    private static async Task<byte[]> UdpExchangeAsync(UdpClient udp, IPEndPoint target, byte[] packet, int transaction, TimeSpan timeout, CancellationToken ct)
    {
        // The linked source cancels on either the caller's token or the timeout. One deadline
        // covers the send and every receive together.
        using var timer = CancellationTokenSource.CreateLinkedTokenSource(ct);
        timer.CancelAfter(timeout);
        await udp.SendAsync(packet, target, timer.Token).ConfigureAwait(false);
        while (true)
        {
            var reply = await udp.ReceiveAsync(timer.Token).ConfigureAwait(false);
            // Replies shorter than 8 bytes, or with another transaction ID, are dropped. The loop
            // ends only on a match or a cancellation.
            if (reply.Buffer.Length >= 8 && BinaryPrimitives.ReadInt32BigEndian(reply.Buffer.AsSpan(4)) == transaction) return reply.Buffer;
        }
    }
}

/// <summary>The tracker did not speak or did not allow.</summary>
public sealed class TrackerException : System.IO.IOException
{
    /// <param name="message">What happened, in a form fit for the log line.</param>
    public TrackerException(string message) : base(message) { }
}
