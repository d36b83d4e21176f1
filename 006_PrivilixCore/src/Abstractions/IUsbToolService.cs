/*
 * Declares the USB disk operations that an implementation must provide: listing, inspecting,
 * surface scanning, capacity probing, benchmarking, erasing, formatting, imaging, partition-table
 * restore and ejecting. Drives are named by a root string or inside a request object. The long
 * operations take an IProgress<UsbToolProgress> and a CancellationToken, and all of them except
 * the quick capacity check also take a caller-supplied BlockMap. ListDrivesAsync and EjectAsync
 * have default bodies that run the synchronous ListDrives and Eject through Task.Run, so an
 * implementer only has to write the synchronous versions.
 */
using Privilix.Core.Packaging;
using Privilix.Core.Usb;

namespace Privilix.Core.Abstractions;

/// <summary>The USB disk toolbox seam.</summary>
public interface IUsbToolService
{
    bool CanAccessDevices { get; }

    /// <summary>
    /// ListDrivesAsync wraps this call in Task.Run and packs its result with UsbDriveScan.Of.
    /// </summary>
    IReadOnlyList<UsbDrive> ListDrives();

    Task<UsbDeviceReport> InspectAsync(string root, CancellationToken cancellationToken = default);

    /// <summary>
    /// The caller creates the BlockMap and passes it in, as it does for the probe, benchmark,
    /// erase, format and image calls.
    /// </summary>
    Task<SurfaceScanResult> ScanAsync(string root, BlockMap map,
        IProgress<UsbToolProgress> progress, CancellationToken cancellationToken = default);

    /// <summary>
    /// Unlike ProbeCapacityAsync, this takes only a root, with no request or BlockMap.
    /// </summary>
    Task<CapacityProbeResult> QuickCapacityCheckAsync(string root,
        IProgress<UsbToolProgress> progress, CancellationToken cancellationToken = default);

    Task<CapacityProbeResult> ProbeCapacityAsync(CapacityProbeRequest request, BlockMap map,
        IProgress<UsbToolProgress> progress, CancellationToken cancellationToken = default);

    Task<BenchmarkResult> BenchmarkAsync(BenchmarkRequest request, BlockMap map,
        IProgress<UsbToolProgress> progress, CancellationToken cancellationToken = default);

    Task<DeviceEraseResult> EraseAsync(EraseRequest request, BlockMap map,
        IProgress<UsbToolProgress> progress, CancellationToken cancellationToken = default);

    Task<FormatResult> FormatAsync(FormatRequest request, BlockMap map,
        IProgress<UsbToolProgress> progress, CancellationToken cancellationToken = default);

    /// <summary>Reads the whole device into an image file.</summary>
    Task<DiskImageResult> BackupImageAsync(ImageBackupRequest request, BlockMap map,
        IProgress<UsbToolProgress> progress, CancellationToken cancellationToken = default);

    /// <summary>Writes an image file over the whole device.</summary>
    Task<DiskImageResult> WriteImageAsync(ImageWriteRequest request, BlockMap map,
        IProgress<UsbToolProgress> progress, CancellationToken cancellationToken = default);

    /// <summary>Writes a saved partition table back; returns what was done, in words.</summary>
    Task<string> RestorePartitionTableAsync(string root, string snapshotPath, CancellationToken cancellationToken = default);

    (bool Ok, string Message) Eject(string root);

    /// <summary><see cref="ListDrives"/> off the calling thread.</summary>
    Task<UsbDriveScan> ListDrivesAsync(CancellationToken cancellationToken = default) =>
        Task.Run(() => UsbDriveScan.Of(ListDrives()), cancellationToken);

    /// <summary><see cref="Eject"/> off the calling thread.</summary>
    Task<(bool Ok, string Message)> EjectAsync(string root, CancellationToken cancellationToken = default) =>
        Task.Run(() => Eject(root), cancellationToken);
}
