/*
 * Benchmarks a block device in up to four timed phases that share one Pacer and one BlockMap. Run
 * reads a capped prefix sequentially, then does random aligned reads for a fixed time. With
 * includeWrites it also overwrites that prefix with a keyed pseudorandom pattern and does timed
 * random writes inside it. The rates, the read latency percentiles and the label from Classify go
 * into a BenchmarkResult.
 */
using System.Diagnostics;
using Privilix.Core.Deletion;
using Privilix.Core.Usb;

namespace Privilix.CopyEngine.Usb;

/// <summary>
/// Measures sequential and random performance and classifies the device.
/// </summary>
/// <remarks>
/// Random access is what a USB flash drive is typically bad at, and a sequential
/// figure alone hides it.
/// </remarks>
public static class DeviceBenchmark
{
    public static BenchmarkResult Run(
        IBlockDevice device,
        bool includeWrites,
        BlockMap map,
        IProgress<UsbToolProgress> progress,
        UsbEngineOptions? options = null,
        TimeSpan? testLength = null,
        long? maxBytes = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(device);
        ArgumentNullException.ThrowIfNull(map);
        ArgumentNullException.ThrowIfNull(progress);
        options ??= new UsbEngineOptions();

        var clock = Stopwatch.StartNew();
        // Rounds ChunkBytes down to a whole number of sectors, with one sector as the floor; for
        // example, 1,000,000 bytes with 512-byte sectors gives 999,936.
        var chunk = Math.Max(device.SectorSize, options.ChunkBytes / device.SectorSize * device.SectorSize);
        // Caps the sequential span at the device's whole chunks or maxBytes, whichever is smaller.
        var seqTotal = Math.Min(
            (device.Length / chunk) * chunk,
            maxBytes ?? (256L << 20));   // 256 MiB by default.
        // Rounds a maxBytes cap down to whole chunks too, and keeps at least one chunk; with 1 MiB
        // chunks and the default cap, that is 256 chunks.
        seqTotal = Math.Max(chunk, (seqTotal / chunk) * chunk);

        var randomSpan = testLength ?? TimeSpan.FromSeconds(2);
        // Random operations are both sized and aligned to this value, at least 4 KiB and never
        // less than one sector.
        var randomAlign = Math.Max(4096, device.SectorSize);

        using var buffer = new AlignedBuffer(chunk, 4096);
        using var small = new AlignedBuffer(randomAlign, 4096);

        // Only the sequential phases move the Pacer's byte count. The random phases report a
        // fraction directly, each taking 1/phases of the bar.
        var phases = includeWrites ? 4 : 2;
        var pacer = new Pacer(progress, options, (seqTotal) * (includeWrites ? 2 : 1));
        map.Fill(CellState.Unread);

        // A fixed seed makes the random offsets repeat from run to run, so results are comparable.
        var random = new Random(12345);

        // Sequential read.
        var sw = Stopwatch.StartNew();
        for (long at = 0; at < seqTotal; at += chunk)
        {
            cancellationToken.ThrowIfCancellationRequested();
            device.Read(at, buffer.GetSpan());
            map.Mark(at, chunk, CellState.Good);
            pacer.Advance(chunk, UsbToolStage.Benchmarking, "Sequential read");
        }
        var seqRead = seqTotal / sw.Elapsed.TotalSeconds;

        // Random read.
        var latencies = new List<double>();
        sw.Restart();
        var readOps = 0;
        while (sw.Elapsed < randomSpan)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Picks a whole aligned slot anywhere on the device; Max(1, ...) keeps the range
            // non-empty when the device is smaller than one slot.
            var offset = random.NextInt64(0, Math.Max(1, device.Length / randomAlign)) * randomAlign;
            var opStart = sw.Elapsed;
            device.Read(offset, small.GetSpan());
            latencies.Add((sw.Elapsed - opStart).TotalMilliseconds);
            readOps++;
            // Marks the map and reports once every 64 operations, which keeps reporting cost out
            // of the measured time.
            if ((readOps & 0x3F) == 0)
            {
                map.Mark(offset, randomAlign, CellState.Good);
                // With writes included, this phase runs from 0.25 to 0.5; halfway through the time
                // span it reports 0.375.
                pacer.Say(UsbToolStage.Benchmarking, $"Random 4 KiB reads · {readOps / sw.Elapsed.TotalSeconds:0} IOPS", 1.0 / phases + sw.Elapsed.TotalSeconds / randomSpan.TotalSeconds / phases);
            }
        }
        // The 0.001-second floor avoids dividing by zero.
        var readIops = readOps / Math.Max(sw.Elapsed.TotalSeconds, 0.001);
        latencies.Sort();

        double? seqWrite = null, randWrite = null;
        if (includeWrites)
        {
            var key = Privilix.CopyEngine.Erase.ErasePatternGenerator.NewKey();

            // Sequential write.
            sw.Restart();
            for (long offsetWrite = 0; offsetWrite < seqTotal; offsetWrite += chunk)
            {
                cancellationToken.ThrowIfCancellationRequested();
                Privilix.CopyEngine.Erase.ErasePatternGenerator.FillParallel(buffer.Memory, offsetWrite, ErasePattern.PseudorandomStream, key);
                device.Write(offsetWrite, buffer.GetSpan());
                map.Mark(offsetWrite, chunk, CellState.Written);
                pacer.Advance(chunk, UsbToolStage.Benchmarking, "Sequential write");
            }
            device.Flush();
            seqWrite = seqTotal / sw.Elapsed.TotalSeconds;

            // Random write.
            sw.Restart();
            var writeOps = 0;
            while (sw.Elapsed < randomSpan)
            {
                cancellationToken.ThrowIfCancellationRequested();
                // Random writes stay inside the prefix that the sequential write has already
                // overwritten.
                var offset = random.NextInt64(0, Math.Max(1, seqTotal / randomAlign)) * randomAlign;
                Privilix.CopyEngine.Erase.ErasePatternGenerator.Fill(small.GetSpan(), offset, ErasePattern.PseudorandomStream, key);
                device.Write(offset, small.GetSpan());
                writeOps++;
                if ((writeOps & 0x3F) == 0)
                {
                    // This is the last phase, so it runs from 3/phases to the end of the bar.
                    pacer.Say(UsbToolStage.Benchmarking, $"Random 4 KiB writes · {writeOps / sw.Elapsed.TotalSeconds:0} IOPS", 3.0 / phases + sw.Elapsed.TotalSeconds / randomSpan.TotalSeconds / phases);
                }
            }
            device.Flush();
            randWrite = writeOps / Math.Max(sw.Elapsed.TotalSeconds, 0.001);
        }

        pacer.Advance(0, UsbToolStage.Done, "Benchmark complete", force: true);

        // Latencies are already sorted, so the median is at Count/2 and p99 at 99% of Count; 1000
        // samples give indices 500 and 990.
        return new BenchmarkResult(
            SequentialReadBytesPerSecond: seqRead,
            SequentialWriteBytesPerSecond: seqWrite,
            RandomReadIops: readIops,
            RandomWriteIops: randWrite,
            RandomReadLatencyMs: latencies.Count == 0 ? 0 : latencies[latencies.Count / 2],
            RandomReadLatencyP99Ms: latencies.Count == 0 ? 0 : latencies[Math.Min(latencies.Count - 1, (int)(latencies.Count * 0.99))],
            Classification: Classify(seqRead, readIops),
            Duration: clock.Elapsed);
    }

    /// <summary>
    /// Labels the device from its sequential read rate and random read IOPS.
    /// </summary>
    public static string Classify(double seqReadBps, double randReadIops)
    {
        var mbps = seqReadBps / 1e6;
        // The SSD label needs both thresholds; a drive at 400 MB/s with 3000 IOPS falls through to
        // the 150 MB/s tier.
        if (mbps >= 350 && randReadIops >= 4000) return "SSD-class · USB 3.1 or faster";
        if (mbps >= 150) return "Fast USB 3 flash";
        if (mbps >= 40) return "USB 3 flash";
        if (mbps >= 12) return "USB 2.0-class speed";
        return "Very slow · possibly damaged or counterfeit";
    }
}
