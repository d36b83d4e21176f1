using System.Diagnostics;
using Privilix.Core.Deletion;
using Privilix.Core.Usb;

namespace Privilix.CopyEngine.Usb;

/// <summary>
/// Overwrites a whole device and, on a second sweep, reads it back to prove the
/// passes landed where they should.
/// </summary>
public static class DeviceEraser
{
    /// <summary>Overwrites every byte, then verifies.</summary>
    public static DeviceEraseResult Erase(
        IBlockDevice device,
        IReadOnlyList<ErasePattern> passes,
        bool verify,
        bool trimFirst,
        BlockMap map,
        IProgress<UsbToolProgress> progress,
        UsbEngineOptions? options = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(device);
        ArgumentNullException.ThrowIfNull(passes);
        ArgumentNullException.ThrowIfNull(map);
        ArgumentNullException.ThrowIfNull(progress);
        options ??= new UsbEngineOptions();

        var clock = Stopwatch.StartNew();
        var chunk = Math.Max(device.SectorSize, options.ChunkBytes / device.SectorSize * device.SectorSize);
        using var buffer = new AlignedBuffer(chunk, 4096);

        // The verify sweep is one more pass over the device, so the progress total and the
        // reported pass count include it.
        var sweeps = passes.Count + (verify ? 1 : 0);
        var pacer = new Pacer(progress, options, device.Length * sweeps);

        map.Fill(CellState.Unread);

        var trimmed = false;
        if (trimFirst)
        {
            // Ask the controller to forget its data first; the overwrite below
            // still covers every byte.
            pacer.Say(UsbToolStage.Trimming, "Telling the device to discard all data (TRIM)", 0);
            // The trim result only decides the map colouring and the reported flag. The overwrite
            // passes run whether or not the trim worked.
            trimmed = device.Trim(0, device.Length);
            if (trimmed)
                map.Fill(CellState.Erased);
        }

        // Fix each pass's key now, so the verify sweep re-derives the final layer
        // without storing a whole extra copy of the device in memory.
        var keys = passes.Select(_ => Privilix.CopyEngine.Erase.ErasePatternGenerator.NewKey()).ToArray();

        for (var p = 0; p < passes.Count; p++)
        {
            var pattern = passes[p];
            for (long offset = 0; offset < device.Length; offset += chunk)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var length = (int)Math.Min(chunk, device.Length - offset);
                // The pattern is seeded by absolute offset and the pass key, so the verify sweep
                // can regenerate the same bytes chunk by chunk.
                Privilix.CopyEngine.Erase.ErasePatternGenerator.FillParallel(buffer.Memory.Slice(0, length), offset, pattern, keys[p]);
                map.Mark(offset, length, CellState.Reading);
                device.Write(offset, buffer.GetSpan()[..length]);
                map.Mark(offset, length, CellState.Written);
                pacer.Advance(length, UsbToolStage.Writing,
                    $"Pass {p + 1} of {passes.Count} · {DeletePlanner.PatternName(pattern)}",
                    pass: p + 1, passCount: sweeps);
            }
            // Flushing after each pass makes sure the pass reaches the device before the next pass
            // overwrites it.
            device.Flush();
        }

        // Verify by re-deriving the final layer and comparing every byte on the
        // device — a true read-back with no second copy held anywhere.
        long mismatches = 0;
        if (verify && passes.Count > 0)
        {
            var final = passes[^1];
            var finalKey = keys[^1];
            for (long offset = 0; offset < device.Length; offset += chunk)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var length = (int)Math.Min(chunk, device.Length - offset);
                map.Mark(offset, length, CellState.Reading);

                var read = device.Read(offset, buffer.GetSpan()[..length]);
                // A short read marks the chunk bad without comparing it.
                var firstBad = read < length
                    ? 0
                    : Privilix.CopyEngine.Erase.ErasePatternGenerator.FindMismatchParallel(buffer.Memory.Slice(0, length), offset, final, finalKey);

                if (firstBad >= 0)
                {
                    // This counts differing chunks, not differing bytes.
                    mismatches++;
                    map.Mark(offset, length, CellState.Bad);
                }
                else
                {
                    map.Mark(offset, length, CellState.Verified);
                }

                pacer.Advance(length, UsbToolStage.Verifying,
                    mismatches == 0 ? "Verifying the overwrite" : $"Verifying · {mismatches} chunk(s) differ",
                    pass: sweeps, passCount: sweeps);
            }
        }

        pacer.Advance(0, UsbToolStage.Done, "Erase complete", force: true);
        // The result counts as verified only if verification ran on at least one pass and found
        // nothing wrong. An empty pass list is never reported as verified.
        return new DeviceEraseResult(passes, device.Length * passes.Count, verify && passes.Count > 0 && mismatches == 0, mismatches, trimmed, clock.Elapsed);
    }
}
