namespace Privilix.Torrent;

/// <summary>
/// The eight reserved bytes in the handshake. Which extensions a peer understands lasts for the
/// whole connection, so asking afterwards is no use.
/// </summary>
public static class Reserved
{
    /// <summary>
    /// Each flag is ORed into its own bit, so the checks below read back exactly what this sets.
    /// </summary>
    public static byte[] Ours()
    {
        var bytes = new byte[8];

        // Extension protocol: metadata, and later peer exchange and more.
        bytes[5] |= 0x10;

        // Fast extension: a peer that has every piece says so in one byte, and can reject.
        bytes[7] |= 0x04;

        // Kademlia DHT, when we have one: its port then rides the handshake.
        bytes[7] |= 0x01;

        return bytes;
    }

    /// <summary>
    /// These read the peer's bytes at the positions Ours sets; a span shorter than eight throws.
    /// </summary>
    public static bool Extensions(ReadOnlySpan<byte> r) => (r[5] & 0x10) != 0;
    public static bool Fast(ReadOnlySpan<byte> r) => (r[7] & 0x04) != 0;
    public static bool Dht(ReadOnlySpan<byte> r) => (r[7] & 0x01) != 0;
}
