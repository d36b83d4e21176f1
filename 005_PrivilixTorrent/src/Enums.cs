namespace Privilix.Torrent;

/// <summary>The event an announce reports; sent to HTTP trackers as its lower-cased name.</summary>
public enum AnnounceEvent
{
    None,
    Started,
    Stopped,
    Completed,
}

/// <summary>Peer-wire encryption (MSE/PE). Stored as a number in the torrent settings.</summary>
public enum EncryptionMode
{
    Disabled,
    Preferred,
    Required,
}

/// <summary>Which metainfo formats a torrent carries; a hybrid has both.</summary>
[Flags]
public enum TorrentVersion
{
    V1 = 1,
    V2 = 2,
    Hybrid = V1 | V2,
}

/// <summary>Peer wire message ids (BEP 3, BEP 5, BEP 6, BEP 10).</summary>
public enum PeerMessage : byte
{
    Choke = 0,
    Unchoke = 1,
    Interested = 2,
    NotInterested = 3,
    Have = 4,
    Bitfield = 5,
    Request = 6,
    Piece = 7,
    Cancel = 8,
    Port = 9,
    Suggest = 13,
    HaveAll = 14,
    HaveNone = 15,
    Reject = 16,
    RejectRequest = Reject,
    AllowedFast = 17,
    Extended = 20,
}

/// <summary>The order pieces are picked in. Stored as a number in resume data.</summary>
public enum PickMode
{
    RarestFirst,
    Sequential,
}

/// <summary>Lifecycle of one torrent.</summary>
public enum TorrentState
{
    Stopped,
    Checking,
    Downloading,
    /// <summary>Every piece is verified and the torrent serves it to others.</summary>
    Seeding,
    /// <summary>The name the Torrents page reads for a finished torrent; the same state as <see cref="Seeding"/>.</summary>
    Completed = Seeding,
    Error,
}
