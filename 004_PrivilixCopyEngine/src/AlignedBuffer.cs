/*
 * Allocates a zeroed native block at a chosen alignment and exposes it as Memory<byte> through
 * MemoryManager. GetSpan wraps the raw pointer. Pin returns the pointer directly, because native
 * memory never moves. Disposal frees the block once.
 */
using System.Buffers;
using System.Runtime.InteropServices;

namespace Privilix.CopyEngine;

internal sealed unsafe class AlignedBuffer : MemoryManager<byte>
{
    private void* _pointer;
    private readonly int _length;

    /// <summary>A buffer aligned to 4 KiB, which covers 512- and 4096-byte sectors.</summary>
    public AlignedBuffer(int length) : this(length, 4096)
    {
    }

    public AlignedBuffer(int length, int alignment)
    {
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(length);

        _length = length;
        _pointer = NativeMemory.AlignedAlloc((nuint)length, (nuint)alignment);
        NativeMemory.Clear(_pointer, (nuint)length);
    }

    public override Span<byte> GetSpan()
    {
        // Dispose nulls the pointer, so this check refuses to hand out a span over freed memory.
        ObjectDisposedException.ThrowIf(_pointer == null, this);
        return new Span<byte>(_pointer, _length);
    }

    public override MemoryHandle Pin(int elementIndex = 0) => new((byte*)_pointer + elementIndex);
    public override void Unpin()
    {
    }

    /// <summary>Frees the native block; MemoryManager only exposes Dispose through IDisposable.</summary>
    public void Dispose() => ((IDisposable)this).Dispose();

    protected override void Dispose(bool disposing)
    {
        // The null check makes a second Dispose a no-op.
        if (_pointer != null)
        {
            NativeMemory.AlignedFree(_pointer);
            _pointer = null;
        }
    }
}
