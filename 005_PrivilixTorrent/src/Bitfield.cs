using System.Numerics;

namespace Privilix.Torrent;

/// <summary>A set of piece indexes packed eight to a byte, most significant bit first as BEP 3 defines it.</summary>
public sealed class Bitfield
{
    private readonly byte[] _bits;

    public Bitfield(int length)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(length);
        Length = length;
        // For example, 10 pieces take 2 bytes, which leaves 6 spare bits.
        _bits = new byte[(length + 7) / 8];
    }

    /// <summary>Reads a field from the wire. The byte count must be the one the piece count demands, or ({Length} + 7) / 8.</summary>
    public Bitfield(int length, ReadOnlySpan<byte> bytes) : this(length)
    {
        if (bytes.Length != _bits.Length)
        {
            throw new ArgumentException($"A bitfield for {length} pieces has {_bits.Length} bytes, not {bytes.Length}.", nameof(bytes));
        }
        // The input is copied, so the caller's buffer is not kept.
        bytes.CopyTo(_bits);
        // The spare bits after the last piece must be zero, or every peer that counts pieces disagrees about how many there are.
        var spare = _bits.Length * 8 - length;
        // The spare bits are the low bits of the last byte. With 10 pieces, spare is 6 and the
        // mask is 0x3F.
        if (spare > 0 && (_bits[^1] & (1 << spare) - 1) != 0)
        {
            throw new ArgumentException("The bitfield has spare bits set.", nameof(bytes));
        }
        // Counting once here is exact because the spare bits were just shown to be zero. The
        // setter keeps Count current after this.
        Count = CountBits();
    }

    public int Length { get; }

    /// <summary>How many pieces are set.</summary>
    public int Count { get; private set; }

    public bool IsComplete => Count == Length;

    public bool this[int index]
    {
        get
        {
            ArgumentOutOfRangeException.ThrowIfNegative(index);
            ArgumentOutOfRangeException.ThrowIfGreaterThanOrEqual(index, Length);
            // Piece 9 lives in byte 1 under mask 0x40.
            return (_bits[index >> 3] & 0x80 >> (index & 7)) != 0;
        }
        set
        {
            ArgumentOutOfRangeException.ThrowIfNegative(index);
            ArgumentOutOfRangeException.ThrowIfGreaterThanOrEqual(index, Length);
            var mask = (byte)(0x80 >> (index & 7));
            var current = (_bits[index >> 3] & mask) != 0;
            // Count changes only when the bit flips, so setting a set bit twice counts once.
            if (value && !current)
            {
                _bits[index >> 3] |= mask;
                Count++;
            }
            else if (!value && current)
            {
                _bits[index >> 3] &= (byte)~mask;
                Count--;
            }
        }
    }

    /// <summary>
    /// This is a view of the live array, so later changes show through it.
    /// </summary>
    public ReadOnlySpan<byte> Bytes => _bits;

    /// <summary>Marks every piece present.</summary>
    public void SetAll()
    {
        _bits.AsSpan().Fill(0xFF);
        var spare = _bits.Length * 8 - Length;
        if (spare > 0)
        {
            // Clears the spare bits again so Bytes stays valid on the wire. With 10 pieces the
            // last byte becomes 0xC0.
            _bits[^1] &= (byte)(0xFF << spare);
        }
        Count = Length;
    }

    public void Clear()
    {
        _bits.AsSpan().Clear();
        Count = 0;
    }

    public Bitfield Clone()
    {
        var copy = new Bitfield(Length);
        _bits.CopyTo(copy._bits, 0);
        // The bits are identical, so Count is copied rather than recounted.
        copy.Count = Count;
        return copy;
    }

    /// <summary>Pieces set in <paramref name="theirs"/> and not in this field.</summary>
    public IEnumerable<int> Missing(Bitfield theirs)
    {
        // Because this is an iterator, the check runs when enumeration starts, not at the call. A
        // shorter theirs throws from its indexer, and extra pieces in a longer one are ignored.
        ArgumentNullException.ThrowIfNull(theirs);
        for (var i = 0; i < Length; i++)
        {
            if (!this[i] && theirs[i])
            {
                yield return i;
            }
        }
    }

    private int CountBits()
    {
        var count = 0;
        foreach (var value in _bits)
        {
            count += BitOperations.PopCount(value);
        }
        return count;
    }
}
