using System.Diagnostics;
using System.Globalization;
using System.Management;
using System.Security.Cryptography;
using System.Security.Principal;
using System.IO;
using System.Text;
using Privilix.Core.Abstractions;
using Privilix.Core.Deletion;
using Privilix.Core.Packaging;
using Privilix.Core.Usb;
using Privilix.Core.Utilities;
using Privilix.CopyEngine.Transfer;
using Privilix.CopyEngine.Usb;
using Microsoft.Extensions.Logging;

namespace Privilix.HyperV.Packaging;

/// <summary>
/// <see cref="IUsbToolService"/> over the Windows Storage management objects
/// in the <c>root\Microsoft\Windows\Storage</c> WMI namespace (MSFT_Disk,
/// MSFT_Partition, MSFT_Volume, MSFT_PhysicalDisk, MSFT_StorageReliabilityCounter).
///
/// Clearing, initialising, partitioning and formatting go through the storage
/// API. When it will not write the requested partition table, the table is
/// written through the disk driver instead. FAT32 volumes above 32 GB are
/// written by <see cref="Fat32Formatter"/>, because Windows will not format them.
///
/// Device access follows a guard (see <see cref="Guard"/>): refuse the
/// Windows disk, refuse to write disks holding boot or system files, bring the
/// disk online when Windows left it offline, clear the read-only attribute, and
/// turn a still-locked device into a sentence instead of a Windows error number.
/// </summary>
public sealed class WmiUsbToolService : IUsbToolService
{
    private static readonly ManagementScope StorageScope =
        new(@"\\.\root\Microsoft\Windows\Storage");

    /// <summary>
    /// The limit on the blank-disk query in DisksWithoutVolume.
    /// </summary>
    private static readonly TimeSpan DiskQueryTimeout = TimeSpan.FromSeconds(6);

    private const long MiB = 1024 * 1024;
    /// <summary>
    /// 32 GiB: 34,359,738,368 bytes.
    /// </summary>
    private const long Fat32WindowsLimit = 32L * 1024 * 1024 * 1024;

    // The zero pass ends this fraction of the bar; partitioning and formatting
    // take the rest.
    private const double FullShare = 0.85;

    private readonly ILogger<WmiUsbToolService> _logger;

    /// <summary>False when the current user holds no administrator rights.</summary>
    public bool CanAccessDevices { get; } = IsElevated();

    public WmiUsbToolService(ILoggerFactory loggerFactory)
    {
        ArgumentNullException.ThrowIfNull(loggerFactory);
        _logger = loggerFactory.CreateLogger<WmiUsbToolService>();
    }

    /// <summary>Where partition table snapshots are saved, next to the app data.</summary>
    public static string ReportFolder =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Privilix", "Reports");

    /// <summary>
    /// Removable drives, including blank and unreadable disks. Windows shows no
    /// volume for those, so the removable-drive list misses them.
    /// </summary>
    public IReadOnlyList<UsbDrive> ListDrives()
    {
        List<UsbDrive> drives = RemovableDrives.List().Select(ToUsbDrive).ToList();
        // No responsiveness probe runs here, so no lettered disk is held back.
        drives.AddRange(DisksWithoutVolume(drives, []));
        return drives;
    }

    public Task<UsbDriveScan> ListDrivesAsync(CancellationToken cancellationToken = default)
        => Task.Run(() =>
            {
                // Drives that do not answer within the probe timeout are returned separately, and
                // their disks are kept out of the extra list.
                RemovableScan enumerated = RemovableDrives.Scan(RemovableDrives.DefaultProbeTimeout);
                List<UsbDrive> drives = enumerated.Drives.Select(ToUsbDrive).ToList();
                drives.AddRange(DisksWithoutVolume(drives, enumerated.NotResponding));
                return new UsbDriveScan(drives, enumerated.NotResponding);
            },
            cancellationToken);

    public Task<UsbDeviceReport> InspectAsync(string root, CancellationToken cancellationToken = default)
        => Task.Run(() =>
        {
            UsbDrive drive = Find(root);
            int disk = VolumeDisk.NumberOf(root);
            var report = new UsbDeviceReport { Drive = drive, DiskNumber = disk };
            List<string> notes = [];
            // Without a disk number, none of the storage queries below can run, so only the drive
            // entry is returned.
            if (disk < 0)
            {
                notes.Add("Windows did not report which physical disk holds this volume.");
                return report with { Notes = notes };
            }

            try
            {
                using ManagementObjectCollection disks = new ManagementObjectSearcher(
                    StorageScope,
                    new ObjectQuery($"SELECT * FROM MSFT_Disk WHERE Number = {disk}")).Get();
                if (disks.OfType<ManagementObject>().FirstOrDefault() is { } info)
                {
                    report = report with
                    {
                        DiskBytes = Convert.ToInt64(info["Size"] ?? 0L, CultureInfo.InvariantCulture),
                        LogicalSectorBytes = Convert.ToInt32(info["LogicalSectorSize"] ?? 512,
                            CultureInfo.InvariantCulture),
                        PhysicalSectorBytes = Convert.ToInt32(info["PhysicalSectorSize"] ?? 512,
                            CultureInfo.InvariantCulture),
                        Model = info["Model"]?.ToString()?.Trim() ?? string.Empty,
                        Manufacturer = info["Manufacturer"]?.ToString()?.Trim() ?? string.Empty,
                        SerialNumber = info["SerialNumber"]?.ToString()?.Trim() ?? string.Empty,
                        Firmware = info["FirmwareVersion"]?.ToString()?.Trim() ?? string.Empty,
                        Scheme = Convert.ToInt32(info["PartitionStyle"] ?? 0, CultureInfo.InvariantCulture) switch
                        {
                            1 => PartitionScheme.Mbr,
                            2 => PartitionScheme.Gpt,
                            _ => null,
                        },
                        PartitionCount = Convert.ToInt32(info["NumberOfPartitions"] ?? 0,
                            CultureInfo.InvariantCulture),
                    };
                    if (Convert.ToBoolean(info["IsSystem"] ?? false, CultureInfo.InvariantCulture)
                        || Convert.ToBoolean(info["IsBoot"] ?? false, CultureInfo.InvariantCulture))
                    {
                        notes.Add("This is the system or boot disk. XeroGent will not change it.");
                    }

                    if (Convert.ToBoolean(info["IsReadOnly"] ?? false, CultureInfo.InvariantCulture))
                    {
                        notes.Add("Windows reports the drive as write-protected. If it has a lock "
                                  + "switch (SD cards, some sticks), slide it to unlock and plug it "
                                  + "in again.");
                    }
                }

                if (!drive.HasVolume)
                {
                    // No partition style means no table at all. A known style without a volume
                    // means a table whose contents Windows cannot read.
                    notes.Add(report.Scheme is null
                        ? "This disk is blank: it has no partition table, so Windows shows no drive letter. Format it (Format tab) to use it."
                        : "This disk has no volume Windows can read: it was erased, left empty by an interrupted format, or holds a file system Windows does not know. Format it (Format tab) to use it again.");
                }

                using ManagementObjectCollection physicals = new ManagementObjectSearcher(
                    StorageScope,
                    new ObjectQuery($"SELECT * FROM MSFT_PhysicalDisk WHERE DeviceId = '{disk}'")).Get();
                if (physicals.OfType<ManagementObject>().FirstOrDefault() is { } physical)
                {
                    report = report with
                    {
                        MediaType = Convert.ToInt32(physical["MediaType"] ?? 0, CultureInfo.InvariantCulture) switch
                        {
                            3 => "HDD",
                            4 => "SSD",
                            5 => "SCM",
                            _ => drive.Bus == "USB" ? "Flash" : "Unknown",
                        },
                        HealthStatus = Convert.ToInt32(physical["HealthStatus"] ?? -1, CultureInfo.InvariantCulture) switch
                        {
                            0 => "Healthy",
                            1 => "Warning",
                            2 => "Unhealthy",
                            _ => "Not reported",
                        },
                        SupportsTrim = Convert.ToInt32(physical["MediaType"] ?? 0, CultureInfo.InvariantCulture) == 4,
                    };
                    // A failing reliability query leaves the facts already gathered in the report
                    // and adds no note.
                    try
                    {
                        using ManagementObjectCollection counters = new ManagementObjectSearcher(
                            StorageScope,
                            new ObjectQuery($"ASSOCIATORS OF {{MSFT_PhysicalDisk.ObjectId='{physical["ObjectId"]}'}} WHERE ResultClass = MSFT_StorageReliabilityCounter")).Get();
                        if (counters.OfType<ManagementObject>().FirstOrDefault() is { } c)
                        {
                            report = report with
                            {
                                TemperatureC = NonNegativeOrNull("Temperature", ref c) is int temperature and > 0
                                    ? temperature
                                    : null,
                                WearPercent = NonNegativeOrNull("Wear", ref c),
                                PowerOnHours = LongOrNull("PowerOnHours", ref c),
                                ReadErrors = LongOrNull("ReadErrorsTotal", ref c),
                                WriteErrors = LongOrNull("WriteErrorsTotal", ref c),
                            };
                        }
                    }
                    catch (ManagementException) { }
                }
            }
            catch (ManagementException ex)
            {
                _logger.LogWarning(ex, "Storage API query failed for disk {Disk}", disk);
                notes.Add("Some device facts are unavailable: the Windows Storage API did not answer.");
            }

            // Inspecting works without administrator rights; the device operations do not.
            if (!CanAccessDevices)
                notes.Add("Restart XeroGent as administrator for surface scan, capacity test, erase and format.");
            return report with { Notes = notes };
        }, cancellationToken);

    /// <summary>Read-only surface scan of the device, see <see cref="SurfaceScanner"/>.</summary>
    public Task<SurfaceScanResult> ScanAsync(
        string root,
        BlockMap map,
        IProgress<UsbToolProgress> progress,
        CancellationToken cancellationToken = default)
        => Task.Run(() =>
            {
                using KeepAwake awake = new("XeroGent USB Lab: surface scan");
                using PhysicalDiskDevice device = OpenDevice(root, write: false);
                return SurfaceScanner.Scan(device, map, progress, cancellationToken: cancellationToken);
            },
            cancellationToken);

    /// <summary>
    /// Fast presence check through a temporary file on the volume. Needs a
    /// formatted drive; bare disks are reported as unverifiable.
    /// </summary>
    public async Task<CapacityProbeResult> QuickCapacityCheckAsync(
        string root,
        IProgress<UsbToolProgress> progress,
        CancellationToken cancellationToken = default)
    {
        Stopwatch sw = Stopwatch.StartNew();
        UsbDrive drive = Find(root);
        // The temporary-file check cannot run without a volume, so a bare disk gets Unverifiable
        // with nothing written.
        if (!drive.HasVolume)
        {
            progress.Report(new UsbToolProgress(UsbToolStage.Done, 1, 0, 0, 0,
                "The quick check writes a temporary file, so it needs a formatted drive. This disk has no file system: run the Capacity test instead (it works on the bare device), or format the drive first."));
            return new CapacityProbeResult(CapacityVerdict.Unverifiable, drive.TotalBytes, 0, 0, 0,
                "The quick check writes a temporary file, so it needs a formatted drive. This disk has no file system: run the Capacity test instead (it works on the bare device), or format the drive first.", sw.Elapsed);
        }
        progress.Report(new UsbToolProgress(UsbToolStage.Writing, 0.1, 0, 0, 0,
            "Writing 64 test blocks through a temporary file"));
        AuthenticityResult result =
            await RemovableDrives.CheckAuthenticityAsync(root, cancellationToken).ConfigureAwait(false);
        progress.Report(new UsbToolProgress(UsbToolStage.Done, 1, result.TestedBytes,
            result.TestedBytes, 0, result.Message));
        return new CapacityProbeResult(
            result.Verdict switch
            {
                AuthenticityVerdict.Verified => CapacityVerdict.Verified,
                AuthenticityVerdict.Failed => CapacityVerdict.Failed,
                _ => CapacityVerdict.Unverifiable,
            },
            drive.TotalBytes,
            result.Verdict == AuthenticityVerdict.Verified ? 0 : drive.TotalBytes,
            result.TestedBytes, 64, result.Message, sw.Elapsed);
    }

    /// <summary>Real-capacity test, see <see cref="CapacityProber"/>.</summary>
    public Task<CapacityProbeResult> ProbeCapacityAsync(
        CapacityProbeRequest request,
        BlockMap map,
        IProgress<UsbToolProgress> progress,
        CancellationToken cancellationToken = default)
        => Task.Run(() =>
            {
                ArgumentNullException.ThrowIfNull(request);
                using KeepAwake awake = new("XeroGent USB Lab: capacity test");
                using PhysicalDiskDevice device = OpenDevice(request.Root, write: true);
                // The probe always opens for write, so the table is saved first.
                Snapshot(device, request.Root);
                CapacityProbeResult result =
                    CapacityProber.Probe(device, request.Thorough, map, progress,
                        cancellationToken: cancellationToken);
                // Tells Windows to re-read the layout after the probe has written to the disk.
                device.RefreshLayout();
                return result;
            },
            cancellationToken);

    /// <summary>
    /// Read (and, opt-in, write) benchmark of the device. Reading is
    /// non-destructive; writing wipes the device.
    /// </summary>
    public Task<BenchmarkResult> BenchmarkAsync(
        BenchmarkRequest request,
        BlockMap map,
        IProgress<UsbToolProgress> progress,
        CancellationToken cancellationToken = default)
        => Task.Run(() =>
            {
                ArgumentNullException.ThrowIfNull(request);
                using KeepAwake awake = new("XeroGent USB Lab: benchmark");
                using PhysicalDiskDevice device =
                    OpenDevice(request.Root, write: request.IncludeWrites);
                // A read-only benchmark changes nothing, so the snapshot and the layout refresh
                // happen only with writes.
                if (request.IncludeWrites)
                    Snapshot(device, request.Root);
                BenchmarkResult result = DeviceBenchmark.Run(
                    device, request.IncludeWrites, map, progress,
                    cancellationToken: cancellationToken);
                if (request.IncludeWrites)
                    device.RefreshLayout();
                return result;
            },
            cancellationToken);

    /// <summary>Destroys the device contents; nothing on the drive can be restored.</summary>
    public Task<DeviceEraseResult> EraseAsync(
        EraseRequest request,
        BlockMap map,
        IProgress<UsbToolProgress> progress,
        CancellationToken cancellationToken = default)
        => Task.Run(() =>
            {
                ArgumentNullException.ThrowIfNull(request);
                using KeepAwake awake = new("XeroGent USB Lab: secure erase");
                using PhysicalDiskDevice device = OpenDevice(request.Root, write: true);
                // For erase, the snapshot is taken only when requested.
                if (request.Snapshot)
                    Snapshot(device, request.Root);
                DeviceEraseResult result = DeviceEraser.Erase(device,
                    request.Passes, request.Verify, request.TrimFirst, map, progress,
                    cancellationToken: cancellationToken);
                device.RefreshLayout();
                return result;
            },
            cancellationToken);

    public Task<FormatResult> FormatAsync(
        FormatRequest request,
        BlockMap map,
        IProgress<UsbToolProgress> progress,
        CancellationToken cancellationToken = default)
        => Task.Run(() =>
            {
                ArgumentNullException.ThrowIfNull(request);
                Stopwatch sw = Stopwatch.StartNew();
                // Throws when the drive is no longer present, before any checks on the disk.
                Find(request.Root);
                int disk = VolumeDisk.NumberOf(request.Root);
                if (disk < 0)
                    throw new InvalidOperationException(
                        "Windows did not report which physical disk holds this volume. Unplug the drive, plug it back in and click Rescan.");
                (UsbFileSystem fileSystem, PartitionScheme scheme) =
                    UsbPresets.Effective(request);
                // The label, the plan and the FAT32 layout are all checked before the device is
                // opened for write.
                string? labelError = UsbPresets.ValidateLabel(fileSystem, request.Label);
                if (labelError is not null) throw new ArgumentException(labelError);
                DiskInfo info = DiskFacts(disk)
                    ?? throw new InvalidOperationException(
                        $"Windows did not report disk {disk}. Unplug the drive, plug it back in and click Rescan.");
                string? planError = UsbPresets.ValidatePlan(
                    fileSystem, scheme, request.ClusterBytes, info.Size, info.LogicalSector);
                if (planError is not null) throw new ArgumentException(planError);
                // An estimate of the partition size, made before anything on the disk changes, so
                // that a FAT32 plan the custom writer cannot lay out is refused while the drive is
                // still untouched. For example, a 64,000,000,000-byte stick gives 63,997,902,848
                // bytes, above the 34,359,738,368-byte limit, so the cluster size is checked here.
                long estimatedPartitionBytes = info.Size - 2 * MiB;
                if (fileSystem == UsbFileSystem.Fat32 && estimatedPartitionBytes > Fat32WindowsLimit)
                {
                    int candidateCluster = request.ClusterBytes > 0
                        ? request.ClusterBytes
                        : UsbPresets.DefaultClusterBytes(fileSystem, estimatedPartitionBytes);
                    string? capacityError = Fat32Formatter.Validate(
                        estimatedPartitionBytes,
                        candidateCluster,
                        Fat32Formatter.SectorBytesFor(info.LogicalSector));
                    if (capacityError is not null) throw new ArgumentException(capacityError);
                }

                using var awake = new KeepAwake("XeroGent USB Lab: format");
                string? backup = null;
                // The zero pass owns the first part of the bar only for a
                // full format.
                double start = request.Full ? FullShare : 0;

                // The write handle, and the volumes it took, are released when this block ends.
                // That happens before Partition calls the storage API and before
                // WriteTableWithDriver opens the disk again.
                using (PhysicalDiskDevice device = OpenDevice(request.Root, write: true))
                {
                    if (request.Snapshot)
                        backup = Snapshot(device, request.Root);

                    if (request.Full)
                    {
                        progress.Report(new UsbToolProgress(UsbToolStage.Writing, 0, 0,
                            device.Length, 0, "Overwriting the whole device with zeros"));
                        // A single zero pass with no verification, trimmed first. Its progress
                        // fills the bar from 0 to 0.85.
                        DeviceEraser.Erase(device, [ErasePattern.Zeros], verify: false,
                            trimFirst: true, map,
                            new ShareProgress(progress, 0, FullShare), cancellationToken: cancellationToken);
                    }
                }
                // Cell states only mark the stage on the map: Free after clearing, Allocation
                // while partitioning and formatting, Used when done.
                map.Fill(CellState.Free);

                PartitionInfo partition = Partition(disk, scheme, fileSystem, (message, f) =>
                    progress.Report(new UsbToolProgress(UsbToolStage.Partitioning,
                        Share(start, 0.30 * f), 0, 0, 0, message)), cancellationToken);
                map.Fill(CellState.Allocation);

                // Windows will not format FAT32 volumes above 32 GB, so larger
                // volumes go through our own FAT32 writer instead.
                int cluster = request.ClusterBytes > 0
                    ? request.ClusterBytes
                    : UsbPresets.DefaultClusterBytes(fileSystem, partition.Bytes);
                // The choice uses the size of the partition that was actually created, not the
                // estimate, so the message below and the writer used always agree.
                bool ourFormatter = fileSystem == UsbFileSystem.Fat32
                    && partition.Bytes > Fat32WindowsLimit;

                progress.Report(new UsbToolProgress(UsbToolStage.Formatting, Share(start, 0.35), 0, 0, 0,
                    $"Formatting as {UsbPresets.Name(fileSystem)}"
                    + (ourFormatter ? " (XeroGent formatter: Windows stops at 32 GB)" : string.Empty)));
                if (ourFormatter)
                {
                    using PhysicalDiskDevice device = OpenDevice(request.Root, write: true,
                        diskNumber: disk, volumes: [partition.Root]);
                    // Checked again with the real partition size and the device's sector size,
                    // which can differ from the estimate above. At this point the request has
                    // already passed validation, so a failure here is reported as
                    // InvalidOperationException rather than ArgumentException.
                    string? capacityError = Fat32Formatter.Validate(
                        partition.Bytes, cluster, Fat32Formatter.SectorBytesFor(device.SectorSize));
                    if (capacityError is not null) throw new InvalidOperationException(capacityError);
                    Fat32Formatter.Layout laid = Fat32Formatter.Format(device, partition.Offset,
                        partition.Bytes, cluster, request.Label, NewVolumeId(),
                        (f, m) => progress.Report(new UsbToolProgress(UsbToolStage.Formatting,
                            Share(start, 0.35 + 0.6 * f), (long)(f * partition.Bytes),
                            partition.Bytes, 0, m)), cancellationToken);
                    (bool healthy, string detail) = Fat32Formatter.Verify(device, partition.Offset, laid);
                    if (!healthy)
                        throw new IOException(
                            $"The FAT32 structures did not read back correctly ({detail}). The drive may be failing: run a surface scan.");
                    device.RefreshLayout();
                }
                else
                {
                    FormatWithWindows(partition.Root, fileSystem, request.Label, cluster, cancellationToken);
                }
                map.Fill(CellState.Used);
                progress.Report(new UsbToolProgress(UsbToolStage.Done, 1, 0, 0, 0,
                    $"{partition.Root} is ready: {UsbPresets.Name(fileSystem)}, {scheme.ToString().ToUpperInvariant()}, {cluster / 1024.0:0.#} KiB clusters"));
                return new FormatResult(
                    partition.Root, fileSystem, scheme, cluster,
                    partition.Bytes, request.Label, backup, ourFormatter, sw.Elapsed);
            },
            cancellationToken);

    /// <summary>
    /// Writes back a partition table snapshot. The snapshot only makes sense on
    /// the drive it came from: the current device must be the same size.
    /// </summary>
    public Task<string> RestorePartitionTableAsync(string root, string snapshotPath, CancellationToken cancellationToken = default)
        => Task.Run(() =>
        {
            // Read before the device is opened, so an unreadable snapshot fails without touching
            // the disk.
            long snapshotSize = PartitionSnapshot.Describe(snapshotPath).Item1;
            using KeepAwake awake = new("XeroGent USB Lab: restore partition table");
            using (PhysicalDiskDevice device = OpenDevice(root, write: true))
            {
                // The table is written only when the device has exactly the byte length recorded
                // in the snapshot.
                if (snapshotSize != device.Length)
                    throw new InvalidOperationException(
                        $"That backup was taken from a {snapshotSize / 1e9:0.0} GB drive; this one is {device.Length / 1e9:0.0} GB. Choose the backup of this drive.");
                PartitionSnapshot.Restore(device, snapshotPath);
                device.RefreshLayout();
            }
            // Let the storage service re-read the restored table.
            UpdateStorageCache();
            _logger.LogInformation("Partition table of {Root} restored from {Path}", root, snapshotPath);
            return $"The partition table in {Path.GetFileName(snapshotPath)} was written back. "
                 + "Windows now shows the partitions it describes; their files are intact only if nothing was written over them since the backup.";
        }, cancellationToken);

    public Task<DiskImageResult> BackupImageAsync(ImageBackupRequest request, BlockMap map,
        IProgress<UsbToolProgress> progress, CancellationToken cancellationToken = default)
        => Task.Run(() =>
        {
            ArgumentNullException.ThrowIfNull(request);
            int disk = VolumeDisk.NumberOf(request.Root);
            if (disk < 0)
                throw new InvalidOperationException("Windows did not report which physical disk holds this volume. Unplug the drive, plug it back in and click Rescan.");
            Guard(disk, write: false);
            // DiskFacts returns null when Windows does not report the disk. The size then becomes
            // 0 and the destination's space checks are skipped.
            CheckImageDestination(request.DestinationPath, disk, DiskFacts(disk)?.Size ?? 0);
            using var awake = new KeepAwake("XeroGent USB Lab: image backup");
            using PhysicalDiskDevice device = PhysicalDiskDevice.Open(disk, false, VolumesOnDisk(disk));
            DiskImageResult result = DeviceImager.Backup(
                device, request.DestinationPath, request.Verify, map, progress, cancellationToken: cancellationToken);
            _logger.LogInformation("Image of disk {Disk} saved to {Path} ({Sha})", disk, request.DestinationPath, result.Sha256);
            return result;
        }, cancellationToken);

    public Task<DiskImageResult> WriteImageAsync(ImageWriteRequest request, BlockMap map,
        IProgress<UsbToolProgress> progress, CancellationToken cancellationToken = default)
        => Task.Run(() =>
        {
            ArgumentNullException.ThrowIfNull(request);
            DiskImageInfo image = DiskImages.Describe(request.SourcePath);
            if (image.Problem is { } problem)
                throw new InvalidOperationException(problem);
            int disk = VolumeDisk.NumberOf(request.Root);
            // Checked before the device is opened for write, so an image stored on the target disk
            // is never overwritten while it is being read.
            string imageRoot = Path.GetPathRoot(Path.GetFullPath(request.SourcePath)) ?? string.Empty;
            if (imageRoot.Length > 0 && disk >= 0 && VolumeDisk.NumberOf(imageRoot) == disk)
                throw new InvalidOperationException(
                    "The image file is on the drive it would overwrite. Copy it to another drive first.");
            using var awake = new KeepAwake("XeroGent USB Lab: write image");
            DiskImageResult result;
            using (PhysicalDiskDevice device = OpenDevice(request.Root, write: true))
            {
                // The size check comes before the snapshot and the write, so an image too large
                // for the drive leaves the disk unchanged.
                if (image.Bytes > device.Length)
                    throw new InvalidOperationException(
                        $"The image is {ByteFormatter.Format(image.Bytes, 2)} but the drive holds only {ByteFormatter.Format(device.Length, 2)}. Use a larger drive.");
                if (request.Snapshot)
                    Snapshot(device, request.Root);
                result = DeviceImager.Write(
                    device, request.SourcePath, request.Verify, map, progress, cancellationToken: cancellationToken);
                device.RefreshLayout();
            }
            UpdateStorageCache();
            _logger.LogInformation("Image {Path} written to disk {Disk} ({Sha})", request.SourcePath, disk, result.Sha256);
            return result;
        }, cancellationToken);

    /// <summary>
    /// Refuses a destination on the disk being copied, an existing file, too
    /// little free space, or a FAT volume for an image of 4 GB or more. UNC
    /// shares are not size-checked.
    /// </summary>
    private static void CheckImageDestination(string path, int disk, long bytes)
    {
        string full = Path.GetFullPath(path);
        string root = Path.GetPathRoot(full) ?? string.Empty;
        if (root.Length == 0)
            throw new ArgumentException("Choose a folder on a drive for the image.");
        if (VolumeDisk.NumberOf(root) == disk)
            throw new InvalidOperationException(
                "The image cannot be saved on the drive it copies. Choose a folder on another drive.");
        if (File.Exists(full))
            throw new IOException($"{Path.GetFileName(full)} already exists. Choose another folder.");
        // DriveInfo does not accept UNC paths, so shares skip both the free-space check and the
        // FAT check.
        if (root.StartsWith(@"\\", StringComparison.Ordinal))
            return;
        var space = new DriveInfo(root);
        // When the disk size is unknown (0), the free-space check is skipped.
        if (bytes > 0 && space.AvailableFreeSpace < bytes)
            throw new IOException(
                $"The image needs {ByteFormatter.Format(bytes, 1)}, but {root.TrimEnd('\\')} has only {ByteFormatter.Format(space.AvailableFreeSpace, 1)} free. Choose a folder on a larger drive.");
        // 4 GiB is 4,294,967,296 bytes. The "FAT" prefix matches FAT and FAT32 but not exFAT.
        if (bytes >= 4L * 1024 * 1024 * 1024 && space.DriveFormat.StartsWith("FAT", StringComparison.OrdinalIgnoreCase))
            throw new IOException(
                $"{root.TrimEnd('\\')} is FAT32, which cannot hold a file of 4 GB or more. Choose an NTFS or exFAT drive.");
    }

    public (bool Ok, string Message) Eject(string root)
    {
        // Only a bare-disk root takes this branch; drives with a volume are flushed and ejected
        // through RemovableDrives.
        if (!UsbDrive.TryParseDiskRoot(root, out int disk))
            return RemovableDrives.Eject(root);
        // A bare disk has no volume to flush or detach.
        return (true, $"Disk {disk} has no volume, so Windows holds no unsaved data for it. It is safe to unplug while no USB Lab operation is running.");
    }

    private static UsbDrive ToUsbDrive(RemovableDrive d) =>
        new(d.Root, d.Label, d.FileSystem, d.TotalBytes, d.FreeBytes, d.DeviceName, d.Bus, d.SerialNumber, d.DiskNumber);

    /// <summary>
    /// A bare-disk root is looked up by its disk number; any other root in the
    /// removable-drive list, ignoring case.
    /// </summary>
    private static UsbDrive Find(string root)
    {
        if (UsbDrive.TryParseDiskRoot(root, out int number))
            return DiskDrive(DiskFacts(number) ?? throw new InvalidOperationException($"Disk {number} was unplugged."),
                LettersOn(number));
        return RemovableDrives.List().Select(ToUsbDrive)
            .FirstOrDefault(d => string.Equals(d.Root, root, StringComparison.OrdinalIgnoreCase))
            ?? throw new InvalidOperationException(root + " is not a removable drive, or it was unplugged.");
    }

    /// <summary>
    /// USB, SD and MMC disks the removable-drive list did not include: blank,
    /// unreadable or without a letter. The system and boot disks are never
    /// listed.
    /// </summary>
    private List<UsbDrive> DisksWithoutVolume(List<UsbDrive> listed, IReadOnlyList<string> notResponding)
    {
        // A hanging drive can block the Storage API; give up after the
        // timeout rather than block the caller.
        Task<List<UsbDrive>> work = Task.Run(() => QueryDisksWithoutVolume(listed, notResponding));
        try
        {
            // If the query outlives the timeout, the list comes back without these disks. The
            // background task keeps running and its result is dropped.
            return work.Wait(DiskQueryTimeout)
                ? work.Result
                : [];
        }
        catch (AggregateException ex)
        {
            // Task.Wait wraps the query's exception; the inner one is logged when there is one.
            _logger.LogWarning(ex.InnerException ?? ex, "USB Lab: the Storage API could not list disks without a volume");
            return [];
        }
    }

    private static List<UsbDrive> QueryDisksWithoutVolume(
        List<UsbDrive> listed,
        IReadOnlyList<string> notResponding)
    {
        // Drives whose disk number is unknown (negative) never hide a disk from this list.
        HashSet<int> listedDisks = listed.Select(d => d.DiskNumber).Where(n => n >= 0).ToHashSet();
        int systemDisk = SystemDiskNumber();
        List<UsbDrive> extra = [];
        using ManagementObjectCollection disks = new ManagementObjectSearcher(
            StorageScope, new ObjectQuery("SELECT * FROM MSFT_Disk")).Get();
        foreach (ManagementObject d in disks.OfType<ManagementObject>())
        {
            using (d)
            {
                var info = DiskInfo.From(d);
                // Only USB, SD and MMC disks with a positive size are kept. The system disk is
                // excluded both by the Windows folder and by the IsSystem/IsBoot flags.
                if (info.Bus is null || info.Size <= 0 || info.Number < 0
                    || info.Number == systemDisk || info.IsSystem || info.IsBoot
                    || listedDisks.Contains(info.Number))
                    continue;
                List<char> letters = LettersOn(info.Number);
                // A disk with a letter that did not respond is left out until
                // the drive answers.
                if (letters.Any(l => notResponding.Any(r => r.StartsWith($"{l}:", StringComparison.OrdinalIgnoreCase))))
                    continue;
                extra.Add(DiskDrive(info, letters));
            }
        }
        return extra;
    }

    /// <summary>The disk that holds the Windows folder.</summary>
    private static int SystemDiskNumber() =>
        VolumeDisk.NumberOf(Path.GetPathRoot(
            Environment.GetFolderPath(Environment.SpecialFolder.Windows)) ?? "C:\\");

    /// <summary>One disk by number; disks change with plugging, so never cached.</summary>
    private static ManagementObject? GetDisk(int number)
    {
        using ManagementObjectCollection d = new ManagementObjectSearcher(
            StorageScope,
            new ObjectQuery($"SELECT * FROM MSFT_Disk WHERE Number = {number}")).Get();
        return d.OfType<ManagementObject>().FirstOrDefault();
    }

    /// <summary>Disk facts by number, or null when Windows does not report the disk.</summary>
    private static DiskInfo? DiskFacts(int number)
    {
        try
        {
            using ManagementObject? disk = GetDisk(number);
            return disk is null ? null : DiskInfo.From(disk);
        }
        catch (ManagementException) { return null; }
    }

    /// <summary>Keeps only a present, non-negative storage counter.</summary>
    private static int? NonNegativeOrNull(string name, ref ManagementObject c)
    {
        object? v = c[name];
        long value = v is null ? -1 : Convert.ToInt64(v, CultureInfo.InvariantCulture);
        // Missing and negative values both become null. Values above int.MaxValue are clamped
        // rather than wrapped.
        return value >= 0 ? (int)Math.Min(value, int.MaxValue) : null;
    }

    private static long? LongOrNull(string name, ref ManagementObject c)
    {
        object? v = c[name];
        return v is null ? null : Convert.ToInt64(v, CultureInfo.InvariantCulture);
    }

    /// <summary>Drive letters of every partition on a disk that has one.</summary>
    private static List<char> LettersOn(int number)
    {
        var letters = new List<char>();
        try
        {
            using ManagementObjectCollection parts = new ManagementObjectSearcher(
                StorageScope,
                new ObjectQuery($"SELECT DriveLetter FROM MSFT_Partition WHERE DiskNumber = {number}")).Get();
            foreach (ManagementObject p in parts.OfType<ManagementObject>())
            {
                using (p)
                {
                    if (LetterOf(p["DriveLetter"]) is { } letter)
                        letters.Add(letter);
                }
            }
        }
        catch (ManagementException) { }
        return letters;
    }

    /// <summary>The letter of a DriveLetter value, or null when there is none.</summary>
    private static char? LetterOf(object? value)
    {
        string? text = value?.ToString();
        // Any value whose first character is not an ASCII letter counts as having no letter. A
        // lowercase letter is returned uppercase.
        if (text is null || text.Length <= 0 || !char.IsAsciiLetter(text[0]))
            return null;
        return char.ToUpperInvariant(text[0]);
    }

    /// <summary>
    /// Opens the physical disk behind a root after <see cref="Guard"/>. Write
    /// access also takes the disk's volumes, by default every one on it.
    /// </summary>
    private static PhysicalDiskDevice OpenDevice(string root, bool write, int? diskNumber = null, IEnumerable<string>? volumes = null)
    {
        int number = diskNumber ?? VolumeDisk.NumberOf(root);
        if (number < 0)
            throw new InvalidOperationException(
                "Windows did not report which physical disk holds this volume. Unplug the drive, plug it back in and click Rescan.");
        Guard(number, write);
        // Read access takes no volumes. Write access takes every volume on the disk unless the
        // caller names them.
        return PhysicalDiskDevice.Open(number, write, write ? (volumes ?? VolumesOnDisk(number)) : null);
    }

    /// <summary>
    /// Refuses the Windows disk. Before writing, refuses disks with boot or
    /// system files, brings an offline disk online and clears the read-only
    /// attribute.
    /// </summary>
    private static void Guard(int number, bool write)
    {
        // Applies to reads as well, so surface scans and image backups never open the Windows
        // disk.
        if (SystemDiskNumber() == number)
            throw new InvalidOperationException("That is the Windows disk. XeroGent never touches it.");
        if (!write)
            return;
        using ManagementObject? disk = TryGetDisk(number);
        if (disk is null)
            return;
        DiskInfo info = DiskInfo.From(disk);
        if (info.IsSystem || info.IsBoot)
            throw new InvalidOperationException(
                $"Disk {number} holds Windows boot or system files (Windows To Go or a boot manager). XeroGent will not change it.");
        if (!info.IsOffline && !info.IsReadOnly)
            return;
        if (info.IsOffline)
            TryInvoke(disk, "Online");
        if (info.IsReadOnly)
            TryInvoke(disk, "SetAttributes", p => p["IsReadOnly"] = false);
        // Re-reads the disk after the calls. TryInvoke hides their failures, so these properties
        // are the only test of whether Windows complied.
        disk.Get();
        DiskInfo after = DiskInfo.From(disk);
        if (after.IsOffline)
            throw new InvalidOperationException(
                $"Disk {number} is offline and Windows would not bring it online. Unplug it and plug it back in.");
        if (after.IsReadOnly)
            throw new InvalidOperationException(
                "The drive is write-protected. If it has a lock switch (SD cards, some sticks), slide it to unlock, then unplug it and plug it back in. A stick that locks itself has worn out its flash: copy your files off it and replace it.");
    }

    private static ManagementObject? TryGetDisk(int number)
    {
        try
        {
            return GetDisk(number);
        }
        catch (ManagementException) { return null; }
    }

    /// <summary>Invokes a storage method and ignores its failure.</summary>
    private static void TryInvoke(ManagementObject target, string method, Action<ManagementBaseObject>? set = null)
    {
        try
        {
            // The returned object is disposed straight away because no output parameter is read.
            Invoke(target, method, set ?? (_ => { }), method)?.Dispose();
        }
        catch (Exception ex) when (ex is StorageApiException or ManagementException) { }
    }

    /// <summary>Removable and fixed volumes that live on the disk.</summary>
    private static List<string> VolumesOnDisk(int number)
    {
        List<string> roots = [];
        foreach (DriveInfo drive in DriveInfo.GetDrives())
        {
            try
            {
                // A drive that throws while being checked is skipped, and the loop goes on with
                // the rest.
                if (drive.DriveType is DriveType.Removable or DriveType.Fixed
                    && VolumeDisk.NumberOf(drive.RootDirectory.FullName) == number)
                    roots.Add(drive.RootDirectory.FullName);
            }
            catch (IOException) { }
        }
        return roots;
    }

    /// <summary>Saves the disk's partition table to <see cref="ReportFolder"/>.</summary>
    private string Snapshot(PhysicalDiskDevice device, string root)
    {
        // The file name carries the disk number, the serial in eight hex digits, and the local
        // time as yyyyMMdd-HHmmss, for example "usb-disk3-0000ABCD-" followed by the time.
        uint serial = RemovableDrives.SerialOf(root);
        string path = PartitionSnapshot.Save(device, ReportFolder,
            $"usb-disk{device.DiskNumber}-{serial:X8}-{DateTime.Now:yyyyMMdd-HHmmss}");
        _logger.LogInformation("Partition table of {Root} saved to {Path}", root, path);
        return path;
    }

    /// <summary>Asks the storage service to re-read the disks.</summary>
    private static void UpdateStorageCache()
    {
        try
        {
            using var settings = new ManagementClass(
                StorageScope, new ManagementPath("MSFT_StorageSetting"), (ObjectGetOptions?)null);
            settings.InvokeMethod("UpdateHostStorageCache", null, null)?.Dispose();
        }
        catch (ManagementException) { }
    }

    /// <summary>
    /// Clears the disk, makes sure it holds an empty table of the requested
    /// scheme (through the disk driver when the storage API will not write it)
    /// and creates one partition over the disk with a drive letter.
    /// </summary>
    private PartitionInfo Partition(int number, PartitionScheme scheme, UsbFileSystem fs,
        Action<string, double> report, CancellationToken ct)
    {
        string name = scheme.ToString().ToUpperInvariant();
        using (ManagementObject disk = GetDisk(number)
            ?? throw new InvalidOperationException($"Disk {number} was unplugged."))
        {
            // Clear runs only on a disk that already has a table; a blank disk goes straight to
            // Initialize. One return code is passed as tolerated, so it does not raise.
            if (UsbPartitioning.StyleOf(Style(disk)).HasValue)
            {
                report("Removing the old partitions", 0.1);
                try
                {
                    Invoke(disk, "Clear", p =>
                    {
                        p["RemoveData"] = true;
                        p["RemoveOEM"] = true;
                        p["ZeroOutEntireDisk"] = false;
                    }, "Clear the disk", StorageErrors.NotInitialized)?.Dispose();
                }
                catch (StorageApiException ex)
                {
                    _logger.LogWarning(ex, "Clear refused on disk {Disk}; writing the table through the disk driver", number);
                    report($"Windows would not clear the disk; writing a new {name} table through the disk driver", 0.2);
                    try
                    {
                        WriteTableWithDriver(number, scheme);
                    }
                    catch (IOException driverEx)
                    {
                        throw new InvalidOperationException(
                            $"{ex.Message} The disk driver refused too ({driverEx.Message.TrimEnd('.')}). Unplug the drive, plug it back in and format again. If it keeps failing, the drive is locked or its flash has worn out.",
                            driverEx);
                    }
                }
                disk.Get();
            }
            ct.ThrowIfCancellationRequested();

            TableAction action = UsbPartitioning.Decide(UsbPartitioning.StyleOf(Style(disk)), scheme);
            report(action switch
            {
                TableAction.Keep => $"Using the drive's empty {name} partition table",
                TableAction.Initialize => $"Creating a {name} partition table",
                _ => $"Converting the partition table to {name}",
            }, 0.3);
            try
            {
                if (action == TableAction.Initialize)
                {
                    Invoke(disk, "Initialize", p => p["PartitionStyle"] = MsftStyle(scheme),
                        $"Write the {name} partition table", StorageErrors.AlreadyInitialized)?.Dispose();
                }
                else if (action == TableAction.Convert)
                {
                    Invoke(disk, "ConvertStyle", p => p["PartitionStyle"] = MsftStyle(scheme),
                        $"Convert the partition table to {name}")?.Dispose();
                }
            }
            catch (StorageApiException ex)
            {
                _logger.LogWarning(ex, "{Action} refused on disk {Disk}", action, number);
            }
            disk.Get();

            // Reached when the storage API refused the table or left the old one in place. After
            // the driver writes the table, the disk is polled up to 12 times every 250 ms (3 s)
            // until the storage service shows the new style. There is no polling when the driver
            // threw.
            if (UsbPartitioning.StyleOf(Style(disk)) != scheme)
            {
                report($"Writing the {name} partition table through the disk driver", 0.4);
                string? driverError = null;
                try
                {
                    WriteTableWithDriver(number, scheme);
                }
                catch (IOException ex)
                {
                    _logger.LogWarning(ex, "The disk driver refused a {Scheme} table on disk {Disk}", name, number);
                    driverError = ex.Message;
                }
                for (int tries = 0;
                     driverError is null && tries < 12 && UsbPartitioning.StyleOf(Style(disk)) != scheme;
                     tries++)
                {
                    Thread.Sleep(250);
                    disk.Get();
                }
                disk.Get();
                PartitionScheme? found = UsbPartitioning.StyleOf(Style(disk));
                if (found != scheme)
                {
                    string other = scheme == PartitionScheme.Gpt ? "MBR" : "GPT";
                    throw new InvalidOperationException(
                        $"Windows keeps this drive's partition table as {found?.ToString().ToUpperInvariant() ?? "blank"} and does not allow {name} on it"
                        + (driverError is null ? string.Empty : $" ({driverError.TrimEnd('.')})")
                        + $". Choose Custom › Partition table › {other} and format again; the drive is empty and safe to retry.");
                }
            }
        }

        ct.ThrowIfCancellationRequested();
        report("Creating the partition", 0.6);
        using ManagementObject target = GetDisk(number)
            ?? throw new InvalidOperationException($"Disk {number} was unplugged.");
        using ManagementBaseObject? result = Invoke(target, "CreatePartition", p =>
        {
            p["UseMaximumSize"] = true;
            // 1 MiB alignment: 1,048,576 bytes.
            p["Alignment"] = (uint)MiB;
            p["AssignDriveLetter"] = true;
            if (scheme == PartitionScheme.Gpt)
            {
                p["GptType"] = "{ebd0a0a2-b9e5-4433-87c0-68b6b72699c7}";
                return;
            }
            // The MBR type and the active flag depend only on whether the file system is FAT32.
            // IsActive is set only for FAT32.
            p["MbrType"] = (ushort)(fs == UsbFileSystem.Fat32 ? 12 : 7);
            p["IsActive"] = fs == UsbFileSystem.Fat32;
        }, "Create the partition");
        if (result?["CreatedPartition"] is not ManagementBaseObject partition)
            throw new InvalidOperationException(
                "Windows created no partition. Unplug the drive, plug it back in and format again.");
        long offset = Convert.ToInt64(partition["Offset"], CultureInfo.InvariantCulture);
        long size = Convert.ToInt64(partition["Size"], CultureInfo.InvariantCulture);
        // Fallback order: the letter Windows assigned during creation, then an explicit
        // AddAccessPath, then failure.
        char letter = LetterOf(partition["DriveLetter"])
            ?? AssignLetter(number, Convert.ToUInt32(partition["PartitionNumber"] ?? 0u, CultureInfo.InvariantCulture))
            ?? throw new InvalidOperationException(
                "Windows did not give the new partition a drive letter (all letters may be taken). Free a drive letter and format again.");
        string root = $"{letter}:\\";
        // Waits up to 40 × 125 ms (5 s) for the new letter to resolve to this disk. If it never
        // does, the method goes on without an error.
        for (int tries = 0; tries < 40 && VolumeDisk.NumberOf(root) != number; tries++)
        {
            ct.ThrowIfCancellationRequested();
            Thread.Sleep(125);
        }
        report($"Partition {root.TrimEnd('\\')} created", 1);
        return new PartitionInfo(root, offset, size);
    }

    private static int Style(ManagementBaseObject disk) =>
        Convert.ToInt32(disk["PartitionStyle"] ?? 0, CultureInfo.InvariantCulture);

    /// <summary>Maps a step's fraction onto the part of the bar after <paramref name="start"/>.</summary>
    private static double Share(double start, double fraction) => start + (1 - start) * fraction;

    /// <summary>The MSFT_Disk properties this service uses.</summary>
    private sealed record DiskInfo(
        int Number,
        long Size,
        int LogicalSector,
        PartitionScheme? Style,
        int PartitionCount,
        bool IsSystem,
        bool IsBoot,
        bool IsReadOnly,
        bool IsOffline,
        string? Bus,
        string Name)
    {
        public static DiskInfo From(ManagementBaseObject d) => new(
            Number: Convert.ToInt32(d["Number"] ?? -1, CultureInfo.InvariantCulture),
            Size: Convert.ToInt64(d["Size"] ?? 0L, CultureInfo.InvariantCulture),
            LogicalSector: Convert.ToInt32(d["LogicalSectorSize"] ?? 512, CultureInfo.InvariantCulture),
            Style: UsbPartitioning.StyleOf(Convert.ToInt32(d["PartitionStyle"] ?? 0, CultureInfo.InvariantCulture)),
            PartitionCount: Convert.ToInt32(d["NumberOfPartitions"] ?? 0, CultureInfo.InvariantCulture),
            IsSystem: Flag(d["IsSystem"]),
            IsBoot: Flag(d["IsBoot"]),
            IsReadOnly: Flag(d["IsReadOnly"]),
            IsOffline: Flag(d["IsOffline"]),
            Bus: Convert.ToInt32(d["BusType"] ?? 0, CultureInfo.InvariantCulture) switch
            {
                7 => "USB",
                12 => "SD",
                13 => "MMC",
                _ => null,
            },
            Name: (d["FriendlyName"] ?? d["Model"])?.ToString()?.Trim() ?? string.Empty);

        private static bool Flag(object? value) =>
            value is not null && Convert.ToBoolean(value, CultureInfo.InvariantCulture);
    }

    /// <summary>The partition created for formatting.</summary>
    private sealed record PartitionInfo(string Root, long Offset, long Bytes);

    /// <summary>A bare disk as a list entry, its state shown as the file system.</summary>
    private static UsbDrive DiskDrive(DiskInfo info, List<char> letters)
    {
        // Drives with a readable volume are already listed, so letters here mean a volume Windows
        // cannot read. The order: no table is Blank; a letter is Unreadable; partitions without a
        // letter are No letter; an empty table is No volume.
        string health = !info.Style.HasValue
            ? "Blank"
            : letters.Count > 0
                ? "Unreadable"
                : info.PartitionCount > 0 ? "No letter" : "No volume";
        return new UsbDrive(
            Root: UsbDrive.DiskRoot(info.Number),
            Label: string.Empty,
            FileSystem: health,
            TotalBytes: info.Size,
            FreeBytes: 0,
            DeviceName: info.Name,
            Bus: info.Bus ?? "USB",
            SerialNumber: 0,
            DiskNumber: info.Number);
    }

    /// <summary>A storage API method returned an error code.</summary>
    private sealed class StorageApiException : InvalidOperationException
    {
        public StorageApiException(uint code, string message) : base(message) => Code = code;

        /// <summary>The method's return value.</summary>
        public uint Code { get; }
    }

    /// <summary>Maps the zero pass onto the front of the overall bar.</summary>
    private sealed class ShareProgress(IProgress<UsbToolProgress> inner, double from, double to)
        : IProgress<UsbToolProgress>
    {
        /// <summary>
        /// The eraser's Done is reported as Writing, so the caller never sees the job end after the
        /// zero pass. Fractions are squeezed into the front of the bar: with from 0 and to 0.85, a
        /// fraction of 0.5 becomes 0.425.
        /// </summary>
        public void Report(UsbToolProgress value) => inner.Report(value with
        {
            Stage = value.Stage == UsbToolStage.Done ? UsbToolStage.Writing : value.Stage,
            Fraction = from + (to - from) * Math.Clamp(value.Fraction, 0, 1),
            Message = value.Stage == UsbToolStage.Done
                ? "Zero-fill complete; partitioning next"
                : value.Message,
        });
    }

    private static ushort MsftStyle(PartitionScheme scheme) =>
        scheme == PartitionScheme.Gpt ? (ushort)2 : (ushort)1;

    /// <summary>
    /// Writes an empty partition table through the disk driver, then lets the
    /// storage service re-read the disk.
    /// </summary>
    private static void WriteTableWithDriver(int number, PartitionScheme scheme)
    {
        // The disk number is passed explicitly, and Guard still runs before the driver writes.
        using (PhysicalDiskDevice device = OpenDevice(UsbDrive.DiskRoot(number), write: true, number))
            device.CreateDisk(scheme == PartitionScheme.Gpt);
        UpdateStorageCache();
    }

    /// <summary>
    /// Asks Windows to give the partition a drive letter and returns it, or
    /// null when the partition is gone or got none.
    /// </summary>
    private static char? AssignLetter(int disk, uint partitionNumber)
    {
        using ManagementObjectCollection s = new ManagementObjectSearcher(
            StorageScope,
            new ObjectQuery($"SELECT * FROM MSFT_Partition WHERE DiskNumber = {disk} AND PartitionNumber = {partitionNumber}")).Get();
        using ManagementObject? p = s.OfType<ManagementObject>().FirstOrDefault();
        if (p is null) return null;
        // A failure to add the path is ignored; the re-read letter decides.
        TryInvoke(p, "AddAccessPath", q => q["AssignDriveLetter"] = true);
        p.Get();
        return LetterOf(p["DriveLetter"]);
    }

    /// <summary>
    /// Formats the new partition through its MSFT_Volume, waiting up to four
    /// seconds for the volume to appear.
    /// </summary>
    private static void FormatWithWindows(string root, UsbFileSystem fs, string label, int clusterBytes, CancellationToken ct)
    {
        char letter = char.ToUpperInvariant(root[0]);
        ManagementObject? volume = null;
        // Up to 16 tries 250 ms apart, about four seconds, for MSFT_Volume to show the new letter.
        for (int tries = 0; tries < 16 && volume is null; tries++)
        {
            ct.ThrowIfCancellationRequested();
            using ManagementObjectCollection s = new ManagementObjectSearcher(
                StorageScope,
                new ObjectQuery($"SELECT * FROM MSFT_Volume WHERE DriveLetter = '{letter}'")).Get();
            volume = s.OfType<ManagementObject>().FirstOrDefault();
            if (volume is null)
                Thread.Sleep(250);
        }
        using ManagementObject v = volume ?? throw new InvalidOperationException(
            $"Volume {letter}: did not appear after partitioning. Click Rescan and format the drive again.");
        using ManagementBaseObject? result = Invoke(v, "Format", p =>
        {
            p["FileSystem"] = UsbPresets.Name(fs);
            p["FileSystemLabel"] = label;
            p["AllocationUnitSize"] = (uint)clusterBytes;
            // Quick format only; when a full format is requested, the zero pass has already
            // covered the whole device.
            p["Full"] = false;
            p["Force"] = true;
        }, $"Format as {UsbPresets.Name(fs)}");
    }

    private static ManagementBaseObject? Invoke(
        ManagementObject target,
        string method,
        Action<ManagementBaseObject> set,
        string what,
        params uint[] tolerated)
    {
        using ManagementBaseObject? parameters = target.GetMethodParameters(method);
        if (parameters is not null) set(parameters);
        ManagementBaseObject? result = target.InvokeMethod(method, parameters, null);
        // A missing result or ReturnValue counts as code 1, so it is treated as a failure unless 1
        // is tolerated.
        uint code = Convert.ToUInt32(result?["ReturnValue"] ?? 1u, CultureInfo.InvariantCulture);
        if (code != 0 && !tolerated.Contains(code))
        {
            string? detail = (result?["ExtendedStatus"] as ManagementBaseObject)
                ?["ErrorDescription"]?.ToString()?.Trim().TrimEnd('.');
            // On failure the result is disposed here. On success the caller owns it and must
            // dispose it.
            result?.Dispose();
            throw new StorageApiException(
                code,
                $"{what} failed: {StorageErrors.Describe(code)}"
                + (string.IsNullOrWhiteSpace(detail) ? string.Empty : $" ({detail})")
                + $". Windows code {code}.");
        }
        return result;
    }

    /// <summary>
    /// Four random bytes, so each new FAT32 volume gets a fresh serial.
    /// </summary>
    private static uint NewVolumeId() => BitConverter.ToUInt32(RandomNumberGenerator.GetBytes(4));

    private static bool IsElevated()
    {
        using WindowsIdentity id = WindowsIdentity.GetCurrent();
        return new WindowsPrincipal(id).IsInRole(WindowsBuiltInRole.Administrator);
    }
}
