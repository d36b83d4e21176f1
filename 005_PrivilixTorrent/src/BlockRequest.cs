namespace Privilix.Torrent;

/// <summary>
/// One request for a block of a piece. Offsets are within the piece, not the torrent.
/// </summary>
public readonly record struct BlockRequest(int Piece, int Offset, int Length)
{
    /// <summary>
    /// The block size everyone requests.
    /// Peers drop you for asking for a block larger than this.
    /// </summary>
    public const int Size = 16 * 1024;
}
