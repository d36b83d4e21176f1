using Privilix.Core.Jobs;
using Privilix.Core.Packaging;

namespace Privilix.Core.Abstractions;

/// <summary>Detecting removable drives, planning copies onto them, and copying.</summary>
public interface IUsbService
{
    /// <summary>Lists the drives offered as copy targets.</summary>
    IReadOnlyList<UsbDrive> ListDrives();

    /// <summary>Builds a copy plan for the request.</summary>
    Task<UsbCopyPlan> PlanAsync(UsbCopyRequest request, CancellationToken cancellationToken = default);

    /// <summary>Copies the planned files, reporting progress and log lines; honours pause and cancellation.</summary>
    Task<UsbCopyResult> CopyAsync(
        Guid jobId,
        UsbCopyPlan plan,
        IProgress<JobProgress> progress,
        IProgress<string> log,
        PauseController pause,
        CancellationToken cancellationToken = default);

    /// <summary>Formats the drive at <paramref name="driveRoot"/> with the given file system and label.</summary>
    Task FormatAsync(string driveRoot, string fileSystem, string label, CancellationToken cancellationToken = default);

    /// <summary>Ejects the drive at <paramref name="driveRoot"/>, returning whether it worked and a message.</summary>
    (bool Success, string Message) Eject(string driveRoot);
}
