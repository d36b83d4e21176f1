using System.Diagnostics;
using Privilix.Core.Usb;

namespace Privilix.CopyEngine.Usb;

/// <summary>
/// Reads every sector of a device without writing anything, records where reads
/// fail, and flags regions that read far slower than their neighbours — the two
/// signatures of failing flash.
/// </summary>
public static class SurfaceScanner
{
    /// <summary>
    /// Scans the device. Bad ranges are read a second time at finer granularity so
    /// a block that fails whole still shows which sectors inside it are lost.
    /// </summary>
    public static SurfaceScanResult Scan(
        IBlockDevice device,
        BlockMap map,
        IProgress<UsbToolProgress> progress,
        UsbEngineOptions? options = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(device);
        ArgumentNullException.ThrowIfNull(map);
        ArgumentNullException.ThrowIfNull(progress);
        options ??= new UsbEngineOptions();

        var clock = Stopwatch.StartNew();
        // Rounds ChunkBytes down to whole sectors with a floor of one sector. Example: 1,000,000
        // bytes with 512-byte sectors gives 999,936.
        var chunk = Math.Max(device.SectorSize, options.ChunkBytes / device.SectorSize * device.SectorSize);
        using var buffer = new AlignedBuffer(chunk, 4096);
        var pacer = new Pacer(progress, options, device.Length);

        var bad = new List<BadRange>();
        var timings = new List<double>();
        double min = double.MaxValue, max = 0, sum = 0;
        var slow = 0;

        // Clear a previous run before painting the new one.
        map.Fill(CellState.Unread);

        for (long offset = 0; offset < device.Length; offset += chunk)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // The last chunk is cut to what remains, so a device length that is not a multiple of
            // the chunk is still read exactly to its end.
            var length = (int)Math.Min(chunk, device.Length - offset);
            map.Mark(offset, length, CellState.Reading);

            var started = clock.Elapsed;
            try
            {
                device.Read(offset, buffer.GetSpan()[..length]);
                var ms = (clock.Elapsed - started).TotalMilliseconds;
                timings.Add(ms);
                sum += ms;
                min = Math.Min(min, ms);
                max = Math.Max(max, ms);

                var average = sum / timings.Count;
                // A block that took many times the running average is suspect even
                // when every byte read back correctly.
                var suspect = timings.Count > 8 && ms > average * options.SlowFactor && ms > 50;
                if (suspect)
                    slow++;
                map.Mark(offset, length, suspect ? CellState.Suspect : CellState.Good, (float)ms);
            }
            catch (IOException ex) when (ex is not DeviceLostException)
            {
                // Narrow to the probe size so a single unreadable sector does not
                // look like a whole-chunk outage.
                foreach (var range in Narrow(device, offset, length, options.ProbeBytes, buffer, ex.Message))
                {
                    bad.Add(range);
                    map.Mark(range.Offset, range.Length, CellState.Bad);
                }
            }

            // Progress moves by the full length even when the chunk failed, so the bar and ETA
            // still cover the whole device.
            pacer.Advance(length, UsbToolStage.Reading,
                bad.Count == 0 ? $"Reading {device.Name}" : $"Reading · {bad.Count} bad range(s) so far");
        }

        pacer.Advance(0, UsbToolStage.Done, "Scan complete", force: true);
        // Zero reads leaves min at double.MaxValue, which is why the fastest time is reported as 0
        // in that case.
        return new SurfaceScanResult(
            BytesRead: pacer.Done,
            BadRanges: bad,
            SlowCells: slow,
            MinLatencyMs: timings.Count == 0 ? 0 : min,
            AverageLatencyMs: timings.Count == 0 ? 0 : sum / timings.Count,
            MaxLatencyMs: max,
            BytesPerSecond: pacer.Done / Math.Max(clock.Elapsed.TotalSeconds, 0.001),
            Elapsed: clock.Elapsed);
    }

    private static IEnumerable<BadRange> Narrow(
        IBlockDevice device, long offset, int length, int probe, AlignedBuffer buffer, string error)
    {
        // The probe is rounded to whole sectors the same way as the chunk, so every narrowed read
        // stays sector-aligned.
        probe = Math.Max(device.SectorSize, probe / device.SectorSize * device.SectorSize);
        long? runStart = null;
        for (long at = offset; at < offset + length; at += probe)
        {
            var n = (int)Math.Min(probe, offset + length - at);
            bool ok;
            try
            {
                device.Read(at, buffer.GetSpan()[..n]);
                ok = true;
            }
            catch (IOException ex) when (ex is not DeviceLostException)
            {
                ok = false;
                error = ex.Message;
            }

            // Consecutive failing probes merge into one range. Each ok probe closes the open run
            // at its own offset.
            if (!ok && runStart is null)
                runStart = at;
            else if (ok && runStart is { } start)
            {
                // Every range carries the newest error message, not the one from the probe that
                // began the run.
                yield return new BadRange(start, at - start, error);
                runStart = null;
            }
        }
        // A run still open at the end of the span is closed at offset + length.
        if (runStart is { } tail)
            yield return new BadRange(tail, offset + length - tail, error);
    }
}
