using System.Buffers.Binary;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Privilix.Torrent;

/// <summary>
/// Our peer id. 20 bytes, and the convention is that the first eight say who wrote the client:
/// "-" then two letters for the client and four for its version, then a dash. "XG" is ours.
/// </summary>
public static class PeerId
{
    public static byte[] New()
    {
        var bytes = new byte[20];
        Encoding.ASCII.GetBytes("-XG1000-").CopyTo(bytes, 0);
        // Bytes eight to twenty are random, so two clients of the same version still differ.
        RandomNumberGenerator.Fill(bytes.AsSpan(8));
        return bytes;
    }

    /// <summary>
    /// An ordinary client's id: no client prefix, so trackers count it like any other.
    /// </summary>
    public static byte[] Anonymous()
    {
        // No prefix, so ClientName reads this as "Unknown".
        var bytes = new byte[20];
        RandomNumberGenerator.Fill(bytes);
        return bytes;
    }

    /// <summary>
    /// Who a peer claims to be, taken from its id. "-XG1000-" reads back as "XeroGent 1.0", so
    /// a log line says what was talking at the other end instead of twenty random bytes.
    /// </summary>
    public static string ClientName(ReadOnlySpan<byte> id)
    {
        // Both formats below read up to byte seven, so a shorter id is never parsed.
        if (id.Length < 8)
        {
            return "Unknown";
        }

        // A dash at 0 and at 7, two client letters, four version characters: "-qB4250-" reads
        // "qBittorrent 4.2.5".
        if (id[0] == '-' && id[7] == '-')
        {
            var pair = Encoding.ASCII.GetString(id.Slice(1, 2));
            var version = Encoding.ASCII.GetString(id.Slice(3, 4));
            var name = pair switch
            {
                "qB" => "qBittorrent",
                "TR" => "Transmission",
                "DE" => "Deluge",
                "UT" => "µTorrent",
                "BT" => "BitTorrent",
                "LT" or "lt" => "libtorrent",
                "AZ" => "Vuze",
                "BI" => "BiglyBT",
                "TX" => "Tixati",
                "XG" => "XeroGent",
                "FD" => "Free Download Manager",
                "AR" => "Ares",
                "WW" => "WebTorrent",
                _ => pair,
            };

            return name + " " + VersionText(version);
        }

        // The formats that came before put the tag and the version somewhere else.
        if (id[0] == 'M')
        {
            // The six bytes after the M have dashes turned to dots and outer dots trimmed:
            // "M7-4-3--" reads "Mainline 7.4.3".
            return "Mainline " + Encoding.ASCII.GetString(id.Slice(1, 6)).Replace('-', '.').Trim('.');
        }

        return "Unknown";
    }

    /// <summary>
    /// "1003" reads "1.0.0.3", trailing zeros are dropped down to two parts, so "4200" reads
    /// "4.2", and a letter counts from ten, so "A" reads "10". A version written any other way is
    /// left exactly as it was written.
    /// </summary>
    private static string VersionText(string v)
    {
        if (v.Length != 4 || !v.All(char.IsAsciiLetterOrDigit))
        {
            return v;
        }

        var parts = v
            .TrimEnd('0')
            .Select(c => char.IsDigit(c) ? c.ToString() : (c - 'A' + 10).ToString(CultureInfo.InvariantCulture))
            .ToList();

        // An all-zero version trims to nothing and reads "0.0"; "1000" trims to "1" and reads
        // "1.0".
        while (parts.Count < 2)
        {
            parts.Add("0");
        }

        return string.Join('.', parts);
    }
}
