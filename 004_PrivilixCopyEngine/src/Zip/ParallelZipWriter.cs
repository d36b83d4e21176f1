/*
 * Writes a new ZIP64 archive. Each source is cut into fixed-size chunks that worker tasks deflate
 * in parallel, while one consumer writes the results to the file in source order. After the source
 * entries come an optional trailer entry, then a JSON index listing every chunk's offsets, CRC and
 * hash, then the central directory. All writes go through a TargetFile with commit points. On
 * DeviceLostException the writer waits for recovery and resumes from the last commit instead of
 * starting over. A reporter loop reads WriteState snapshots for progress, and any failure deletes
 * the partial archive.
 */
using System.Buffers;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO.Compression;
using System.IO.Hashing;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Channels;
using Privilix.CopyEngine.Transfer;
using Privilix.Core.Jobs;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Privilix.CopyEngine.Zip;

public sealed partial class ParallelZipWriter
{
    private readonly ZipWriterOptions _options;
    private readonly ILogger _logger;
    /// <summary>
    /// Keyed by chunk length, this holds the deflated form of an all-zero chunk. These arrays are
    /// shared by every entry and must never go back to the pool, which is why chunks using them
    /// carry Pooled = false.
    /// </summary>
    private readonly ConcurrentDictionary<int, byte[]> _zeroChunks = new();

    public ParallelZipWriter(ZipWriterOptions? options = null, ILogger? logger = null)
    {
        _options = options ?? new();
        // The chunk size stays fixed for the writer's lifetime and is stored in the index and in
        // every entry, so segment boundaries can be recomputed from it.
        if (_options.ChunkBytes < 64 * 1024) throw new ArgumentException("ChunkBytes must be at least 64 KiB.", nameof(options));
        _logger = logger ?? NullLogger.Instance;
    }

    public ZipWriterOptions Options => _options;

    /// <summary>Applied to the target before writes start.</summary>
    internal Action<TargetFile>? ConfigureTarget { get; set; }

    /// <summary>
    /// Entries are written back to back from offset 0, and each local header starts where the
    /// previous entry's compressed data ended. The result carries the entry list, the raw and
    /// compressed totals, the elapsed time and the target's retry and reconnect counts. An existing
    /// path throws IOException before anything is opened.
    /// </summary>
    public async Task<ZipWriteResult> WriteAsync(
        string archivePath,
        IReadOnlyList<ZipSource> sources,
        Func<IReadOnlyList<ZipEntryInfo>, ZipSource>? trailer = null,
        IProgress<ZipProgress>? progress = null,
        PauseController? pause = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(archivePath);
        ArgumentNullException.ThrowIfNull(sources);
        if (File.Exists(archivePath)) throw new IOException($"{archivePath} already exists and will not be overwritten.");

        var watch = Stopwatch.StartNew();
        // The sum of source lengths is both the progress denominator and the raw byte count
        // reported in the result.
        var total = sources.Sum(static s => s.Length);
        var state = new WriteState(total, sources.Count);

        using var target = TargetFile.Create(archivePath, 0, _options.Target, _logger);
        ConfigureTarget?.Invoke(target);
        target.ConditionChanged += (_, c) => state.Condition = c;

        using var reporterCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        // The reporter runs on a linked token so the finally block can stop it without cancelling
        // the write itself. With no progress sink there is no loop, only the final report.
        var reporter = progress is null ? Task.CompletedTask : ProgressMeter.LoopAsync(state.Meter, () => progress.Report(state.Snapshot(target)), reporterCts.Token);
        var entries = new List<ZipEntryInfo>();
        try
        {
            var position = 0L;
            for (var i = 0; i < sources.Count; i++)
            {
                state.Begin(i, sources[i].EntryName);
                var entry = await WriteEntryAsync(target, sources[i], position, state, pause, cancellationToken).ConfigureAwait(false);
                entries.Add(entry);
                // For example, an entry at offset 0 with a 20-byte name has a 70-byte header (30 +
                // 20 + 20). If it compresses to 1000 bytes, the next header goes at 70 + 1000 =
                // 1070.
                position = entry.DataOffset + entry.CompressedLength;
            }

            // the index is the last entry — written only after every chunk hash is known
            var index = new ZipIndex(1, _options.ChunkBytes, entries.ToList());
            // The index has no file path, so its JSON bytes are pumped from memory. ToList takes a
            // copy, so the index lists only the source entries, not the trailer or itself.
            var trailerSources = new List<ZipSource> { new(ZipIndex.EntryName, null, JsonSerializer.SerializeToUtf8Bytes(index, Json)) };
            // The trailer sees only the source entries, because it is called before any trailer
            // entry is added. Inserting it at position 0 keeps the index as the last entry.
            if (trailer is not null) trailerSources.Insert(0, trailer(entries));
            foreach (var source in trailerSources)
            {
                // The entry index here goes past the source count, which is why Snapshot clamps it
                // to the last source index.
                state.Begin(entries.Count, source.EntryName);
                var entry = await WriteEntryAsync(target, source, position, state, pause, cancellationToken).ConfigureAwait(false);
                entries.Add(entry);
                position = entry.DataOffset + entry.CompressedLength;
            }

            // The central directory starts right after the last entry's data, so position marks
            // both its offset and, once its length is added, the archive's total size.
            var directory = BuildCentralDirectory(entries, position);
            // The directory is written whole, so after a device loss the entire buffer is
            // rewritten at the same offset until it succeeds. Finish receives the final archive
            // length.
            while (true)
            {
                try
                {
                    await target.WriteAsync(directory, position, cancellationToken).ConfigureAwait(false);
                    target.Finish(position + directory.Length);
                    break;
                }
                catch (DeviceLostException)
                {
                    state.Condition = TargetCondition.WaitingForDevice;
                    await target.RecoverAsync(null, cancellationToken).ConfigureAwait(false);
                }
            }
            state.Stage = ZipStage.Completed;
            var compressed = position + directory.Length;
            _logger.LogInformation("Wrote {Path}: {Entries} entries, {Raw} → {Compressed} bytes in {Elapsed}", archivePath, entries.Count, total, compressed, watch.Elapsed);
            return new(archivePath, entries, total, compressed, watch.Elapsed, target.Retries, target.Reconnects);
        }
        catch
        {
            // The target is disposed before TryDelete so the file is closed when deletion is
            // attempted. The using declaration then disposes it a second time on exit.
            target.Dispose();
            TryDelete(archivePath);
            throw;
        }
        finally
        {
            // The reporter is stopped and awaited first, then one last snapshot goes to the sink,
            // so it sees the final state whether the write succeeded or failed.
            await reporterCts.CancelAsync().ConfigureAwait(false);
            await reporter.ConfigureAwait(false);
            progress?.Report(state.Snapshot(target));
        }
    }

    /// Compresses one source in independent deflate segments: a bounded window of
    /// workers compresses ahead while the single ordered writer emits from the head.
    private async Task<ZipEntryInfo> WriteEntryAsync(TargetFile target, ZipSource source, long headerOffset, WriteState state, PauseController? pause, CancellationToken ct)
    {
        // Backslashes become forward slashes, and the UTF-8 bytes match the UTF-8 name flag set in
        // the local header.
        var name = Encoding.UTF8.GetBytes(source.EntryName.Replace('\\', '/'));
        var length = source.Length;
        // The header goes out with placeholders for the CRC and the ZIP64 compressed size, which
        // are patched once all data is written.
        var header = BuildLocalHeader(name, source.LastWriteTime, length);
        var dataOffset = headerOffset + header.Length;
        var chunks = new List<ZipChunkInfo>();
        var hashes = new List<ulong>();
        // These three counters mark the last commit point: chunk records kept, source bytes
        // consumed and compressed bytes written. A device loss rewinds to exactly this point.
        var committedChunks = 0;
        var committedSource = 0L;
        var committedOut = 0L;
        // This is the meter reading when the entry started, so a rewind can reset progress to it
        // plus the committed source bytes.
        var baseDone = state.Meter.Processed;

        // The header write is retried until it succeeds. Committing at dataOffset keeps later data
        // retries from ever touching the header again.
        while (true)
        {
            try
            {
                await target.WriteAsync(header, headerOffset, ct).ConfigureAwait(false);
                target.Commit(dataOffset);
                break;
            }
            catch (DeviceLostException)
            {
                state.Condition = TargetCondition.WaitingForDevice;
                await target.RecoverAsync(null, ct).ConfigureAwait(false);
            }
        }

        while (true)
        {
            try
            {
                // Each attempt starts from the commit point with its own outRel, so a retry
                // overwrites only the uncommitted tail.
                var outRel = committedOut;
                var sourceFrom = committedSource;
                await PumpAsync(source, sourceFrom, length, async chunk =>
                {
                    // Chunks arrive in source order, so advancing outRel places them contiguously
                    // after the header.
                    await target.WriteAsync(chunk.Data.AsMemory(0, chunk.CompressedLength), dataOffset + outRel, ct).ConfigureAwait(false);
                    chunks.Add(new ZipChunkInfo(chunk.Offset, chunk.Length, outRel, chunk.CompressedLength, chunk.Crc));
                    hashes.Add(chunk.Hash);
                    outRel += chunk.CompressedLength;
                    state.Meter.Add(chunk.Length);
                    state.AddCompressed(chunk.CompressedLength);
                    // Suppose CommitBytes is 8 MiB and each chunk compresses to 3 MiB. After three
                    // chunks outRel is 9 MiB, which triggers a commit, and committedSource becomes
                    // the third chunk's end offset.
                    if (outRel - committedOut >= _options.CommitBytes)
                    {
                        // commit the range before the pooled buffer is returned
                        target.Commit(dataOffset + outRel);
                        committedChunks = chunks.Count;
                        committedOut = outRel;
                        committedSource = chunk.Offset + chunk.Length;
                    }
                }, pause, ct).ConfigureAwait(false);

                // Segments are flushed but never finished, so these bytes must follow the last
                // segment to end the deflate stream. Their length counts toward the compressed
                // size.
                await target.WriteAsync(FinalBlock, dataOffset + outRel, ct).ConfigureAwait(false);
                var compressedLength = outRel + FinalBlock.Length;
                // The whole-entry CRC is built from each chunk's CRC and length, taken in file
                // order, without re-reading the data.
                var crc = Crc32Combine.CombineAll(chunks.Select(static c => (c.Crc32, (long)c.Length)));

                var patch = new byte[4];
                BinaryPrimitives.WriteUInt32LittleEndian(patch, crc);
                // Offset 14 is the CRC field that BuildLocalHeader left as zero.
                await target.WriteAsync(patch, headerOffset + 14, ct).ConfigureAwait(false);
                var zip64 = new byte[8];
                BinaryPrimitives.WriteInt64LittleEndian(zip64, compressedLength);
                // This offset skips the 30 fixed bytes, the name, the 4-byte extra-field tag and
                // size, and the 8-byte uncompressed size, landing on the ZIP64 compressed-size
                // slot.
                await target.WriteAsync(zip64, headerOffset + 30 + name.Length + 4 + 8, ct).ConfigureAwait(false);
                target.Commit(dataOffset + compressedLength);
                // The header and final block are counted only once the entry finishes, which keeps
                // a rewind to CompressedAtEntryStart + committedOut consistent.
                state.AddCompressed(header.Length + FinalBlock.Length);

                return new ZipEntryInfo(source.EntryName.Replace('\\', '/'), length, compressedLength, crc, headerOffset, dataOffset, _options.ChunkBytes, chunks, TreeHash(hashes, length));
            }
            catch (DeviceLostException lost)
            {
                // rewind to the last committed segment and write from there again
                _logger.LogWarning(lost, "Device lost while writing {Entry}; waiting to resume at {Offset}", source.EntryName, dataOffset + committedOut);
                state.Condition = TargetCondition.WaitingForDevice;
                await target.RecoverAsync(null, ct).ConfigureAwait(false);
                // Chunk records and hashes past the commit point are dropped, since that data will
                // be compressed and written again.
                chunks.RemoveRange(committedChunks, chunks.Count - committedChunks);
                hashes.RemoveRange(committedChunks, hashes.Count - committedChunks);
                // Progress and the compressed counter are set back to the commit point so the
                // retry does not count those bytes twice.
                state.Meter.Set(baseDone + committedSource);
                state.SetCompressed(state.CompressedAtEntryStart + committedOut);
            }
        }
    }

    /// <summary>
    /// Reads the source from start to length in ChunkBytes pieces, compresses them concurrently,
    /// and calls sink once per chunk in source order. The next chunk is not handled until sink's
    /// task finishes.
    /// </summary>
    private async Task PumpAsync(
        ZipSource source,
        long start,
        long length,
        Func<CompressedChunk, Task> sink,
        PauseController? pause,
        CancellationToken ct)
    {
        // An empty source, or one that is already fully committed, produces no chunks.
        if (start >= length) return;
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(ct);
        // The window holds at most this many pending compression tasks, which bounds memory and
        // the lead of reading over writing. For example, 4 workers give 8 chunks in flight.
        var window = Channel.CreateBounded<Task<CompressedChunk>>(Math.Max(2, _options.Workers * 2));
        var producer = Task.Run(async () =>
        {
            try
            {
                Stream input = source.FilePath is null
                    ? new MemoryStream(source.Content ?? Array.Empty<byte>(), writable: false)
                    : new FileStream(source.FilePath, FileMode.Open, FileAccess.Read, FileShare.Read, 0, FileOptions.SequentialScan | FileOptions.Asynchronous);
                using (input)
                {
                    // Reading resumes at start, which after a rewind is the end of the last
                    // committed chunk.
                    input.Position = start;
                    var offset = start;
                    while (offset < length)
                    {
                        linked.Token.ThrowIfCancellationRequested();
                        if (pause is not null) await pause.WaitIfPausedAsync(linked.Token).ConfigureAwait(false);
                        // The last chunk may be shorter. For example, with 1 MiB chunks, a 2.5 MiB
                        // source splits into 1, 1 and 0.5 MiB.
                        var count = (int)Math.Min(_options.ChunkBytes, length - offset);
                        var buffer = ArrayPool<byte>.Shared.Rent(count);
                        // ReadExactlyAsync throws EndOfStreamException if the stream ends before
                        // length is reached.
                        await input.ReadExactlyAsync(buffer.AsMemory(0, count), linked.Token).ConfigureAwait(false);
                        var at = offset;
                        // Tasks are queued in read order, so compression runs in parallel while
                        // the reader still dequeues results in order. WriteAsync waits when the
                        // window is full, which throttles reading.
                        await window.Writer.WriteAsync(Task.Run(() => Compress(buffer, count, at), linked.Token), linked.Token).ConfigureAwait(false);
                        // Offset advances by the full chunk size, so after the short last chunk it
                        // passes length and the loop ends.
                        offset += _options.ChunkBytes;
                    }
                    window.Writer.TryComplete();
                }
            }
            catch (Exception ex)
            {
                // Faulting the channel makes the consumer's ReadAllAsync throw this exception
                // instead of waiting forever.
                window.Writer.TryComplete(ex);
                throw;
            }
        }, linked.Token);

        try
        {
            await foreach (var task in window.Reader.ReadAllAsync(linked.Token).ConfigureAwait(false))
            {
                var chunk = await task.ConfigureAwait(false);
                // Pooled output goes back to the pool even when sink throws. Cached zero chunks
                // are skipped because they are shared.
                try { await sink(chunk).ConfigureAwait(false); }
                finally { if (chunk.Pooled) ArrayPool<byte>.Shared.Return(chunk.Data); }
            }
            // Awaiting the producer surfaces any exception it raised after completing the channel.
            await producer.ConfigureAwait(false);
        }
        catch
        {
            // Cancelling releases a producer blocked on a full window. Its own exception is then
            // ignored so the consumer's exception is the one that propagates.
            await linked.CancelAsync().ConfigureAwait(false);
            try { await producer.ConfigureAwait(false); } catch (Exception) { /* the original fault wins */ }
            throw;
        }
    }

    /// <summary>
    /// Computes CRC-32 for the ZIP fields and XxHash3 for the tree hash, both over the raw chunk,
    /// then deflates it. The input buffer always returns to the pool, because the result never
    /// references it.
    /// </summary>
    private CompressedChunk Compress(byte[] buffer, int count, long offset)
    {
        try
        {
            var span = buffer.AsSpan(0, count);
            var crc = Crc32.HashToUInt32(span);
            var hash = XxHash3.HashToUInt64(span);
            // IndexOfAnyExcept returns -1 only when every byte is zero, so such chunks reuse the
            // cached deflate output for their length.
            if (span.IndexOfAnyExcept((byte)0) < 0)
            {
                var cached = _zeroChunks.GetOrAdd(count, n => DeflateSegment(new byte[n], _options.CompressionLevel));
                return new(offset, count, cached, cached.Length, crc, hash, false);
            }
            var data = DeflateSegment(span, _options.CompressionLevel, pooled: true, out var length);
            return new(offset, count, data, length, crc, hash, true);
        }
        finally
        {
            ArrayPool<byte>.Shared.Return(buffer);
        }
    }

    /// <summary>
    /// Returns an exact-length copy, so callers never see the MemoryStream's spare capacity.
    /// </summary>
    internal static byte[] DeflateSegment(ReadOnlySpan<byte> data, CompressionLevel level) =>
        DeflateSegment(data, level, pooled: false, out var length).AsSpan(0, length).ToArray();

    private static byte[] DeflateSegment(ReadOnlySpan<byte> data, CompressionLevel level, bool pooled, out int length)
    {
        // The initial capacity is half the input, with a floor of 256 bytes.
        using var memory = new MemoryStream(Math.Max(256, data.Length / 2));
        using (var deflate = new DeflateStream(memory, level, leaveOpen: true))
        {
            deflate.Write(data);
            deflate.Flush();
            // The length is read after Flush but before the DeflateStream is disposed, so the
            // final block that dispose writes is left out and segments can be joined.
            length = (int)memory.Length;
            var view = memory.GetBuffer();
            // The non-pooled path returns the MemoryStream's internal buffer, which may be longer
            // than length. Callers must use only the first length bytes.
            if (!pooled) return view;
            var rented = ArrayPool<byte>.Shared.Rent(length);
            view.AsSpan(0, length).CopyTo(rented);
            return rented;
        }
    }

    /// <summary>Deterministic hash over per-chunk hashes and the length.</summary>
    internal static string TreeHash(IReadOnlyList<ulong> chunkHashes, long length)
    {
        // The buffer holds 8 bytes per chunk hash, followed by the 8-byte length. For example,
        // three chunks give a 32-byte buffer, and an empty source hashes 8 zero bytes.
        var buffer = new byte[chunkHashes.Count * 8 + 8];
        for (var i = 0; i < chunkHashes.Count; i++) BinaryPrimitives.WriteUInt64LittleEndian(buffer.AsSpan(i * 8), chunkHashes[i]);
        BinaryPrimitives.WriteInt64LittleEndian(buffer.AsSpan(chunkHashes.Count * 8), length);
        return Convert.ToHexString(XxHash128.Hash(buffer)).ToLowerInvariant();
    }

    internal static readonly byte[] FinalBlock = { 0x03, 0x00 };

    private static byte[] BuildLocalHeader(byte[] name, DateTime modified, long length)
    {
        var (time, date) = DosTime(modified);
        // The header is laid out as 30 fixed bytes, then the name, then a 20-byte ZIP64 extra
        // field (4-byte tag and size plus two 8-byte sizes).
        var header = new byte[30 + name.Length + 20];
        var span = header.AsSpan();
        BinaryPrimitives.WriteUInt32LittleEndian(span, 0x04034b50);
        // Per the ZIP format, 45 is the version needed for ZIP64, flag bit 11 marks UTF-8 names,
        // and method 8 is deflate.
        BinaryPrimitives.WriteUInt16LittleEndian(span[4..], 45);
        BinaryPrimitives.WriteUInt16LittleEndian(span[6..], 0x0800);
        BinaryPrimitives.WriteUInt16LittleEndian(span[8..], 8);
        BinaryPrimitives.WriteUInt16LittleEndian(span[10..], time);
        BinaryPrimitives.WriteUInt16LittleEndian(span[12..], date);
        BinaryPrimitives.WriteUInt32LittleEndian(span[14..], 0); // crc patched at finish
        // Writing all ones to both 32-bit sizes sends readers to the ZIP64 extra field for the
        // real values.
        BinaryPrimitives.WriteUInt32LittleEndian(span[18..], uint.MaxValue);
        BinaryPrimitives.WriteUInt32LittleEndian(span[22..], uint.MaxValue);
        BinaryPrimitives.WriteUInt16LittleEndian(span[26..], (ushort)name.Length);
        BinaryPrimitives.WriteUInt16LittleEndian(span[28..], 20);
        name.CopyTo(span[30..]);
        var extra = span[(30 + name.Length)..];
        // This is the ZIP64 extra-field tag with a 16-byte payload: the uncompressed size, then
        // the compressed size.
        BinaryPrimitives.WriteUInt16LittleEndian(extra, 0x0001);
        BinaryPrimitives.WriteUInt16LittleEndian(extra[2..], 16);
        BinaryPrimitives.WriteInt64LittleEndian(extra[4..], length);
        BinaryPrimitives.WriteInt64LittleEndian(extra[12..], 0); // compressed size patched at finish
        return header;
    }

    private static (ushort Time, ushort Date) DosTime(DateTime t)
    {
        // DOS dates cannot go earlier than 1980, so older times are clamped to the start of that
        // year.
        if (t.Year < 1980) t = new DateTime(1980, 1, 1, 0, 0, 0, DateTimeKind.Local);
        // Seconds are stored halved, giving 2-second resolution. For example, 14:35:27 becomes (14
        // << 11) | (35 << 5) | 13 = 29805.
        var time = (ushort)((t.Hour << 11) | (t.Minute << 5) | (t.Second / 2));
        var date = (ushort)(((t.Year - 1980) << 9) | (t.Month << 5) | t.Day);
        return (time, date);
    }

    private void TryDelete(string path)
    {
        // Only IO and access errors are caught and logged, so cleanup cannot replace the exception
        // that caused it.
        try { if (File.Exists(path)) File.Delete(path); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { _logger.LogWarning(ex, "Could not remove the partial archive {Path}", path); }
    }

    private static readonly JsonSerializerOptions Json = new() { WriteIndented = false };

    private sealed record CompressedChunk(long Offset, int Length, byte[] Data, int CompressedLength, uint Crc, ulong Hash, bool Pooled);

    /// <summary>
    /// Progress state is shared by the writer and the reporter loop. The compressed counter is read
    /// and written through Interlocked because Snapshot runs on another thread.
    /// </summary>
    private sealed class WriteState
    {
        private long _compressed;

        public WriteState(long total, int entryCount)
        {
            _total = total; _entryCount = entryCount; Meter = new(); CurrentEntry = string.Empty;
        }

        private long _total;
        private int _entryCount;

        public ProgressMeter Meter { get; }
        public ZipStage Stage { get; set; }
        public TargetCondition Condition { get; set; }
        public int EntryIndex { get; private set; }
        public string CurrentEntry { get; private set; }
        public long CompressedAtEntryStart { get; private set; }

        /// <summary>
        /// Records the compressed total at the start of each entry, which is the base a device-loss
        /// rewind resets to.
        /// </summary>
        public void Begin(int index, string name)
        {
            EntryIndex = index;
            CurrentEntry = name;
            CompressedAtEntryStart = Interlocked.Read(ref _compressed);
        }

        public void AddCompressed(long bytes) => Interlocked.Add(ref _compressed, bytes);

        public void SetCompressed(long bytes) => Interlocked.Exchange(ref _compressed, bytes);

        /// <summary>
        /// The reported stage switches to WaitingForDevice while the target is waiting. The
        /// fraction reads 1 when the total is zero or less, and is otherwise clamped to the range 0
        /// to 1.
        /// </summary>
        public ZipProgress Snapshot(TargetFile target)
        {
            var processed = Meter.Processed;
            var condition = target.Condition == TargetCondition.WaitingForDevice ? TargetCondition.WaitingForDevice : target.Condition;
            return new(
                condition == TargetCondition.WaitingForDevice ? ZipStage.WaitingForDevice : Stage,
                processed,
                _total,
                Interlocked.Read(ref _compressed),
                Math.Min(EntryIndex, Math.Max(0, _entryCount - 1)),
                _entryCount,
                CurrentEntry,
                Meter.Rate,
                Meter.Instant,
                Meter.Eta(_total - processed),
                target.Retries,
                target.Reconnects,
                condition,
                target.LatencyMs,
                _total <= 0 ? 1 : Math.Clamp(processed / (double)_total, 0, 1));
        }
    }
}
