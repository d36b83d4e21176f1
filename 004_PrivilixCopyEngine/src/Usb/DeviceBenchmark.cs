/*
 * Measures a block device in timed phases: sequential read and random read, then sequential and
 * random write only when writes are requested. The phases share one chunk size, one fixed-seed
 * generator and one stopwatch that is restarted for each phase. Each phase marks the regions it
 * touched on the block map and reports through a pacer. The result combines throughputs, read
 * latency percentiles and the plain-language class from Classify.
 */
using System.Diagnostics;
using Privilix.Core.Deletion;
using Privilix.Core.Usb;
using Privilix.CopyEngine.Erase;

namespace Privilix.CopyEngine.Usb;

/// <summary>Read/write throughput and latency, optionally sampled across the whole device so the heat map lights up.</summary>
public static class DeviceBenchmark
{
    /// <summary>Runs the benchmark against an already-open (typically write-locked) device.</summary>
    public static BenchmarkResult Run(IBlockDevice device, bool includeWrites, BlockMap map,
        IProgress<UsbToolProgress> progress, UsbEngineOptions? options = null,
        TimeSpan? randomDuration = null, long? sequentialBytes = null, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(device);
        ArgumentNullException.ThrowIfNull(map);
        ArgumentNullException.ThrowIfNull(progress);
        options ??= new UsbEngineOptions();
        var total = Stopwatch.StartNew();

        // Chunk is the configured size rounded down to whole sectors, and never less than one
        // sector. For example, 1,000,000 bytes on 4096-byte sectors gives 999,424.
        int chunk = Math.Max(device.SectorSize, options.ChunkBytes / device.SectorSize * device.SectorSize);
        // Sequential probe is bounded so a 4 TB stick doesn't spend minutes; random is time-bounded.
        long seqLimit = Math.Min(device.Length / chunk * chunk, sequentialBytes ?? 256L * 1024 * 1024);
        // Rounded down to whole chunks and kept at least one chunk long. This limit also bounds
        // where the random writes may land.
        seqLimit = Math.Max(chunk, seqLimit / chunk * chunk);
        var randomFor = randomDuration ?? TimeSpan.FromSeconds(2);

        // Random I/O uses 4 KiB blocks, or one sector if sectors are larger.
        int rand = Math.Max(4096, device.SectorSize);
        using var seqBuf = new AlignedBuffer(chunk);
        using var randBuf = new AlignedBuffer(rand);
        int perfSteps = includeWrites ? 4 : 2;
        // The progress total counts the sequential bytes once, or twice when the write pass runs.
        // Random phases report fractions through Say instead.
        var pacer = new Pacer(progress, options, seqLimit * (includeWrites ? 2 : 1));
        map.Fill(CellState.Untouched);

        // The fixed seed makes the random offsets repeat from run to run.
        var rng = new Random(12345);

        // ---- Sequential read ------------------------------------------------------
        var seq = Stopwatch.StartNew();
        for (long offset = 0; offset < seqLimit; offset += chunk)
        {
            ct.ThrowIfCancellationRequested();
            device.Read(offset, seqBuf.GetSpan());
            map.Mark(offset, chunk, CellState.Tested);
            pacer.Advance(chunk, UsbToolStage.Benchmarking, "Sequential read");
        }
        double seqRead = seqLimit / seq.Elapsed.TotalSeconds;

        // ---- Random read ----------------------------------------------------------
        var lat = new List<double>();
        seq.Restart();
        int ops = 0;
        while (seq.Elapsed < randomFor)
        {
            ct.ThrowIfCancellationRequested();
            // Picks a whole random-block index across the full device. Math.Max keeps the upper
            // bound at least 1 when the device is smaller than one block.
            long offset = rng.NextInt64(0, Math.Max(1, device.Length / rand)) * rand;
            var t = seq.Elapsed.TotalMilliseconds;
            device.Read(offset, randBuf.GetSpan());
            lat.Add(seq.Elapsed.TotalMilliseconds - t);
            ops++;
            // Every 64 operations, the latest block is marked and progress is reported. Progress
            // is the phase's base fraction plus its elapsed share. For example, halfway through
            // with writes on gives 1/4 + 0.5/4 = 0.375.
            if ((ops & 0x3F) == 0)
            {
                map.Mark(offset, rand, CellState.Tested);
                pacer.Say(UsbToolStage.Benchmarking,
                    $"Random 4 KiB reads · {ops / seq.Elapsed.TotalSeconds:0} IOPS",
                    1.0 / perfSteps + seq.Elapsed.TotalSeconds / randomFor.TotalSeconds / perfSteps);
            }
        }
        double randRead = ops / Math.Max(seq.Elapsed.TotalSeconds, 0.001);
        lat.Sort();
        double p50 = lat.Count == 0 ? 0 : lat[lat.Count / 2];
        // The p99 index is floored and clamped to the last element, so 150 samples give index 148.
        double p99 = lat.Count == 0 ? 0 : lat[Math.Min(lat.Count - 1, (int)(lat.Count * 0.99))];

        double? seqWrite = null, randWrite = null;
        if (includeWrites)
        {
            ulong key = ErasePatternGenerator.NewKey();

            // ---- Sequential write ---------------------------------------------------
            seq.Restart();
            for (long offset = 0; offset < seqLimit; offset += chunk)
            {
                ct.ThrowIfCancellationRequested();
                // The buffer is filled with the keyed random pattern for this offset before each
                // write.
                ErasePatternGenerator.FillParallel(seqBuf.Memory, offset, ErasePattern.Random, key);
                device.Write(offset, seqBuf.GetSpan());
                map.Mark(offset, chunk, CellState.BenchmarkWritten);
                pacer.Advance(chunk, UsbToolStage.Benchmarking, "Sequential write");
            }
            device.Flush();
            seqWrite = seqLimit / seq.Elapsed.TotalSeconds;

            // ---- Random write -------------------------------------------------------
            seq.Restart();
            ops = 0;
            while (seq.Elapsed < randomFor)
            {
                ct.ThrowIfCancellationRequested();
                // Unlike random reads, random writes stay inside the range already covered by the
                // sequential pass.
                long offset = rng.NextInt64(0, Math.Max(1, seqLimit / rand)) * rand;
                ErasePatternGenerator.Fill(randBuf.GetSpan(), offset, ErasePattern.Random, key);
                device.Write(offset, randBuf.GetSpan());
                ops++;
                if ((ops & 0x3F) == 0)
                    pacer.Say(UsbToolStage.Benchmarking,
                        $"Random 4 KiB writes · {ops / seq.Elapsed.TotalSeconds:0} IOPS",
                        3.0 / perfSteps + seq.Elapsed.TotalSeconds / randomFor.TotalSeconds / perfSteps);
            }
            device.Flush();
            randWrite = ops / Math.Max(seq.Elapsed.TotalSeconds, 0.001);
        }

        pacer.Advance(0, UsbToolStage.Done, "Benchmark complete", force: true);
        return new BenchmarkResult(seqRead, seqWrite, randRead, randWrite, p50, p99,
            Classify(seqRead, randRead), total.Elapsed);
    }

    /// <summary>Plain-language verdict, since raw MB/s doesn't mean much to anyone.</summary>
    public static string Classify(double seqReadBps, double randReadIops)
    {
        // Speeds are in decimal megabytes. The SSD class also needs 4,000 random IOPS, so 400 MB/s
        // with fewer IOPS falls to Fast USB 3 flash.
        double mbs = seqReadBps / 1_000_000;
        if (mbs >= 350 && randReadIops >= 4_000) return "SSD-class · USB 3.1 or faster";
        if (mbs >= 150) return "Fast USB 3 flash";
        if (mbs >= 40) return "USB 3 flash";
        if (mbs >= 12) return "USB 2.0-class speed";
        return "Very slow · possibly damaged or counterfeit";
    }
}
