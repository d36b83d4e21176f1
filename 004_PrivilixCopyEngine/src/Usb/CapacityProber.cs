using System.Diagnostics;
using Privilix.Core.Deletion;
using Privilix.Core.Usb;

namespace Privilix.CopyEngine.Usb;

/// <summary>
/// Detects counterfeit flash by writing a pseudorandom pattern derived from each
/// block's offset and reading it back.
/// </summary>
/// <remarks>
/// <para>A counterfeit controller reports more capacity than its chip holds. Writes
/// past the real size either fail to read back or wrap onto lower addresses and
/// overwrite blocks written earlier. Because the pattern depends on the offset, a
/// block that holds another block's data never matches.</para>
///
/// <para>Where the good blocks form an intact prefix, the boundary is narrowed by
/// bisection down to the first unreadable block.</para>
/// </remarks>
public static class CapacityProber
{
    /// <summary>Size of one test block (1 MiB).</summary>
    public const int BlockBytes = 1 << 20;

    public static CapacityProbeResult Probe(
        IBlockDevice device,
        bool thorough,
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
        // The block is at most 1 MiB and at most ChunkBytes, with a floor of one sector.
        var block = Math.Max(device.SectorSize, Math.Min(BlockBytes, options.ChunkBytes));
        // Quick mode tests one block every stride, with the stride rounded down to whole blocks.
        // Example: 64 MiB stride with 1 MiB blocks tests 1 block in 64.
        var stride = thorough ? block : Math.Max(block, options.QuickStrideBytes / block * block);

        var key = Privilix.CopyEngine.Erase.ErasePatternGenerator.NewKey();
        using var buffer = new AlignedBuffer(block, 4096);

        // Test points: every stride, plus a final block at the very end of the
        // advertised capacity so the released space is always exercised.
        var points = new List<long>();
        for (long at = 0; at + block <= device.Length; at += stride)
            points.Add(at);
        // This is the last whole block that fits inside the advertised length. It is negative when
        // the device is smaller than one block.
        var lastAligned = (device.Length / block) * block - block;
        if (lastAligned >= 0 && (points.Count == 0 || points[^1] != lastAligned))
            points.Add(lastAligned);

        if (points.Count == 0)
        {
            return new CapacityProbeResult(
                CapacityVerdict.Inconclusive, device.Length, device.Length, 0, 0,
                "The device is too small to test.", clock.Elapsed);
        }

        // The total counts every block twice, once for the write and once for the read-back, so
        // Done / 2 in the results is the number of bytes tested.
        var pacer = new Pacer(progress, options, points.Count * (long)block * 2);

        // Phase 1: write everything.
        map.Fill(CellState.Unread);
        foreach (var offset in points)
        {
            cancellationToken.ThrowIfCancellationRequested();
            Privilix.CopyEngine.Erase.ErasePatternGenerator.FillParallel(buffer.Memory, offset, ErasePattern.PseudorandomStream, key);
            map.Mark(offset, block, CellState.Reading);
            device.Write(offset, buffer.GetSpan());
            map.Mark(offset, block, CellState.Written);
            pacer.Advance(block, UsbToolStage.Writing, $"Writing test block at {offset / 1e9:0.00} GB");
        }
        // Everything is written before anything is read back, so a wrapping controller has already
        // overwritten earlier blocks when they are checked.
        device.Flush();

        // Phase 2: read back and record how far real data extends.
        long? firstFailure = null;
        long? firstReal = null;
        long lastRealOffset = -1;
        var realBlocks = 0;
        foreach (var offset in points)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var ok = Verify(device, offset, block, key, buffer);
            if (ok)
            {
                lastRealOffset = offset;
                firstReal ??= offset;
                // The extra final block is not on the stride grid, so it does not count toward
                // realBlocks, which is later multiplied by stride.
                if (offset % stride == 0)
                    realBlocks++;
                map.Mark(offset, block, CellState.Verified);
            }
            else
            {
                map.Mark(offset, block, CellState.Bad);
                firstFailure ??= offset;
            }
            pacer.Advance(block, UsbToolStage.Verifying,
                firstFailure is null ? $"Reading back {offset / 1e9:0.00} GB" : $"Reading back · first failure at {firstFailure / 1e9:0.00} GB");
        }

        // Genuine flash: no failure anywhere.
        if (firstFailure is null)
        {
            pacer.Advance(0, UsbToolStage.Done, "Every block read back correctly", force: true);
            return new CapacityProbeResult(
                CapacityVerdict.Genuine, device.Length, device.Length, pacer.Done / 2, points.Count,
                $"All {points.Count} test blocks across {device.Length / 1e9:0.0} GB read back exactly as written.",
                clock.Elapsed);
        }

        // When the good blocks start at the very first test block and end before the
        // first failure, the drive is simply smaller than it claims; otherwise later
        // writes wrapped onto earlier ones.
        var prefixIntact = firstReal == points[0] && lastRealOffset < firstFailure.Value;
        if (!prefixIntact)
        {
            // Wrapped addresses: estimate the real size from the blocks that survived.
            var realEnd = Math.Min(device.Length, Math.Max(block, realBlocks * stride));
            pacer.Advance(0, UsbToolStage.Done, "Counterfeit capacity detected", force: true);
            return new CapacityProbeResult(CapacityVerdict.Counterfeit, device.Length, realEnd, pacer.Done / 2, points.Count,
                $"Blocks written later overwrote blocks written earlier: the controller wraps addresses beyond its real size. The drive claims {device.Length / 1e9:0.0} GB but really holds about {realEnd / 1e9:0.00} GB. Do not trust it with data.",
                clock.Elapsed);
        }

        // Bisection on [lastRealOffset, firstFailure] for the first unreadable block.
        long low = Math.Max(0, lastRealOffset), high = firstFailure.Value;
        while (high - low > block)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Rounding down to a block boundary keeps mid aligned. Mid stays strictly above low,
            // because high - low is more than one block.
            var mid = (low + (high - low) / 2) / block * block;
            // Write and check the midpoint block.
            Privilix.CopyEngine.Erase.ErasePatternGenerator.FillParallel(buffer.Memory, mid, ErasePattern.PseudorandomStream, key);
            device.Write(mid, buffer.GetSpan());
            // Flushing before each read-back ensures the check reads the device rather than a
            // cached write.
            device.Flush();
            if (Verify(device, mid, block, key, buffer))
            {
                low = mid;
                map.Mark(mid, block, CellState.Verified);
            }
            else
            {
                high = mid;
                map.Mark(mid, block, CellState.Bad);
            }
            // Bisection runs past the sized progress total, so it reports a fixed fraction instead
            // of advancing.
            pacer.Say(UsbToolStage.Verifying, $"Narrowing the real capacity: between {low / 1e9:0.00} and {high / 1e9:0.00} GB", 0.98);
        }

        pacer.Advance(0, UsbToolStage.Done, "Counterfeit capacity detected", force: true);
        return new CapacityProbeResult(CapacityVerdict.Counterfeit, device.Length, high, pacer.Done / 2, points.Count,
            $"Data written beyond {high / 1e9:0.00} GB does not read back. The drive claims {device.Length / 1e9:0.0} GB but really holds about {high / 1e9:0.00} GB. Do not trust it with data.",
            clock.Elapsed);
    }

    private static bool Verify(IBlockDevice device, long offset, int block, ulong key, AlignedBuffer buffer)
    {
        try
        {
            var read = device.Read(offset, buffer.GetSpan());
            // A short read counts as a failure before any content is compared.
            return read == block
                && Privilix.CopyEngine.Erase.ErasePatternGenerator.FindMismatchParallel(buffer.Memory, offset, ErasePattern.PseudorandomStream, key) < 0;
        }
        catch (IOException ex) when (ex is not DeviceLostException)
        {
            return false;
        }
    }
}
