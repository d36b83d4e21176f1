using Privilix.Core.Packaging;
using Privilix.Core.Usb;

namespace Privilix.Core.Abstractions;

/// <summary>The USB disk toolbox seam.</summary>
public interface IUsbToolService
{
    /// <summary>
    /// Callers check this before any device operation; when false, the methods that touch raw
    /// devices cannot be used.
    /// </summary>
    bool CanAccessDevices { get; }

    IReadOnlyList<UsbDrive> ListDrives();

    Task<UsbDeviceReport> InspectAsync(string root, CancellationToken cancellationToken = default);

    /// <summary>
    /// The block map passed in is shared with the caller, which reads cell states from it to draw
    /// progress while the scan runs.
    /// </summary>
    Task<SurfaceScanResult> ScanAsync(string root, BlockMap map,
        IProgress<UsbToolProgress> progress, CancellationToken cancellationToken = default);

    Task<CapacityProbeResult> QuickCapacityCheckAsync(string root,
        IProgress<UsbToolProgress> progress, CancellationToken cancellationToken = default);

    /// <summary>
    /// Unlike the quick check, this takes a request and a block map, so it reports per-block
    /// results.
    /// </summary>
    Task<CapacityProbeResult> ProbeCapacityAsync(CapacityProbeRequest request, BlockMap map,
        IProgress<UsbToolProgress> progress, CancellationToken cancellationToken = default);

    Task<BenchmarkResult> BenchmarkAsync(BenchmarkRequest request, BlockMap map,
        IProgress<UsbToolProgress> progress, CancellationToken cancellationToken = default);

    Task<DeviceEraseResult> EraseAsync(EraseRequest request, BlockMap map,
        IProgress<UsbToolProgress> progress, CancellationToken cancellationToken = default);

    Task<FormatResult> FormatAsync(FormatRequest request, BlockMap map,
        IProgress<UsbToolProgress> progress, CancellationToken cancellationToken = default);

    (bool Ok, string Message) Eject(string root);
}
