// Stand-in for a BitTorrent HTTP tracker (BEP 3, BEP 23), not a real one: a small working tracker on
// 127.0.0.1. /announce keeps the peers it is told of per info hash (address from the connection, port
// from the query), forgets them on event=stopped, and answers in bencode with the other peers in
// compact form, the interval and the complete/incomplete counts.
using System.Collections.Concurrent;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Web;

namespace Privilix.Stubs.Tracker;

public sealed class TrackerServer : IDisposable
{
    private readonly TcpListener _listener;
    private readonly CancellationTokenSource _cts = new();
    private readonly ConcurrentDictionary<string, ConcurrentDictionary<IPEndPoint, bool>> _swarms = new(StringComparer.Ordinal);

    /// <param name="port">0 takes a free port.</param>
    public TrackerServer(int port = 0, int interval = 1800)
    {
        Interval = interval;
        _listener = new TcpListener(IPAddress.Loopback, port);
        _listener.Start();
        Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
        _ = AcceptLoopAsync(_cts.Token);
    }

    public int Port { get; }
    public int Interval { get; }
    public string AnnounceUrl => $"http://127.0.0.1:{Port}/announce";

    /// <summary>The peers known for an info hash (lower-case hex), with whether each is a seed.</summary>
    public IReadOnlyDictionary<IPEndPoint, bool> Peers(string infoHashHex) =>
        _swarms.TryGetValue(infoHashHex, out var swarm) ? new Dictionary<IPEndPoint, bool>(swarm) : [];

    private async Task AcceptLoopAsync(CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            TcpClient client;
            try { client = await _listener.AcceptTcpClientAsync(ct); }
            catch (Exception ex) when (ex is OperationCanceledException or ObjectDisposedException or SocketException) { return; }
            _ = ServeAsync(client, ct);
        }
    }

    private async Task ServeAsync(TcpClient client, CancellationToken ct)
    {
        using (client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                using var reader = new StreamReader(stream, Encoding.ASCII, false, 1024, leaveOpen: true);
                string? requestLine = await reader.ReadLineAsync(ct);
                // The headers are read and not needed.
                while (!string.IsNullOrEmpty(await reader.ReadLineAsync(ct))) { }
                string[] parts = requestLine?.Split(' ') ?? [];
                var remote = ((IPEndPoint)client.Client.RemoteEndPoint!).Address;
                (int status, byte[] body) = parts.Length >= 2 && parts[0] == "GET"
                    ? Handle(parts[1], remote.IsIPv4MappedToIPv6 ? remote.MapToIPv4() : remote)
                    : (405, Encoding.ASCII.GetBytes("GET only"));
                byte[] head = Encoding.ASCII.GetBytes(
                    $"HTTP/1.1 {status} {(status == 200 ? "OK" : "Error")}\r\nContent-Type: text/plain\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n");
                await stream.WriteAsync(head, ct);
                await stream.WriteAsync(body, ct);
            }
            catch (Exception ex) when (ex is IOException or OperationCanceledException or SocketException) { }
        }
    }

    private (int Status, byte[] Body) Handle(string target, IPAddress remote)
    {
        int q = target.IndexOf('?');
        string path = q < 0 ? target : target[..q];
        if (path != "/announce")
            return (404, Encoding.ASCII.GetBytes("not found"));
        var query = new Dictionary<string, byte[]>(StringComparer.Ordinal);
        foreach (string pair in (q < 0 ? "" : target[(q + 1)..]).Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            int eq = pair.IndexOf('=');
            if (eq > 0)
                // Query values are raw bytes, each one %XX unless it is unreserved.
                query[pair[..eq]] = HttpUtility.UrlDecodeToBytes(pair[(eq + 1)..]);
        }
        string Text(string key) => query.TryGetValue(key, out byte[]? v) ? Encoding.ASCII.GetString(v) : "";

        if (!query.TryGetValue("info_hash", out byte[]? hash) || hash.Length != 20)
            return (200, Failure("info_hash is missing or not 20 bytes"));
        // Any ip parameter in the query is ignored, and the peer's address is always taken from
        // the connection.
        if (!int.TryParse(Text("port"), NumberStyles.None, CultureInfo.InvariantCulture, out int port) || port is <= 0 or > 65535)
            return (200, Failure("port is missing or not valid"));

        var swarm = _swarms.GetOrAdd(Convert.ToHexStringLower(hash), _ => new());
        var self = new IPEndPoint(remote, port);
        if (Text("event") == "stopped")
            swarm.TryRemove(self, out _);
        else
            swarm[self] = Text("left") == "0";

        int numWant = int.TryParse(Text("numwant"), NumberStyles.None, CultureInfo.InvariantCulture, out int n) ? n : 50;
        // The answer is always compact and lists IPv4 peers only, so a compact=0 request gets the
        // same reply and IPv6 peers are never sent, not even in a peers6 key.
        var others = swarm.Keys.Where(p => !p.Equals(self) && p.AddressFamily == AddressFamily.InterNetwork).Take(numWant).ToList();
        var compact = new byte[others.Count * 6];
        for (int i = 0; i < others.Count; i++)
        {
            others[i].Address.GetAddressBytes().CopyTo(compact, i * 6);
            compact[i * 6 + 4] = (byte)(others[i].Port >> 8);
            compact[i * 6 + 5] = (byte)others[i].Port;
        }
        int complete = swarm.Values.Count(seed => seed);
        // Keys in sorted order, as bencode requires.
        var body = new MemoryStream();
        Write(body, $"d8:completei{complete}e10:incompletei{swarm.Count - complete}e8:intervali{Interval}e5:peers{compact.Length}:");
        body.Write(compact);
        Write(body, "e");
        return (200, body.ToArray());
    }

    private static byte[] Failure(string reason) => Encoding.ASCII.GetBytes($"d14:failure reason{reason.Length}:{reason}e");

    private static void Write(Stream s, string text) => s.Write(Encoding.ASCII.GetBytes(text));

    public void Dispose()
    {
        _cts.Cancel();
        _listener.Stop();
        _cts.Dispose();
    }
}
