/*
 * Builds the byte tail of a ZIP64 archive and joins the CRC-32 values of chunks.
 * BuildCentralDirectory takes the finished entry list and the offset where the directory will
 * land. From these it produces one buffer: a central record per entry, then the ZIP64 end record,
 * its locator and the classic end record, each pointing back at the earlier parts by offset.
 * Crc32Combine folds (CRC, length) pairs into the CRC of the joined data, using GF(2) matrices
 * that carry a CRC across runs of zero bytes.
 */
using System.Buffers.Binary;
using System.Text;

namespace Privilix.CopyEngine.Zip;

/// <summary>The archive's tail: a ZIP64 central directory, and the CRC arithmetic that joins chunk CRCs.</summary>
public sealed partial class ParallelZipWriter
{
    /// <summary>
    /// The central directory for <paramref name="entries"/>, starting at <paramref name="position"/>,
    /// followed by the ZIP64 end record, its locator and the classic end record. Every size and
    /// offset goes in the ZIP64 extra field. The local headers carry each file's own time; the
    /// directory stamps the time the archive was finished.
    /// </summary>
    private static byte[] BuildCentralDirectory(IReadOnlyList<ZipEntryInfo> entries, long position)
    {
        var (time, date) = DosTime(DateTime.Now);
        using var stream = new MemoryStream();
        // One reused buffer: the 46-byte fixed central header, then a 28-byte ZIP64 extra field
        // made of a 4-byte tag and size followed by three 8-byte values.
        var record = new byte[46 + 28];
        foreach (var entry in entries)
        {
            var name = Encoding.UTF8.GetBytes(entry.Name);
            var span = record.AsSpan();
            // Cleared for each entry because the buffer is reused, so the fields written nowhere
            // below (comment length, disk start, attributes) read as zero.
            span.Clear();
            BinaryPrimitives.WriteUInt32LittleEndian(span, 0x02014b50);
            BinaryPrimitives.WriteUInt16LittleEndian(span[4..], 45);
            BinaryPrimitives.WriteUInt16LittleEndian(span[6..], 45);
            // Bit 11 marks the name as UTF-8, matching the Encoding.UTF8 bytes above.
            BinaryPrimitives.WriteUInt16LittleEndian(span[8..], 0x0800);
            BinaryPrimitives.WriteUInt16LittleEndian(span[10..], 8);
            BinaryPrimitives.WriteUInt16LittleEndian(span[12..], time);
            BinaryPrimitives.WriteUInt16LittleEndian(span[14..], date);
            BinaryPrimitives.WriteUInt32LittleEndian(span[16..], entry.Crc32);
            // All-ones sizes here and at offset 42 tell readers to take the real values from the
            // ZIP64 extra field.
            BinaryPrimitives.WriteUInt32LittleEndian(span[20..], uint.MaxValue);
            BinaryPrimitives.WriteUInt32LittleEndian(span[24..], uint.MaxValue);
            BinaryPrimitives.WriteUInt16LittleEndian(span[28..], (ushort)name.Length);
            BinaryPrimitives.WriteUInt16LittleEndian(span[30..], 28);
            BinaryPrimitives.WriteUInt32LittleEndian(span[42..], uint.MaxValue);
            stream.Write(span[..46]);
            stream.Write(name);
            // Written separately because the name bytes sit between the fixed header and the extra
            // field; the 24 data bytes are uncompressed size, compressed size and header offset,
            // in that order.
            var extra = span[46..];
            BinaryPrimitives.WriteUInt16LittleEndian(extra, 0x0001);
            BinaryPrimitives.WriteUInt16LittleEndian(extra[2..], 24);
            BinaryPrimitives.WriteInt64LittleEndian(extra[4..], entry.Length);
            BinaryPrimitives.WriteInt64LittleEndian(extra[12..], entry.CompressedLength);
            BinaryPrimitives.WriteInt64LittleEndian(extra[20..], entry.HeaderOffset);
            stream.Write(extra);
        }

        // Taken before the end records are added, so it counts only the central records.
        var directorySize = stream.Length;
        var end = new byte[56 + 20 + 22];
        var tail = end.AsSpan();
        BinaryPrimitives.WriteUInt32LittleEndian(tail, 0x06064b50);
        // The ZIP64 end record's size without its first 12 bytes: 56 - 12 = 44.
        BinaryPrimitives.WriteInt64LittleEndian(tail[4..], 44);
        BinaryPrimitives.WriteUInt16LittleEndian(tail[12..], 45);
        BinaryPrimitives.WriteUInt16LittleEndian(tail[14..], 45);
        BinaryPrimitives.WriteInt64LittleEndian(tail[24..], entries.Count);
        BinaryPrimitives.WriteInt64LittleEndian(tail[32..], entries.Count);
        BinaryPrimitives.WriteInt64LittleEndian(tail[40..], directorySize);
        BinaryPrimitives.WriteInt64LittleEndian(tail[48..], position);
        var locator = tail[56..];
        BinaryPrimitives.WriteUInt32LittleEndian(locator, 0x07064b50);
        // The ZIP64 end record starts right after the directory: with position 1000 and a 200-byte
        // directory it is at 1200, the locator at 1256 and the classic record at 1276.
        BinaryPrimitives.WriteInt64LittleEndian(locator[8..], position + directorySize);
        BinaryPrimitives.WriteUInt32LittleEndian(locator[16..], 1);
        var classic = tail[76..];
        BinaryPrimitives.WriteUInt32LittleEndian(classic, 0x06054b50);
        BinaryPrimitives.WriteUInt16LittleEndian(classic[8..], ushort.MaxValue);
        BinaryPrimitives.WriteUInt16LittleEndian(classic[10..], ushort.MaxValue);
        BinaryPrimitives.WriteUInt32LittleEndian(classic[12..], uint.MaxValue);
        BinaryPrimitives.WriteUInt32LittleEndian(classic[16..], uint.MaxValue);
        stream.Write(end);
        return stream.ToArray();
    }

    /// <summary>CRC-32 of joined data from the CRCs and lengths of its parts (zlib's crc32_combine).</summary>
    internal static class Crc32Combine
    {
        /// <summary>
        /// Seeded with 0: combining 0 with the first part yields that part's CRC, because the
        /// zero-extension operator maps 0 to 0.
        /// </summary>
        public static uint CombineAll(IEnumerable<(uint Crc, long Length)> parts)
            => parts.Aggregate(0u, (crc, part) => Combine(crc, part.Crc, part.Length));

        public static uint Combine(uint first, uint second, long secondLength)
        {
            // An empty second part leaves the first CRC unchanged.
            if (secondLength <= 0)
            {
                return first;
            }
            // Operators that append one, then two, four, ... zero bits to a CRC.
            var even = new uint[32];
            var odd = new uint[32];
            // The operator for one zero bit: column 0 is the reflected CRC-32 polynomial, and the
            // other columns shift a bit down by one.
            odd[0] = 0xEDB88320;
            for (var n = 1; n < 32; n++)
            {
                odd[n] = 1u << (n - 1);
            }
            // Two squarings give the two-bit and then four-bit operators, so the first squaring
            // inside the loop yields one zero byte.
            Square(even, odd);
            Square(odd, even);
            // Walks the length's bits from low to high, squaring up to 1, 2, 4, ... zero bytes and
            // applying the operator where a bit is set; length 5 (binary 101) applies the 1-byte
            // and 4-byte operators.
            do
            {
                Square(even, odd);
                if ((secondLength & 1) != 0) first = Times(even, first);
                secondLength >>= 1;
                if (secondLength == 0) break;
                Square(odd, even);
                if ((secondLength & 1) != 0) first = Times(odd, first);
                secondLength >>= 1;
            }
            while (secondLength != 0);
            // The first CRC, carried across the second part's length and XORed with the second
            // CRC, is the CRC of the two parts joined.
            return first ^ second;
        }

        private static uint Times(uint[] matrix, uint vector)
        {
            // XOR of the matrix columns whose bit is set in vector; the loop stops once no set
            // bits remain.
            var sum = 0u;
            for (var i = 0; vector != 0; i++, vector >>= 1)
            {
                if ((vector & 1) != 0) sum ^= matrix[i];
            }
            return sum;
        }

        private static void Square(uint[] square, uint[] matrix)
        {
            // Column n of the square is matrix applied to its own column n; the two arrays must
            // differ, as they do at each call here.
            for (var n = 0; n < 32; n++)
            {
                square[n] = Times(matrix, matrix[n]);
            }
        }
    }
}
