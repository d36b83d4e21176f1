/*
 * Produces and checks the bytes used to overwrite files: all zeros, all ones, or a random stream
 * that is recomputed from a 64-bit key and the absolute byte offset rather than stored. Each
 * 8-byte word at absolute word index n is Mix(key + n * Golden), so writing and later verification
 * agree without keeping the pass in memory. FileKey derives a per-file key from a pass key, and
 * NewKey supplies a fresh one. The parallel variants split large random spans into 1 MiB slices
 * that are filled or scanned independently, then fall back to the serial methods for small or
 * constant patterns.
 */
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Privilix.Core.Deletion;

namespace Privilix.CopyEngine.Erase;

/// <summary>
/// Deterministic erase-pattern generation. The random pattern is a pure function of (key, absolute file offset):
/// the same bytes are reproduced for writing and verification without buffering a pass, so a multi-hundred-MB
/// pass streams through constant memory.
/// The absolute 64-bit word index feeds a splitmix64 finaliser, and large spans are sliced across cores.
/// </summary>
public static class ErasePatternGenerator
{
    private const ulong Golden = 0x9E37_79B9_7F4A_7C15UL;
    /// <summary>
    /// Spans shorter than 1 MiB stay on the calling thread. The slice size is a multiple of 8, so
    /// an aligned base offset keeps every slice offset aligned too.
    /// </summary>
    private const int ParallelThreshold = 1 << 20;
    private const int SliceBytes = 1 << 20;

    // A fresh 64-bit key from the CSPRNG.
    public static ulong NewKey()
    {
        Span<byte> key = stackalloc byte[8];
        RandomNumberGenerator.Fill(key);
        // The eight random bytes are read in the machine's native byte order.
        return MemoryMarshal.Read<ulong>(key);
    }

    /// <summary>
    /// Adding 1 keeps file index 0 from contributing zero, so every file's key differs from the
    /// pass key even before mixing.
    /// </summary>
    public static ulong FileKey(ulong passKey, int fileIndex) => Mix(passKey ^ ((ulong)(fileIndex + 1) * 0xD1B5_4A32_D192_ED03UL));

    // splitmix64 finaliser.
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static ulong Mix(ulong z)
    {
        z = (z ^ (z >> 30)) * 0xBF58_476D_1CE4_E5B9UL;
        z = (z ^ (z >> 27)) * 0x94D0_49BB_1331_11EBUL;
        return z ^ (z >> 31);
    }

    /// <summary>
    /// Zeros and Ones ignore both offset and key; any other enum value produces the keyed random
    /// stream.
    /// </summary>
    public static void Fill(Span<byte> destination, long offset, ErasePattern pattern, ulong key)
    {
        switch (pattern)
        {
            case ErasePattern.Zeros:
                destination.Clear();
                break;
            case ErasePattern.Ones:
                destination.Fill(0xFF);
                break;
            default:
                FillRandom(destination, offset, key);
                break;
        }
    }

    // Large writes: slice along 8-byte-aligned boundaries (1 MiB slices) across cores.
    public static void FillParallel(Memory<byte> destination, long offset, ErasePattern pattern, ulong key)
    {
        if (pattern != ErasePattern.Random || destination.Length < ParallelThreshold)
        {
            Fill(destination.Span, offset, pattern, key);
            return;
        }

        const int slice = SliceBytes;
        // Ceiling division: a 2.5 MiB buffer gives 3 slices, the last one 0.5 MiB long.
        var count = (destination.Length + slice - 1) / slice;
        Parallel.For(0, count, i =>
        {
            var start = i * slice;
            var length = Math.Min(slice, destination.Length - start);
            // Passing offset + start makes each slice produce exactly the bytes a single serial
            // fill would have written there.
            FillRandom(destination.Span.Slice(start, length), offset + start, key);
        });
    }

    /// <summary>Index of the first byte in <paramref name="data"/> not matching the expected pattern byte-for-byte, or -1.</summary>
    public static int FindMismatch(ReadOnlySpan<byte> data, long offset, ErasePattern pattern, ulong key)
    {
        switch (pattern)
        {
            case ErasePattern.Zeros:
                return data.IndexOfAnyExcept((byte)0);
            case ErasePattern.Ones:
                return data.IndexOfAnyExcept((byte)0xFF);
            default:
                // The random stream is defined per whole word, so an unaligned start would not
                // line up with the words that were written.
                if (offset % 8 != 0)
                {
                    throw new ArgumentException("Random pattern offsets must be multiples of 8.", nameof(offset));
                }

                // The cast keeps only whole words; up to 7 trailing bytes are checked separately
                // below.
                var words = MemoryMarshal.Cast<byte, ulong>(data);
                var wordIndex = (ulong)(offset / 8);
                for (var i = 0; i < words.Length; i++)
                {
                    var diff = words[i] ^ Mix(key + ((wordIndex + (ulong)i) * Golden));
                    if (diff != 0)
                    {
                        // On a little-endian machine the lowest set bit of diff lies in the
                        // earliest differing byte. For example, diff 0x00FF0000 has 16 trailing
                        // zeros, giving byte 2 of that word.
                        return (i * 8) + (BitOperations.TrailingZeroCount(diff) / 8);
                    }
                }

                // For a 13-byte span there is 1 whole word and a tail of 5 bytes, compared against
                // the first 5 bytes of the next word's keystream, as FillRandom writes them.
                var tail = data.Length % 8;
                if (tail > 0)
                {
                    Span<byte> keystream = stackalloc byte[8];
                    MemoryMarshal.Write(keystream, Mix(key + ((wordIndex + (ulong)words.Length) * Golden)));
                    for (var i = 0; i < tail; i++)
                    {
                        if (data[(words.Length * 8) + i] != keystream[i])
                        {
                            return (words.Length * 8) + i;
                        }
                    }
                }

                return -1;
        }
    }

    public static int FindMismatchParallel(ReadOnlyMemory<byte> data, long offset, ErasePattern pattern, ulong key)
    {
        if (pattern != ErasePattern.Random || data.Length < ParallelThreshold)
        {
            return FindMismatch(data.Span, offset, pattern, key);
        }

        const int slice = SliceBytes;
        var count = (data.Length + slice - 1) / slice;
        // int.MaxValue serves as the "no mismatch yet" marker, since no real index can reach it.
        var first = int.MaxValue;
        Parallel.For(0, count, i =>
        {
            var start = i * slice;
            var length = Math.Min(slice, data.Length - start);
            var hit = FindMismatch(data.Span.Slice(start, length), offset + start, pattern, key);
            if (hit >= 0)
            {
                // Slices finish in any order, so only the smallest absolute index is kept,
                // matching what a serial scan would return.
                InterlockedMin(ref first, start + hit);
            }
        });
        return first == int.MaxValue ? -1 : first;
    }

    private static void FillRandom(Span<byte> destination, long offset, ulong key)
    {
        if (offset % 8 != 0)
        {
            throw new ArgumentException("Random pattern offsets must be multiples of 8.", nameof(offset));
        }

        var words = MemoryMarshal.Cast<byte, ulong>(destination);
        var wordIndex = (ulong)(offset / 8);
        for (var i = 0; i < words.Length; i++)
        {
            words[i] = Mix(key + ((wordIndex + (ulong)i) * Golden));
        }

        var tail = destination.Length % 8;
        if (tail > 0)
        {
            Span<byte> keystream = stackalloc byte[8];
            MemoryMarshal.Write(keystream, Mix(key + ((wordIndex + (ulong)words.Length) * Golden)));
            // Only the leading bytes of the final word are copied, so these bytes equal what a
            // longer fill would place at the same offsets.
            keystream[..tail].CopyTo(destination[(words.Length * 8)..]);
        }
    }

    /// <summary>
    /// Compare-and-swap loop that lowers target to value. It retries with the freshly observed
    /// value whenever another thread changed target first, and stops once value is no longer
    /// smaller.
    /// </summary>
    private static void InterlockedMin(ref int target, int value)
    {
        var observed = Volatile.Read(in target);
        while (value < observed)
        {
            var witnessed = Interlocked.CompareExchange(ref target, value, observed);
            if (witnessed == observed)
            {
                return;
            }

            observed = witnessed;
        }
    }
}
