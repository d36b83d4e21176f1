using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;

namespace Privilix.Torrent;

/// <summary>
/// A blocklist of IP ranges, eMule/PeerGuardian "DAT" format: one range per line,
/// <c>start - end</c> with an optional <c>description</c> before a colon. Lines
/// starting with <c>#</c> are ignored, as are lines we can't parse.
/// </summary>
public sealed class IpFilter
{
    /// <summary>
    /// No ranges in either family, so Contains always returns false.
    /// </summary>
    public static IpFilter Empty { get; } = new([], [], 0);

    private readonly (uint Lo, uint Hi)[] _v4;
    private readonly (UInt128 Lo, UInt128 Hi)[] _v6;

    private IpFilter((uint Lo, uint Hi)[] v4, (UInt128 Lo, UInt128 Hi)[] v6, int skipped)
        => (_v4, _v6, Skipped) = (v4, v6, skipped);

    /// <summary>Ranges loaded. Lines that didn't parse aren't counted.</summary>
    public int Count => _v4.Length + _v6.Length;

    /// <summary>Lines in the list that weren't recognizable ranges.</summary>
    public int Skipped { get; }

    public bool Contains(IPAddress address)
    {
        ArgumentNullException.ThrowIfNull(address);
        if (address.IsIPv4MappedToIPv6)            // ::ffff:a.b.c.d is checked against the v4 list
            address = address.MapToIPv4();

        if (address.AddressFamily == AddressFamily.InterNetwork)
            return Find(_v4, V4(address));
        if (address.AddressFamily == AddressFamily.InterNetworkV6)
            return Find(_v6, V6(address));

        return false;         // other address families are never blocked
    }

    // Lists run to hundreds of thousands of ranges; linear scan on every connect would be silly.
    private static bool Find<T>((T Lo, T Hi)[] ranges, T value) where T : IComparable<T>
    {
        // This relies on the ranges being sorted by Lo with no overlaps, which Merge guarantees.
        // At most one range can hold the value, and each step drops the half that can't.
        var lo = 0; var hi = ranges.Length - 1;
        while (lo <= hi)
        {
            var mid = (lo + hi) / 2;
            if (ranges[mid].Hi.CompareTo(value) < 0) lo = mid + 1;
            else if (ranges[mid].Lo.CompareTo(value) > 0) hi = mid - 1;
            else return true;
        }
        return false;
    }

    public static IpFilter Load(string path) => Parse(File.ReadAllText(path));

    public static IpFilter Parse(string text)
    {
        ArgumentNullException.ThrowIfNull(text);
        var v4 = new List<(uint, uint)>();
        var v6 = new List<(UInt128, UInt128)>();
        var skipped = 0;

        // Each line is trimmed, so files with CRLF endings lose the '\r' as well. Blank and '#'
        // lines are not counted in Skipped.
        foreach (var raw in text.Split('\n'))
        {
            var line = raw.Trim();
            if (line.Length == 0 || line[0] == '#') continue;

            // "desc:1.2.3.0 - 1.2.3.255" — strip through the last colon only when there's a
            // dash after it and the line holds no "::".
            var spec = line;
            // A line holding "::" is IPv6, so its last colon belongs to an address and isn't a
            // description separator.
            if (line.LastIndexOf(':') is var c and > 0 && !line.Contains("::", StringComparison.Ordinal)
                && line.AsSpan(c + 1).IndexOf('-') >= 0)
                spec = line[(c + 1)..];

            var comma = spec.IndexOf(',', StringComparison.Ordinal);   // trailing "access level" field
            if (comma > 0) spec = spec[..comma];

            // A range whose ends are different families also counts as skipped, in the else below.
            if (!TryParseRange(spec.Trim(), out var start, out var end)) { skipped++; continue; }

            if (start.AddressFamily == AddressFamily.InterNetwork && end.AddressFamily == AddressFamily.InterNetwork)
            {
                var (lo, hi) = (V4(start), V4(end));
                v4.Add(lo <= hi ? (lo, hi) : (hi, lo));            // some lists write them backwards
            }
            else if (start.AddressFamily == AddressFamily.InterNetworkV6 && end.AddressFamily == AddressFamily.InterNetworkV6)
            {
                var (lo, hi) = (V6(start), V6(end));
                v6.Add(lo <= hi ? (lo, hi) : (hi, lo));
            }
            else skipped++;
        }

        // Merge sorts and coalesces the ranges so Find can binary-search them.
        return new IpFilter(Merge(v4), Merge(v6), skipped);
    }

    /// <summary>Accepts "1.2.3.4", "1.2.3.4 - 1.2.3.9", or "1.2.3.0/24".</summary>
    private static bool TryParseRange(string range, out IPAddress start, out IPAddress end)
    {
        end = start = IPAddress.None;
        var dash = range.IndexOf('-', StringComparison.Ordinal);
        // The dash form is tried before CIDR or a single address. IP addresses never contain a
        // dash, so a dash always means a range.
        if (dash > 0)
        {
            // eMule DAT pads octets with leading zeros ("001.002.003.000"); the canonical
            // decimal form is what's meant — strip them.
            return IPAddress.TryParse(Normalize(range[..dash]), out start)
                && IPAddress.TryParse(Normalize(range[(dash + 1)..]), out end);
        }

        var slash = range.IndexOf('/', StringComparison.Ordinal);
        // NumberStyles.None rejects signs and spaces, so the prefix length can't be negative.
        if (slash > 0 && IPAddress.TryParse(range[..slash], out var network)
            && int.TryParse(range.AsSpan(slash + 1), System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out var bits))
        {
            if (network.AddressFamily == AddressFamily.InterNetwork && bits <= 32)
            {
                var mask = bits == 0 ? 0 : unchecked((uint)(-1 << (32 - bits)));
                var lo = V4(network) & mask;
                start = FromV4(lo);
                end = FromV4(lo | ~mask);
                return true;
            }
            if (network.AddressFamily == AddressFamily.InterNetworkV6 && bits <= 128)
            {
                // UInt128 shifts also wrap at the type's width, hence the same special case for
                // /0.
                var mask = bits == 0 ? UInt128.Zero : UInt128.MaxValue << (128 - bits);
                var lo = V6(network) & mask;
                start = FromV6(lo);
                end = FromV6(lo | ~mask);
                return true;
            }
            return false;
        }

        if (IPAddress.TryParse(range, out var single))
        {
            start = end = single;
            return true;
        }
        return false;
    }

    private static string Normalize(string address)
    {
        address = address.Trim();
        return address.Contains(':', StringComparison.Ordinal)
            ? address                                          // IPv6 — parser handles its own zeros
            : string.Join('.', address.Split('.').Select(o => o.TrimStart('0') is { Length: > 0 } t ? t : "0"));
    }

    /// <summary>Sorted, with overlapping ranges coalesced.</summary>
    private static (T Lo, T Hi)[] Merge<T>(List<(T Lo, T Hi)> ranges) where T : IComparable<T>
    {
        if (ranges.Count == 0) return [];
        // This sorts the caller's list in place. A range that starts at or before the previous end
        // is folded into it, so 1–5 then 3–9 becomes 1–9. Ranges that only touch, such as 1–5 and
        // 6–9, stay separate, and Find handles them either way.
        ranges.Sort((a, b) => a.Lo.CompareTo(b.Lo));
        var merged = new List<(T, T)> { ranges[0] };
        foreach (var (lo, hi) in ranges.Skip(1))
        {
            var (mlo, mhi) = merged[^1];
            if (lo.CompareTo(mhi) <= 0) merged[^1] = (mlo, hi.CompareTo(mhi) > 0 ? hi : mhi);
            else merged.Add((lo, hi));
        }
        return [.. merged];
    }

    /// <summary>
    /// Big-endian reads make numeric order match address order, which the sort and the search both
    /// depend on.
    /// </summary>
    private static uint V4(IPAddress a) => BinaryPrimitives.ReadUInt32BigEndian(a.GetAddressBytes());
    private static IPAddress FromV4(uint v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteUInt32BigEndian(b, v); return new IPAddress(b); }
    private static UInt128 V6(IPAddress a) => BinaryPrimitives.ReadUInt128BigEndian(a.GetAddressBytes());
    private static IPAddress FromV6(UInt128 v) { Span<byte> b = stackalloc byte[16]; BinaryPrimitives.WriteUInt128BigEndian(b, v); return new IPAddress(b); }
}
