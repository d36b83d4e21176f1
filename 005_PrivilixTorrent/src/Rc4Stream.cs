/*
 * Wraps a stream so that reads are decrypted and writes are encrypted with two separate RC4
 * states. Reads first let the plaintext prefix through unchanged, then pass the rest of each
 * buffer to the decrypt state in place. Writes encrypt a copy, so the caller's buffer keeps its
 * plaintext. The synchronous Read and Write block on the async versions. Seeking and length are
 * not supported, and disposing this stream also disposes the inner stream.
 */
using System.Security.Cryptography;

namespace Privilix.Torrent;

/// <summary>
/// Symmetric MSE-protected stream transform: every byte read is run through one RC4 state
/// and every byte written through another. The first <paramref name="plainPrefix"/> bytes
/// read are passed through in the clear; everything after them in a buffer is decrypted.
/// </summary>
internal sealed class Rc4Stream : Stream
{
    private readonly Stream _inner;
    private readonly Rc4 _encrypt, _decrypt;
    private int _plainLeft;

    public Rc4Stream(Stream inner, Rc4 encrypt, Rc4 decrypt, int plainPrefix = 0)
    {
        _inner = inner;
        _encrypt = encrypt;
        _decrypt = decrypt;
        _plainLeft = plainPrefix;
    }

    public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken ct = default)
    {
        var read = await _inner.ReadAsync(buffer, ct).ConfigureAwait(false);
        // With a prefix of 5, a first 3-byte read leaves all 3 bytes clear and 2 still owed; a
        // following 10-byte read keeps 2 clear and decrypts bytes 2 to 9.
        var clear = Math.Min(_plainLeft, read);
        _plainLeft -= clear;
        // Only bytes actually read are processed, so each RC4 keystream byte lines up with exactly
        // one received byte.
        _decrypt.Process(buffer.Span[clear..read]);
        return read;
    }

    public override int Read(byte[] buffer, int offset, int count)
        => ReadAsync(buffer.AsMemory(offset, count)).AsTask().GetAwaiter().GetResult();

    public override ValueTask WriteAsync(ReadOnlyMemory<byte> buffer, CancellationToken ct = default)
    {
        // Encrypting a copy keeps the caller's buffer unchanged, which matters if the caller
        // reuses or resends it.
        var copy = buffer.ToArray();
        _encrypt.Process(copy);
        return _inner.WriteAsync(copy, ct);
    }

    public override void Write(byte[] buffer, int offset, int count)
        => WriteAsync(buffer.AsMemory(offset, count)).AsTask().GetAwaiter().GetResult();

    public override Task FlushAsync(CancellationToken ct) => _inner.FlushAsync(ct);
    public override void Flush() => _inner.Flush();
    public override bool CanRead => true;
    public override bool CanSeek => false;
    public override bool CanWrite => true;
    public override long Length => throw new NotSupportedException();
    public override long Position
    {
        get => throw new NotSupportedException();
        set => throw new NotSupportedException();
    }
    public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
    public override void SetLength(long value) => throw new NotSupportedException();
    protected override void Dispose(bool disposing)
    {
        if (disposing) _inner.Dispose();
        base.Dispose(disposing);
    }
}
