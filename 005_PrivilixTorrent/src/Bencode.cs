using System.Buffers;
using System.Collections.Concurrent;
using System.Globalization;
using System.Text;

namespace Privilix.Torrent;

/// <summary>A value in the bencoding format used by the BitTorrent protocol.</summary>
public abstract class BValue
{
    /// <summary>Writes the value in bencoded form.</summary>
    public abstract void Write(IBufferWriter<byte> writer);

    /// <summary>Returns the value in bencoded form.</summary>
    public byte[] Encode()
    {
        var writer = new ArrayBufferWriter<byte>();
        Write(writer);
        return writer.WrittenSpan.ToArray();
    }

    /// <summary>Parses one value that fills the complete span.</summary>
    public static BValue Parse(ReadOnlySpan<byte> data)
    {
        var position = 0;
        var value = Parse(data, ref position, 0);
        // Only this overload insists the value fills the whole span. The public ref overload lets
        // a caller read one value out of a longer buffer.
        if (position != data.Length)
        {
            throw new BencodeException($"Trailing data after the value at byte {position}.");
        }
        return value;
    }

    /// <summary>Parses one value and advances the position past it.</summary>
    public static BValue Parse(ReadOnlySpan<byte> data, ref int position)
        => Parse(data, ref position, 0);

    // .torrent and metainfo files come from peers and the Internet, so the nesting is bounded. Real files need well under ten levels.
    private static BValue Parse(ReadOnlySpan<byte> data, ref int position, int depth)
    {
        // Values at depth 0 through 64 are accepted, and one level deeper throws.
        if (depth > 64)
        {
            throw new BencodeException("The value is nested too deeply.");
        }
        if (position >= data.Length)
        {
            throw new BencodeException("The data ends in the middle of a value.");
        }
        switch ((char)data[position])
        {
            case 'i':
                return new BInteger(ParseInteger(data, ref position));
            case 'l':
                position++;
                var list = new BList();
                // Peek throws at the end of the data, so a list with no closing 'e' fails instead
                // of reading past the span.
                while (Peek(data, position) != 'e')
                {
                    list.Add(Parse(data, ref position, depth + 1));
                }
                // Steps past the closing 'e'.
                position++;
                return list;
            case 'd':
                position++;
                var dictionary = new BDict();
                byte[]? previous = null;
                while (Peek(data, position) != 'e')
                {
                    // Keys go straight to ParseString, so a key that is not a byte string fails
                    // there.
                    var key = ParseString(data, ref position);
                    // BEP 3 requires the keys ordered by raw bytes and unique. Writing is canonical regardless, which keeps the info hash stable.
                    if (previous is not null && key.AsSpan().SequenceCompareTo(previous) <= 0)
                    {
                        dictionary.Unordered = true;
                    }
                    previous = key;
                    // A repeated key keeps the last value. Unordered is already set for it.
                    dictionary[key] = Parse(data, ref position, depth + 1);
                }
                position++;
                return dictionary;
            case >= '0' and <= '9':
                return new BString(ParseString(data, ref position));
            default:
                throw new BencodeException($"Unexpected byte 0x{data[position]:X2} at {position}.");
        }
    }

    private static char Peek(ReadOnlySpan<byte> data, int position)
    {
        if (position >= data.Length)
        {
            throw new BencodeException("The data ends inside a list or dictionary.");
        }
        return (char)data[position];
    }

    private static long ParseInteger(ReadOnlySpan<byte> data, ref int position)
    {
        // Skips the 'i'. For "i42e" at 0, position becomes 1, end is 2, the digits are "42", and
        // position finishes at 4, just past the 'e'.
        position++;
        var end = data[position..].IndexOf((byte)'e');
        if (end < 0)
        {
            throw new BencodeException("An integer has no end.");
        }
        var digits = data.Slice(position, end);
        // Canonical form has no leading zeros, no "-0" and no empty number.
        if (digits.Length == 0 || digits.Length > 1 && (digits[0] == '0' || digits[0] == '-' && digits[1] == '0'))
        {
            throw new BencodeException("An integer has leading zeros or is empty.");
        }
        // Values beyond the range of long are refused, not wrapped or truncated.
        if (!long.TryParse(digits, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var value))
        {
            throw new BencodeException("An integer is out of range.");
        }
        position += end + 1;
        return value;
    }

    private static byte[] ParseString(ReadOnlySpan<byte> data, ref int position)
    {
        var colon = data[position..].IndexOf((byte)':');
        // A result of -1 means there is no colon, and 0 means the length is empty. More than ten
        // digits cannot fit an int, so the search result is capped before parsing.
        if (colon <= 0 || colon > 10)
        {
            throw new BencodeException($"A string length is missing at {position}.");
        }
        // NumberStyles.None refuses a sign or spaces, so a length is never negative.
        if (!int.TryParse(data.Slice(position, colon), NumberStyles.None, CultureInfo.InvariantCulture, out var length))
        {
            throw new BencodeException("A string length is not a number.");
        }
        position += colon + 1;
        // This compares against the bytes left rather than position + length, which could
        // overflow. For "4:spam" at 0, the colon is at 1, position becomes 2, the length is 4, and
        // position finishes at 6.
        if (length > data.Length - position)
        {
            throw new BencodeException("A string is longer than the data.");
        }
        var bytes = data.Slice(position, length).ToArray();
        position += length;
        return bytes;
    }

    protected static void WriteAscii(IBufferWriter<byte> writer, string text)
    {
        // ASCII gives one byte per char, so text.Length bytes is always enough.
        var span = writer.GetSpan(text.Length);
        var written = Encoding.ASCII.GetBytes(text, span);
        writer.Advance(written);
    }
}

/// <summary>A bencoded integer.</summary>
public sealed class BInteger : BValue
{
    public BInteger(long value) => Value = value;

    public long Value { get; }

    public override void Write(IBufferWriter<byte> writer) => WriteAscii(writer, "i" + Value.ToString(CultureInfo.InvariantCulture) + "e");

    public override string ToString() => Value.ToString(CultureInfo.InvariantCulture);
}

/// <summary>A bencoded byte string.</summary>
public sealed class BString : BValue
{
    public BString(byte[] bytes) => Bytes = bytes;

    public BString(string text) : this(Encoding.UTF8.GetBytes(text)) { }

    public byte[] Bytes { get; }

    /// <summary>The string read as UTF-8. Byte strings that are not valid UTF-8 are replaced.</summary>
    public string Text => Encoding.UTF8.GetString(Bytes);

    public override void Write(IBufferWriter<byte> writer)
    {
        // The prefix counts bytes, not characters, which differs for multi-byte UTF-8 text.
        WriteAscii(writer, Bytes.Length.ToString(CultureInfo.InvariantCulture) + ":");
        writer.Write(Bytes);
    }

    public override string ToString() => Text;
}

/// <summary>A bencoded list of values.</summary>
public sealed class BList : BValue, IEnumerable<BValue>
{
    public List<BValue> Items { get; } = new();

    public IEnumerator<BValue> GetEnumerator() => Items.GetEnumerator();

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

    public int Count => Items.Count;

    public BValue this[int index] => Items[index];

    public void Add(BValue value) => Items.Add(value);

    public override void Write(IBufferWriter<byte> writer)
    {
        WriteAscii(writer, "l");
        foreach (var item in Items)
        {
            item.Write(writer);
        }
        WriteAscii(writer, "e");
    }
}

/// <summary>A bencoded dictionary with byte string keys.</summary>
public sealed class BDict : BValue
{
    /// <summary>
    /// Sorting by raw bytes makes Write emit keys in canonical order, whatever order they were
    /// added or parsed in.
    /// </summary>
    private readonly SortedDictionary<byte[], BValue> _items = new(ByteArrayComparer.Instance);

    /// <summary>True if a parsed dictionary had its keys out of order or repeated, which a canonical encoder would change.</summary>
    public bool Unordered { get; internal set; }

    public int Count => _items.Count;

    /// <summary>Gets or sets a value. Keys are the UTF-8 bytes of the text.</summary>
    public BValue? this[string key]
    {
        get => _items.GetValueOrDefault(Encoding.UTF8.GetBytes(key));
        set
        {
            // Assigning null removes the key, so the dictionary never holds a null value.
            if (value is null)
            {
                _items.Remove(Encoding.UTF8.GetBytes(key));
            }
            else
            {
                _items[Encoding.UTF8.GetBytes(key)] = value;
            }
        }
    }

    public BValue? this[byte[] key]
    {
        get => _items.GetValueOrDefault(key);
        set
        {
            if (value is null)
            {
                _items.Remove(key);
            }
            else
            {
                _items[key] = value;
            }
        }
    }

    public IEnumerable<KeyValuePair<byte[], BValue>> Items => _items;

    public bool ContainsKey(string key) => _items.ContainsKey(Encoding.UTF8.GetBytes(key));

    /// <summary>Reads a key as an integer, or null when it is not there or not an integer.</summary>
    public long? Number(string key) => this[key] is BInteger integer ? integer.Value : null;

    /// <summary>Reads a key as UTF-8 text, or null when it is not there or not a string.</summary>
    public string? Text(string key) => this[key] is BString text ? text.Text : null;

    /// <summary>Reads a key as bytes, or null when it is not there or not a string.</summary>
    public byte[]? Bytes(string key) => this[key] is BString text ? text.Bytes : null;

    public BList? List(string key) => this[key] as BList;

    public BDict? Dict(string key) => this[key] as BDict;

    public override void Write(IBufferWriter<byte> writer)
    {
        WriteAscii(writer, "d");
        foreach (var (key, value) in _items)
        {
            new BString(key).Write(writer);
            value.Write(writer);
        }
        WriteAscii(writer, "e");
    }
}

internal sealed class ByteArrayComparer : IComparer<byte[]>
{
    public static readonly ByteArrayComparer Instance = new();

    /// <summary>
    /// This compares contents, not references, so a freshly encoded key finds a stored one. A null
    /// key compares equal to an empty one.
    /// </summary>
    public int Compare(byte[]? x, byte[]? y) => (x ?? Array.Empty<byte>()).AsSpan().SequenceCompareTo(y ?? Array.Empty<byte>());
}

/// <summary>Thrown when the input is not valid bencoding.</summary>
public sealed class BencodeException : FormatException
{
    public BencodeException(string message) : base(message) { }
}
