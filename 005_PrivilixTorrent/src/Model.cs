namespace Privilix.Torrent;

using System.Net;

/// <summary>Lifecycle of the torrent engine as the host sees it.</summary>
public enum EngineState
{
    /// <summary>Nothing running; torrents are detached.</summary>
    Stopped,
    /// <summary>The engine is set to open traffic only over the VPN, and no VPN address has been seen.</summary>
    WaitingForVpn,
    /// <summary>Sockets are open and the torrents are running.</summary>
    Running,
    /// <summary>The name the app waits on while the engine is held to the VPN; the same state as <see cref="WaitingForVpn"/>.</summary>
    Bound = WaitingForVpn
}

/// <summary>
/// A snapshot of one connected peer for the display.
/// </summary>
/// <param name="EndPoint">The peer's address.</param>
/// <param name="Client">The client identification string the peer advertised.</param>
/// <param name="Progress">Fraction of the file this peer has, 0…1.</param>
/// <param name="DownloadRate">Bytes per second received from this peer.</param>
/// <param name="UploadRate">Bytes per second sent to this peer.</param>
/// <param name="Choked">We are choking them.</param>
/// <param name="Interested">We are interested in their pieces.</param>
/// <param name="PeerChoked">They are choking us.</param>
/// <param name="PeerInterested">They are interested in ours.</param>
/// <param name="Downloaded">Total payload bytes downloaded over this connection.</param>
/// <param name="Uploaded">Total payload bytes uploaded over this connection.</param>
/// <param name="Encrypted">The connection is encrypted.</param>
public sealed record PeerInfo(IPEndPoint EndPoint, string Client, double Progress,
    double DownloadRate, double UploadRate, bool Choked, bool Interested,
    bool PeerChoked, bool PeerInterested, long Downloaded, long Uploaded, bool Encrypted = false);
