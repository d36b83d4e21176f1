/*
 * Resolves host names by sending hand-built DNS queries over UDP to a list of servers, binding
 * each socket to a given address when its family matches. ResolveAsync returns IP literals as they
 * are and serves cached answers until they expire. Otherwise it asks each server in turn for A and
 * then AAAA records through QueryAsync, which builds the packet with Query and waits up to three
 * seconds for a reply carrying the same id. A server that fails with a socket error, a timeout or
 * a bad response code is skipped for the next one.
 */
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;

namespace Privilix.Torrent;

/// <summary>DNS wire values (RFC 1035, RFC 3596).</summary>
internal static class Wire
{
    public const int Port = 53;
    public const int A = 1;
    public const int Aaaa = 28;
    public const int ClassIn = 1;
    public const int NoError = 0;
    public const int NxDomain = 3;
}

/// <summary>
/// Resolves names through the VPN's own DNS servers, over UDP sent from the tunnel address, so no lookup
/// leaves by another route. Answers are cached as long as their TTL allows.
/// </summary>
public sealed class VpnDns(IReadOnlyList<IPAddress> servers, IPAddress? bindTo)
{
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(3);
    /// <summary>
    /// Keyed by host without regard to case; expired entries stay until a later successful lookup
    /// overwrites them.
    /// </summary>
    private readonly ConcurrentDictionary<string, (IPAddress[] Addresses, DateTime Until)> _cache = new(StringComparer.OrdinalIgnoreCase);

    public IReadOnlyList<IPAddress> Servers { get; } = servers;

    public async Task<IPAddress[]> ResolveAsync(string host, CancellationToken ct)
    {
        if (IPAddress.TryParse(host, out IPAddress? literal))
            return [literal];
        if (_cache.TryGetValue(host, out var hit) && hit.Until > DateTime.UtcNow)
            return hit.Addresses;
        // The first server that answers both queries ends the search, even when the list it gives
        // is empty; the caller's cancellation is not caught and ends the lookup.
        foreach (IPAddress server in Servers)
        {
            try
            {
                var (v4, ttl4) = await QueryAsync(server, host, Wire.A, ct).ConfigureAwait(false);
                var (v6, ttl6) = await QueryAsync(server, host, Wire.Aaaa, ct).ConfigureAwait(false);
                IPAddress[] addresses = [.. v4, .. v6];
                // Cached only when both answers gave a TTL, and for the shorter one: A at 300 s
                // and AAAA at 60 s keeps the entry for 60 s.
                if (ttl4 is { } a && ttl6 is { } b)
                    _cache[host] = (addresses, DateTime.UtcNow.AddSeconds(Math.Min(a, b)));
                return addresses;
            }
            catch (Exception ex) when (ex is SocketException or TimeoutException or IOException) { }
        }
        // Reached when every server failed or the list is empty.
        throw new SocketException((int)SocketError.HostNotFound);
    }

    private async Task<(IEnumerable<IPAddress> Addresses, int? Ttl)> QueryAsync(IPAddress server, string host, int type, CancellationToken ct)
    {
        // The exclusive bound of 65536 lets the id take any 16-bit value.
        ushort id = (ushort)RandomNumberGenerator.GetInt32(ushort.MaxValue + 1);
        using var udp = new UdpClient(server.AddressFamily);
        if (bindTo is not null && bindTo.AddressFamily == server.AddressFamily)
            udp.Client.Bind(new IPEndPoint(bindTo, 0));
        // Cancels on the caller's token or after the three-second limit, whichever comes first.
        using var timer = CancellationTokenSource.CreateLinkedTokenSource(ct);
        timer.CancelAfter(Timeout);
        try
        {
            await udp.SendAsync(Query(id, host, type), new IPEndPoint(server, Wire.Port), timer.Token).ConfigureAwait(false);
            while (true)
            {
                UdpReceiveResult reply = await udp.ReceiveAsync(timer.Token).ConfigureAwait(false);
                byte[] message = reply.Buffer;
                // Replies shorter than a DNS header, or carrying another id, are ignored and the
                // wait goes on.
                if (message.Length < 12 || BinaryPrimitives.ReadUInt16BigEndian(message) != id)
                    continue;
                var (rcode, addresses) = DnsAnswers.Answers(message);
                if (rcode is not (Wire.NoError or Wire.NxDomain))
                    throw new IOException($"The VPN's resolver {server} answered with code {rcode}.");
                return (addresses.Select(IPAddress.Parse), DnsAnswers.CacheTtl(message));
            }
        }
        catch (OperationCanceledException) when (!ct.IsCancellationRequested)
        {
            throw new TimeoutException($"The VPN's resolver {server} did not answer.");
        }
    }

    /// <summary>A recursive query for one name and type.</summary>
    private static byte[] Query(ushort id, string host, int type)
    {
        using var packet = new MemoryStream();
        Span<byte> header = stackalloc byte[12];
        BinaryPrimitives.WriteUInt16BigEndian(header, id);
        header[2] = 0x01;                                     // RD: recursion desired
        BinaryPrimitives.WriteUInt16BigEndian(header[4..], 1); // one question
        packet.Write(header);
        // Each label is length-prefixed; trimming the trailing dot keeps an empty label from
        // preceding the zero terminator, so "a.bc." becomes 1 a 2 bc 0.
        foreach (string label in host.TrimEnd('.').Split('.'))
        {
            byte[] bytes = Encoding.ASCII.GetBytes(label);
            packet.WriteByte((byte)bytes.Length);
            packet.Write(bytes);
        }
        packet.WriteByte(0);
        Span<byte> tail = stackalloc byte[4];
        BinaryPrimitives.WriteUInt16BigEndian(tail, (ushort)type);
        BinaryPrimitives.WriteUInt16BigEndian(tail[2..], Wire.ClassIn);
        packet.Write(tail);
        return packet.ToArray();
    }
}
