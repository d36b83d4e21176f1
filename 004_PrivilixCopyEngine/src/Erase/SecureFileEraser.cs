using System.Buffers;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Privilix.Core.Deletion;
using Privilix.Core.Jobs;
using Privilix.Core.Utilities;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Win32.SafeHandles;

namespace Privilix.CopyEngine.Erase;

/// <summary>
/// Overwrites files with one or more patterns, optionally verifies the last pass by reading it back,
/// and then removes them. Writes go through an unbuffered, write-through handle with sector-aligned
/// buffers, so the data reaches the device rather than a cache.
/// </summary>
public sealed class SecureFileEraser
{
    /// <summary>Sector alignment for unbuffered I/O; the chunk size must be a multiple of it.</summary>
    private const int Alignment = 4096;
    private const FileOptions WriteThrough = FileOptions.WriteThrough;

    private readonly EraseOptions _options;
    private readonly ILogger _logger;

    public SecureFileEraser(EraseOptions? options = null, ILogger? logger = null)
    {
        _options = options ?? new EraseOptions();
        // Unbuffered I/O needs transfers in multiples of the sector alignment, so the chunk size
        // is checked once here.
        if (_options.ChunkBytes % Alignment != 0 || _options.ChunkBytes <= 0)
            throw new ArgumentException($"ChunkBytes must be a positive multiple of {Alignment}.", nameof(options));
        _logger = logger ?? NullLogger.Instance;
    }

    /// <summary>
    /// The options the engine runs with.
    /// </summary>
    public EraseOptions Options => _options;

    /// <summary>
    /// Erases the files at <paramref name="paths"/> with <paramref name="passes"/>, verifies the last
    /// pass when the options ask for it, and then deletes each file (or leaves it at its length when
    /// deletion is off). Reports progress about ten times a second. Honours <paramref name="pause"/>
    /// and <paramref name="cancellationToken"/>.
    /// </summary>
    public async Task<EraseResult> EraseAsync(
        IReadOnlyList<string> paths,
        IReadOnlyList<ErasePattern> passes,
        IProgress<EraseProgress>? progress = null,
        PauseController? pause = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(paths);
        ArgumentNullException.ThrowIfNull(passes);

        var watch = Stopwatch.StartNew();
        // With no passes there is nothing to read back. Open is then asked for no ranges at all.
        var verify = _options.Verify && passes.Count > 0;
        var targets = new List<Target>(paths.Count);
        try
        {
            foreach (var path in paths)
            {
                cancellationToken.ThrowIfCancellationRequested();
                targets.Add(Open(path, passes.Count > 0));
            }

            var rangeTotal = targets.Sum(t => t.RangeBytes);
            var writeTotal = rangeTotal * passes.Count;
            var verifyTotal = verify ? rangeTotal : 0L;
            var state = new EraseState(writeTotal, verifyTotal, targets.Count, passes.Count);

            using var reportCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            var reporter = progress is not null ? ReportLoopAsync(state, progress, reportCts.Token) : Task.CompletedTask;

            // One buffer per outstanding write plus one being filled; verification alternates two.
            var buffers = Enumerable.Range(0, Math.Max(2, _options.QueueDepth + 1))
                .Select(_ => new AlignedBuffer(_options.ChunkBytes, Alignment)).ToArray();
            // There is one key per pass, and FileKey derives a per-file key from it. Verification
            // reuses the last pass's key, so its expected data matches what was written.
            var keys = passes.Select(_ => ErasePatternGenerator.NewKey()).ToArray();
            try
            {
                for (var pass = 0; pass < passes.Count; pass++)
                {
                    for (var i = 0; i < targets.Count; i++)
                    {
                        state.Begin(EraseStage.Overwriting, pass + 1, passes[pass], i, targets[i].Path);
                        await OverwriteAsync(targets[i], passes[pass], ErasePatternGenerator.FileKey(keys[pass], i), buffers, state, pause, cancellationToken).ConfigureAwait(false);
                        // Passes is raised only once a file's pass has fully completed and been
                        // flushed, so the result reports completed passes.
                        targets[i].Passes = pass + 1;
                    }
                    _logger.LogInformation("Erase pass {Pass}/{Count} ({Pattern}) complete for {Files} file(s)",
                        pass + 1, passes.Count, passes[pass], targets.Count);
                }

                if (verify)
                {
                    var pass = passes.Count - 1;
                    for (var i = 0; i < targets.Count; i++)
                    {
                        state.Begin(EraseStage.Verifying, passes.Count, passes[pass], i, targets[i].Path);
                        await VerifyAsync(targets[i], passes[pass], ErasePatternGenerator.FileKey(keys[pass], i), buffers, state, pause, cancellationToken).ConfigureAwait(false);
                        targets[i].Verified = true;
                    }
                }

                for (var i = 0; i < targets.Count; i++)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    state.Begin(EraseStage.Deleting, passes.Count,
                        passes.Count > 0 ? passes[^1] : default, i, targets[i].Path);
                    // Deletion starts only after every file has been overwritten and verified. A
                    // verification failure throws before any file is removed.
                    Finish(targets[i]);
                }
                state.Stage = EraseStage.Completed;

                var files = targets.Select(t => new ErasedFile(t.Path, t.Length, t.RangeBytes, t.Passes,
                    t.Verified, !File.Exists(t.Path))).ToList();
                return new EraseResult(files, watch.Elapsed, state.Written, state.Verified, state.Retries);
            }
            finally
            {
                // Stop the reporter and wait for it before the final snapshot and before the buffers go away.
                await reportCts.CancelAsync().ConfigureAwait(false);
                try { await reporter.ConfigureAwait(false); }
                catch (OperationCanceledException) { /* the reporter noticing the cancellation it was asked about */ }
                // The final snapshot carries zero rates and no ETA, because no work remains.
                progress?.Report(state.Snapshot(0, 0, TimeSpan.Zero));
                foreach (var buffer in buffers) buffer.Dispose();
            }
        }
        finally
        {
            // Finish sets Handle to null, so handles it has already closed are skipped here.
            foreach (var target in targets) target.Handle?.Dispose();
        }
    }

    // ------------------------------------------------------------------ files

    private static Target Open(string path, bool overwrite)
    {
        var info = new FileInfo(path);
        if (!info.Exists) throw new FileNotFoundException("The file to erase does not exist: " + path, path);
        // The read-only flag is cleared so the read-write open and the later delete can succeed.
        if (info.Attributes.HasFlag(FileAttributes.ReadOnly))
            info.Attributes &= ~FileAttributes.ReadOnly;

        var length = info.Length;
        IReadOnlyList<(long Offset, long Length)> ranges;
        // When there are no passes, no ranges are probed and the file is only removed.
        if (!overwrite) ranges = Array.Empty<(long, long)>();
        else ranges = StorageMediaProbe.AllocatedRanges(path, length, Alignment);

        SafeFileHandle handle;
        try
        {
            // Write-through, asynchronous and unbuffered (FILE_FLAG_NO_BUFFERING), so neither the
            // writes nor the verification reads are served from the cache.
            handle = File.OpenHandle(path, FileMode.Open, FileAccess.ReadWrite, FileShare.Delete,
                WriteThrough | FileOptions.Asynchronous | FileCopyEngine.NoBuffering);
        }
        catch (IOException ex) when ((ex.HResult & 0xFFFF) is 32 or 33)
        {
            throw new IOException($"{path} is in use by another process, so it cannot be erased. Close whatever is using it and try again.", ex);
        }
        return new Target(path, length, ranges, handle);
    }

    /// <summary>
    /// Writes <paramref name="pattern"/> over every allocated range of the file and flushes it to the device.
    /// </summary>
    private async Task OverwriteAsync(Target target, ErasePattern pattern, ulong key, AlignedBuffer[] buffers,
        EraseState state, PauseController? pause, CancellationToken ct)
    {
        // Classic two-stage pipeline: start each write as soon as its buffer is free, and never let
        // more than QueueDepth of them be outstanding - so the device keeps a queue without ever
        // holding more than chunk × (depth + 1) in memory.
        var handle = target.Handle!;
        // Each entry keeps its buffer and byte count, so Drain can return the buffer and count the
        // bytes in order.
        var inflight = new Queue<(Task Task, AlignedBuffer Buffer, int Count)>();
        var free = new Queue<AlignedBuffer>(buffers);
        // The depth is capped at one less than the buffer count, so a free buffer is always there
        // when one is dequeued below. For example, QueueDepth 4 gives 5 buffers and depth 4, and
        // QueueDepth 0 still gives depth 1 with 2 buffers.
        var depth = Math.Max(1, Math.Min(_options.QueueDepth, buffers.Length - 1));
        try
        {
            foreach (var (offset, rangeLength) in target.Ranges)
            {
                // Chunks are issued in ascending order within each range, and Drain completes them
                // in the same order.
                for (var at = offset; at < offset + rangeLength; at += _options.ChunkBytes)
                {
                    ct.ThrowIfCancellationRequested();
                    if (pause is not null && pause.IsPaused)
                    {
                        while (inflight.Count > 0) await Drain().ConfigureAwait(false);
                        await pause.WaitIfPausedAsync(ct).ConfigureAwait(false);
                    }
                    if (inflight.Count >= depth) await Drain().ConfigureAwait(false);

                    // The last chunk of a range is shorter. For example, a 10,000-byte range with
                    // 4096-byte chunks is written as 4096, 4096 and 1808 bytes.
                    var span = (int)Math.Min(_options.ChunkBytes, offset + rangeLength - at);
                    var buffer = free.Dequeue();
                    var memory = buffer.Memory.Slice(0, span);
                    // The fill depends on the absolute offset and the key, so VerifyAsync can
                    // regenerate exactly the same bytes for the same offset.
                    ErasePatternGenerator.FillParallel(memory, at, pattern, key);
                    // Copies the loop variable, because the lambda would otherwise read `at` after
                    // the loop has moved it on and write this chunk at a later offset.
                    var writeAt = at;
                    inflight.Enqueue((WithRetryAsync(
                        () => RandomAccess.WriteAsync(handle, memory, writeAt, ct),
                        $"overwriting {target.Path} at {writeAt:N0}", state, ct), buffer, span));
                }
            }
            while (inflight.Count > 0) await Drain().ConfigureAwait(false);
        }
        catch
        {
            // Wait for the writes already on their way; their (possibly faulted) tasks are retrieved
            // here, so a failure seconds later cannot surface as an unobserved exception.
            foreach (var (task, _, _) in inflight)
                try { await task.ConfigureAwait(false); } catch (Exception) { /* surfacing a later one would only hide the first */ }
            // A bare throw rethrows the first failure with its original stack trace.
            throw;
        }
        // Flush the device's own cache before the next stage: everything written must have reached
        // the disk before anything is read back from it.
        if (!NativeMethods.FlushFileBuffers(handle))
            throw new IOException($"Flushing {target.Path} to the device failed (Win32 error {Marshal.GetLastPInvokeError()}).");

        async Task Drain()
        {
            var (task, buffer, count) = inflight.Dequeue();
            await task.ConfigureAwait(false);
            // Bytes are counted only after their write has completed, so progress never runs ahead
            // of the device.
            state.Add(count);
            free.Enqueue(buffer);
        }
    }

    private async Task VerifyAsync(Target target, ErasePattern pattern, ulong key, AlignedBuffer[] buffers,
        EraseState state, PauseController? pause, CancellationToken ct)
    {
        // Two buffers, alternating: the read of the next chunk is started before the current one is
        // checked, so the device reads ahead while the CPU works.
        var handle = target.Handle!;
        foreach (var (offset, rangeLength) in target.Ranges)
        {
            var current = buffers[0];
            var next = buffers[1];
            var at = offset;
            // The first chunk of a range is shorter when the range is smaller than ChunkBytes.
            var count = (int)Math.Min(_options.ChunkBytes, rangeLength);
            var read = ReadAsync(handle, current, at, count, target.Path, state, ct);
            while (read is not null)
            {
                var done = await read.ConfigureAwait(false);
                var nextAt = at + count;
                read = null;
                var nextCount = 0;
                if (nextAt < offset + rangeLength)
                {
                    // Pausing happens between chunks, before the next read is started.
                    if (pause is not null) await pause.WaitIfPausedAsync(ct).ConfigureAwait(false);
                    nextCount = (int)Math.Min(_options.ChunkBytes, offset + rangeLength - nextAt);
                    read = ReadAsync(handle, next, nextAt, nextCount, target.Path, state, ct);
                }
                var mismatch = ErasePatternGenerator.FindMismatchParallel(current.Memory.Slice(0, done), at, pattern, key);
                if (mismatch >= 0)
                {
                    // The prefetch read is awaited before throwing, so its result or failure is
                    // observed and not left unobserved.
                    if (read is not null)
                        try { await read.ConfigureAwait(false); }
                        catch (Exception) { /* the read we are abandoning; the verification failure is what the caller sees */ }
                    throw new EraseVerificationException(
                        $"Verification failed for {target.Path}: the data at byte {at + mismatch:N0} is not what was written. " +
                        "The device may be caching or remapping writes; the file was not deleted.");
                }
                // The chunk is counted only once it has matched the expected data.
                state.Add(count);
                at = nextAt;
                count = nextCount;
                (current, next) = (next, current);
            }
        }
    }

    private async Task<int> ReadAsync(SafeFileHandle handle, AlignedBuffer buffer, long offset, int count,
        string path, EraseState state, CancellationToken ct)
    {
        return await WithRetryAsync(async () =>
        {
            var read = await RandomAccess.ReadAsync(handle, buffer.Memory.Slice(0, count), offset, ct).ConfigureAwait(false);
            // A zero-length read inside an allocated range means the file is shorter than
            // expected, so it is treated as an error and is retried only if the exception counts
            // as transient.
            if (read <= 0) throw new IOException($"Unexpected end of file in {path} at {offset:N0} while verifying.");
            return read;
        }, $"verifying {path} at {offset:N0}", state, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Turns a file that has been overwritten into one that is not there. When deletion is off, the
    /// file is only set back to its length. Otherwise its length is set to zero, it is renamed to a
    /// random name of the same length, its timestamps are set to the Unix epoch, and it is deleted.
    /// </summary>
    private void Finish(Target target)
    {
        var handle = target.Handle!;
        if (!_options.DeleteAfterErase)
        {
            // With deletion off, the length is set back to the original size recorded by Open.
            RandomAccess.SetLength(handle, target.Length);
            handle.Dispose();
            target.Handle = null;
            return;
        }

        // The file is truncated before it is renamed, so the renamed entry has zero length.
        RandomAccess.SetLength(handle, 0);
        handle.Dispose();
        target.Handle = null;

        var path = target.Path;
        var finalPath = path;
        try
        {
            var directory = Path.GetDirectoryName(path)!;
            var leaf = Path.GetFileName(path);
            // Up to 5 random names are tried. If all of them exist, the file keeps its original
            // name, and the timestamps are still reset on it.
            for (var attempt = 0; attempt < 5; attempt++)
            {
                var scrubbed = Path.Combine(directory, RandomName(leaf.Length));
                if (File.Exists(scrubbed) || Directory.Exists(scrubbed)) continue;
                File.Move(path, scrubbed);
                finalPath = scrubbed;
                break;
            }
            // These calls use finalPath, which is the original path when no rename happened.
            File.SetCreationTimeUtc(finalPath, DateTime.UnixEpoch);
            File.SetLastWriteTimeUtc(finalPath, DateTime.UnixEpoch);
            File.SetLastAccessTimeUtc(finalPath, DateTime.UnixEpoch);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            _logger.LogWarning(e, "Could not scrub the name of {Path}; deleting it as is", path);
        }
        // The delete sits outside the try, so a failure to delete reaches the caller.
        File.Delete(finalPath);
        _logger.LogInformation("Erased and deleted {Path}", path);
    }

    internal static string RandomName(int length)
        => System.Security.Cryptography.RandomNumberGenerator.GetString("abcdefghijklmnopqrstuvwxyz0123456789", Math.Max(1, length));

    // ------------------------------------------------------------- retry & progress

    private Task WithRetryAsync(Func<ValueTask> operation, string what, EraseState state, CancellationToken ct)
        => WithRetryAsync(async () => { await operation().ConfigureAwait(false); return 0; }, what, state, ct);

    private async Task<T> WithRetryAsync<T>(Func<Task<T>> operation, string what, EraseState state,
        CancellationToken ct)
    {
        // Attempt counts total tries. With MaxRetries 3 there are at most 3 tries, with delays of
        // about 250 ms and 500 ms plus up to 99 ms of jitter. The 8000 ms cap is reached at
        // attempt 6 (250 × 2^5).
        for (var attempt = 1; ; attempt++)
        {
            try
            {
                return await operation().ConfigureAwait(false);
            }
            catch (IOException ex) when (attempt < _options.MaxRetries && FileCopyEngine.IsTransient(ex))
            {
                // Exponential back-off with jitter.
                state.Retry();
                var delay = TimeSpan.FromMilliseconds(Math.Min(8000, 250 * Math.Pow(2, attempt - 1))
                                                      + Random.Shared.Next(0, 100));
                _logger.LogWarning(ex, "Transient error while {What} (attempt {Attempt}/{Max}); retrying in {Delay} ms",
                    what, attempt, _options.MaxRetries, (int)delay.TotalMilliseconds);
                // The delay observes the token, so cancellation interrupts the back-off.
                await Task.Delay(delay, ct).ConfigureAwait(false);
            }
        }
    }

    private static async Task ReportLoopAsync(EraseState state, IProgress<EraseProgress> progress, CancellationToken ct)
    {
        var ema = new ExponentialMovingAverage(0.3);
        var sampleWatch = Stopwatch.StartNew();
        long lastBytes = 0;
        var instant = 0d;
        using var timer = new PeriodicTimer(TimeSpan.FromMilliseconds(100));
        while (await timer.WaitForNextTickAsync(ct).ConfigureAwait(false))
        {
            // Reports go out every 100 ms, but the rate is sampled only every 500 ms. The instant
            // value is held between samples.
            if (sampleWatch.Elapsed >= TimeSpan.FromMilliseconds(500))
            {
                var now = state.Processed;
                instant = (now - lastBytes) / sampleWatch.Elapsed.TotalSeconds;
                lastBytes = now;
                sampleWatch.Restart();
                ema.Add(instant);
            }
            var rate = ema.HasValue ? ema.Value : 0;
            // An ETA is produced only above 1 byte per second, which avoids dividing by zero or
            // giving huge estimates.
            TimeSpan? eta = rate > 1 ? TimeSpan.FromSeconds(state.Remaining / rate) : null;
            progress.Report(state.Snapshot(rate, instant, eta));
        }
    }

    private sealed class Target
    {
        public Target(string path, long length, IReadOnlyList<(long, long)> ranges, SafeFileHandle handle)
        {
            Path = path; Length = length; Ranges = ranges; RangeBytes = StorageMediaProbe.Total(ranges); Handle = handle;
        }
        public string Path { get; }
        public long Length { get; }
        public IReadOnlyList<(long Offset, long Length)> Ranges { get; }
        public long RangeBytes { get; }
        public SafeFileHandle? Handle { get; set; }
        public int Passes { get; set; }
        public bool Verified { get; set; }
    }

    private sealed class EraseState
    {
        private readonly long _writeTotal, _verifyTotal;
        private readonly int _fileCount, _passCount;
        private long _written, _verified;
        private int _retries;

        public EraseState(long writeTotal, long verifyTotal, int fileCount, int passCount)
        {
            _writeTotal = writeTotal; _verifyTotal = verifyTotal; _fileCount = fileCount; _passCount = passCount;
            Pass = 1; Pattern = ErasePattern.Zeros; CurrentFile = string.Empty;
        }

        public EraseStage Stage { get; set; }
        public int Pass { get; private set; }
        public ErasePattern Pattern { get; private set; }
        public int FileIndex { get; private set; }
        public string CurrentFile { get; private set; }
        public long Written => Interlocked.Read(ref _written);
        public long Verified => Interlocked.Read(ref _verified);
        public int Retries => Volatile.Read(ref _retries);
        public long Processed => Written + Verified;
        public long Remaining => _writeTotal + _verifyTotal - Processed;

        public void Begin(EraseStage stage, int pass, ErasePattern pattern, int fileIndex, string path)
        {
            Stage = stage; Pass = pass; Pattern = pattern; FileIndex = fileIndex; CurrentFile = path;
        }

        public void Add(long bytes)
        {
            // The current stage picks the counter the bytes are added to.
            if (Stage == EraseStage.Verifying) Interlocked.Add(ref _verified, bytes);
            else Interlocked.Add(ref _written, bytes);
        }

        public void Retry() => Interlocked.Increment(ref _retries);

        public EraseProgress Snapshot(double rate, double instant, TimeSpan? eta)
        {
            var w = Written;
            var v = Verified;
            long bytes, total;
            // The byte and total figures cover the current stage only, while percent covers the
            // whole job.
            if (Stage == EraseStage.Verifying) { bytes = v; total = _verifyTotal; }
            else { bytes = w; total = _writeTotal; }
            var allTotal = _writeTotal + _verifyTotal;
            // When there is nothing to process, percent jumps to 1 once deleting or completed and
            // is 0 before that. Otherwise it is the share of all written and verified bytes.
            var percent = allTotal <= 0
                ? (Stage is EraseStage.Completed || Stage is EraseStage.Deleting ? 1.0 : 0.0)
                : (double)(w + v) / allTotal;
            return new EraseProgress(Stage, Pass, _passCount, Pattern, bytes, total, FileIndex, _fileCount,
                CurrentFile, rate, instant, eta, Retries,
                Math.Clamp(percent, 0, 1));
        }
    }
}
