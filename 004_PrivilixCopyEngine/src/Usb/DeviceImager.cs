using System.Diagnostics;
using System.IO.Hashing;
using System.Security.Cryptography;
using Privilix.Core.Usb;

namespace Privilix.CopyEngine.Usb;

/// <summary>
/// Reads a thumb drive into an image file and writes an image file back onto one.
///
/// The read is a rescue read: a sector that will not come back is filled with zeros and
/// the copying carries on, because the owner's chief wish is "get the photos off" and a
/// nearly-whole image beats no image. Every byte that could not be read is counted, so
/// the user is never told a bad drive copied cleanly.
/// </summary>
public static class DeviceImager
{
    /// <summary>
    /// How much of the device's end the write clears before filling it. A drive carries
    /// its partition record there; an older filesystem signature further in would make the
    /// drive look half old and half new. A megabyte of zeros is cheap and settles that.
    /// </summary>
    public const int TailClearBytes = 1 << 20;

    public static DiskImageResult Backup(
        IBlockDevice device,
        string imagePath,
        bool verify,
        BlockMap map,
        IProgress<UsbToolProgress> progress,
        UsbEngineOptions? options = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(device);
        ArgumentNullException.ThrowIfNull(map);
        ArgumentNullException.ThrowIfNull(progress);
        options ??= new UsbEngineOptions();

        var sw = Stopwatch.StartNew();
        // The chunk is rounded down to whole sectors and is at least one sector: ChunkBytes
        // 1,000,000 on 4096-byte sectors gives 999,424.
        var chunk = Math.Max(device.SectorSize, options.ChunkBytes / device.SectorSize * device.SectorSize);
        var passes = verify ? 2 : 1;
        // Progress is measured over every pass, so the verify pass continues the bar instead of
        // restarting it.
        var pacer = new Pacer(progress, options, device.Length * passes);

        using var pool = new AlignedBuffer(chunk);
        using var hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
        long unreadable = 0;
        map.Fill(CellState.Untouched);

        // The file is opened before the try, so when creation fails, for example because CreateNew
        // finds a file already there, the catch below never deletes a file this call did not make.
        var output = new FileStream(imagePath, FileMode.CreateNew, FileAccess.Write,
            FileShare.None, 1 << 20, FileOptions.SequentialScan);
        try
        {
            using (var image = output)
            {
                // The file is the right length up front so the last chunk does not have to
                // be a special case.
                image.SetLength(device.Length);

                for (long offset = 0; offset < device.Length; offset += chunk)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    var take = (int)Math.Min(chunk, device.Length - offset);
                    var span = pool.GetSpan().Slice(0, take);
                    map.Mark(offset, take, CellState.Reading);

                    var missed = ReadRescuing(device, offset, span, options.ProbeBytes);
                    unreadable += missed;

                    image.Write(span);
                    // The fingerprint covers the zeros that stand in for unreadable parts, so it
                    // matches the image file and not the drive.
                    hash.AppendData(span);
                    map.Mark(offset, take, missed > 0 ? CellState.Unreadable : CellState.Done);
                    pacer.Advance(take, UsbToolStage.BackingUp,
                        missed > 0
                            ? $"Copying the drive: {unreadable / 1024} KiB unreadable so far (saved as zeros)"
                            : "Copying the drive into the image",
                        pass: 1, passCount: passes);
                }
                // The image reaches the disk before it is reopened for the read-back.
                image.Flush(flushToDisk: true);
            }

            var digest = Convert.ToHexStringLower(hash.GetHashAndReset());

            // Reading the image back is the cheap proof that nothing went wrong underway.
            var verified = false;
            long mismatches = 0;
            if (verify)
            {
                using (var check = IncrementalHash.CreateHash(HashAlgorithmName.SHA256))
                using (var image = new FileStream(imagePath, FileMode.Open, FileAccess.Read,
                           FileShare.Read, 1 << 20, FileOptions.SequentialScan))
                {
                    var span = pool.GetSpan();
                    long offset = 0;
                    while (offset < device.Length)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        var read = image.Read(span);
                        if (read <= 0)
                        {
                            break;
                        }
                        check.AppendData(span.Slice(0, read));
                        // A cell already marked Unreadable keeps that mark, so verifying never
                        // hides bytes that were saved as zeros.
                        var state = map.States[map.CellOf(offset)];
                        map.Mark(offset, read, state == CellState.Unreadable ? CellState.Unreadable : CellState.Checked);
                        offset += read;
                        pacer.Advance(read, UsbToolStage.Verifying,
                            "Reading the image back to check its fingerprint",
                            pass: 2, passCount: passes);
                    }
                    verified = Convert.ToHexStringLower(check.GetHashAndReset()) == digest;
                    // Only the whole fingerprint is compared here, so the count is 0 or 1.
                    mismatches = verified ? 0 : 1;
                }
            }

            pacer.Advance(0, UsbToolStage.Done,
                verified || !verify ? "Image saved" : "The image did not read back identically",
                0, 0, force: true);

            return new DiskImageResult(imagePath, device.Length, digest, verified, mismatches,
                unreadable, DiskImageKind.WholeDevice, sw.Elapsed);
        }
        catch
        {
            // Any failure, cancellation included, removes the partial image and then rethrows the
            // original exception.
            TryDelete(imagePath);
            throw;
        }
    }

    public static DiskImageResult Write(
        IBlockDevice device,
        string imagePath,
        bool verify,
        BlockMap map,
        IProgress<UsbToolProgress> progress,
        UsbEngineOptions? options = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(device);
        ArgumentNullException.ThrowIfNull(map);
        ArgumentNullException.ThrowIfNull(progress);
        options ??= new UsbEngineOptions();

        var sw = Stopwatch.StartNew();
        // An unusable image is rejected before the drive is touched.
        var info = DiskImages.Describe(imagePath);
        if (info.Problem is { } problem)
        {
            throw new InvalidOperationException(problem);
        }
        var imageSize = info.Bytes;
        if (imageSize > device.Length)
        {
            throw new InvalidOperationException(
                $"The image is {imageSize / 1e9:0.00} GB but the drive holds only {device.Length / 1e9:0.00} GB. " +
                "Use a larger drive.");
        }

        var chunk = Math.Max(device.SectorSize, options.ChunkBytes / device.SectorSize * device.SectorSize);
        var passes = verify ? 2 : 1;
        var pacer = new Pacer(progress, options, imageSize * passes);

        using var pool = new AlignedBuffer(chunk);
        using var hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);

        // Every chunk is padded out to a whole sector. The image's own length is whatever
        // the drive it came from held, and most are not an exact multiple of a modern
        // drive's sector size; the spare end of each padded chunk is written as zeros and
        // never counted as image data, so the file and its fingerprint are untouched.
        var sector = device.SectorSize;

        map.Fill(CellState.Untouched);

        using (var image = new FileStream(imagePath, FileMode.Open, FileAccess.Read,
                   FileShare.Read, 1 << 20, FileOptions.SequentialScan))
        {
            for (long offset = 0; offset < imageSize; offset += chunk)
            {
                cancellationToken.ThrowIfCancellationRequested();

                var take = (int)Math.Min(chunk, imageSize - offset);
                // The pool holds chunk bytes and chunk is a whole number of sectors, so padded
                // never exceeds it. For example, take 1000 on 512-byte sectors gives padded 1024.
                var padded = ((take + sector - 1) / sector) * sector;
                var span = pool.GetSpan();
                image.ReadExactly(span.Slice(0, take));
                // This clears the padding, which would otherwise still hold the previous chunk's
                // bytes.
                span.Slice(take, padded - take).Clear();
                hash.AppendData(span.Slice(0, take));
                map.Mark(offset, take, CellState.Reading);

                device.Write(offset, span.Slice(0, padded));
                map.Mark(offset, take, CellState.Written);
                pacer.Advance(take, UsbToolStage.Restoring, "Writing " + info.Description,
                    pass: 1, passCount: passes);
            }
        }

        // Whatever an earlier use left past the new image's end has to be cleared, or the
        // drive keeps looking like both at once.
        var tailStart = ((device.Length - TailClearBytes) / sector) * sector;
        var paddedEnd = ((imageSize + sector - 1) / sector) * sector;
        // The tail is cleared only when it starts at or past the padded image end, so it never
        // overwrites image data. An image that reaches into the last megabyte skips the clearing
        // entirely.
        if (tailStart >= paddedEnd)
        {
            var zeros = pool.GetSpan().Slice(0, (int)Math.Min(chunk, device.Length - tailStart));
            for (var offset = tailStart; offset < device.Length;)
            {
                // Writes are rounded down to whole sectors. A final partial sector stays unwritten
                // and gives take zero, which ends the loop.
                var take = (int)Math.Min(zeros.Length, ((device.Length - offset) / sector) * sector);
                if (take <= 0)
                {
                    break;
                }
                zeros.Clear();
                device.Write(offset, zeros.Slice(0, take));
                offset += zeros.Length;
            }
        }

        // The drive is flushed before it is read back, so the comparison sees stored data.
        device.Flush();

        var digest = Convert.ToHexStringLower(hash.GetHashAndReset());

        // Reading the drive back and comparing it is the only check that means something:
        // it sees what the drive actually stored, not what it was handed.
        long mismatches = 0;
        if (verify)
        {
            // The image bytes go into a second buffer while the pool receives what the drive
            // returns.
            using (var reread = new AlignedBuffer(chunk))
            using (var image = new FileStream(imagePath, FileMode.Open, FileAccess.Read,
                       FileShare.Read, 1 << 20, FileOptions.SequentialScan))
            {
                for (long offset = 0; offset < imageSize; offset += chunk)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    var take = (int)Math.Min(chunk, imageSize - offset);
                    var padded = ((take + sector - 1) / sector) * sector;
                    image.ReadExactly(reread.GetSpan().Slice(0, take));
                    var span = pool.GetSpan().Slice(0, padded);
                    // The read covers the whole padded length to stay sector-aligned, but only the
                    // image's own bytes are compared.
                    device.Read(offset, span);

                    var same = span.Slice(0, take).SequenceEqual(reread.GetSpan().Slice(0, take));
                    if (!same)
                    {
                        mismatches++;
                    }
                    map.Mark(offset, take, same ? CellState.Checked : CellState.Unreadable);
                    pacer.Advance(take, UsbToolStage.Verifying,
                        mismatches == 0 ? "Reading the drive back and comparing it with the image"
                                        : $"{mismatches} chunk(s) read back differently",
                        pass: 2, passCount: passes);
                }
            }
        }

        pacer.Advance(0, UsbToolStage.Done,
            mismatches == 0 ? "Image written" : "The drive did not keep the image",
            0, 0, force: true);

        // A write counts as verified only when verify was asked for and every chunk matched.
        // Writing never has unreadable bytes.
        return new DiskImageResult(imagePath, imageSize, digest, verify && mismatches == 0,
            mismatches, 0, info.Kind, sw.Elapsed);
    }

    /// <summary>
    /// Reads a span, and when the drive refuses part of it, recovers what it can by reading
    /// it again in pieces of the probe size (at least one sector). Every piece that cannot
    /// be read is zeroed, counted, and never fails the backup. A drive that has gone away
    /// still fails it.
    /// </summary>
    private static long ReadRescuing(IBlockDevice device, long offset, Span<byte> span, int probe)
    {
        try
        {
            device.Read(offset, span);
            return 0;
        }
        catch (IOException ex) when (ex is not DeviceLostException)
        {
            // DeviceLostException is not caught here, so a vanished drive still fails the backup.
            long missed = 0;
            // The probe is rounded down to whole sectors and is never less than one sector: a
            // probe of 1000 on 512-byte sectors reads in 512-byte pieces, and a probe of 0 does
            // too.
            var step = Math.Max(device.SectorSize, probe / device.SectorSize * device.SectorSize);
            for (var pos = 0; pos < span.Length; pos += step)
            {
                var take = Math.Min(step, span.Length - pos);
                var part = span.Slice(pos, take);
                try
                {
                    device.Read(offset + pos, part);
                }
                catch (IOException e) when (e is not DeviceLostException)
                {
                    // Zeroing the piece matters because a failed read may leave stale bytes from
                    // the previous chunk in the shared buffer, and those would otherwise reach the
                    // image.
                    part.Clear();
                    missed += part.Length;
                }
            }
            return missed;
        }
    }

    private static void TryDelete(string path)
    {
        try
        {
            File.Delete(path);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            // Deleting the remains of a failed backup is best-effort; the error the user
            // needs is the one above, not a second one from the cleanup.
        }
    }
}
