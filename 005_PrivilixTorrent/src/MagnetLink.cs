/*
 * Turns a magnet URI into its info hashes, name, trackers, web seeds and peer hints, and builds a
 * magnet URI back from a Metainfo. TryParse splits the query on '&', lowercases each key,
 * unescapes each value and picks fields by key. Unknown keys and values that fail their checks are
 * dropped without failing the parse; only the lack of any decodable hash makes it fail. DecodeHash
 * accepts hex for either hash version, and Base32 handles the 32-character form of the v1 hash.
 */
using System.Globalization;
using System.Net;

namespace Privilix.Torrent;

/// <summary>
/// A magnet URI: <c>magnet:?xt=urn:btih:…&amp;dn=…&amp;tr=…&amp;ws=…&amp;x.pe=…</c>.
/// <para>
/// <c>xt=urn:btih:</c> is the v1 info hash (base 32 or hex); <c>xt=urn:btmh:1220</c> is
/// the v2 hash — both may appear, which is how BEP 52 transitional magnets work.
/// <c>x.pe</c> peer hints carry straight through to <see cref="Peers"/>.
/// </para>
/// </summary>
public sealed record MagnetLink(
    byte[]? InfoHashV1, byte[]? InfoHashV2, string? Name,
    IReadOnlyList<string> Trackers, IReadOnlyList<string> WebSeeds)
{
    /// <summary>
    /// Set only through the initializer, so a link built with the plain constructor has no peers.
    /// </summary>
    public IReadOnlyList<IPEndPoint> Peers { get; init; } = [];

    /// <summary>The v1 hash, or the first 20 bytes of the v2 one if it's a pure v2 magnet.</summary>
    public byte[] InfoHash => InfoHashV1 ?? InfoHashV2![..20];

    public static bool TryParse(string text, out MagnetLink? link)
    {
        link = null;
        // The prefix check ignores case and leading whitespace, so "  MAGNET:?xt=..." is accepted.
        if (string.IsNullOrWhiteSpace(text) || !text.TrimStart().StartsWith("magnet:?", StringComparison.OrdinalIgnoreCase))
            return false;

        byte[]? v1 = null, v2 = null;
        string? name = null;
        List<string> trackers = [], webSeeds = [];
        List<IPEndPoint> peers = [];

        var query = text.Trim()["magnet:?".Length..];
        foreach (var pair in query.Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            var eq = pair.IndexOf('=', StringComparison.Ordinal);
            // Skips pairs with no '=' or with an empty key, such as "=abc".
            if (eq <= 0) continue;
            var key = pair[..eq].ToLowerInvariant();
            // '+' is turned into a space before unescaping, so a literal plus survives only when
            // written as %2B.
            var value = Uri.UnescapeDataString(pair[(eq + 1)..].Replace('+', ' '));

            switch (key)
            {
                // A later xt of the same kind replaces the value an earlier one set.
                case "xt" or "xt.1" or "xt.2":
                    if (value.StartsWith("urn:btih:", StringComparison.OrdinalIgnoreCase))
                        v1 = DecodeHash(value["urn:btih:".Length..], 20);
                    else if (value.StartsWith("urn:btmh:1220", StringComparison.OrdinalIgnoreCase))
                        v2 = DecodeHash(value["urn:btmh:1220".Length..], 32);
                    break;
                case "dn": name = value; break;
                // The when guards mean a relative or malformed tracker or web seed URL matches no
                // case and is silently dropped.
                case "tr" when Uri.IsWellFormedUriString(value, UriKind.Absolute): trackers.Add(value); break;
                case "ws" when Uri.IsWellFormedUriString(value, UriKind.Absolute): webSeeds.Add(value); break;
                // Endpoints with port 0 are rejected, since no peer can be dialled there.
                case "x.pe" when IPEndPoint.TryParse(value, out var pe) && pe.Port > 0: peers.Add(pe); break;
            }
        }

        // A link with a name and trackers but no usable hash still fails.
        if (v1 is null && v2 is null) return false;
        link = new MagnetLink(v1, v2, name, trackers, webSeeds) { Peers = peers };
        return true;
    }

    public static MagnetLink Parse(string text)
        => TryParse(text, out var link) ? link! : throw new FormatException("Not a magnet link with an info hash.");

    public static string For(Metainfo meta)
    {
        ArgumentNullException.ThrowIfNull(meta);
        List<string> parts = [];
        if (meta.InfoHashV1 is { } v1) parts.Add("xt=urn:btih:" + Convert.ToHexStringLower(v1));
        // The v2 hash gets the same "1220" prefix that TryParse strips, so For and TryParse
        // round-trip both hashes.
        if (meta.InfoHashV2 is { } v2) parts.Add("xt=urn:btmh:1220" + Convert.ToHexStringLower(v2));
        parts.Add("dn=" + Uri.EscapeDataString(meta.Name));
        // Trackers from every tier are flattened in order, so the tier grouping is not kept in the
        // URI.
        parts.AddRange(from t in meta.AnnounceTiers from tr in t select "tr=" + Uri.EscapeDataString(tr));
        // xl is advisory: lets a client without the metainfo yet report progress and
        // decide whether it has room before the .torrent arrives.
        parts.Add("xl=" + meta.TotalLength.ToString(CultureInfo.InvariantCulture));
        return "magnet:?" + string.Join('&', parts);
    }

    private static byte[]? DecodeHash(string text, int bytes)
    {
        text = text.Trim();
        // Hex needs exactly two characters per byte: 40 for a v1 hash, 64 for v2.
        if (text.Length == bytes * 2 && text.All(Uri.IsHexDigit))
            return Convert.FromHexString(text);
        // Base32 is tried only for v1: 32 characters of 5 bits each give 160 bits, exactly 20
        // bytes.
        if (bytes == 20 && text.Length == 32)
            return Base32.Decode(text);
        return null;
    }
}

internal static class Base32
{
    private const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

    /// <summary>
    /// Returns null on any character outside the alphabet, '=' padding included.
    /// </summary>
    public static byte[]? Decode(string text)
    {
        int buffer = 0, bits = 0;
        var output = new List<byte>();
        foreach (var ch in text.ToUpperInvariant())
        {
            var value = Alphabet.IndexOf(ch, StringComparison.Ordinal);
            if (value < 0) return null;
            buffer = (buffer << 5) | value;
            bits += 5;
            // Each character adds 5 bits and bits stays below 13, so at most one byte comes out
            // per character; leftover low bits are dropped.
            if (bits >= 8) { output.Add((byte)(buffer >> (bits - 8))); bits -= 8; }
        }
        return [.. output];
    }
}
