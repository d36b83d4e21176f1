using System.Buffers.Binary;
using System.Net;
using System.Text;

namespace Privilix.Torrent;

/// <summary>
/// Reads the contents of a DNS response far enough to get at the addresses it carries
/// and at how long it may be cached (RFC 2308). <c>System.Net.Dns</c> never exposes TTLs.
/// </summary>
internal static class DnsAnswers
{
    /// <summary>
    /// Section 1 is the answer section (RFC 1035 section 4.1); sections 2-3 are
    /// authority and additional.
    /// </summary>
    private readonly record struct Rr(int Section, ushort Type, uint Ttl, int DataOffset, int DataLength);

    /// <summary>
    /// The RCODE and the IPv4/IPv6 addresses the answer section carries.
    /// </summary>
    public static (int Rcode, IReadOnlyList<string> Addresses) Answers(ReadOnlySpan<byte> message)
    {
        // Under 12 bytes there is no full header; -1 marks that no RCODE could be read, distinct
        // from any real RCODE 0-15.
        if (message.Length < 12) return (-1, Array.Empty<string>());
        var rcode = message[3] & 0x0F;
        // QDCOUNT sits at offset 4 and ANCOUNT at 6, both big-endian.
        var qd = BinaryPrimitives.ReadUInt16BigEndian(message[4..]);
        var an = BinaryPrimitives.ReadUInt16BigEndian(message[6..]);
        var offset = 12;
        for (var i = 0; i < qd; i++)
        {       // skip the questions
            if (ReadName(message, ref offset) is null || offset + 4 > message.Length)
                return (rcode, Array.Empty<string>());
            // Each question ends in QTYPE and QCLASS, two bytes each.
            offset += 4;
        }
        var addresses = new List<string>();
        for (var i = 0; i < an; i++)
        {
            // A malformed record ends the scan but keeps the addresses already collected.
            if (ReadName(message, ref offset) is null || offset + 10 > message.Length) break;
            var type = BinaryPrimitives.ReadUInt16BigEndian(message[offset..]);
            // After the name come TYPE, CLASS, TTL and RDLENGTH, 2+2+4+2 = 10 bytes, so RDLENGTH
            // sits at offset 8.
            var rdLength = BinaryPrimitives.ReadUInt16BigEndian(message[(offset + 8)..]);
            offset += 10;
            if (offset + rdLength > message.Length) break;
            // The size test keeps a record whose type and length disagree away from IPAddress.
            if ((type == Wire.A && rdLength == 4) || (type == Wire.Aaaa && rdLength == 16))
                addresses.Add(new IPAddress(message.Slice(offset, rdLength)).ToString());
            offset += rdLength;
        }
        return (rcode, addresses);
    }

    /// <summary>
    /// How long the response may be cached: the smallest answer TTL, or for NODATA and
    /// NXDOMAIN the authority SOA's MINIMUM capped by the SOA record's own TTL
    /// (RFC 2308 section 5). Null where the response must not be cached.
    /// </summary>
    public static int? CacheTtl(ReadOnlySpan<byte> response)
    {
        if (response.Length < 12 || (response[2] & 0x80) == 0 || (response[2] & 2) != 0)
            return null;                                    // not a response, or truncated

        var rcode = response[3] & 0x0F;
        if (rcode is not (Wire.NoError or Wire.NxDomain)) return null;     // transient - don't cache

        // Records reads header counts from offset 4 without a length check, so it relies on the
        // 12-byte test above.
        var records = Records(response);
        if (records is null) return null;                   // truncated, maybe with real answers behind

        var answers = records.Where(r => r.Section == 1).ToList();
        // Held as long so any uint TTL fits before the one-day cap narrows it to int.
        long ttl;
        if (rcode == Wire.NoError && answers.Count > 0)
        {
            // Answer TTLs of 300 and 60 give 60.
            ttl = answers.Min(r => r.Ttl);
        }
        else
        {
            // NODATA (NOERROR, empty answer section) or NXDOMAIN. The TTL is the owner name's
            // SOA MINIMUM (its last uint32), capped by the SOA record's own TTL.
            var soa = records.FirstOrDefault(r => r.Section == 2 && r.Type == 6);
            // FirstOrDefault yields a default Rr with Type 0 when no SOA exists, so this test is
            // also the not-found check.
            if (soa.Type != 6) return null;
            var rdataOffset = soa.DataOffset;
            // RDATA names may be compressed; ReadName follows pointers anywhere in the message.
            if (ReadName(response, ref rdataOffset) is null    // MNAME
                || ReadName(response, ref rdataOffset) is null // RNAME
                || rdataOffset + 20 > response.Length)         // serial refresh retry expire minimum
                return null;
            // MINIMUM is the fifth uint32, 16 bytes past the end of RNAME.
            var minimum = BinaryPrimitives.ReadUInt32BigEndian(response[(rdataOffset + 16)..]);
            // An SOA TTL of 3600 with MINIMUM 300 gives 300.
            ttl = Math.Min(soa.Ttl, minimum);
        }
        // Zero means do not cache; anything above 86,400 is clamped, so 604,800 becomes 86,400 and
        // the int cast cannot overflow.
        return ttl > 0 ? (int)Math.Min(ttl, 86400) : null;
    }

    /// <summary>
    /// Every record of the three sections in wire order, or null once any record runs past the end.
    /// </summary>
    private static List<Rr>? Records(ReadOnlySpan<byte> message)
    {
        var qd = BinaryPrimitives.ReadUInt16BigEndian(message[4..]);
        var offset = 12;
        for (var i = 0; i < qd; i++)
        {   // skip the questions
            if (ReadName(message, ref offset) is null || offset + 4 > message.Length) return null;
            offset += 4;
        }
        var records = new List<Rr>();
        for (var section = 1; section <= 3; section++)
        {
            // Section 1 reads offset 6 (ANCOUNT), 2 reads 8 (NSCOUNT), 3 reads 10 (ARCOUNT).
            var count = BinaryPrimitives.ReadUInt16BigEndian(message[(4 + section * 2)..]);
            for (var i = 0; i < count; i++)
            {
                if (ReadName(message, ref offset) is null || offset + 10 > message.Length) return null;
                var type = BinaryPrimitives.ReadUInt16BigEndian(message[offset..]);
                var ttl = BinaryPrimitives.ReadUInt32BigEndian(message[(offset + 4)..]);
                var rdLength = BinaryPrimitives.ReadUInt16BigEndian(message[(offset + 8)..]);
                if (offset + 10 + rdLength > message.Length) return null;
                // DataOffset is absolute in the message, so names inside RDATA can still be
                // resolved from it.
                records.Add(new Rr(section, type, ttl, offset + 10, rdLength));
                offset += 10 + rdLength;
            }
        }
        return records;
    }

    /// <summary>
    /// Decodes a name, following compression pointers. Pointer-following
    /// is capped so a malicious response can't loop forever.
    /// </summary>
    private static string? ReadName(ReadOnlySpan<byte> message, ref int offset)
    {
        var name = new StringBuilder();
        var pos = offset;
        var jumped = false;
        var jumps = 0;
        while (true)
        {
            if (pos >= message.Length) return null;
            var length = message[pos];
            if (length == 0) { pos++; break; }
            // Top bits 11 mark a pointer with an absolute 14-bit target: 0xC0 0x0C points at
            // offset 12, the first question name.
            if ((length & 0xC0) == 0xC0)
            {
                if (pos + 1 >= message.Length || ++jumps > 16) return null;
                var target = ((length & 0x3F) << 8) | message[pos + 1];
                if (!jumped) offset = pos + 2;     // the caller's offset resumes after the first pointer
                jumped = true;
                pos = target;
                continue;
            }
            if (pos + 1 + length > message.Length || name.Length > 255) return null;
            if (name.Length != 0) name.Append('.');
            name.Append(Encoding.ASCII.GetString(message.Slice(pos + 1, length)));
            pos += 1 + length;
        }
        // After a pointer, offset already sits past the first pointer; pos is elsewhere in the
        // message.
        if (!jumped) offset = pos;
        return name.ToString().ToLowerInvariant();   // DNS names are case-insensitive
    }
}
