using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Privilix.Core.Jobs;
using Privilix.Core.Packaging;

namespace Privilix.Core.Abstractions;

/// <summary>
/// Copies a frozen package onto a removable drive, and describes the drives
/// that can take one.
/// </summary>
public interface IUsbService
{
    /// <summary>The drives that can take a package.</summary>
    IReadOnlyList<UsbDrive> ListDrives();

    /// <summary>What a copy would do, without touching the target.</summary>
    Task<UsbCopyPlan> PlanAsync(UsbCopyRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Copies the prepared package onto the drive and reports progress and log lines
    /// as it goes.
    /// </summary>
    Task<UsbCopyResult> CopyAsync(
        Guid jobId,
        UsbCopyPlan plan,
        IProgress<JobProgress>? progress,
        IProgress<string>? log,
        PauseController? pause,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Writes a fresh file system to a whole drive. Destroys everything on it.
    /// </summary>
    Task FormatAsync(
        string driveRoot,
        string fileSystem,
        string label,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Ejects a drive. A bool and a message rather than an exception, because the
    /// common reasons are asked-for outcomes.
    /// </summary>
    (bool Ok, string Message) Eject(string driveRoot);

    /// <summary>
    /// <see cref="ListDrives"/> moved off the calling thread, so a page asking for
    /// drives does not block while the query runs.
    /// </summary>
    Task<UsbDriveScan> ListDrivesAsync(CancellationToken cancellationToken = default) =>
        Task.Run(() => UsbDriveScan.Of(ListDrives()), cancellationToken);

    /// <summary>
    /// <see cref="Eject"/> moved off the calling thread, so a slow eject does not
    /// block the caller.
    /// </summary>
    Task<(bool Ok, string Message)> EjectAsync(string driveRoot, CancellationToken cancellationToken = default) =>
        Task.Run(() => Eject(driveRoot), cancellationToken);
}
