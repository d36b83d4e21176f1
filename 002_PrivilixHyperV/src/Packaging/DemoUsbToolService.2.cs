/*
 * Simulates three USB drives, each backed by a temporary file, and serves the USB tool interface
 * from them. The scan, thorough capacity probe, benchmark and erase, and the FAT32 format, each
 * get a fresh file-backed device from Open. Open applies that drive's wrap point and its bad and
 * slow ranges, and each of these operations hands the device to the shared engine code. The
 * inspection, the quick capacity check, partitioning and non-FAT32 formats are timed delays that
 * report canned progress and results. The drive list is the only mutable state: it is read and
 * replaced under one lock, and FormatAsync writes the new file system and label back into it.
 */
using Privilix.Core.Abstractions;
using Privilix.Core.Deletion;
using Privilix.Core.Packaging;
using Privilix.Core.Usb;
using Privilix.CopyEngine.Usb;

namespace Privilix.HyperV.Packaging;

/// <summary>
/// A set of pretend drives for taking screenshots and for demos.
///
/// Each drive is backed by a temporary file with an optional wrap point, bad ranges and
/// slow ranges. The real scan, capacity probe, benchmark, erase and FAT32 format code runs
/// against that file, so the dialogs can be demoed end to end without touching hardware.
/// </summary>
public sealed class DemoUsbToolService : IUsbToolService, IDisposable
{
    /// <summary>
    /// Binary megabyte (1,048,576 bytes); every size and offset in this class is built from it.
    /// </summary>
    private const long MB = 1024L * 1024;
    /// <summary>
    /// Shared by every engine call: 1 MiB chunks, 64 KiB probes and an 8 MiB stride for quick
    /// passes.
    /// </summary>
    private static readonly UsbEngineOptions Options = new() { ChunkBytes = (int)MB, ProbeBytes = 64 * 1024, QuickStrideBytes = 8 * MB };

    /// <summary>
    /// Bytes is the size of the backing file. WrapAt of 0 means writes never wrap. Bad holds offset
    /// and length pairs, and Slow adds the delay value that is passed to WithSlowRange.
    /// </summary>
    private sealed record DemoDrive(UsbDrive Drive, long Bytes, long WrapAt, List<(long Off, long Len)> Bad,
        List<(long Off, long Len, int Ms)> Slow);

    /// <summary>
    /// Entries are replaced, never added or removed, after construction. Every read and write goes
    /// through _gate.
    /// </summary>
    private readonly List<DemoDrive> _drives;
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "Privilix", "demo-usb");
    private readonly object _gate = new();

    public DemoUsbToolService()
    {
        // Must exist before Open creates the per-drive backing files inside it.
        Directory.CreateDirectory(_folder);
        // Only F has a non-zero WrapAt, so it is the only drive that InspectAsync and
        // QuickCapacityCheckAsync treat as fake. Only G has bad and slow ranges. Only E counts as
        // an SSD, through IsSsd.
        _drives =
        [
            // Genuine SSD, 256 MB. No wrap, no dead blocks.
            new(new UsbDrive(@"E:\", "DEMO-SSD", "exFAT", 256 * MB, 256 * MB - 36 * MB,
                "Samsung PSSD T7 (demo)", "USB", 0xD1D1D1D1), 256 * MB, 0, [], []),

            // A fake: claims 192 MB, but writes past 64 MB do not read back.
            new(new UsbDrive(@"F:\", "KINGSTON", "FAT32", 192 * MB, 192 * MB - 2 * MB,
                "Unbranded 'Kingston' stick (demo)", "USB", 0xF2F2F2F2), 192 * MB, 64 * MB, [], []),

            // An old SanDisk with a couple of sectors that have gone bad, and a section that
            // has got noticeably slower.
            new(new UsbDrive(@"G:\", "OLD-STICK", "FAT32", 160 * MB, 160 * MB - 120 * MB,
                "SanDisk Cruzer 2012 (demo)", "USB", 0x67676767u),
                160 * MB, 0, [(70 * MB + 32 * 1024, 96 * 1024), (131 * MB, 64 * 1024)],
                [(100 * MB, 4 * MB, 180)]),
        ];
    }

    public bool CanAccessDevices => true;

    /// <summary>
    /// Copies the records into a new list under the lock, so a later FormatAsync replacement does
    /// not change a list a caller already holds.
    /// </summary>
    public IReadOnlyList<UsbDrive> ListDrives()
    {
        lock (_gate)
            return _drives.Select(d => d.Drive).ToList();
    }

    public async Task<UsbDeviceReport> InspectAsync(string root, CancellationToken cancellationToken = default)
    {
        // Only a cancellable pause to mimic a device query; the backing file is never opened here.
        await Task.Delay(400, cancellationToken).ConfigureAwait(false);
        var d = Find(root);
        bool fake = d.WrapAt > 0;

        // Disk numbers follow list order (E is 1, F is 2, G is 3). For genuine drives, the
        // manufacturer is the first word of the device name, for example "SanDisk" for G. E's
        // serial formats as SD1D1D1D1DEMO. SMART-style fields are filled only for the SSD, and G's
        // bad ranges alone yield 17 read errors and a Warning status.
        return new UsbDeviceReport
        {
            Drive = d.Drive,
            DiskNumber = 1 + _drives.IndexOf(d),
            DiskBytes = d.Bytes,
            Model = d.Drive.DeviceName,
            Manufacturer = fake ? "(none)" : d.Drive.DeviceName.Split(' ')[0],
            // An all-zero serial is the single most reliable counterfeit indicator there is,
            // so the demo must show one.
            SerialNumber = fake ? "0000000000000000" : $"S{d.Drive.SerialNumber:X8}DEMO",
            Firmware = fake ? "1.00" : "3.2.1",
            MediaType = IsSsd(d) ? "SSD" : "Flash",
            Scheme = PartitionScheme.Gpt,
            PartitionCount = 1,
            SupportsTrim = IsSsd(d),
            TemperatureC = IsSsd(d) ? 34 : null,
            WearPercent = IsSsd(d) ? 2 : null,
            PowerOnHours = IsSsd(d) ? 412 : null,
            ReadErrors = d.Bad.Count > 0 ? 17 : (IsSsd(d) ? 0 : null),
            WriteErrors = IsSsd(d) ? 0 : null,
            HealthStatus = d.Bad.Count > 0 ? "Warning" : (IsSsd(d) ? "Healthy" : "Not reported"),
            Notes = fake
                ? ["The serial number is all zeros and the manufacturer is missing — typical of counterfeit sticks. Run the capacity test before trusting it."]
                : d.Bad.Count > 0 ? ["Windows has logged read errors for this device. Run the surface scan."] :
                  ["Demo device: a 256 MB file stands in for the drive; nothing is written to real hardware."],
        };
    }

    public Task<SurfaceScanResult> ScanAsync(string root, BlockMap map, IProgress<UsbToolProgress>? progress, CancellationToken cancellationToken = default)
        => Task.Run(() =>
        {
            // Opened read-only and disposed as soon as the synchronous scanner returns. Task.Run
            // keeps that blocking I/O off the caller's thread.
            using var device = Open(root, write: false);
            return SurfaceScanner.Scan(device, map, progress, Options, cancellationToken);
        }, cancellationToken);

    public async Task<CapacityProbeResult> QuickCapacityCheckAsync(string root, IProgress<UsbToolProgress>? progress, CancellationToken cancellationToken = default)
    {
        // The quick check is scripted: eight 180 ms steps, about 1.4 s, without touching the
        // backing file.
        var sw = System.Diagnostics.Stopwatch.StartNew();
        var d = Find(root);

        for (int i = 1; i <= 8; i++)
        {
            await Task.Delay(180, cancellationToken).ConfigureAwait(false);
            // Steps 1 to 4 report Write and steps 5 to 8 report Verify. Step i reports i/8 done
            // and i × 8 MiB of the 64 MiB total, so step 3 shows 24 MiB at 0.375.
            progress!.Report(new UsbToolProgress(i <= 4 ? UsbToolStage.Write : UsbToolStage.Verify, i / 8.0,
                i * 8 * MB, 64 * MB, 90.0 * MB, i <= 4 ? "Writing 64 unique test blocks through a temporary file" : "Reading the test blocks back unbuffered"));
        }

        bool fake = d.WrapAt > 0;
        // A fake drive reports 0 verified bytes. Its message divides WrapAt by 10^6, so F's 64 MiB
        // (67,108,864 bytes) appears as "67 MB".
        return new CapacityProbeResult(fake ? CapacityVerdict.Mismatch : CapacityVerdict.Consistent, d.Drive.TotalBytes,
            fake ? 0 : d.Drive.TotalBytes, 64 * MB, 64,
            fake ? $"Data written at {d.WrapAt / 1e6:0} MB did not read back. The drive's real capacity is below its label; run the thorough test to measure it."
                 : "All 64 test blocks read back correctly.",
            sw.Elapsed);
    }

    public Task<CapacityProbeResult> ProbeCapacityAsync(CapacityProbeRequest request, BlockMap map, IProgress<UsbToolProgress>? progress, CancellationToken cancellationToken = default)
        => Task.Run(() =>
        {
            ArgumentNullException.ThrowIfNull(request);
            // The probe writes its test pattern, so it needs a writable view. Wrapped writes on F
            // are then really lost in the file.
            using var device = Open(request.Root, write: true);
            return CapacityProber.Probe(device, request.Thorough, map, progress, Options, cancellationToken);
        }, cancellationToken);

    public Task<BenchmarkResult> BenchmarkAsync(BenchmarkRequest request, BlockMap map, IProgress<UsbToolProgress>? progress, CancellationToken cancellationToken = default)
        => Task.Run(() =>
        {
            ArgumentNullException.ThrowIfNull(request);
            // Opened for writing only when the request includes write tests. A read-only run
            // cannot change the file.
            using var device = Open(request.Root, write: request.IncludeWrites);
            return DeviceBenchmark.Run(device, request.IncludeWrites, map, progress, Options,
                TimeSpan.FromSeconds(1.5), 64 * MB, cancellationToken);
        }, cancellationToken);

    public Task<DeviceEraseResult> EraseAsync(EraseRequest request, BlockMap map, IProgress<UsbToolProgress>? progress, CancellationToken cancellationToken = default)
        => Task.Run(() =>
        {
            ArgumentNullException.ThrowIfNull(request);
            // A writable view is opened for each call. G's bad ranges are applied again even after
            // a format or an earlier erase.
            using var device = Open(request.Root, write: true);
            return DeviceEraser.Erase(device, request.Passes, request.Verify, request.TrimFirst, map, progress, Options, cancellationToken);
        }, cancellationToken);

    public async Task<FormatResult> FormatAsync(FormatRequest request, BlockMap map, IProgress<UsbToolProgress>? progress, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        var sw = System.Diagnostics.Stopwatch.StartNew();
        var d = Find(request.Root);

        // Custom takes the file system and scheme from the request. Every other preset resolves
        // both from its fixed table.
        var (fs, scheme) = request.Preset == UsbPreset.Custom
            ? (request.FileSystem, request.Scheme)
            : UsbPresets.Resolve(request.Preset);

        // Validated before anything is written, so a bad label fails the format without altering
        // the backing file.
        string? bad = UsbPresets.ValidateLabel(fs, request.Label);
        if (bad is not null) throw new ArgumentException(bad);

        // The volume is sized as the drive minus the 1 MiB that precedes the partition. For G,
        // that is 159 MiB when no cluster size is given.
        int clusterBytes = request.ClusterBytes > 0 ? request.ClusterBytes : UsbPresets.DefaultClusterBytes(fs, d.Bytes - MB);

        if (request.Full)
        {
            using var device = Open(request.Root, write: true);
            // A full format is one zero pass with TRIM first and no verify. Its result is
            // discarded, and failures surface as exceptions.
            DeviceEraser.Erase(device, [ErasePattern.Zeros], false, true, map, progress, Options, cancellationToken);
        }

        progress!.Report(new UsbToolProgress(UsbToolStage.Partition, 0.3, 0, 0, 0, $"Creating a {scheme.ToString().ToUpperInvariant()} partition table"));
        // Partitioning is only shown: the map flashes Writing for 600 ms and then resets to
        // Untested before the file-system stage.
        map.Fill(CellState.Writing);
        await Task.Delay(600, cancellationToken).ConfigureAwait(false);
        map.Fill(CellState.Untested);

        // FAT32 formats are real, but they run against the drive's backing file.
        bool own = fs == UsbFileSystem.Fat32;
        if (own)
        {
            using var device = Open(request.Root, write: true);
            // Formats the region from 1 MiB to the end of the file. Clusters are never smaller
            // than 512 bytes. Formatter progress f from 0 to 1 is mapped onto 0.4 to 0.9.
            var layout = Fat32Formatter.Format(device, MB, d.Bytes - MB,
                Math.Max(clusterBytes, 512), request.Label, 0xDE3003E5u,
                (f, s) => progress.Report(new UsbToolProgress(UsbToolStage.QuickFormat, 0.4 + 0.5 * f, 0, 0, 0, s)), cancellationToken);

            // Reads the written structures back. A mismatch aborts with an IOException before the
            // drive record is updated.
            var (ok, detail) = Fat32Formatter.Verify(device, MB, layout);
            if (!ok) throw new IOException(detail);
        }
        else
        {
            // Other file systems only report four steps, at 0.52, 0.64, 0.76 and 0.88, and leave
            // the backing file unchanged.
            for (int i = 1; i <= 4; i++)
            {
                await Task.Delay(300, cancellationToken).ConfigureAwait(false);
                progress.Report(new UsbToolProgress(UsbToolStage.QuickFormat, 0.4 + 0.12 * i, 0, 0, 0, $"Formatting as {UsbPresets.Name(fs)} (Windows Storage API)"));
            }
        }

        map.Fill(CellState.Finished);
        lock (_gate)
        {
            int i = _drives.IndexOf(d);
            // Records are immutable, so the entry is replaced with a copy. Free space is set to
            // the drive size minus 2 MiB.
            _drives[i] = d with { Drive = d.Drive with { FileSystem = UsbPresets.Name(fs), Label = request.Label, FreeBytes = d.Bytes - 2 * MB } };
        }
        progress.Report(new UsbToolProgress(UsbToolStage.Complete, 1, 0, 0, 0,
            $"{request.Root} is ready: {UsbPresets.Name(fs)}, {scheme.ToString().ToUpperInvariant()}, {Math.Max(clusterBytes, 512) / 1024.0:0.#} KiB clusters"));

        // The own flag is true only when this class formatted the file itself, which happens for
        // FAT32 alone.
        return new FormatResult(request.Root, fs, scheme, Math.Max(clusterBytes, 512), d.Bytes - MB,
            request.Label, null, own, sw.Elapsed);
    }

    /// <summary>Not truly detachable in demo mode, but the dialog's close behaves as it would on hardware.</summary>
    public (bool Ejected, string Detail) Eject(string root) => (true, $"{root.TrimEnd('\\')} was ejected. It is safe to remove.");

    /// <summary>
    /// Deleting the folder removes every backing file. The IO and access errors caught here are
    /// ignored, so disposal does not throw for them.
    /// </summary>
    public void Dispose()
    {
        try { Directory.Delete(_folder, recursive: true); }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
    }

    /// <summary>
    /// Matches the drive root case-insensitively, so "e:\" finds E. An unknown root throws instead
    /// of returning null.
    /// </summary>
    private DemoDrive Find(string root)
    {
        lock (_gate)
            return _drives.FirstOrDefault(d => string.Equals(d.Drive.Root, root, StringComparison.OrdinalIgnoreCase))
                ?? throw new InvalidOperationException($"{root} is not a demo drive.");
    }

    /// <summary>
    /// Opens a fresh view onto the drive's backing file on every call. The bad and slow
    /// regions are applied to each view, so re-running a test after formatting sees the
    /// same faults it did the first time.
    /// </summary>
    private FileBlockDevice Open(string root, bool write)
    {
        // The backing file is named after the drive letter, for example E.bin. Repeated opens
        // therefore share one file and see earlier writes.
        var d = Find(root);
        var device = new FileBlockDevice(Path.Combine(_folder, $"{d.Drive.Root[0]}.bin"), d.Bytes, 512, true)
        {
            WrapAt = d.WrapAt,
            SupportsTrim = IsSsd(d),
        };
        // The ranges are re-registered on each new view, so the device itself never has to keep
        // them.
        foreach (var (off, len) in d.Bad)
            device.WithBadRange(off, len);
        foreach (var (off, len, ms) in d.Slow)
            device.WithSlowRange(off, len, ms);
        return device;
    }

    /// <summary>
    /// Decided by drive letter alone, so only E gets TRIM, SMART-style fields and the SSD media
    /// type.
    /// </summary>
    private static bool IsSsd(DemoDrive d) => d.Drive.Root.StartsWith('E');
}
