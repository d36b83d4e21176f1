using System.Diagnostics;
using System.IO.Hashing;
using System.Runtime.InteropServices;
using System.Threading.Channels;
using Privilix.Core.Jobs;
using Privilix.Core.Utilities;
using Microsoft.Extensions.Logging;
using Microsoft.Win32.SafeHandles;

namespace Privilix.CopyEngine;

/// <summary>
/// Copies and (optionally) verifies a set of files with pipelined unbuffered I/O, periodic progress
/// reporting, transient-error retries, hashing and full cooperative cancellation / pause / resume
/// support. One instance may be used concurrently for several independent jobs.
/// </summary>
public sealed class FileCopyEngine
{
    /// <summary>All unbuffered I/O transfer sizes and offsets are multiples of this value.</summary>
    internal const int Alignment = 4096;

    /// <summary><c>FILE_FLAG_NO_BUFFERING</c>, which P/Invoke and <see cref="RandomAccess"/> do not set on their own.</summary>
    internal const FileOptions NoBuffering = (FileOptions)0x20000000;

    private readonly CopyEngineOptions _options;
    private readonly ILogger _logger;

    public FileCopyEngine(CopyEngineOptions? options = null, ILogger? logger = null)
    {
        _options = options ?? new CopyEngineOptions();
        // Unbuffered reads and writes need chunk offsets that fall on Alignment boundaries; any
        // other chunk size would misalign every chunk after the first.
        if (_options.ChunkBytes % Alignment != 0)
        {
            throw new ArgumentException($"ChunkBytes must be a multiple of {Alignment}.", nameof(options));
        }
        _logger = logger ?? Microsoft.Extensions.Logging.Abstractions.NullLogger.Instance;
    }

    public CopyEngineOptions Options => _options;

    /// <summary>
    /// Copies <paramref name="items"/>, creating missing destination folders along the way.
    /// <para>
    /// Existing destination files are never overwritten: if any destination already exists the whole
    /// operation fails before a single byte is written. If copying or verification fails partway
    /// through, every file written by this call is removed again so a retry starts from a clean state.
    /// </para>
    /// </summary>
    /// <param name="pause">
    /// Optional pause switch, checked between chunks. Pausing during a copy delays acquiring the
    /// next buffer, so at most <see cref="CopyEngineOptions.BufferCount"/> chunks are copied after
    /// the pause request before the writer actually stops.
    /// </param>
    public async Task<CopyResult> CopyAsync(IReadOnlyList<CopyItem> items, IProgress<CopyProgress>? progress = null,
        PauseController? pause = null, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(items);
        // Every source length is read up front, so a missing source throws here, before any
        // destination is created.
        var lengths = items.Select(i => new FileInfo(i.Source).Length).ToArray();
        foreach (var item in items)
        {
            // Every destination is checked before anything is written, so a conflict fails the
            // whole batch with no partial output.
            if (File.Exists(item.Destination))
            {
                throw new IOException("The destination file already exists and will not be overwritten: " + item.Destination);
            }
        }

        var state = new ProgressState(lengths.Sum(), items.Count, _options.Verify);
        var wall = Stopwatch.StartNew();
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        var reporter = progress is null ? Task.CompletedTask : ReportLoopAsync(state, progress, linked.Token);
        var written = new List<string>();
        // At least two buffers are always allocated, because HashFileAsync alternates between
        // buffers[0] and buffers[1].
        var buffers = Enumerable.Range(0, Math.Max(2, _options.BufferCount))
            .Select(_ => new AlignedBuffer(_options.ChunkBytes, Alignment)).ToArray();
        var done = new List<CopiedFile>(items.Count);

        Exception? failure = null;
        CopyResult? result = null;
        try
        {
            try
            {
                var hashes = new string[items.Count];
                for (var i = 0; i < items.Count; i++)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    state.BeginFile(CopyStage.Copying, i, items[i].Source, lengths[i]);
                    // Registered before the first write so a failing file removes its own partial output too.
                    written.Add(items[i].Destination);
                    // Every file is copied and hashed first; verification runs in a second pass,
                    // after all copies exist.
                    try
                    {
                        hashes[i] = await CopyFileAsync(items[i], lengths[i], buffers, state, pause, cancellationToken)
                            .ConfigureAwait(false);
                    }
                    catch (IOException ex) when (ex.HResult == 17 || (ex.HResult & 0xFFFF) == 80) // EEXIST, ERROR_FILE_EXISTS
                    {
                        // The create-new open found a file this call did not write, so it is not removed.
                        written.RemoveAt(written.Count - 1);
                        throw;
                    }
                    _logger.LogInformation("Copied {Source} -> {Destination} ({Bytes} bytes, xxh128 {Hash})",
                        items[i].Source, items[i].Destination, lengths[i], hashes[i]);
                }

                // Metadata is applied only after a file passes verification, and done collects
                // only files that reached this point.
                for (var i = 0; i < items.Count; i++)
                {
                    var verified = false;
                    if (_options.Verify)
                    {
                        state.BeginFile(CopyStage.Verifying, i, items[i].Destination, lengths[i]);
                        var destinationHash = await HashFileAsync(items[i].Destination, lengths[i], buffers, state, pause, cancellationToken)
                            .ConfigureAwait(false);
                        // Hex strings come from ToLowerInvariant on both sides, so an ordinal
                        // comparison is enough.
                        if (!string.Equals(destinationHash, hashes[i], StringComparison.Ordinal))
                        {
                            throw new CopyVerificationException(
                                $"Verification failed for {items[i].Destination}: the copy does not match the source (xxh128 {destinationHash} vs {hashes[i]}).");
                        }
                        verified = true;
                    }

                    CopyMetadata(items[i]);
                    done.Add(new CopiedFile(items[i].Source, items[i].Destination, lengths[i], hashes[i], verified));
                }

                state.Stage = CopyStage.Completed;
                result = new CopyResult(done, wall.Elapsed, state.TotalBytes, state.Retries);
            }
            catch
            {
                // Removes every registered destination, including the file that was being written
                // when the failure happened; TryDelete skips paths that do not exist.
                foreach (var path in written)
                {
                    TryDelete(path);
                }

                throw;
            }
        }
        catch (Exception ex)
        {
            // The failure is held until the reporter has stopped and the buffers are freed, then
            // rethrown below.
            failure = ex;
        }

        // Stop the reporter, then publish a final snapshot.
        await linked.CancelAsync().ConfigureAwait(false);
        try
        {
            await reporter.ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
        }
        // A final snapshot with zero rate and no ETA is always published, even after a failure, so
        // the last value a listener sees reflects the end state.
        progress?.Report(state.Snapshot(0, 0, TimeSpan.Zero));

        foreach (var buffer in buffers)
        {
            buffer.Dispose();
        }
        if (failure is not null)
        {
            // Capture(...).Throw() rethrows with the original stack trace.
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failure).Throw();
        }

        // result is set on every path that reaches this line, because any failure rethrows above.
        return result!;
    }

    /// <summary>
    /// Copies one file with a two-stage pipeline (reader task -> writer loop) rotating through the
    /// aligned buffers, and hashes the source with xxHash128 on the reader's side.
    /// </summary>
    private async Task<string> CopyFileAsync(CopyItem item, long length, AlignedBuffer[] buffers,
        ProgressState state, PauseController? pause, CancellationToken ct)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(item.Destination)!);
        var hasher = new XxHash128();
        var unbuffered = _options.Unbuffered;
        using var src = OpenSource(item.Source,
            FileOptions.Asynchronous | FileOptions.SequentialScan | (unbuffered ? NoBuffering : 0));
        // CreateNew makes the open itself fail if the destination appeared after the existence
        // check in CopyAsync, so an existing file is never overwritten. The length argument
        // preallocates the file size.
        using var dst = File.OpenHandle(item.Destination, FileMode.CreateNew, FileAccess.Write, FileShare.None,
            FileOptions.Asynchronous | (unbuffered ? NoBuffering : 0), length);

        // Empty files skip the pipeline and the flush; the returned hash is then the hash of no
        // input.
        if (length > 0)
        {
            using var linked = CancellationTokenSource.CreateLinkedTokenSource(ct);
            // Free buffer pool: the reader can never get more than this many chunks ahead of the writer.
            var pool = Channel.CreateBounded<AlignedBuffer>(buffers.Length);
            foreach (var buffer in buffers)
            {
                pool.Writer.TryWrite(buffer);
            }
            var filled = Channel.CreateBounded<(AlignedBuffer Buffer, long Offset, int Bytes)>(buffers.Length);
            var chunk = _options.ChunkBytes;

            // Reader: fills buffers and hashes them (fast path: hash what the read produced).
            var reader = Task.Run(async () =>
            {
                try
                {
                    for (var offset = 0L; offset < length;)
                    {
                        linked.Token.ThrowIfCancellationRequested();
                        if (pause is not null)
                        {
                            await pause.WaitIfPausedAsync(linked.Token).ConfigureAwait(false);
                        }

                        var buffer = await pool.Reader.ReadAsync(linked.Token).ConfigureAwait(false);
                        var count = (int)Math.Min(chunk, length - offset);
                        await ReadChunkAsync(src, buffer, offset, count, unbuffered, item.Source, state, linked.Token)
                            .ConfigureAwait(false);
                        // The hash covers only the requested byte count, never the sector padding,
                        // so it equals the hash of the source bytes.
                        hasher.Append(buffer.GetSpan()[..count]);
                        await filled.Writer.WriteAsync((buffer, offset, count), linked.Token).ConfigureAwait(false);
                        // Advancing by a whole chunk matches count on every pass except the last,
                        // and the loop ends there because offset then reaches or passes length.
                        offset += chunk;
                    }

                    filled.Writer.TryComplete();
                }
                catch (Exception ex)
                {
                    filled.Writer.TryComplete(ex);
                    throw;
                }
            }, linked.Token);

            try
            {
                // If the reader fails, TryComplete(ex) makes this enumeration throw that
                // exception, so the writer stops without waiting on an empty channel.
                await foreach (var (buffer, offset, count) in filled.Reader.ReadAllAsync(linked.Token).ConfigureAwait(false))
                {
                    // Unbuffered writes must be whole sectors; the final buffer is zero-padded.
                    int ioSize = unbuffered ? AlignUp(count) : count;
                    // Clearing the padding keeps bytes from an earlier, larger chunk out of the
                    // tail that SetLength trims afterwards.
                    if (ioSize > count)
                    {
                        buffer.GetSpan()[count..ioSize].Clear();
                    }
                    await WithRetryAsync(() => RandomAccess.WriteAsync(dst, buffer.Memory[..ioSize], offset, linked.Token),
                        $"writing {item.Destination} at {offset:N0}", state, linked.Token).ConfigureAwait(false);
                    state.Add(count);
                    // The buffer goes back to the pool only after its write completes, so the
                    // reader cannot overwrite data that has not yet been written.
                    pool.Writer.TryWrite(buffer);
                }

                await reader.ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Stop the reader even when this caller did not cancel itself.
                await linked.CancelAsync().ConfigureAwait(false);
                try
                {
                    await reader.ConfigureAwait(false);
                }
                catch (Exception)
                {
                }
                // Rethrowing through ExceptionDispatchInfo keeps the original stack trace instead
                // of starting a new one here.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex).Throw();
            }

            // Trim the zero padding of the last unbuffered write, then flush the file to disk.
            RandomAccess.SetLength(dst, length);
            if (!NativeMethods.FlushFileBuffers(dst))
            {
                throw new IOException($"Flushing {item.Destination} to disk failed (Win32 error {Marshal.GetLastPInvokeError()}).");
            }
        }

        return Convert.ToHexString(hasher.GetHashAndReset()).ToLowerInvariant();
    }

    /// <summary>xxHash128 of a whole file, used for verification.</summary>
    private async Task<string> HashFileAsync(string path, long length, AlignedBuffer[] buffers,
        ProgressState state, PauseController? pause, CancellationToken ct)
    {
        var hasher = new XxHash128();
        var unbuffered = _options.Unbuffered;
        using var handle = File.OpenHandle(path, FileMode.Open, FileAccess.Read, FileShare.Read,
            FileOptions.Asynchronous | FileOptions.SequentialScan | (unbuffered ? NoBuffering : 0));

        // Two rotating buffers: read the next chunk while the previous one is being hashed.
        var current = buffers[0];
        var other = buffers[1];
        var chunk = _options.ChunkBytes;
        var offset = 0L;
        var count = (int)Math.Min(chunk, length);
        Task? read = length > 0 ? ReadChunkAsync(handle, current, 0, count, unbuffered, path, state, ct) : null;

        while (read is not null)
        {
            await read.ConfigureAwait(false);
            var done = count;
            var nextOffset = offset + done;
            read = null;
            // The next read is started before the current buffer is hashed, so disk reads overlap
            // with hashing; pausing only delays the next read.
            if (nextOffset < length)
            {
                if (pause is not null)
                {
                    await pause.WaitIfPausedAsync(ct).ConfigureAwait(false);
                }
                count = (int)Math.Min(chunk, length - nextOffset);
                read = ReadChunkAsync(handle, other, nextOffset, count, unbuffered, path, state, ct);
            }
            // done is captured before count is reused for the next read, so the hash and progress
            // use the size of this buffer.
            hasher.Append(current.GetSpan()[..done]);
            state.Add(done);
            offset = nextOffset;
            (current, other) = (other, current);
        }

        return Convert.ToHexString(hasher.GetHashAndReset()).ToLowerInvariant();
    }

    /// <summary>
    /// Reads one chunk. Unbuffered I/O needs whole sectors, so the request is rounded up to the next
    /// sector.
    /// </summary>
    private async Task ReadChunkAsync(SafeFileHandle src, AlignedBuffer buffer, long offset, int want,
        bool unbuffered, string path, ProgressState state, CancellationToken ct)
    {
        // Example: with unbuffered I/O, a final chunk of 5000 bytes is requested as 8192, which is
        // AlignUp(5000); only the first 5000 bytes count toward the hash and progress.
        var ioSize = unbuffered ? AlignUp(want) : want;
        await WithRetryAsync(async () =>
        {
            var got = 0;
            while (got < want)
            {
                // Unbuffered transfers must start on a sector boundary, so a partial unbuffered
                // read is never resumed mid-buffer; the whole chunk is read again from offset 0
                // instead.
                var at = unbuffered ? 0 : got;
                var n = await RandomAccess.ReadAsync(src, buffer.Memory[at..ioSize], offset + at, ct).ConfigureAwait(false);
                // Zero bytes before the wanted count means the file is shorter than the length
                // measured at the start, so this is treated as a hard failure and not retried.
                if (n == 0)
                {
                    throw new IOException($"Unexpected end of file in {path} at {offset + got:N0}; the source may have changed during the copy.");
                }
                // Unbuffered reads always restart at the chunk start, so the running total is the
                // latest transfer size rather than a sum; the loop continues only on the buffered
                // path.
                got = unbuffered ? n : got + n;
                if (unbuffered && got < want)
                {
                    // A short unbuffered transfer is reported as a semaphore timeout so that it is retried.
                    throw new IOException($"Short read in {path} at {offset:N0}.") { HResult = unchecked((int)0x80070079) };
                }
            }
            return got;
        }, $"reading {path} at {offset:N0}", state, ct).ConfigureAwait(false);
    }

    /// <summary>Sharing violation (another process owns the file); on a Hyper-V host this is typically a running VM.</summary>
    private static SafeFileHandle OpenSource(string path, FileOptions options)
    {
        try
        {
            return File.OpenHandle(path, FileMode.Open, FileAccess.Read, FileShare.Read, options);
        }
        catch (IOException ex) when ((ex.HResult & 0xFFFF) == 32) // ERROR_SHARING_VIOLATION
        {
            throw new IOException(path + " is in use by another process. If it belongs to a virtual machine, make sure the VM is Off.", ex);
        }
    }

    /// <summary>Win32 codes that a retry can fix (device not ready, network drops, timeouts, device I/O errors...).</summary>
    internal static readonly HashSet<int> TransientErrors = new() { 21, 23, 33, 59, 64, 121, 1117, 1167, 1450 };

    private Task WithRetryAsync(Func<ValueTask> operation, string what, ProgressState state, CancellationToken ct)
        => WithRetryAsync(async () => { await operation().ConfigureAwait(false); return 0; }, what, state, ct);

    private async Task<T> WithRetryAsync<T>(Func<Task<T>> operation, string what, ProgressState state, CancellationToken ct)
    {
        var attempt = 1;
        while (true)
        {
            try
            {
                return await operation().ConfigureAwait(false);
            }
            catch (IOException ex) when (attempt < _options.MaxRetries && IsTransient(ex))
            {
                state.Retry();
                // Backoff doubles from 250 ms and is capped at 8 s, plus 0 to 99 ms of jitter; for
                // example, attempt 3 waits 1000 to 1099 ms.
                var delay = TimeSpan.FromMilliseconds(Math.Min(8000, 250 * Math.Pow(2, attempt - 1)) + Random.Shared.Next(0, 100));
                _logger.LogWarning(ex, "Transient error while {What} (attempt {Attempt}/{Max}); retrying in {Delay} ms",
                    what, attempt, _options.MaxRetries, (int)delay.TotalMilliseconds);
                await Task.Delay(delay, ct).ConfigureAwait(false);
            }
            attempt++;
        }
    }

    /// <summary>
    /// Only the low 16 bits of the HResult are compared, which holds the Win32 code inside a
    /// wrapped HRESULT.
    /// </summary>
    internal static bool IsTransient(IOException ex) => TransientErrors.Contains(ex.HResult & 0xFFFF);

    /// <summary>
    /// Example: AlignUp(1) is 4096, AlignUp(4096) is 4096 and AlignUp(4097) is 8192.
    /// </summary>
    internal static int AlignUp(int value) => (value + Alignment - 1) / Alignment * Alignment;

    /// <summary>Original timestamps are preserved on a best-effort basis.</summary>
    private static void CopyMetadata(CopyItem item)
    {
        try
        {
            var info = new FileInfo(item.Source);
            File.SetCreationTimeUtc(item.Destination, info.CreationTimeUtc);
            File.SetLastWriteTimeUtc(item.Destination, info.LastWriteTimeUtc);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
        }
    }

    private void TryDelete(string path)
    {
        try
        {
            if (File.Exists(path))
            {
                File.Delete(path);
                _logger.LogInformation("Removed partial file {Path}", path);
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _logger.LogWarning(ex, "Could not remove partial file {Path}", path);
        }
    }

    private static async Task ReportLoopAsync(ProgressState state, IProgress<CopyProgress> progress, CancellationToken ct)
    {
        // Exponential moving average over ~0.5 s samples (chained to our own 100 ms tick).
        var ema = new ExponentialMovingAverage(0.3);
        var sampleWatch = Stopwatch.StartNew();
        long lastBytes = 0;
        double instant = 0;
        var sampleEvery = TimeSpan.FromMilliseconds(500);

        using var timer = new PeriodicTimer(TimeSpan.FromMilliseconds(100));
        while (await timer.WaitForNextTickAsync(ct).ConfigureAwait(false))
        {
            if (sampleWatch.Elapsed >= sampleEvery)
            {
                var now = state.ProcessedBytes;
                // The rate is bytes since the last sample divided by the real elapsed time, which
                // covers more than 500 ms when ticks are late.
                instant = (now - lastBytes) / sampleWatch.Elapsed.TotalSeconds;
                lastBytes = now;
                sampleWatch.Restart();
                ema.Add(instant);
            }

            var rate = ema.HasValue ? ema.Value : 0;
            var remaining = state.RemainingBytes;
            // No ETA is reported while the smoothed rate is at or below 1 byte per second, which
            // also avoids dividing by zero.
            TimeSpan? eta = rate > 1 ? TimeSpan.FromSeconds(remaining / rate) : null;
            progress.Report(state.Snapshot(rate, instant, eta));
        }
    }

    /// <summary>Shared, thread-safe counters behind <see cref="CopyProgress"/>.</summary>
    private sealed class ProgressState
    {
        private readonly int _fileCount;
        private readonly bool _verifying;
        private long _copied;
        private long _verified;
        private long _fileDone;
        private int _retries;

        public ProgressState(long totalBytes, int fileCount, bool verify)
        {
            _fileCount = fileCount;
            _verifying = verify;
            TotalBytes = totalBytes;
            CurrentFile = string.Empty;
        }

        public long TotalBytes { get; }
        public CopyStage Stage { get; set; }
        public int FileIndex { get; private set; }
        public string CurrentFile { get; private set; }
        public long CurrentFileTotal { get; private set; }
        public int Retries => Volatile.Read(ref _retries);
        public long ProcessedBytes => Interlocked.Read(ref _copied) + Interlocked.Read(ref _verified);

        /// <summary>What is still left to move: copy + verify read every byte twice.</summary>
        public long RemainingBytes => _verifying ? 2 * TotalBytes - ProcessedBytes : TotalBytes - Interlocked.Read(ref _copied);

        public void BeginFile(CopyStage stage, int index, string path, long length)
        {
            Stage = stage;
            FileIndex = index;
            CurrentFile = path;
            CurrentFileTotal = length;
            // The per-file counter restarts for each file, including when the verify pass begins
            // on a file.
            Interlocked.Exchange(ref _fileDone, 0);
        }

        public void Add(long bytes)
        {
            if (Stage == CopyStage.Verifying)
            {
                Interlocked.Add(ref _verified, bytes);
            }
            else
            {
                Interlocked.Add(ref _copied, bytes);
            }
            Interlocked.Add(ref _fileDone, bytes);
        }

        public void Retry() => Interlocked.Increment(ref _retries);

        public CopyProgress Snapshot(double rateBytesPerSecond, double instant, TimeSpan? eta)
        {
            var copied = Interlocked.Read(ref _copied);
            var verified = Interlocked.Read(ref _verified);
            // During verification, and at completion with verification enabled, processed counts
            // the verify pass alone, so it stays within TotalBytes.
            var processed = Stage == CopyStage.Verifying ? verified
                : Stage == CopyStage.Completed ? (_verifying ? verified : copied)
                : copied;
            // An empty batch reports 0 until it completes and 1 afterwards, instead of dividing by
            // zero.
            var overall = TotalBytes <= 0
                ? (Stage == CopyStage.Completed ? 1.0 : 0.0)
                : _verifying
                    ? (copied + verified) / (2.0 * TotalBytes)
                    : (double)copied / TotalBytes;

            return new CopyProgress(Stage, processed, TotalBytes,
                FileIndex, _fileCount, CurrentFile, Interlocked.Read(ref _fileDone), CurrentFileTotal,
                rateBytesPerSecond, instant, eta, Retries, Math.Clamp(overall, 0, 1));
        }
    }
}
