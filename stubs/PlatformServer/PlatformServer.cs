// STAND-IN, not the product's server. A small HTTP server on 127.0.0.1 (a free port, or the one
// given) for Platform:BaseUrl in tests and local runs (Program.cs starts it on its own):
// - licence calls always refuse: trial start answers TrialUsed, activation InvalidKey,
//   heartbeat InvalidToken, deactivation Ok. It never makes or signs a licence token.
// - update check and download are a small working replacement: the newest package in a folder
//   (named "<version>.msi"), described by a manifest built from the file itself (size, SHA-256,
//   time) and signed with a key made at start for update manifests alone (ManifestKey).
// - the VPN leak check answers with the address the request came from.
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Privilix.Licensing;
using Privilix.Licensing.Api;

namespace Privilix.Stubs;

public sealed class PlatformServer : IAsyncDisposable
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
    private readonly TcpListener _listener;
    private readonly CancellationTokenSource _stop = new();
    private readonly ECDsa _manifestKey = ECDsa.Create(ECCurve.NamedCurves.nistP256);
    private readonly string? _updateFolder;
    private readonly Task _loop;

    /// <param name="updateFolder">Folder of update packages named "&lt;version&gt;.msi"; null serves none.</param>
    /// <param name="port">The port on 127.0.0.1; 0 takes a free one.</param>
    public PlatformServer(string? updateFolder = null, int port = 0)
    {
        _updateFolder = updateFolder;
        _listener = new(IPAddress.Loopback, port);
        _listener.Start();
        BaseUrl = $"http://127.0.0.1:{((IPEndPoint)_listener.LocalEndpoint).Port}/";
        ManifestKey = TrustedKey.FromPem(_manifestKey.ExportSubjectPublicKeyInfoPem());
        _loop = AcceptAsync();
    }

    public string BaseUrl { get; }

    /// <summary>The public half of the update-manifest key, for an update manager's trusted keys only.</summary>
    public TrustedKey ManifestKey { get; }

    private async Task AcceptAsync()
    {
        while (!_stop.IsCancellationRequested)
        {
            TcpClient client;
            try { client = await _listener.AcceptTcpClientAsync(_stop.Token); }
            catch (Exception ex) when (ex is OperationCanceledException or ObjectDisposedException or SocketException) { return; }
            _ = Task.Run(() => ServeAsync(client));
        }
    }

    private async Task ServeAsync(TcpClient client)
    {
        using var _ = client;
        try
        {
            var stream = client.GetStream();
            var head = await ReadHeadAsync(stream);
            var lines = head.Split("\r\n");
            var request = lines[0].Split(' ');
            var headers = lines.Skip(1).Where(l => l.Contains(':'))
                .ToDictionary(l => l[..l.IndexOf(':')].Trim(), l => l[(l.IndexOf(':') + 1)..].Trim(), StringComparer.OrdinalIgnoreCase);
            // Request bodies are read and not needed: no answer depends on what a licence call sends.
            if (headers.TryGetValue("Content-Length", out var length))
                await stream.ReadExactlyAsync(new byte[int.Parse(length)]);
            else if (headers.TryGetValue("Transfer-Encoding", out var encoding) && encoding.Contains("chunked", StringComparison.OrdinalIgnoreCase))
                for (int size; (size = Convert.ToInt32((await ReadLineAsync(stream)).Split(';')[0], 16)) > 0;)
                    await stream.ReadExactlyAsync(new byte[size + 2]);
            var target = new Uri(new Uri(BaseUrl), request[1]);
            var remote = ((IPEndPoint)client.Client.RemoteEndPoint!).Address;
            await RouteAsync(stream, request[0], target, headers, remote);
        }
        catch (Exception ex) when (ex is IOException or SocketException or FormatException or IndexOutOfRangeException) { }
    }

    private Task RouteAsync(NetworkStream stream, string method, Uri target, Dictionary<string, string> headers, IPAddress remote)
    {
        var path = target.AbsolutePath.TrimStart('/');
        var query = System.Web.HttpUtility.ParseQueryString(target.Query);
        return (method, path) switch
        {
            ("POST", "v1/trial/start") => SendJsonAsync(stream, LicenseResponse.Fail(LicenseStatus.TrialUsed, "The trial has already been used on this host.")),
            ("POST", "v1/license/activate") => SendJsonAsync(stream, LicenseResponse.Fail(LicenseStatus.InvalidKey, "This license key is not valid.")),
            ("POST", "v1/license/heartbeat") => SendJsonAsync(stream, LicenseResponse.Fail(LicenseStatus.InvalidToken, "This license token is not recognised.")),
            ("POST", "v1/license/deactivate") => SendJsonAsync(stream, LicenseResponse.Fail(LicenseStatus.Ok, "The seat was released.")),
            ("GET", "api/vpn/leak") => SendJsonAsync(stream, new VpnLeakResponse(true, "Seen from the server.")
            {
                RemoteAddress = remote.ToString(),
                Ipv6 = remote.AddressFamily == AddressFamily.InterNetworkV6 && !remote.IsIPv4MappedToIPv6,
            }),
            ("GET", "v1/update/check") => SendJsonAsync(stream, Check(query["version"], query["channel"])),
            ("GET", _) when path.StartsWith("v1/update/download/", StringComparison.Ordinal) =>
                SendPackageAsync(stream, path["v1/update/download/".Length..], headers),
            _ => SendAsync(stream, 404, "Not Found", "text/plain", Encoding.UTF8.GetBytes("not found")),
        };
    }

    private UpdateCheckResponse Check(string? version, string? channel)
    {
        if (Newest() is not { } package || !Version.TryParse(version, out var current) || package.Version <= current)
            return new UpdateCheckResponse(false, null, $"Privilix {version} is the newest version.");
        var manifest = new UpdateManifest
        {
            Version = package.Version.ToString(),
            SizeBytes = package.File.Length,
            Sha256 = Sha256Of(package.File.FullName),
            PublishedAt = new DateTimeOffset(package.File.LastWriteTimeUtc).ToUnixTimeSeconds(),
            Channel = string.IsNullOrEmpty(channel) ? "stable" : channel,
        };
        return new UpdateCheckResponse(true, JwsCodec.Sign(manifest, _manifestKey, ManifestKey.Kid), null);
    }

    private async Task SendPackageAsync(NetworkStream stream, string sha256, Dictionary<string, string> headers)
    {
        if (Newest() is not { } package || !string.Equals(Sha256Of(package.File.FullName), sha256, StringComparison.OrdinalIgnoreCase))
        {
            await SendAsync(stream, 404, "Not Found", "text/plain", Encoding.UTF8.GetBytes("no such package"));
            return;
        }
        var bytes = await File.ReadAllBytesAsync(package.File.FullName);
        // "Range: bytes=N-" resumes a download; any other form gets the whole file.
        if (headers.TryGetValue("Range", out var range) && range.StartsWith("bytes=", StringComparison.Ordinal) && range.EndsWith('-')
            && long.TryParse(range[6..^1], out var from))
        {
            if (from >= bytes.Length)
                await SendAsync(stream, 416, "Range Not Satisfiable", "text/plain", [], $"Content-Range: bytes */{bytes.Length}\r\n");
            else
                await SendAsync(stream, 206, "Partial Content", "application/octet-stream", bytes[(int)from..],
                    $"Content-Range: bytes {from}-{bytes.Length - 1}/{bytes.Length}\r\n");
            return;
        }
        await SendAsync(stream, 200, "OK", "application/octet-stream", bytes);
    }

    private (Version Version, FileInfo File)? Newest() =>
        _updateFolder is null || !Directory.Exists(_updateFolder) ? null
        : new DirectoryInfo(_updateFolder).GetFiles("*.msi")
            .Select(f => (Ok: Version.TryParse(Path.GetFileNameWithoutExtension(f.Name), out var v), Version: v!, File: f))
            .Where(p => p.Ok).OrderByDescending(p => p.Version).Select(p => ((Version, FileInfo)?)(p.Version, p.File)).FirstOrDefault();

    private static string Sha256Of(string path)
    {
        using var file = File.OpenRead(path);
        return Convert.ToHexString(SHA256.HashData(file)).ToLowerInvariant();
    }

    private static async Task<string> ReadHeadAsync(NetworkStream stream)
    {
        var head = new StringBuilder();
        for (string line; (line = await ReadLineAsync(stream)).Length > 0;) head.Append(line).Append("\r\n");
        return head.ToString();
    }

    private static async Task<string> ReadLineAsync(NetworkStream stream)
    {
        var line = new List<byte>();
        var one = new byte[1];
        while (line.Count < 2 || line[^2] != '\r' || line[^1] != '\n')
        {
            if (await stream.ReadAsync(one) == 0) throw new IOException("The connection closed before the request was complete.");
            line.Add(one[0]);
        }
        return Encoding.ASCII.GetString(line.ToArray(), 0, line.Count - 2);
    }

    private static Task SendJsonAsync<T>(NetworkStream stream, T body) =>
        SendAsync(stream, 200, "OK", "application/json", JsonSerializer.SerializeToUtf8Bytes(body, Json));

    private static async Task SendAsync(NetworkStream stream, int code, string reason, string type, byte[] body, string extra = "")
    {
        var head = $"HTTP/1.1 {code} {reason}\r\nContent-Type: {type}\r\nContent-Length: {body.Length}\r\n{extra}Connection: close\r\n\r\n";
        await stream.WriteAsync(Encoding.ASCII.GetBytes(head));
        await stream.WriteAsync(body);
        await stream.FlushAsync();
    }

    public async ValueTask DisposeAsync()
    {
        _stop.Cancel();
        _listener.Stop();
        try { await _loop; } catch (OperationCanceledException) { }
        _manifestKey.Dispose();
        _stop.Dispose();
    }
}
