using System.Net;

namespace Privilix.Torrent
{
    /// <summary>
    /// An immutable point-in-time snapshot of the engine.
    /// </summary>
    public sealed record EngineStatus(
        EngineState State,
        TunnelInfo Tunnel,
        IPAddress? BoundTo,
        int? ListenPort,
        int DhtNodes,
        int Torrents,
        double DownloadRate,
        double UploadRate,
        string? DhtProblem = null);
}
