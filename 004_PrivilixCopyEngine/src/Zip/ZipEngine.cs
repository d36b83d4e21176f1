/*
 * Defines the data shapes for a chunked zip writer: inputs given as a file path or in-memory
 * bytes, per-entry and per-chunk offsets, sizes and CRC-32 values, a versioned index kept under a
 * fixed entry name, and writer tuning options.
 */
using System.Buffers.Binary;
using System.IO.Compression;
using System.IO.Hashing;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading.Channels;
using Privilix.Core;
using Privilix.CopyEngine.Events;
using Privilix.CopyEngine.Hashing;
using Privilix.CopyEngine.Packing;
using Privilix.CopyEngine.Transfer;
using Microsoft.Extensions.Logging;

namespace Privilix.CopyEngine.Zip;

public sealed record ZipSource(string EntryName, string FilePath, byte[]? Content = null)
{
    /// <summary>
    /// Reads the file size from disk on every access when FilePath is set; otherwise uses the byte
    /// array length, or 0 when Content is null.
    /// </summary>
    public long Length => FilePath is not null
        ? new FileInfo(FilePath).Length
        : Content?.Length ?? 0L;
    /// <summary>
    /// In-memory content reports the current local time, so repeated reads give different values.
    /// </summary>
    public DateTime LastWriteTime => FilePath is not null
        ? File.GetLastWriteTime(FilePath)
        : DateTime.Now;
}

public sealed record ZipChunkInfo(long Offset, int Length, long CompressedOffset, int CompressedLength, uint Crc32);

public sealed record ZipEntryInfo(
    string Name,
    long Length,
    long CompressedLength,
    uint Crc32,
    long HeaderOffset,
    long DataOffset,
    int ChunkBytes,
    IReadOnlyList<ZipChunkInfo> Chunks,
    string TreeHash);

public sealed record ZipIndex(int Version, int ChunkBytes, IReadOnlyList<ZipEntryInfo> Entries)
{
    public const string EntryName = "privilix-index.json";
}

public sealed record ZipWriterOptions
{
    public int ChunkBytes { get; init; } = 4096 * 1024; // 4 MiB
    public ZipLevel Level { get; init; } = ZipLevel.Balanced;
    /// <summary>
    /// One worker fewer than the processor count, clamped to 1..16: 8 cores give 7, 1 core gives 1,
    /// 32 cores give 16.
    /// </summary>
    public int Workers { get; init; } = Math.Clamp(Environment.ProcessorCount - 1, 1, 16);
    public long CommitBytes { get; init; } = 64L * 1024 * 1024;
    public TargetOptions Target { get; init; } = new();

    /// <summary>
    /// Balanced, and any value other than Fast or Smallest, maps to Optimal.
    /// </summary>
    internal CompressionLevel CompressionLevel => Level switch
    {
        ZipLevel.Fast => CompressionLevel.Fastest,
        ZipLevel.Smallest => CompressionLevel.SmallestSize,
        _ => CompressionLevel.Optimal,
    };
}
