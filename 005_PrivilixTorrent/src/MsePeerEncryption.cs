using System.Buffers.Binary;
using System.Net.Sockets;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;

namespace Privilix.Torrent;

/// <summary>
/// Message Stream Encryption (BEP 8) - "Protocol Encryption". A handshake type that
/// looks like nothing: a Diffie-Hellman exchange, then streams run through RC4.
///
/// Honest limits: this hides the protocol, not the traffic. It defeats
/// handshake-signature blocking, not deep inspection of the data's shape.
/// </summary>
public static class Mse
{
    /// <summary>
    /// 96 bytes is 768 bits, the width of P; public keys and S always travel at this size.
    /// </summary>
    private const int KeyBytes = 96;
    /// <summary>
    /// Bound for every pad sent or accepted; RandomPad yields 0 to 512 bytes inclusive.
    /// </summary>
    private const int MaxPad = 512;

    // Selected-mode bits (BEP 8)
    private const int CryptoPlain = 0x01;
    private const int CryptoRc4 = 0x02;

    // The Diffie-Hellman prime: 768 bits
    private static readonly BigInteger P = BigInteger.Parse(
        "0FFFFFFFFFFFFFFFFC90FDAA22168C234C4C6628B80DC1CD129024E088A67CC74" +
        "020BBEA63B139B22514A08798E3404DDEF9519B3CD3A431B302B0A6DF25F1437" +
        "4FE1356D6D51C245E485B576625E7EC6F44C42E9A63A362100000000000905" +
        "63", System.Globalization.NumberStyles.HexNumber);
    private static readonly BigInteger G = 2;

    private static readonly byte[] Vc = new byte[8];   // the verification constant, eight zero bytes

    /// <summary>
    /// Initiates the encrypted handshake over an existing stream and returns the
    /// stream the caller should speak BitTorrent over from then on. Run the normal,
    /// unencrypted handshake on the result.
    /// </summary>
    public static async Task<Stream> ConnectAsync(
        Stream raw, byte[] infoHash, ReadOnlyMemory<byte> initialPayload,
        bool allowPlain, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(raw);
        ArgumentNullException.ThrowIfNull(infoHash);

        // Ya (diffie), PadA
        var (xa, ya) = KeyPair();
        var pad = RandomPad();
        // PadA follows Ya in the same write; the responder finds its end only by syncing on
        // HASH('req1', S).
        await raw.WriteAsync(Concat(ya, pad), ct).ConfigureAwait(false);

        // Only Yb is read; PadB stays unread until the sync on the encrypted VC skips it.
        var yb = new byte[KeyBytes];
        await raw.ReadExactlyAsync(yb, ct).ConfigureAwait(false);
        var secret = Secret(xa, yb);

        // The initiator encrypts with keyA and decrypts with keyB; AcceptAsync uses the same pair
        // swapped, and swapping either side breaks both directions.
        var encrypt = new Rc4(Hash("keyA", secret, infoHash));   // A -> B
        var decrypt = new Rc4(Hash("keyB", secret, infoHash));   // B -> A

        // The encrypted part: VC, crypto_provide, len(PadC), PadC, len(IA)
        pad = RandomPad();
        // VC at 0, crypto_provide at 8, len(PadC) at 12, PadC from 14, len(IA) last: a 100-byte
        // PadC gives 116 bytes with len(IA) at 114.
        var payload = new byte[8 + 4 + 2 + pad.Length + 2];
        Vc.CopyTo(payload, 0);
        BinaryPrimitives.WriteUInt32BigEndian(payload.AsSpan(8), (uint)(CryptoRc4 | (allowPlain ? CryptoPlain : 0)));
        BinaryPrimitives.WriteUInt16BigEndian(payload.AsSpan(12), (ushort)pad.Length);
        pad.CopyTo(payload.AsSpan(14));
        // len(IA) is two bytes, so the initial payload must stay within 65,535 bytes.
        BinaryPrimitives.WriteUInt16BigEndian(payload.AsSpan(14 + pad.Length), (ushort)initialPayload.Length);
        // payload and initial share one keystream and must be processed in wire order.
        encrypt.Process(payload);

        var initial = initialPayload.ToArray();
        encrypt.Process(initial);

        var req3 = Hash("req3", secret);
        var keyed = Hash("req2", infoHash);
        // XOR with HASH('req3', S) hides the requested torrent from anyone without S; the
        // responder reverses it per candidate.
        for (var i = 0; i < 20; i++) keyed[i] ^= req3[i];

        // One write: HASH('req1', S), the masked torrent hash, then the encrypted payload and IA.
        await raw.WriteAsync(Concat(Hash("req1", secret), keyed, payload, initial), ct).ConfigureAwait(false);

        var encryptedVc = new byte[8];
        decrypt.Clone().Process(encryptedVc);   // encrypt the VC at a copy, so the stream's own keystream is untouched
        var buffered = new PrefixedStream(raw);
        // Up to 512 bytes of PadB precede the encrypted VC, hence a window of MaxPad + 8.
        await buffered.SyncAsync(encryptedVc, MaxPad + 8, ct).ConfigureAwait(false);
        // The VC bytes were matched, not decrypted, so the live keystream is moved past them here.
        decrypt.Skip(8);

        var tail = new byte[4 + 2];              // crypto_select + len(PadD)
        await buffered.ReadExactlyAsync(tail, ct).ConfigureAwait(false);
        decrypt.Process(tail);
        var select = BinaryPrimitives.ReadUInt32BigEndian(tail);
        var padD = BinaryPrimitives.ReadUInt16BigEndian(tail.AsSpan(4));
        if (padD > MaxPad) throw new PeerException("MSE: padding too long.");
        if (padD > 0)
        {
            var skip = new byte[padD];
            await buffered.ReadExactlyAsync(skip, ct).ConfigureAwait(false);
            decrypt.Process(skip);   // the positions matter even though the bytes don't
        }

        // Only one of the two known values is accepted; both bits, or plaintext when not allowed,
        // is rejected.
        return select switch
        {
            CryptoRc4 => new Rc4Stream(buffered, encrypt, decrypt, 0),
            CryptoPlain when allowPlain => buffered,
            _ => throw new PeerException($"MSE: the peer chose an unsupported method ({select})."),
        };
    }

    /// <summary>
    /// The responder's side: reads Ya, finds which of our torrents it wants from the
    /// SKEY hash, and answers. Returns the stream and the info-hash it negotiated for.
    /// </summary>
    public static async Task<(Stream Stream, byte[] InfoHash)> AcceptAsync(
        Stream raw, ReadOnlyMemory<byte> alreadyRead, IReadOnlyList<byte[]> knownInfoHashes,
        bool allowPlain, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(raw);
        ArgumentNullException.ThrowIfNull(knownInfoHashes);

        var ya = new byte[KeyBytes];
        // alreadyRead holds bytes the caller consumed already; more than 96 makes this copy throw.
        alreadyRead.Span.CopyTo(ya);
        // Reads only the rest of Ya; with all 96 already read this reads nothing.
        await raw.ReadExactlyAsync(ya.AsMemory(alreadyRead.Length), ct).ConfigureAwait(false);

        var (xb, yb) = KeyPair();
        // PadB rides in the same write; the initiator skips it by syncing on the encrypted VC.
        await raw.WriteAsync(Concat(yb, RandomPad()), ct).ConfigureAwait(false);

        var secret = Secret(xb, ya);

        var buffered = new PrefixedStream(raw);
        // Up to 512 bytes of PadA precede HASH('req1', S), hence a window of MaxPad + 20.
        await buffered.SyncAsync(Hash("req1", secret), MaxPad + 20, ct).ConfigureAwait(false);

        var wanted = new byte[20];
        await buffered.ReadExactlyAsync(wanted, ct).ConfigureAwait(false);
        var req3 = Hash("req3", secret);

        byte[]? infoHash = null;
        // First match wins; the scan is linear in the number of torrents.
        foreach (var candidate in knownInfoHashes)
        {
            // The peer sent Hash(req2 || SKEY) xor Hash(req3 || S): xor it back and see
            var keyed = Hash("req2", candidate);
            var match = true;
            for (var i = 0; i < 20 && match; i++) match = (keyed[i] ^ req3[i]) == wanted[i];
            if (match) { infoHash = candidate; break; }
        }
        if (infoHash is null) throw new PeerException("MSE: the peer asked for a torrent we do not have.");

        // Mirror of ConnectAsync: keyA decrypts what the initiator sends, keyB encrypts the reply.
        var decrypt = new Rc4(Hash("keyA", secret, infoHash));
        var encrypt = new Rc4(Hash("keyB", secret, infoHash));

        var head = new byte[8 + 4 + 2];
        await buffered.ReadExactlyAsync(head, ct).ConfigureAwait(false);
        decrypt.Process(head);
        // A VC that decrypts shows both sides derived the same keyA, from the same S and
        // info-hash.
        if (!head.AsSpan(0, 8).SequenceEqual(Vc))
            throw new PeerException("MSE: the verification constant did not decrypt.");
        var provide = BinaryPrimitives.ReadUInt32BigEndian(head.AsSpan(8));
        var padC = BinaryPrimitives.ReadUInt16BigEndian(head.AsSpan(12));
        if (padC > MaxPad) throw new PeerException("MSE: padding too long.");

        // PadC is decrypted only to keep the keystream aligned with the wire.
        var rest = new byte[padC + 2];            // PadC + len(IA)
        await buffered.ReadExactlyAsync(rest, ct).ConfigureAwait(false);
        decrypt.Process(rest);
        // len(IA) follows PadC, so it sits at index padC of rest.
        var iaLength = BinaryPrimitives.ReadUInt16BigEndian(rest.AsSpan(padC));

        // len(IA) is a uint16, capping the initial payload at 65,535 bytes; zero means none.
        var initial = new byte[iaLength];
        if (iaLength > 0)
        {
            await buffered.ReadExactlyAsync(initial, ct).ConfigureAwait(false);
            decrypt.Process(initial);
        }

        // RC4 wins whenever offered; plaintext only when offered and allowed here.
        var chose = (provide & CryptoRc4) != 0 ? CryptoRc4 : (provide & CryptoPlain) != 0 && allowPlain ? CryptoPlain : 0;
        if (chose == 0) throw new PeerException("MSE: no method in common.");

        var pad = RandomPad();
        // The initiator's layout without len(IA): VC, crypto_select, len(PadD), PadD.
        var reply = new byte[8 + 4 + 2 + pad.Length];
        Vc.CopyTo(reply, 0);
        BinaryPrimitives.WriteUInt32BigEndian(reply.AsSpan(8), (uint)chose);
        BinaryPrimitives.WriteUInt16BigEndian(reply.AsSpan(12), (ushort)pad.Length);
        pad.CopyTo(reply.AsSpan(14));
        encrypt.Process(reply);
        await raw.WriteAsync(reply, ct).ConfigureAwait(false);

        // The initial payload belongs to the first BitTorrent read
        buffered.PushFront(initial);
        return chose == CryptoRc4
            ? (new Rc4Stream(buffered, encrypt, decrypt, initial.Length), infoHash)
            : (buffered, infoHash);
    }

    /// <summary>
    /// Peeks: is this stream a plaintext BitTorrent handshake rather than an encrypted
    /// one? Checks the first 20 bytes. An encrypted stream fails this overwhelmingly at random.
    /// </summary>
    public static bool LooksLikePlaintext(ReadOnlySpan<byte> first20) =>
        first20.Length >= 20 && first20[0] == 19 &&
        first20.Slice(1, 19).SequenceEqual("BitTorrent protocol"u8);

    private static (BigInteger Private, byte[] Public) KeyPair()
    {
        var bytes = new byte[20];   // the BEPs' X is far shorter than P; 160 bits is what they use
        RandomNumberGenerator.Fill(bytes);
        var x = new BigInteger(bytes, isUnsigned: true, isBigEndian: true);
        // Padded to 96 bytes because the peer reads exactly that many.
        return (x, ToBytes(BigInteger.ModPow(G, x, P)));
    }

    private static byte[] Secret(BigInteger priv, byte[] theirPublic)
    {
        var y = new BigInteger(theirPublic, isUnsigned: true, isBigEndian: true);
        // Keys 0, 1 and P-1 make S 0, 1 or P-1 whatever the private key; values at or above P are
        // out of range.
        if (y <= 1 || y >= P - 1) throw new PeerException("MSE: the peer's public key is not valid.");
        return ToBytes(BigInteger.ModPow(y, priv, P));
    }

    /// <summary>
    /// S is a 96-byte number; on the wire it is big-endian and fixed-width.
    /// BigInteger.ToByteArray(isBigEndian: true, isUnsigned: true) trims a leading zero
    /// (a legal S about one time in 256), so it has to be padded back out.
    /// </summary>
    private static byte[] ToBytes(BigInteger value)
    {
        var raw = value.ToByteArray(isBigEndian: true, isUnsigned: true);
        // A 95-byte result is copied to index 1 behind one zero byte.
        if (raw.Length == KeyBytes) return raw;
        var padded = new byte[KeyBytes];
        raw.CopyTo(padded, KeyBytes - raw.Length);
        return padded;
    }

    /// <summary>
    /// SHA-1 over the ASCII label, then each part in order; always 20 bytes.
    /// </summary>
    private static byte[] Hash(string label, params byte[][] parts)
    {
        using var sha = IncrementalHash.CreateHash(HashAlgorithmName.SHA1);
        sha.AppendData(Encoding.ASCII.GetBytes(label));
        foreach (var part in parts) sha.AppendData(part);
        return sha.GetHashAndReset();
    }

    private static byte[] RandomPad(int min = 0)
    {
        // GetInt32's upper bound is exclusive, so lengths run from min to 512 inclusive.
        var pad = new byte[RandomNumberGenerator.GetInt32(min, MaxPad + 1)];
        RandomNumberGenerator.Fill(pad);
        return pad;
    }

    private static byte[] Concat(params byte[][] parts)
    {
        var result = new byte[parts.Sum(p => p.Length)];
        var offset = 0;
        foreach (var part in parts) { part.CopyTo(result, offset); offset += part.Length; }
        return result;
    }
}

/// <summary>RC4: keystream generation, in place.</summary>
internal sealed class Rc4
{
    private readonly byte[] _s = new byte[256];
    private int _i, _j;

    /// <summary>
    /// key must be non-empty, or i % key.Length divides by zero; here it is always a 20-byte SHA-1
    /// digest.
    /// </summary>
    public Rc4(byte[] key)
    {
        for (var i = 0; i < 256; i++) _s[i] = (byte)i;
        for (int i = 0, j = 0; i < 256; i++)
        {
            j = (j + _s[i] + key[i % key.Length]) & 0xFF;
            (_s[i], _s[j]) = (_s[j], _s[i]);
        }
        Skip(1024);   // BEP 8 discards the first 1,024 keystream bytes
    }

    /// <summary>
    /// The copy yields the same next keystream bytes as other, without advancing other.
    /// </summary>
    private Rc4(Rc4 other) { other._s.CopyTo(_s, 0); _i = other._i; _j = other._j; }

    public Rc4 Clone() => new(this);

    /// <summary>Encrypts and decrypts alike: a stream cipher is its own inverse.</summary>
    public void Process(Span<byte> data)
    {
        // One keystream byte per data byte, so calls must follow wire order exactly.
        for (var n = 0; n < data.Length; n++) data[n] ^= Next();
    }

    /// <summary>Advances without using the bytes.</summary>
    public void Skip(int count)
    {
        for (var n = 0; n < count; n++) Next();
    }

    private byte Next()
    {
        _i = (_i + 1) & 0xFF;
        _j = (_j + _s[_i]) & 0xFF;
        (_s[_i], _s[_j]) = (_s[_j], _s[_i]);
        return _s[(_s[_i] + _s[_j]) & 0xFF];
    }
}

/// <summary>
/// Stream that can put bytes back in front. MSE marks the end of its random padding
/// only by a synchronisation pattern, so the handshake reads ahead until the pattern
/// appears and keeps what follows it for the next reads.
/// </summary>
internal sealed class PrefixedStream(Stream inner) : Stream
{
    private byte[] _prefix = [];
    private int _prefixPos;

    /// <summary>Reads until <paramref name="pattern"/> appears; what follows it becomes the front of this stream.</summary>
    public async Task SyncAsync(byte[] pattern, int maxBytes, CancellationToken ct)
    {
        var window = new List<byte>(maxBytes + pattern.Length);
        var chunk = new byte[256];
        while (true)
        {
            var found = IndexOf(window, pattern);
            if (found >= 0)
            {
                // Chunks of up to 256 bytes can carry bytes past the pattern; they become the
                // prefix instead of being lost.
                _prefix = window.Skip(found + pattern.Length).ToArray();
                _prefixPos = 0;
                return;
            }
            // One chunk can take the window past this bound before the check fires.
            if (window.Count > maxBytes + pattern.Length)
                throw new PeerException("MSE: no sync point; not an encrypted peer.");
            var read = await inner.ReadAsync(chunk, ct).ConfigureAwait(false);
            if (read == 0) throw new PeerException("MSE: the peer closed during the handshake.");
            window.AddRange(chunk.AsSpan(0, read).ToArray());
        }
    }

    private static int IndexOf(List<byte> haystack, byte[] needle)
    {
        for (var i = 0; i + needle.Length <= haystack.Count; i++)
        {
            var match = true;
            for (var j = 0; j < needle.Length && match; j++) match = haystack[i + j] == needle[j];
            if (match) return i;
        }
        return -1;
    }

    public void PushFront(byte[] bytes)
    {
        // Pushed bytes go ahead of the unread prefix: 10 pushed onto 5 unread gives 15, the pushed
        // 10 first.
        var merged = new byte[bytes.Length + (_prefix.Length - _prefixPos)];
        bytes.CopyTo(merged, 0);
        _prefix.AsSpan(_prefixPos).CopyTo(merged.AsSpan(bytes.Length));
        _prefix = merged; _prefixPos = 0;
    }

    public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken ct = default)
    {
        // A read never mixes prefix and inner bytes, so it can return fewer than asked; exact
        // readers must loop.
        if (_prefixPos < _prefix.Length)
        {
            var take = Math.Min(buffer.Length, _prefix.Length - _prefixPos);
            _prefix.AsSpan(_prefixPos, take).CopyTo(buffer.Span);
            _prefixPos += take;
            return take;
        }
        return await inner.ReadAsync(buffer, ct).ConfigureAwait(false);
    }
    /// <summary>
    /// Goes through the async path so sync readers see the same prefix.
    /// </summary>
    public override int Read(byte[] buffer, int offset, int count) => ReadAsync(buffer.AsMemory(offset, count)).AsTask().GetAwaiter().GetResult();
    public override ValueTask WriteAsync(ReadOnlyMemory<byte> buffer, CancellationToken ct = default) => inner.WriteAsync(buffer, ct);
    public override void Write(byte[] buffer, int offset, int count) => inner.Write(buffer, offset, count);
    public override Task FlushAsync(CancellationToken ct) => inner.FlushAsync(ct);
    public override void Flush() => inner.Flush();
    public override bool CanRead => true;
    public override bool CanSeek => false;
    public override bool CanWrite => true;
    public override long Length => throw new NotSupportedException();
    public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
    public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
    public override void SetLength(long value) => throw new NotSupportedException();

    protected override void Dispose(bool disposing)
    {
        // Disposing this also disposes the wrapped stream.
        if (disposing) inner.Dispose();
        base.Dispose(disposing);
    }
}
