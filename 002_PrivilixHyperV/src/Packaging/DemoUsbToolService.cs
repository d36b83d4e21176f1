/*
 * Simulates four USB drives, each kept as a record in an in-memory list and backed by a file in a
 * temporary folder. Scanning, capacity probing, benchmarking, erasing, imaging and partition-table
 * restore open a FileBlockDevice over the backing file with Open and pass it to the real engine
 * routines on a thread-pool task. Inspection, the quick capacity check and formats other than
 * FAT32 are scripted with fixed delays and figures. Drive records are immutable: operations that
 * change a drive call Update, which swaps in a new record under _gate, so later ListDrives and
 * Find calls see the new state. Dispose deletes the folder with every backing file and snapshot.
 */
using Privilix.Core;
using Privilix.Core.Abstractions;
using Privilix.Core.Deletion;
using Privilix.Core.Packaging;
using Privilix.Core.Usb;
using Privilix.CopyEngine.Usb;

namespace Privilix.HyperV.Packaging;

/// <summary>
/// A USB tool service for demo mode. Every operation runs the real engine code against
/// a file-backed device. The surface scan therefore really finds the blocks that are
/// made to read back slowly or fail, the capacity probe really writes to the file and
/// reads it back, and the partition snapshot and disk image are real files.
/// </summary>
public sealed class DemoUsbToolService : IUsbToolService, IDisposable
{
    /// <summary>
    /// Binary megabyte used for every size in the drive table and for the 1 MB partition offset in
    /// FormatAsync.
    /// </summary>
    private const long MB = 1024L * 1024;
    /// <summary>
    /// One static instance shared by all drives and calls, so every engine routine works with the
    /// same chunk and probe sizes.
    /// </summary>
    private static readonly UsbEngineOptions Options = new()
    {
        ChunkBytes = 1024 * 1024,
        ProbeBytes = 64 * 1024,
        QuickStrideBytes = 8L * MB,
    };

    /// <summary>A sink that moves the engine's zero-fill pass into the first share of a full format.</summary>
    private sealed class FullShare(IProgress<UsbToolProgress> inner) : IProgress<UsbToolProgress>
    {
        /// <summary>
        /// Example: zero-fill progress at 0.5 is reported as 0.425, and the engine's Finished at
        /// 1.0 becomes Writing at 0.85, so the UI never sees completion before partitioning;
        /// FormatAsync then carries on from 0.86.
        /// </summary>
        public void Report(UsbToolProgress value)
            => inner.Report(value with
            {
                Stage = value.Stage == UsbToolStage.Finished ? UsbToolStage.Writing : value.Stage,
                Fraction = 0.85 * Math.Clamp(value.Fraction, 0d, 1d),
                Message = value.Stage == UsbToolStage.Finished ? "Zero-fill complete; partitioning next" : value.Message,
            });
    }

    /// <summary>
    /// Bytes is the size of the backing file and stays fixed even when Update later changes
    /// Drive.TotalBytes; File is a name relative to _folder.
    /// </summary>
    private sealed record DemoDrive(
        UsbDrive Drive,
        long Bytes,
        /// <summary>0 for a well-made drive; otherwise the address where writing wraps round.</summary>
        long WrapAt,
        /// <summary>Byte ranges that behave as bad sectors.</summary>
        List<(long Offset, long Length)> Bad,
        List<(long Offset, long Length, int Milliseconds)> Slow,
        string File);

    /// <summary>
    /// Replaced element by element only in Update; read by Find and ListDrives; every access takes
    /// _gate.
    /// </summary>
    private readonly List<DemoDrive> _drives;
    private readonly string _folder =
        Path.Combine(Path.GetTempPath(), "Privilix", "demo-usb");
    /// <summary>
    /// Guards only the list; a DemoDrive that Find returned stays unchanged even if Update replaces
    /// its entry afterwards.
    /// </summary>
    private readonly object _gate = new();

    public DemoUsbToolService()
    {
        // Does not fail if the folder already exists, so a second instance reuses it.
        Directory.CreateDirectory(_folder);
        // A healthy SSD, a counterfeit of 192 MB whose writes wrap at 64 MB, an old stick with two
        // bad ranges and a 180 ms slow patch, and a blank disk addressed by UsbDrive.DiskRoot(4)
        // rather than a drive letter.
        _drives =
        [
            new DemoDrive(
                new UsbDrive("E:\\", "DEMO-SSD", "exFAT", 256 * MB, 256 * MB - 36 * MB,
                    "Samsung PSSD T7 (demo)", "USB", 0xD1D1_D1D1, 1),
                256 * MB, 0,
                [],
                [],
                "ssd.bin"),
            new DemoDrive(
                new UsbDrive("F:\\", "KINGSTON", "FAT32", 192 * MB, 192 * MB - 2 * MB,
                    "Unbranded 'Kingston' stick (demo)", "USB", 0xF2F2_F2F2, 2),
                192 * MB, 64 * MB,        // the counterfeit: writing wraps at 64 MB
                [],
                [],
                "fake.bin"),
            new DemoDrive(
                new UsbDrive("G:\\", "OLD-STICK", "FAT32", 160 * MB, 40 * MB,
                    "SanDisk Cruzer 2012 (demo)", "USB", 0x6767_6767, 3),
                160 * MB, 0,
                [(70 * MB + 32 * 1024, 96 * 1024), (131 * MB, 64 * 1024)],  // bad sectors: read errors
                [(100 * MB, 4 * MB, 180)],                                   // a slow patch: 180 ms
                "old.bin"),
            new DemoDrive(
                new UsbDrive(UsbDrive.DiskRoot(4), string.Empty, "Blank", 128 * MB, 0,
                    "General UDisk (demo, no volume)", "USB", 0, 4),
                128 * MB, 0,
                [], [],
                "blank.bin"),
        ];
    }

    /// <summary>Lets the UI tests turn the elevation card off without running as a normal user.</summary>
    public bool CanAccessDevices => Environment.GetEnvironmentVariable("PRIVILIX_DEMO_USB_NO_ADMIN") != "1";

    /// <summary>
    /// Simulates a card reader that is slow to answer, for exercising the UI's
    /// timeout and cancel path. <c>PRIVILIX_DEMO_SLOW_USB</c> is the delay in seconds.
    /// </summary>
    public IReadOnlyList<UsbDrive> ListDrives()
    {
        // An unset, non-numeric or non-positive value means no delay; larger values are capped, so
        // "90" sleeps 60 seconds on the calling thread.
        if (int.TryParse(Environment.GetEnvironmentVariable("PRIVILIX_DEMO_SLOW_USB"), out int seconds) && seconds > 0)
        {
            Thread.Sleep(TimeSpan.FromSeconds(Math.Min(seconds, 60)));
        }

        lock (_gate)
        {
            // Returns a new list, so later replacements by Update do not show up in a list a
            // caller already holds.
            return _drives.Select(d => d.Drive).ToList();
        }
    }

    public async Task<UsbDeviceReport> InspectAsync(string root, CancellationToken cancellationToken = default)
    {
        // A cancelled token ends the call here, before the drive is looked up.
        await Task.Delay(400, cancellationToken).ConfigureAwait(false);
        DemoDrive drive = Find(root);
        // Only the counterfeit has a nonzero WrapAt.
        bool fake = drive.WrapAt > 0;

        UsbDeviceReport report = new()
        {
            Drive = drive.Drive,
            DiskNumber = drive.Drive.DiskNumber,
            DiskBytes = drive.Bytes,
            Model = drive.Drive.DeviceName,
        };

        // A well-made drive carries its vendor's name; the counterfeit carries none and an
        // all-zero serial.
        report.Manufacturer = fake ? "(none)" : drive.Drive.DeviceName.Split(' ')[0];
        // The volume serial is formatted as eight hex digits, so 0x12AB gives "S000012ABDEMO".
        report.SerialNumber = fake ? "0000000000000000" : $"S{drive.Drive.SerialNumber:X8}DEMO";
        report.Firmware = fake ? "1.00" : "3.2.1";
        report.MediaType = IsSsd(drive) ? "SSD" : "Flash";

        // Only the SSD reports health figures; the flash sticks report none.
        report.Scheme = drive.Drive.HasVolume ? PartitionScheme.Mbr : null;
        report.PartitionCount = drive.Drive.HasVolume ? 1 : 0;
        report.SupportsTrim = IsSsd(drive);
        report.TemperatureC = IsSsd(drive) ? 34 : null;
        report.WearPercent = IsSsd(drive) ? 2 : null;
        report.PowerOnHours = IsSsd(drive) ? 412 : null;
        // Bad ranges are checked first, so a drive with bad sectors reports 17 even if it were the
        // SSD; an SSD without them reports 0 and the other sticks report null.
        report.ReadErrors = drive.Bad.Count > 0 ? 17 : IsSsd(drive) ? 0 : null;
        report.WriteErrors = IsSsd(drive) ? 0 : null;
        report.HealthStatus = drive.Bad.Count > 0 ? "Warning" : IsSsd(drive) ? "Healthy" : "Not reported";

        // The blank disk is detected first through HasVolume, then the counterfeit, then bad
        // sectors; only the SSD reaches the last note.
        report.Notes = drive.Drive.HasVolume
            ? fake
                ? ["The serial number is all zeros and the manufacturer is missing — typical of counterfeit sticks. Run the capacity test before trusting it."]
                : drive.Bad.Count > 0
                    ? ["Windows has logged read errors for this device. Run the surface scan."]
                    : ["Demo device: a 256 MB file stands in for the drive; nothing is written to real hardware."]
            : ["This disk is blank: it has no partition table, so Windows shows no drive letter. Format it (Format tab) to use it."];
        return report;
    }

    public Task<SurfaceScanResult> ScanAsync(
        string root, BlockMap map, IProgress<UsbToolProgress>? progress, CancellationToken cancellationToken = default)
        => Task.Run(() =>
        {
            // Read-only; reads through the fault ranges fail or slow down there, which is what the
            // scanner records. The device is disposed once Scan returns.
            using var device = Open(root, writable: false);
            return SurfaceScanner.Scan(device, map, progress, Options, cancellationToken);
        }, cancellationToken);

    public async Task<CapacityProbeResult> QuickCapacityCheckAsync(
        string root, IProgress<UsbToolProgress> progress, CancellationToken cancellationToken = default)
    {
        // Started before the early return, so an inconclusive result also carries its elapsed
        // time.
        System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
        DemoDrive drive = Find(root);
        if (!drive.Drive.HasVolume)
        {
            // The quick check writes through the file system, so a disk without a volume
            // has nothing to write to; say so instead of failing with an obscure path error.
            return new CapacityProbeResult(
                CapacityVerdict.Inconclusive, drive.Bytes, 0, 0, 0,
                "The quick check writes a temporary file, so it needs a formatted drive. " +
                "This disk has no file system: run the Capacity test instead (it works on the bare " +
                "device), or format the drive first.",
                sw.Elapsed);
        }

        // Eight steps of 180 ms: steps 1–4 report Writing, 5–8 Verifying, each at i/8 of the work
        // and i × 8 MB of 64 MB; step 3 reports 0.375 and 24 MB.
        for (int i = 1; i <= 8; i++)
        {
            await Task.Delay(180, cancellationToken).ConfigureAwait(false);
            progress.Report(new UsbToolProgress(
                i <= 4 ? UsbToolStage.Writing : UsbToolStage.Verifying, i / 8d,
                i * 8 * MB, 64 * MB, 94_371_840, i <= 4 ? "Writing 64 unique test blocks through a temporary file" : "Reading the test blocks back unbuffered"));
        }

        // The verdict comes from WrapAt alone; nothing is written to the backing file.
        bool fake = drive.WrapAt > 0;
        return new CapacityProbeResult(
            fake ? CapacityVerdict.Fake : CapacityVerdict.Ok,
            drive.Drive.TotalBytes, fake ? 0 : drive.Drive.TotalBytes,
            64 * MB, 64,
            fake
                ? $"Data written at {drive.WrapAt / 1e6:0} MB did not read back. " +
                  "The drive's real capacity is below its label; run the thorough test to measure it."
                : "All 64 test blocks read back correctly.",
            sw.Elapsed);
    }

    public Task<CapacityProbeResult> ProbeCapacityAsync(
        CapacityProbeRequest request, BlockMap map, IProgress<UsbToolProgress>? progress, CancellationToken cancellationToken = default)
        => Task.Run(() =>
        {
            // Checked inside the task, so a null request faults the returned task instead of
            // throwing to the caller.
            ArgumentNullException.ThrowIfNull(request);
            // Opened writable because the prober writes test data and reads it back, where the
            // wrap at WrapAt shows up.
            using var device = Open(request.Root, writable: true);
            return CapacityProber.Probe(device, request.Thorough, map, progress, Options, cancellationToken);
        }, cancellationToken);

    public Task<BenchmarkResult> BenchmarkAsync(
        BenchmarkRequest request, BlockMap map, IProgress<UsbToolProgress>? progress, CancellationToken cancellationToken = default)
        => Task.Run(() =>
        {
            ArgumentNullException.ThrowIfNull(request);
            // Write access is requested only when the benchmark includes writes.
            using var device = Open(request.Root, writable: request.IncludeWrites);
            // A short run with a capped total keeps the demo quick.
            return DeviceBenchmark.Run(
                device, request.IncludeWrites, map, progress, Options,
                testLength: TimeSpan.FromSeconds(1.5), maxBytes: 64 * MB, cancellationToken: cancellationToken);
        }, cancellationToken);

    public Task<DeviceEraseResult> EraseAsync(
        EraseRequest request, BlockMap map, IProgress<UsbToolProgress>? progress, CancellationToken cancellationToken = default)
        => Task.Run(() =>
        {
            ArgumentNullException.ThrowIfNull(request);
            using var device = Open(request.Root, writable: true);
            // The snapshot is saved before the erase so it holds the old table; its path is not
            // returned here.
            if (request.Snapshot)
            {
                Snapshot(device, request.Root);
            }
            DeviceEraseResult result = DeviceEraser.Erase(
                device, request.Passes, request.Verify, request.TrimFirst, map, progress, Options, cancellationToken);
            // Runs only after Erase returns; if it throws, the drive keeps its old file system and
            // free space.
            Update(request.Root, d => d with { FileSystem = "RAW", FreeBytes = 0 });
            return result;
        }, cancellationToken);

    public async Task<FormatResult> FormatAsync(
        FormatRequest request, BlockMap map, IProgress<UsbToolProgress> progress, CancellationToken cancellationToken = default)
    {
        // In an async method this faults the returned task rather than throwing synchronously.
        ArgumentNullException.ThrowIfNull(request);
        System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
        DemoDrive drive = Find(request.Root);
        (UsbFileSystem fs, PartitionScheme scheme) = UsbPresets.Effective(request);
        string? labelError = UsbPresets.ValidateLabel(fs, request.Label);
        if (labelError != null)
        {
            throw new ArgumentException(labelError);
        }
        // Check the plan against the device's size, so an unsuitable cluster size fails here
        // in the demo too and the GUI's "not formatted" card shows the reason.
        string? planError = UsbPresets.ValidatePlan(fs, scheme, request.ClusterBytes, drive.Bytes, 512);
        if (planError != null)
        {
            throw new ArgumentException(planError);
        }
        // Without an explicit cluster size, the default is chosen for the partition, which starts
        // 1 MB in; a 160 MB stick is sized as 159 MB.
        int cluster = request.ClusterBytes > 0 ? request.ClusterBytes : UsbPresets.DefaultClusterBytes(fs, drive.Bytes - MB);

        // Stays null unless a snapshot is requested, and is returned in FormatResult.
        string? saved = null;
        // The partition table is saved before anything is written, so the snapshot holds
        // the old layout.
        if (request.Snapshot || request.Full)
        {
            using FileBlockDevice snapshotDevice = Open(request.Root, writable: true);
            // One device serves both the snapshot and the zero-fill and is disposed before the
            // partitioning steps begin.
            saved = request.Snapshot ? Snapshot(snapshotDevice, request.Root) : null;
            if (request.Full)
            {
                // A single zero pass with TRIM first and no verify; FullShare squeezes its
                // progress into 0–0.85, and its result is not used.
                DeviceEraser.Erase(snapshotDevice, [ErasePattern.Zeros], verify: false, trimFirst: true, map,
                    new FullShare(progress), Options, cancellationToken);
            }
        }

        // The enum name in upper case, so Mbr becomes "MBR".
        string schemeName = scheme.ToString().ToUpperInvariant();
        // A full format continues from the 0.85 left by the zero-fill; a quick one starts at 0.1.
        progress.Report(new UsbToolProgress(UsbToolStage.Erasing, request.Full ? 0.86 : 0.1, 0, 0, 0,
            "Removing the old partitions"));
        await Task.Delay(250, cancellationToken).ConfigureAwait(false);
        progress.Report(new UsbToolProgress(UsbToolStage.Erasing, request.Full ? 0.88 : 0.2, 0, 0, 0,
            (drive.Drive.HasVolume ? "Using the drive's empty " : "Creating a ") + schemeName + " partition table"));
        // The block map goes from Erasing to Overwritten here and to Verified only after
        // formatting succeeds.
        map.Fill(CellState.Erasing);
        await Task.Delay(600, cancellationToken).ConfigureAwait(false);
        map.Fill(CellState.Overwritten);

        if (fs == UsbFileSystem.Fat32)
        {
            // The real in-process formatter runs against the demo's backing file, and its
            // result is read back and checked.
            using FileBlockDevice device = Open(request.Root, writable: true);
            // The volume spans from 1 MB to the end of the backing file, with clusters of at least
            // 512 bytes. Progress maps to 0.9–0.98 for a full format and to 0.4–0.9 for a quick
            // one.
            var layout = Fat32Formatter.Format(device, MB, drive.Bytes - MB, Math.Max(cluster, 512),
                request.Label, 0xDE30_03E5,
                (fraction, message) => progress.Report(new UsbToolProgress(
                    UsbToolStage.FormattingCustom, (request.Full ? 0.9 : 0.4) + (request.Full ? 0.08 : 0.5) * fraction, 0, 0, 0, message)),
                cancellationToken);
            (bool ok, string check) = Fat32Formatter.Verify(device, MB, layout);
            // A failed check faults the task before Update, so the drive record keeps its old
            // values.
            if (!ok)
            {
                throw new IOException(check);
            }
        }
        else
        {
            // Other file systems go through the Windows formatter; the demo shows its
            // progress in four steps.
            for (int i = 1; i <= 4; i++)
            {
                await Task.Delay(300, cancellationToken).ConfigureAwait(false);
                progress.Report(new UsbToolProgress(
                    UsbToolStage.FormattingCustom, (request.Full ? 0.9 : 0.4) + (request.Full ? 0.02 : 0.12) * i,
                    0, 0, 0, $"Formatting as {UsbPresets.Name(fs)} (Windows Storage API)"));
            }
        }

        map.Fill(CellState.Verified);

        // A blank disk takes the root H:\ once formatted; Update matches on the old root, so
        // afterwards Find works only with the new one.
        string root = drive.Drive.HasVolume ? drive.Drive.Root : "H:\\";
        // Total space is the partition, Bytes − 1 MB; free space assumes one more megabyte for
        // file-system structures.
        Update(request.Root, d => d with
        {
            Root = root,
            FileSystem = UsbPresets.Name(fs),
            Label = request.Label,
            TotalBytes = drive.Bytes - MB,
            FreeBytes = drive.Bytes - 2 * MB,
            // A blank drive has no volume serial; Windows generates one on the first format.
            SerialNumber = d.HasVolume ? d.SerialNumber : 0xB1A4_C000,
        });
        progress.Report(new UsbToolProgress(
            UsbToolStage.Finished, 1, 0, 0, 0,
            $"{root} is ready: {UsbPresets.Name(fs)}, {schemeName}, {Math.Max(cluster, 512) / 1024.0:0.#} KiB clusters"));
        // The cluster reported is the same clamped value the formatter used.
        return new FormatResult(root, fs, scheme, Math.Max(cluster, 512), drive.Bytes - MB,
            request.Label, saved, fs == UsbFileSystem.Fat32, sw.Elapsed);
    }

    public Task<string> RestorePartitionTableAsync(
        string root, string snapshotPath, CancellationToken cancellationToken = default)
        => Task.Run(() =>
        {
            // Writes the saved table back to the device but leaves the drive record alone, so
            // ListDrives still shows the file system set before.
            using var device = Open(root, writable: true);
            PartitionSnapshot.Restore(device, snapshotPath);
            return $"The partition table in {Path.GetFileName(snapshotPath)} was written back. " +
                   "Windows now shows the partitions it describes; their files are intact only if " +
                   "nothing was written over them since the backup.";
        }, cancellationToken);

    public Task<DiskImageResult> BackupImageAsync(
        ImageBackupRequest request, BlockMap map, IProgress<UsbToolProgress>? progress, CancellationToken cancellationToken = default)
        => Task.Run(() =>
        {
            ArgumentNullException.ThrowIfNull(request);
            // Read-only: a backup only reads the device and writes the image to DestinationPath.
            using var device = Open(request.Root, writable: false);
            return DeviceImager.Backup(device, request.DestinationPath, request.Verify, map, progress, Options, cancellationToken);
        }, cancellationToken);

    public Task<DiskImageResult> WriteImageAsync(
        ImageWriteRequest request, BlockMap map, IProgress<UsbToolProgress>? progress, CancellationToken cancellationToken = default)
        => Task.Run(() =>
        {
            ArgumentNullException.ThrowIfNull(request);
            using var device = Open(request.Root, writable: true);
            // As in EraseAsync, the snapshot is taken before any image data is written.
            if (request.Snapshot)
            {
                Snapshot(device, request.Root);
            }
            DiskImageResult result = DeviceImager.Write(device, request.SourcePath, request.Verify, map, progress, Options, cancellationToken);
            // Kind Iso gives "ISO", any other kind "Image"; the label is the source name without
            // extension, so "installer.iso" becomes "installer".
            Update(request.Root, d => d with
            {
                FileSystem = result.Kind == DiskImageKind.Iso ? "ISO" : "Image",
                Label = Path.GetFileNameWithoutExtension(request.SourcePath),
                FreeBytes = 0,
            });
            return result;
        }, cancellationToken);

    public (bool Ok, string Message) Eject(string root)
    {
        // Both branches return true and touch no device; a letter root "E:\" reads "E: was
        // ejected", a disk root gets the disk-number message.
        if (!UsbDrive.TryParseDiskRoot(root, out int disk))
        {
            return (true, $"{root.TrimEnd('\\')} was ejected. It is safe to remove.");
        }
        return (true, $"Disk {disk} has no volume, so Windows holds no unsaved data for it. It is safe to unplug while no USB Lab operation is running.");
    }

    /// <summary>
    /// Removes the demo folder with the backing files and saved partition-table snapshots.
    /// </summary>
    public void Dispose()
    {
        // Backing files may still be open by an unfinished operation, so the IOException and
        // UnauthorizedAccessException are swallowed and Dispose never throws.
        try
        {
            Directory.Delete(_folder, recursive: true);
        }
        catch (IOException)
        {
            // A backing file is still in use; the folder is left behind.
        }
        catch (UnauthorizedAccessException)
        {
        }
    }

    private DemoDrive Find(string root)
    {
        lock (_gate)
        {
            // Roots match ignoring case, so "e:\" finds "E:\"; an unknown root throws, which
            // faults the task of any caller that runs it inside one.
            return _drives.FirstOrDefault(d => string.Equals(d.Drive.Root, root, StringComparison.OrdinalIgnoreCase))
                   ?? throw new InvalidOperationException($"{root} is not a demo drive.");
        }
    }

    /// <summary>A writable <see cref="FileBlockDevice"/> over the drive's backing file.</summary>
    private FileBlockDevice Open(string root, bool writable)
    {
        DemoDrive drive = Find(root);
        // 512-byte sectors. Each call builds a fresh device and re-applies the wrap, TRIM support
        // and fault ranges, so every operation meets the same faults.
        var device = new FileBlockDevice(Path.Combine(_folder, drive.File), drive.Bytes, 512, true)
        {
            WrapAt = drive.WrapAt,
            SupportsTrim = IsSsd(drive),
        };
        foreach ((long offset, long length) in drive.Bad)
        {
            device.WithBadRange(offset, length);
        }
        foreach ((long offset, long length, int milliseconds) in drive.Slow)
        {
            device.WithSlowRange(offset, length, milliseconds);
        }
        return device;
    }

    private string Snapshot(FileBlockDevice device, string root)
        => PartitionSnapshot.Save(device, Path.Combine(_folder, "Reports"),
            $"usb-demo-{string.Concat(root.Where(char.IsLetterOrDigit))}-{DateTime.Now:yyyyMMdd-HHmmss}");

    private void Update(string root, Func<UsbDrive, UsbDrive> change)
    {
        lock (_gate)
        {
            // A root that matches no drive is ignored without error.
            int i = _drives.FindIndex(d => string.Equals(d.Drive.Root, root, StringComparison.OrdinalIgnoreCase));
            if (i >= 0)
            {
                // Only Drive is replaced; Bytes, WrapAt, the fault ranges and File stay as
                // configured.
                _drives[i] = _drives[i] with { Drive = change(_drives[i].Drive) };
            }
        }
    }

    /// <summary>Only the SSD simulates support for the TRIM command.</summary>
    private static bool IsSsd(DemoDrive d) => d.File == "ssd.bin";
}
