using System.Diagnostics;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO.Hashing;
using Microsoft.Extensions.Logging;
using Microsoft.Win32.SafeHandles;

namespace Privilix.CopyEngine.Transfer;

/// <summary>
/// Copies files to a removable drive that may drop out mid-copy, resuming
/// across interruptions and verifying the result.
///
/// Three things make that work:
///  - <b>Segmented, pipelined copying.</b> Each file is written in segments,
///    each hashed and committed before the journal records it, with the next
///    chunk's read already in flight while the current one is written.
///  - <b>Resume.</b> A journal at the destination records which segments of
///    which files are committed, with a hash per segment. Running the copy
///    again after an interruption continues after the last recorded segment,
///    and files already complete are not copied again. If the drive is lost
///    mid-file, the copy waits for it and continues from the last recorded
///    segment.
///  - <b>Verification.</b> After the copy, every file's bytes on the target are
///    read back and compared segment by segment. Hashing happens in the same
///    pass that writes each segment, so nothing has to be re-read off the
///    source to know what was written.
/// </summary>
public sealed class ResilientCopier
{
    /// <summary>
    /// A raw FileOptions flag that is not a named enum member, passed to the verify open so reads
    /// bypass the cache; it is why reads there are aligned.
    /// </summary>
    private const FileOptions NoBuffering = (FileOptions)0x20000000;

    private readonly TransferOptions _options;
    private readonly ILogger _logger;

    public ResilientCopier(TransferOptions? options = null, ILogger? logger = null)
    {
        _options = options ?? new TransferOptions();
        // Chunks must tile a segment exactly so no read crosses a segment boundary. The 4 KiB rule
        // keeps chunk reads aligned for unbuffered verification. For example, 4 MiB segments with
        // 1 MiB chunks pass, but 1 MiB plus 512 bytes fails.
        if (_options.SegmentBytes % _options.ChunkBytes != 0 || _options.ChunkBytes % 4096 != 0)
        {
            throw new ArgumentException("SegmentBytes must be a multiple of ChunkBytes, which must be a multiple of 4 KiB.", nameof(options));
        }
        _logger = logger ?? Microsoft.Extensions.Logging.Abstractions.NullLogger.Instance;
    }

    /// <summary>Test seam: configures every target file opened while copying.</summary>
    internal Action<TargetFile>? ConfigureTarget { get; set; }

    /// <summary>
    /// Copies `files` into `destinationFolder`, preserving relative paths,
    /// resuming from a journal if one is there and verifying the result.
    /// </summary>
    public async Task<TransferResult> CopyAsync(
        string destinationFolder,
        IReadOnlyList<TransferFile> files,
        IProgress<TransferProgress>? progress = null,
        Core.Jobs.PauseController? pause = null,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(destinationFolder);
        ArgumentNullException.ThrowIfNull(files);

        var watch = Stopwatch.StartNew();
        Directory.CreateDirectory(destinationFolder);
        // Length and write time are taken once, up front. They fix how much is copied and form the
        // key that decides whether the journal is reused.
        var snapshots = files.Select(f =>
        {
            var info = new FileInfo(f.Source);
            return (File: f, Length: info.Length, Modified: info.LastWriteTimeUtc);
        }).ToList();
        var total = snapshots.Sum(s => s.Length);

        var journal = TransferJournal.TryLoad(destinationFolder);
        // The destination is only refused when no usable journal exists, so an unmatched journal
        // is discarded without deleting any files.
        if (journal is null || !journal.Matches(snapshots, _options.SegmentBytes))
        {
            foreach (var file in files)
            {
                if (File.Exists(Path.Combine(destinationFolder, file.RelativePath)))
                {
                    throw new IOException($"{Path.Combine(destinationFolder, file.RelativePath)} already exists and belongs to a different copy. Choose an empty folder.");
                }
            }
            journal = new TransferJournal
            {
                SegmentBytes = _options.SegmentBytes,
                Files = snapshots.Select(s => new JournalFile { RelativePath = s.File.RelativePath, Length = s.Length, SourceWriteUtc = s.Modified }).ToList()
            };
            // Saved before copying starts, so even a run killed at once leaves a journal that the
            // next run will match.
            journal.Save(destinationFolder);
        }

        // Bytes the journal already has on the target from a previous run.
        var resumed = journal.Files.Sum(f => f.Complete
            ? f.Length
            : Math.Min(f.Length, f.Segments.Count * (long)_options.SegmentBytes));
        var state = new CopyState(total, files.Count, resumed);
        state.Meter.Set(resumed);

        using var reporterCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        var reporter = progress is null
            ? Task.CompletedTask
            : ProgressMeter.LoopAsync(state.Meter, () => progress.Report(state.Snapshot()), reporterCts.Token);

        using var buffers = new BufferPair(_options.ChunkBytes);
        var results = new List<TransferredFile>();
        try
        {
            for (var i = 0; i < files.Count; i++)
            {
                var jf = journal.Files[i];
                state.Begin(TransferStage.Copying, i, files[i].RelativePath);
                if (!jf.Complete)
                {
                    // Files already marked Complete are skipped, so a resumed run copies only the
                    // unfinished ones.
                    await CopyFileAsync(files[i], jf, destinationFolder, journal, buffers, state, pause, ct).ConfigureAwait(false);
                }
            }

            if (_options.Verify)
            {
                // The meter restarts at zero, so progress during verification is counted over the
                // total bytes a second time.
                state.StartVerify(total);
                for (var i = 0; i < files.Count; i++)
                {
                    var jf = journal.Files[i];
                    state.Begin(TransferStage.Verifying, i, files[i].RelativePath);
                    // Every file is verified, including those completed in an earlier run, because
                    // verification reads the bytes now on the drive.
                    await VerifyFileAsync(jf, Path.Combine(destinationFolder, jf.RelativePath), buffers, state, pause, ct).ConfigureAwait(false);
                    jf.Verified = true;
                    await SaveJournalAsync(journal, destinationFolder, state, ct).ConfigureAwait(false);
                }
            }

            // The journal is only marked complete after verification, so an interruption during
            // verify leaves it in the "copying" state.
            journal.State = "complete";
            await SaveJournalAsync(journal, destinationFolder, state, ct).ConfigureAwait(false);
            state.Stage = TransferStage.Completed;

            for (var i = 0; i < files.Count; i++)
            {
                var jf = journal.Files[i];
                results.Add(new TransferredFile(files[i].Source, Path.Combine(destinationFolder, jf.RelativePath), jf.Length, jf.Hash, jf.Verified, state.ResumedAt(i)));
            }
            return new TransferResult(results, watch.Elapsed, total, state.Retries, state.Reconnects, resumed);
        }
        finally
        {
            // The reporter is stopped and awaited before the final report, so that report is the
            // last one and cannot race a loop tick.
            await reporterCts.CancelAsync().ConfigureAwait(false);
            await reporter.ConfigureAwait(false);
            progress?.Report(state.Snapshot());
        }
    }

    // ---------------------------------------------------------------- copying

    private async Task CopyFileAsync(
        TransferFile file,
        JournalFile jf,
        string folder,
        TransferJournal journal,
        BufferPair buffers,
        CopyState state,
        Core.Jobs.PauseController? pause,
        CancellationToken ct)
    {
        var dest = Path.Combine(folder, jf.RelativePath);
        var seg = _options.SegmentBytes;
        // Resume starts right after the last journalled segment. Any bytes written past it are
        // rewritten.
        var offset = jf.Segments.Count * (long)seg;
        // The journal has segments but the file is gone, so all of it is copied again from
        // offset zero. Checked before the target is opened, which creates the file.
        if (offset > 0 && !File.Exists(dest))
        {
            state.Meter.Add(-offset);
            jf.Segments.Clear();
            offset = 0;
        }

        // A partial tail segment left by a cancel or a failed run has no
        // journal entry, so copying restarts at the last recorded segment.
        state.MarkResume(state.FileIndex, offset);
        // With nothing journalled, any existing file is left over from a run that never finished a
        // segment, so it is removed and created afresh.
        if (offset == 0 && File.Exists(dest))
        {
            File.Delete(dest);
        }
        var target = offset > 0 && File.Exists(dest)
            ? TargetFile.Resume(dest, offset, _options.Target, _logger)
            : TargetFile.Create(dest, jf.Length, _options.Target, _logger);
        try
        {
            ConfigureTarget?.Invoke(target);
            state.Attach(target);

            using var source = File.OpenHandle(file.Source, FileMode.Open, FileAccess.Read, FileShare.Read,
                FileOptions.SequentialScan | FileOptions.Asynchronous);
            // The meter value for the bytes of earlier files, so a reconnect can reset the meter
            // to that value plus this file's journalled bytes.
            var committedBase = state.Meter.Processed - offset;
            while (offset < jf.Length)
            {
              var read = Task.FromResult(0);
              try
              {
                if (pause is not null) { await pause.WaitIfPausedAsync(ct).ConfigureAwait(false); }
                var segLen = (int)Math.Min(seg, jf.Length - offset);

                // Each segment is committed as a whole, and the next chunk's
                // read is issued before the current one is hashed and written,
                // so reading the source overlaps writing the target.
                var hasher = new XxHash3();
                // Reads are double-buffered: the next chunk goes into the other buffer while the
                // current one is hashed and written, and the buffers swap each pass.
                read = ReadChunkAsync(source, buffers.A, offset, Math.Min(_options.ChunkBytes, segLen), ct);
                var current = buffers.A;
                var next = buffers.B;
                for (var pos = 0; pos < segLen;)
                {
                    var n = await read.ConfigureAwait(false);
                    var nextPos = pos + n;
                    read = nextPos < segLen
                        ? ReadChunkAsync(source, next, offset + nextPos, Math.Min(_options.ChunkBytes, segLen - nextPos), ct)
                        : Task.FromResult(0);
                    hasher.Append(current.AsSpan(0, n));
                    await target.WriteAsync(current.AsMemory(0, n), offset + pos, ct).ConfigureAwait(false);
                    state.Meter.Add(n);
                    pos = nextPos;
                    (current, next) = (next, current);
                }
                await read.ConfigureAwait(false);   // no-op once the segment's bytes are all read
                // The segment is committed on the target before its hash is journalled, so the
                // journal never lists a segment the drive has not accepted.
                target.Commit(offset + segLen);

                jf.Segments.Add(hasher.GetCurrentHashAsUInt64().ToString("x16", CultureInfo.InvariantCulture));
                // One journal save per segment. The segment size sets how much work an
                // interruption can lose.
                await SaveJournalAsync(journal, folder, state, ct).ConfigureAwait(false);
                offset += segLen;
              }
              catch (DeviceLostException ex)
              {
                  // The drive unplugged or timed out mid-file: wait for it and
                  // continue from the segment after the last one journalled.
                  // Bytes past that point were never journalled, so the
                  // rewrite starts clean.
                  _logger.LogWarning(ex, "Drive lost while copying {File}; waiting", jf.RelativePath);
                  // The read-ahead still fills a shared buffer; let it land before the rewrite reuses it.
                  await Task.WhenAny(read).ConfigureAwait(false);
                  await target.RecoverAsync(w => state.Waiting = w, ct).ConfigureAwait(false);
                  // Any part of a segment written before the drive dropped is discarded, and the
                  // meter rolls back to match.
                  offset = jf.Segments.Count * (long)seg;
                  state.Meter.Set(committedBase + offset);
              }
            }

            // The file is only marked Complete after Finish; its whole hash is derived from the
            // journalled segment hashes, not by re-reading the file.
            target.Finish(jf.Length);
            jf.Complete = true;
            jf.Hash = WholeHash(jf);
            await SaveJournalAsync(journal, folder, state, ct).ConfigureAwait(false);
            // Reached only on success, so the totals of a failed target are not added to Retries
            // or Reconnects.
            state.Detach(target);
        }
        finally
        {
            target.Dispose();
        }
    }

    private async Task VerifyFileAsync(JournalFile jf, string dest, BufferPair buffers, CopyState state, Core.Jobs.PauseController? pause, CancellationToken ct)
    {
        var seg = _options.SegmentBytes;
        // The file handle is reopened in each pass of this loop, so after a reconnect verification
        // resumes at segment s and does not start over.
        for (var s = 0; s < jf.Segments.Count;)
        {
            try
            {
                // Unbuffered, aligned reads, so the bytes compared come from the
                // drive rather than the cache; a disconnect here is waited out
                // like a copy disconnect instead of failing the batch.
                using var handle = File.OpenHandle(dest, FileMode.Open, FileAccess.Read, FileShare.Read,
                    FileOptions.Asynchronous | NoBuffering);
                while (s < jf.Segments.Count)
                {
                    if (pause is not null) { await pause.WaitIfPausedAsync(ct).ConfigureAwait(false); }
                    var start = (long)s * seg;
                    var segLen = (int)Math.Min(seg, jf.Length - start);
                    var hasher = new XxHash3();
                    for (var pos = 0; pos < segLen;)
                    {
                        var want = Math.Min(_options.ChunkBytes, segLen - pos);
                        // Unbuffered reads must be whole multiples of the alignment, so a short
                        // tail is rounded up while only the first want bytes are hashed.
                        var buffered = FileCopyEngine.AlignUp(want);
                        var n = await RandomAccess.ReadAsync(handle, buffers.AlignedA.Memory[..buffered], start + pos, ct).ConfigureAwait(false);
                        if (n < want)
                        {
                            throw new CopyVerificationException($"{dest} is shorter than expected at byte {start + pos + n:N0}.");
                        }
                        hasher.Append(buffers.AlignedA.GetSpan()[..want]);
                        state.Meter.Add(want);
                        pos += want;
                    }
                    if (!string.Equals(hasher.GetCurrentHashAsUInt64().ToString("x16", CultureInfo.InvariantCulture), jf.Segments[s], StringComparison.Ordinal))
                    {
                        throw new CopyVerificationException($"Verification failed for {dest}: bytes {start:N0}–{start + segLen:N0} on the drive differ from what was written. The drive may be faulty or counterfeit.");
                    }
                    s++;
                }
            }
            catch (IOException ex) when (ex is not CopyVerificationException && !RemovableDrives.IsPresent(Path.GetPathRoot(dest)))
            {
                _logger.LogWarning(ex, "Drive lost while verifying {File}; waiting", dest);
                state.Waiting = true;
                // This waits with no time limit, until the drive and the file are both back or the
                // copy is cancelled.
                while (!RemovableDrives.IsPresent(Path.GetPathRoot(dest)) || !File.Exists(dest))
                {
                    await Task.Delay(1000, ct).ConfigureAwait(false);
                }
                await Task.Delay(_options.Target.SettleDelay, ct).ConfigureAwait(false);
                state.Waiting = false;
                state.AddReconnect();
            }
        }
    }

    private static async Task<int> ReadChunkAsync(SafeFileHandle source, byte[] buffer, long offset, int count, CancellationToken ct)
    {
        var got = 0;
        // A read may return fewer bytes than asked for, so it loops. A zero-byte read before count
        // means the source shrank after its length was taken.
        while (got < count)
        {
            var n = await RandomAccess.ReadAsync(source, buffer.AsMemory(got, count - got), offset + got, ct).ConfigureAwait(false);
            if (n == 0)
            {
                throw new IOException($"The source ended early at byte {offset + got:N0}; was it changed during the copy?");
            }
            got += n;
        }
        return got;
    }

    private static async Task SaveJournalAsync(TransferJournal journal, string folder, CopyState state, CancellationToken ct)
    {
        state.Waiting = true;
        try
        {
            // A flaky drive can refuse the small journal write at any moment;
            // outlast it rather than failing a copy that has nothing wrong yet.
            for (var deadline = Environment.TickCount64 + TargetFile.RecoveryBudget.TotalMilliseconds; ; )
            {
                try
                {
                    journal.Save(folder);
                    return;
                }
                catch (IOException) when (!ct.IsCancellationRequested && Environment.TickCount64 < deadline)
                {
                    if (!RemovableDrives.IsPresent(Path.GetPathRoot(folder)))
                    {
                        throw;
                    }
                    await Task.Delay(500, ct).ConfigureAwait(false);
                }
            }
        }
        finally
        {
            state.Waiting = false;
        }
    }

    // ---------------------------------------------------------------- hashing

    private static string WholeHash(JournalFile jf)
    {
        // The input is each segment hash as 8 little-endian bytes, followed by the length. Three
        // segments give 32 bytes. An empty file hashes just its 8-byte length.
        var bytes = new byte[jf.Segments.Count * 8 + 8];
        for (var i = 0; i < jf.Segments.Count; i++)
        {
            System.Buffers.Binary.BinaryPrimitives.WriteUInt64LittleEndian(
                bytes.AsSpan(i * 8), ulong.Parse(jf.Segments[i], NumberStyles.HexNumber, CultureInfo.InvariantCulture));
        }
        System.Buffers.Binary.BinaryPrimitives.WriteInt64LittleEndian(bytes.AsSpan(jf.Segments.Count * 8), jf.Length);
        return Convert.ToHexString(XxHash128.Hash(bytes)).ToLowerInvariant();
    }

    private sealed class BufferPair : IDisposable
    {
        public BufferPair(int size)
        {
            A = new byte[size];
            B = new byte[size];
            // Only this buffer is aligned; the copy path uses the plain arrays and the verify path
            // uses only this one.
            AlignedA = new AlignedBuffer(size, 4096);
        }

        public byte[] A { get; }
        public byte[] B { get; }
        public AlignedBuffer AlignedA { get; }

        public void Dispose() => AlignedA.Dispose();
    }

    // ------------------------------------------------------------------- state

    private sealed class CopyState(long total, int fileCount, long resumed)
    {
        private readonly Dictionary<int, long> _resumedAt = [];
        private TargetFile? _target;
        private int _reconnects;
        private int _retries;
        private long _verifyBase = -1;

        public ProgressMeter Meter { get; } = new();
        public TransferStage Stage { get; set; }
        public bool Waiting { get; set; }
        public int FileIndex { get; private set; }
        public string CurrentFile { get; private set; } = string.Empty;
        /// <summary>
        /// The totals combine finished targets with the live one, which Detach folds in when its
        /// file completes.
        /// </summary>
        public int Retries => _retries + (_target?.Retries ?? 0);
        public int Reconnects => _reconnects + (_target?.Reconnects ?? 0);

        public void Begin(TransferStage stage, int index, string file)
        {
            Stage = stage;
            FileIndex = index;
            CurrentFile = file;
        }

        public void Attach(TargetFile target) => _target = target;

        public void Detach(TargetFile target)
        {
            _retries += target.Retries;
            _reconnects += target.Reconnects;
            _target = null;
        }

        public void AddReconnect() => Interlocked.Increment(ref _reconnects);

        public void MarkResume(int index, long offset) => _resumedAt[index] = offset;

        public long ResumedAt(int index) => _resumedAt.GetValueOrDefault(index);

        public void StartVerify(long totalBytes)
        {
            _verifyBase = totalBytes;
            Meter.Set(0);
        }

        public TransferProgress Snapshot()
        {
            var processed = Meter.Processed;
            var verifying = _verifyBase >= 0;
            var denominator = total;
            var condition = Waiting ? TargetCondition.WaitingForDevice : _target?.Condition ?? TargetCondition.Normal;
            var stage = Waiting || condition == TargetCondition.WaitingForDevice ? TransferStage.WaitingForDevice : Stage;
            // Copying covers the first half of the bar and verifying the second. Halfway through
            // verification it shows 0.75. Without verification it reaches only 0.5 until Completed
            // sets 1.
            var fraction = Stage == TransferStage.Completed
                ? 1
                : verifying
                    ? 0.5 + 0.5 * processed / Math.Max(1L, denominator)
                    : 0.5 * processed / Math.Max(1L, denominator);
            return new TransferProgress(
                stage, processed, denominator, FileIndex, fileCount, CurrentFile,
                Meter.Rate, Meter.Instant, Meter.Eta(denominator - processed), Retries, Reconnects, condition,
                _target?.LatencyMs ?? 0, resumed, Math.Clamp(fraction, 0, 1));
        }
    }
}
