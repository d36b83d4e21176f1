/*
 * Reads a ZIP archive, ZIP64 included, by parsing the central directory found from the file's
 * tail. If the archive carries an index entry, its chunk records are loaded into _index by entry
 * name. ExtractAsync walks the requested entries in order and passes each one to DecodeAsync.
 * DecodeAsync finds the data behind the local header and then either inflates indexed deflate
 * chunks in parallel or streams the entry in blocks. Both paths push (offset, bytes) into a sink,
 * build a tree hash from one xxHash3 per block and compare it with the index. A single
 * ProgressMeter counts bytes across all entries while a background loop reports snapshots.
 */
using System.Buffers;
using System.Buffers.Binary;
using System.IO.Compression;
using System.IO.Hashing;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Win32.SafeHandles;
using Privilix.Core.Jobs;
using Privilix.CopyEngine.Transfer;

namespace Privilix.CopyEngine.Zip;

/// <summary>
/// Reads ZIP and ZIP64 archives. Entries that <see cref="ParallelZipWriter"/> indexed are inflated
/// chunk by chunk on all cores, each chunk checked against its CRC; any other entry is inflated in
/// one stream. Every entry's CRC is checked, and its tree hash where the index has one, so a
/// verify-only extraction proves the archive intact.
/// </summary>
public sealed class ParallelZipReader : IDisposable
{
    /// <summary>
    /// This is the block size for streamed entries that have no index record to supply the writer's
    /// chunk size.
    /// </summary>
    private const int DefaultChunkBytes = 4 << 20;

    private readonly SafeFileHandle _file;
    private readonly ILogger _logger;
    /// <summary>
    /// This is the chunk index keyed by entry name. It is filled once in OpenAsync and only read
    /// afterwards, and a later duplicate name replaces an earlier one.
    /// </summary>
    private readonly Dictionary<string, ZipEntryInfo> _index = new(StringComparer.Ordinal);

    private ParallelZipReader(string path, SafeFileHandle file, IReadOnlyList<ZipDirectoryEntry> entries, ILogger? logger)
    {
        Path = path;
        _file = file;
        Entries = entries;
        _logger = logger ?? NullLogger.Instance;
    }

    public string Path { get; }
    public IReadOnlyList<ZipDirectoryEntry> Entries { get; }

    public static async Task<ParallelZipReader> OpenAsync(string path, ILogger? logger = null, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(path);
        // The asynchronous handle is shared by the positional reads in ReadExactlyAsync, which can
        // run for many chunks at once.
        var file = File.OpenHandle(path, FileMode.Open, FileAccess.Read, FileShare.Read, FileOptions.Asynchronous);
        try
        {
            // The index entry is read through the normal decode path while _index is still empty,
            // so it is streamed and CRC-checked like any entry without an index record.
            var reader = new ParallelZipReader(path, file, await ReadDirectoryAsync(file, path, cancellationToken).ConfigureAwait(false), logger);
            if (reader.Entries.Any(e => e.Name == ZipIndex.EntryName))
            {
                try
                {
                    // A JSON null leaves the index empty. Only JsonException is caught, so an
                    // index entry that fails its CRC still makes the open fail.
                    var index = JsonSerializer.Deserialize<ZipIndex>(await reader.ReadAllBytesAsync(ZipIndex.EntryName, cancellationToken).ConfigureAwait(false));
                    foreach (var entry in index?.Entries ?? [])
                    {
                        reader._index[entry.Name] = entry;
                    }
                }
                catch (JsonException ex)
                {
                    // Without the index every entry is still read, one stream at a time.
                    reader._logger.LogWarning(ex, "The chunk index in {Path} is unreadable; reading sequentially", path);
                }
            }
            return reader;
        }
        catch
        {
            // The handle is closed on any failure because the caller never receives a reader it
            // could dispose.
            file.Dispose();
            throw;
        }
    }

    /// <summary>The whole uncompressed content of one entry, CRC-checked.</summary>
    public async Task<byte[]> ReadAllBytesAsync(string name, CancellationToken cancellationToken = default)
    {
        // When the directory has duplicate names, the first entry with that name is used.
        var entry = Entries.FirstOrDefault(e => e.Name == name) ?? throw new FileNotFoundException($"{Path} has no entry {name}.");
        // This check keeps every offset within int range, so the (int) cast in the sink below
        // cannot overflow.
        if (entry.Length > Array.MaxLength) throw new InvalidDataException($"{name} is too large to read into memory.");
        var content = new byte[entry.Length];
        // Each block is copied to its own offset, so parallel chunks that arrive out of order
        // still land in place. A fresh meter and no pause keep this read out of any extraction's
        // progress.
        await DecodeAsync(entry, (offset, data, _) => { data.CopyTo(content.AsMemory((int)offset)); return ValueTask.CompletedTask; },
            new ProgressMeter(), null, cancellationToken).ConfigureAwait(false);
        return content;
    }

    /// <summary>
    /// Extracts <paramref name="entries"/> to the paths <paramref name="destination"/> names, never
    /// over an existing file; with no destination the entries are only decoded and checked. On
    /// failure the files this call created are removed again.
    /// </summary>
    public async Task<IReadOnlyList<ZipExtractedEntry>> ExtractAsync(
        IReadOnlyList<ZipDirectoryEntry> entries,
        Func<ZipDirectoryEntry, string>? destination,
        IProgress<ZipProgress>? progress = null,
        PauseController? pause = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(entries);
        var meter = new ProgressMeter();
        // total is the sum of the uncompressed lengths. An empty list gives 0, which the fraction
        // in Snapshot reports as 1.
        var total = entries.Sum(e => e.Length);
        var stage = destination is null ? ZipStage.Verifying : ZipStage.Extracting;
        var index = 0;
        var current = string.Empty;
        long compressed = 0;
        // The reporter loop calls Snapshot while the extraction loop runs, so compressed is read
        // with Interlocked. The index is clamped because it reaches Count after the last entry:
        // with 3 entries, the final report shows 2.
        ZipProgress Snapshot(ZipStage at) => new(at, meter.Processed, total, Interlocked.Read(ref compressed),
            Math.Min(index, Math.Max(0, entries.Count - 1)), entries.Count, current, meter.Rate, meter.Instant,
            meter.Eta(total - meter.Processed), 0, 0, TargetCondition.Normal, 0,
            total <= 0 ? 1 : Math.Clamp(meter.Processed / (double)total, 0, 1));

        using var reporterCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        // The linked source lets the finally block stop the reporter without cancelling the
        // caller's token.
        var reporter = progress is null ? Task.CompletedTask : ProgressMeter.LoopAsync(meter, () => progress.Report(Snapshot(stage)), reporterCts.Token);
        var created = new List<string>();
        var results = new List<ZipExtractedEntry>();
        try
        {
            for (; index < entries.Count; index++)
            {
                var entry = entries[index];
                current = entry.Name;
                var path = destination?.Invoke(entry);
                SafeFileHandle? output = null;
                if (path is not null)
                {
                    // The parent directory is created from the full path, so a bare file name
                    // resolves against the current directory.
                    Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path))!);
                    // CreateNew throws when the file already exists, and that happens before the
                    // path is added to created, so the cleanup below never deletes a file that was
                    // there before. The entry length is passed as the preallocation size.
                    output = File.OpenHandle(path, FileMode.CreateNew, FileAccess.Write, FileShare.None, FileOptions.Asynchronous, entry.Length);
                    created.Add(path);
                }
                using (output)
                {
                    // Writes go to each block's absolute offset, so chunks written in parallel and
                    // in any order assemble the file correctly.
                    var (hash, parallel) = await DecodeAsync(entry,
                        output is null ? null : (offset, data, ct) => RandomAccess.WriteAsync(output, data, offset, ct),
                        meter, pause, cancellationToken).ConfigureAwait(false);
                    if (output is not null)
                    {
                        // SetLength fixes the final size at the entry length, and the flush makes
                        // the content durable before the entry counts as done.
                        RandomAccess.SetLength(output, entry.Length);
                        if (!NativeMethods.FlushFileBuffers(output)) throw new IOException($"Flushing {path} to disk failed.");
                    }
                    // The compressed count only moves when an entry is complete, so reports
                    // advance it one whole entry at a time.
                    Interlocked.Add(ref compressed, entry.CompressedLength);
                    results.Add(new ZipExtractedEntry(entry.Name, path ?? string.Empty, entry.Length, entry.Crc32, hash, parallel));
                }
            }
            stage = ZipStage.Completed;
            return results;
        }
        catch
        {
            // Every file this call created is removed, including entries that had already
            // finished. A failed delete is only logged, and the original exception is then
            // rethrown.
            foreach (var path in created)
            {
                try { File.Delete(path); }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { _logger.LogWarning(ex, "Could not remove {Path}", path); }
            }
            throw;
        }
        finally
        {
            // The reporter is stopped and awaited before the last report so that the two never
            // overlap. The final stage is Completed only when the loop finished.
            await reporterCts.CancelAsync().ConfigureAwait(false);
            await reporter.ConfigureAwait(false);
            progress?.Report(Snapshot(stage));
        }
    }

    public void Dispose() => _file.Dispose();

    /// <summary>Inflates one entry into <paramref name="sink"/> (offset, bytes), checks it and returns its tree hash.</summary>
    private async Task<(string TreeHash, bool Parallel)> DecodeAsync(
        ZipDirectoryEntry entry,
        Func<long, ReadOnlyMemory<byte>, CancellationToken, ValueTask>? sink,
        ProgressMeter meter,
        PauseController? pause,
        CancellationToken ct)
    {
        // The data offset comes from the local header, because its name and extra lengths can
        // differ from those in the central directory.
        var dataOffset = await DataOffsetAsync(entry, ct).ConfigureAwait(false);
        _index.TryGetValue(entry.Name, out var info);
        string hash;
        bool parallel;
        // The parallel path needs an index record, method 8, and chunk lengths that add up to the
        // entry length. For example, chunks of 4, 4 and 2 MiB qualify for a 10 MiB entry; anything
        // else is streamed instead.
        if (info is not null && entry.Method == 8 && info.Chunks.Sum(c => (long)c.Length) == entry.Length)
        {
            // Each chunk's hash goes into its own slot, so the tree hash follows chunk order no
            // matter which chunk finishes first.
            var hashes = new ulong[info.Chunks.Count];
            await Parallel.ForEachAsync(Enumerable.Range(0, info.Chunks.Count),
                new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount, CancellationToken = ct },
                async (i, token) =>
                {
                    // The pause is checked only before a chunk starts, so chunks already inflating
                    // run to the end.
                    if (pause is not null) await pause.WaitIfPausedAsync(token).ConfigureAwait(false);
                    hashes[i] = await InflateChunkAsync(entry, info.Chunks[i], dataOffset, sink, token).ConfigureAwait(false);
                    meter.Add(info.Chunks[i].Length);
                }).ConfigureAwait(false);
            // The per-chunk CRCs, each already checked in InflateChunkAsync, are combined in chunk
            // order and compared with the directory's CRC for the whole entry.
            var crc = ParallelZipWriter.Crc32Combine.CombineAll(info.Chunks.Select(static c => (c.Crc32, (long)c.Length)));
            if (crc != entry.Crc32) throw new InvalidDataException($"{entry.Name} in {Path} is damaged: its CRC does not match.");
            hash = ParallelZipWriter.TreeHash(hashes, entry.Length);
            parallel = true;
        }
        else
        {
            // Using the index's chunk size makes the streamed blocks match the indexed chunks,
            // since the tree hash is built from one hash per block.
            hash = await InflateStreamAsync(entry, dataOffset, info?.ChunkBytes ?? DefaultChunkBytes, sink, meter, pause, ct).ConfigureAwait(false);
            parallel = false;
        }
        // The tree hash is compared whenever an index record exists, including for entries that
        // went through the streamed path.
        if (info is not null && !string.Equals(hash, info.TreeHash, StringComparison.Ordinal))
        {
            throw new InvalidDataException($"{entry.Name} in {Path} is damaged: its content hash does not match the index.");
        }
        return (hash, parallel);
    }

    /// <summary>One independently deflated chunk: the writer ends each with a sync flush, so a final empty block completes it.</summary>
    private async Task<ulong> InflateChunkAsync(ZipDirectoryEntry entry, ZipChunkInfo chunk, long dataOffset,
        Func<long, ReadOnlyMemory<byte>, CancellationToken, ValueTask>? sink, CancellationToken ct)
    {
        // Rented arrays can be longer than requested, so every use below slices to the exact
        // length. The packed buffer leaves room for FinalBlock to be appended after the chunk's
        // bytes.
        var packed = ArrayPool<byte>.Shared.Rent(chunk.CompressedLength + ParallelZipWriter.FinalBlock.Length);
        var plain = ArrayPool<byte>.Shared.Rent(chunk.Length);
        try
        {
            await ReadExactlyAsync(dataOffset + chunk.CompressedOffset, packed.AsMemory(0, chunk.CompressedLength), ct).ConfigureAwait(false);
            ParallelZipWriter.FinalBlock.CopyTo(packed, chunk.CompressedLength);
            using (var inflate = new DeflateStream(new MemoryStream(packed, 0, chunk.CompressedLength + ParallelZipWriter.FinalBlock.Length), CompressionMode.Decompress))
            {
                // ReadExactly throws if the chunk inflates to fewer bytes than its recorded
                // length.
                inflate.ReadExactly(plain, 0, chunk.Length);
            }
            var data = plain.AsMemory(0, chunk.Length);
            if (Crc32.HashToUInt32(data.Span) != chunk.Crc32)
            {
                throw new InvalidDataException($"{entry.Name} in {Path} is damaged at byte {chunk.Offset:N0}: the chunk's CRC does not match.");
            }
            // plain goes back to the pool in finally, so the sink has to be done with data by the
            // time its task completes.
            if (sink is not null) await sink(chunk.Offset, data, ct).ConfigureAwait(false);
            // The chunk's xxHash3 is one leaf of the entry's tree hash.
            return XxHash3.HashToUInt64(data.Span);
        }
        finally
        {
            ArrayPool<byte>.Shared.Return(packed);
            ArrayPool<byte>.Shared.Return(plain);
        }
    }

    /// <summary>An entry without chunk index, stored or deflated, read in one stream.</summary>
    private async Task<string> InflateStreamAsync(ZipDirectoryEntry entry, long dataOffset, int chunkBytes,
        Func<long, ReadOnlyMemory<byte>, CancellationToken, ValueTask>? sink, ProgressMeter meter, PauseController? pause, CancellationToken ct)
    {
        // A separate FileStream with its own position reads the entry sequentially, without using
        // the shared handle's reads.
        await using var file = new FileStream(Path, FileMode.Open, FileAccess.Read, FileShare.Read, 1 << 16, FileOptions.Asynchronous | FileOptions.SequentialScan);
        file.Position = dataOffset;
        Stream input = entry.Method switch
        {
            0 => file,
            8 => new DeflateStream(file, CompressionMode.Decompress, leaveOpen: true),
            _ => throw new InvalidDataException($"{entry.Name} uses compression method {entry.Method}, which this reader does not support."),
        };
        await using (input.ConfigureAwait(false))
        {
            var crc = new Crc32();
            var hashes = new List<ulong>();
            // The buffer is one block at most and 1 byte at least. An empty entry therefore runs
            // no iterations and is checked against the CRC of no data.
            var buffer = new byte[(int)Math.Min(chunkBytes, Math.Max(1, entry.Length))];
            for (long offset = 0; offset < entry.Length;)
            {
                if (pause is not null) await pause.WaitIfPausedAsync(ct).ConfigureAwait(false);
                // For a 10 MiB entry with 4 MiB blocks, the reads are 4, 4 and 2 MiB, and each
                // adds one leaf hash.
                var count = (int)Math.Min(buffer.Length, entry.Length - offset);
                await input.ReadExactlyAsync(buffer.AsMemory(0, count), ct).ConfigureAwait(false);
                crc.Append(buffer.AsSpan(0, count));
                hashes.Add(XxHash3.HashToUInt64(buffer.AsSpan(0, count)));
                // The sink is awaited before the next read because the next iteration reuses the
                // same buffer.
                if (sink is not null) await sink(offset, buffer.AsMemory(0, count), ct).ConfigureAwait(false);
                meter.Add(count);
                offset += count;
            }
            if (crc.GetCurrentHashAsUInt32() != entry.Crc32)
            {
                throw new InvalidDataException($"{entry.Name} in {Path} is damaged: its CRC does not match.");
            }
            return ParallelZipWriter.TreeHash(hashes, entry.Length);
        }
    }

    private async Task<long> DataOffsetAsync(ZipDirectoryEntry entry, CancellationToken ct)
    {
        var header = new byte[30];
        await ReadExactlyAsync(entry.HeaderOffset, header, ct).ConfigureAwait(false);
        // A mismatch here means the header offset in the central directory does not point at a
        // local header.
        if (BinaryPrimitives.ReadUInt32LittleEndian(header) != 0x04034b50)
        {
            throw new InvalidDataException($"{entry.Name} in {Path} has no local header where the directory says.");
        }
        // The data starts after 30 fixed bytes, the name (length at 26) and the extra field
        // (length at 28). For example, a header at 1000 with a 12-byte name and a 20-byte extra
        // field gives 1062.
        return entry.HeaderOffset + 30 + BinaryPrimitives.ReadUInt16LittleEndian(header.AsSpan(26)) + BinaryPrimitives.ReadUInt16LittleEndian(header.AsSpan(28));
    }

    private async Task ReadExactlyAsync(long offset, Memory<byte> buffer, CancellationToken ct)
    {
        // RandomAccess.ReadAsync can return fewer bytes than requested, so the read repeats at the
        // advanced offset. A return of 0 means the file ended early.
        for (var got = 0; got < buffer.Length;)
        {
            var n = await RandomAccess.ReadAsync(_file, buffer[got..], offset + got, ct).ConfigureAwait(false);
            if (n == 0) throw new InvalidDataException($"{Path} ends early; the archive is incomplete.");
            got += n;
        }
    }

    /// <summary>Finds the end record (ZIP64 where present) and parses the central directory.</summary>
    private static async Task<IReadOnlyList<ZipDirectoryEntry>> ReadDirectoryAsync(SafeFileHandle file, string path, CancellationToken ct)
    {
        var length = RandomAccess.GetLength(file);
        // The tail covers the 22-byte end record, its longest possible comment, and the 20 bytes
        // in front of it that are checked for a ZIP64 locator. A shorter file is read whole.
        var tail = new byte[(int)Math.Min(length, 22 + ushort.MaxValue + 20)];
        await RandomAccess.ReadAsync(file, tail, length - tail.Length, ct).ConfigureAwait(false);
        var end = -1;
        // The scan runs backwards from the last position where a 22-byte record still fits, so the
        // signature nearest the end wins.
        for (var i = tail.Length - 22; i >= 0 && end < 0; i--)
        {
            if (BinaryPrimitives.ReadUInt32LittleEndian(tail.AsSpan(i)) == 0x06054b50) end = i;
        }
        if (end < 0) throw new InvalidDataException($"{path} is not a ZIP archive: it has no end record.");

        // Count, size and start come from the classic end record. When a ZIP64 locator sits right
        // before that record, its 64-bit values replace them.
        long count = BinaryPrimitives.ReadUInt16LittleEndian(tail.AsSpan(end + 10));
        long size = BinaryPrimitives.ReadUInt32LittleEndian(tail.AsSpan(end + 12));
        long start = BinaryPrimitives.ReadUInt32LittleEndian(tail.AsSpan(end + 16));
        if (end >= 20 && BinaryPrimitives.ReadUInt32LittleEndian(tail.AsSpan(end - 20)) == 0x07064b50)
        {
            var record = new byte[56];
            // The locator's field at end - 12 gives the file offset of the ZIP64 end record, whose
            // count, size and start are at bytes 32, 40 and 48.
            await RandomAccess.ReadAsync(file, record, BinaryPrimitives.ReadInt64LittleEndian(tail.AsSpan(end - 12)), ct).ConfigureAwait(false);
            if (BinaryPrimitives.ReadUInt32LittleEndian(record) != 0x06064b50) throw new InvalidDataException($"{path} has a broken ZIP64 end record.");
            count = BinaryPrimitives.ReadInt64LittleEndian(record.AsSpan(32));
            size = BinaryPrimitives.ReadInt64LittleEndian(record.AsSpan(40));
            start = BinaryPrimitives.ReadInt64LittleEndian(record.AsSpan(48));
        }
        // The range check keeps the directory within array limits and inside the file.
        if (size > Array.MaxLength || start + size > length) throw new InvalidDataException($"{path} has a central directory out of range.");

        var directory = new byte[size];
        var read = await RandomAccess.ReadAsync(file, directory, start, ct).ConfigureAwait(false);
        // The initial capacity is capped at 65536 so that a huge count does not preallocate; the
        // list still grows as entries are parsed.
        var entries = new List<ZipDirectoryEntry>((int)Math.Min(count, 1 << 16));
        for (var at = 0; entries.Count < count; )
        {
            // Each record needs its 46 fixed bytes inside the data that was read, plus the
            // central-header signature. A directory that runs out before count entries fails here.
            if (at + 46 > read || BinaryPrimitives.ReadUInt32LittleEndian(directory.AsSpan(at)) != 0x02014b50)
                throw new InvalidDataException($"{path} has a damaged central directory.");
            var span = directory.AsSpan(at);
            var method = BinaryPrimitives.ReadUInt16LittleEndian(span[10..]);
            var crc = BinaryPrimitives.ReadUInt32LittleEndian(span[16..]);
            long packed = BinaryPrimitives.ReadUInt32LittleEndian(span[20..]);
            long plain = BinaryPrimitives.ReadUInt32LittleEndian(span[24..]);
            int nameLength = BinaryPrimitives.ReadUInt16LittleEndian(span[28..]);
            int extraLength = BinaryPrimitives.ReadUInt16LittleEndian(span[30..]);
            int commentLength = BinaryPrimitives.ReadUInt16LittleEndian(span[32..]);
            long header = BinaryPrimitives.ReadUInt32LittleEndian(span[42..]);
            var name = Encoding.UTF8.GetString(span.Slice(46, nameLength));
            // The ZIP64 field holds, in this order, only the values whose 32-bit slot is full.
            for (var extra = span.Slice(46 + nameLength, extraLength); extra.Length >= 4;)
            {
                var tag = BinaryPrimitives.ReadUInt16LittleEndian(extra);
                var fieldLength = BinaryPrimitives.ReadUInt16LittleEndian(extra[2..]);
                var field = extra.Slice(4, Math.Min(fieldLength, extra.Length - 4));
                // Only tag 0x0001 is read; every other extra field is skipped.
                if (tag == 0x0001)
                {
                    // The values are consumed in the order uncompressed size, compressed size,
                    // header offset, and only when their 32-bit slot is full. If only the header
                    // offset is full, the field holds just that value.
                    if (plain == uint.MaxValue && field.Length >= 8) { plain = BinaryPrimitives.ReadInt64LittleEndian(field); field = field[8..]; }
                    if (packed == uint.MaxValue && field.Length >= 8) { packed = BinaryPrimitives.ReadInt64LittleEndian(field); field = field[8..]; }
                    if (header == uint.MaxValue && field.Length >= 8) { header = BinaryPrimitives.ReadInt64LittleEndian(field); }
                }
                // The skip is clamped to the bytes that remain, so a field length running past the
                // end stops the walk.
                extra = extra[Math.Min(extra.Length, 4 + fieldLength)..];
            }
            entries.Add(new ZipDirectoryEntry(name, plain, packed, crc, method, header));
            // The next record starts after the 46 fixed bytes plus the name, the extra field and
            // the comment.
            at += 46 + nameLength + extraLength + commentLength;
        }
        return entries;
    }
}
