namespace Privilix.Torrent;

/// <summary>
/// DHT error (KRPC error response).
/// </summary>
public sealed class DhtException : System.IO.IOException
{
    /// <summary>
    /// Derives from IOException, so existing I/O catch blocks also handle it.
    /// </summary>
    public DhtException(string message) : base(message) { }
}
