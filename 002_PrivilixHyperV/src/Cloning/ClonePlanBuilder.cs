using Privilix.Core.Abstractions;
using Privilix.Core.Cloning;
using Privilix.Core.Jobs;
using Privilix.Core.Utilities;
using Privilix.CopyEngine;

namespace Privilix.HyperV.Cloning;

/// <summary>
/// Adapts a delegate to IProgress&lt;T&gt; and calls it on the reporting thread, unlike
/// Progress&lt;T&gt;, which posts to a captured synchronization context.
/// </summary>
internal sealed class InlineProgress<T>(Action<T> handler) : IProgress<T>
{
    public void Report(T value) => handler(value);
}

/// <summary>
/// The parts every <see cref="ICloneService"/> shares: building the read-only
/// plan and mapping engine progress onto the user's job. Hyper-V specifics live
/// in the real service; the demo substitutes the port and injects a steady
/// stream so the UI still exercises every code path.
/// </summary>
internal static class ClonePlanBuilder
{
    /// The port supplies the source and its files; the filesystem is injected
    /// too, so the demo plans against the same geometry it writes to.
    public static async Task<ClonePlan> BuildAsync(
        IHyperVService hyperV,
        CloneRequest request,
        Func<string, long?> fileLength,
        Func<string, (long FreeBytes, string FileSystem)> probeVolume,
        Func<string, bool> destinationHasFiles,
        CancellationToken ct)
    {
        // The source is looked up again by ID instead of trusting the request, so a VM deleted
        // since selection fails here with a clear message.
        var vms = await hyperV.GetVirtualMachinesAsync(ct).ConfigureAwait(false);
        var source = vms.FirstOrDefault(v => v.Id == request.SourceVmId)
            ?? throw new InvalidOperationException("The source virtual machine no longer exists.");

        var disks = (await hyperV.GetHardDisksAsync(source.Id, ct).ConfigureAwait(false)).ToList();
        // If the live disk query returns nothing, the disks recorded on the VM itself are used, so
        // a VM with no disk anywhere yields an empty plan instead of an error.
        if (disks.Count == 0) disks = source.HardDrives.ToList();   // catalog fallback

        var missing = new List<string>();
        var sized = new List<(string Path, long Length)>();
        foreach (var disk in disks)
        {
            var length = fileLength(disk.Path);
            // Unreadable or absent disks are kept apart so they become blockers below instead of
            // contributing a zero length to the total.
            if (length is null) missing.Add(disk.Path); else sized.Add((disk.Path, length.Value));
        }

        // Destination paths are only planned for a fully qualified folder; otherwise Files is
        // empty and the missing folder is left for Check to report.
        IReadOnlyList<PlannedFile> sizePlan =
            !string.IsNullOrWhiteSpace(request.DestinationFolder) && Path.IsPathFullyQualified(request.DestinationFolder)
                ? ClonePlanner.PlanDisks(source.Name, request.NewName, request.DestinationFolder, sized)
                : Array.Empty<PlannedFile>();

        var total = sized.Sum(s => s.Length);

        long free;
        string fileSystem;
        // With no destination, free space is -1 and the file system is empty, which Check receives
        // in place of a probe result.
        if (!string.IsNullOrWhiteSpace(request.DestinationFolder))
        {
            (free, fileSystem) = probeVolume(request.DestinationFolder);
        }
        else
        {
            (free, fileSystem) = (-1, string.Empty);
        }

        // An empty or relative folder is never probed for existing files, so it never reports as
        // already used.
        var destinationSaysUsed = !string.IsNullOrWhiteSpace(request.DestinationFolder) &&
            Path.IsPathFullyQualified(request.DestinationFolder) &&
            destinationHasFiles(request.DestinationFolder);

        var (blockers, warnings) = ClonePlanner.Check(
            source, request,
            vms.Select(v => v.Name), total, free, destinationSaysUsed);

        // Missing disks are appended after Check so they block the clone even when every other
        // check passes.
        blockers.AddRange(missing.Select(m => $"Disk file not found or not readable: {m}"));

        return new ClonePlan
        {
            Request = request, SourceName = source.Name, Files = sizePlan, TotalBytes = total,
            DestinationFreeBytes = free, DestinationFileSystem = fileSystem, Blockers = blockers, Warnings = warnings,
        };
    }

    public static long? RealFileLength(string path)
    {
        try
        {
            var inf = new FileInfo(path);
            // A path that does not exist returns null, the same as one that cannot be read; both
            // count as missing.
            return inf.Exists ? inf.Length : null;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or System.Security.SecurityException or ArgumentException)
        {
            return null;
        }
    }

    public static bool RealDestinationHasFiles(string folder)
    {
        try
        {
            // A folder that does not exist counts as unused, so the clone may create it.
            return Directory.Exists(folder) && Directory.EnumerateFileSystemEntries(folder).Any();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Be on the safe side: if we cannot tell, ask. A false "already used"
            // merely asks for one confirmation; a false "free" could write into a
            // folder an administrator believed reserved.
            return true;
        }
    }

    // --- Progress mapping ------------------------------------------------------

    /// Copying and verifying span 3%..97% of the overall fraction.
    public static JobProgress Map(Guid jobId, CopyProgress p, int fileCount)
    {
        // Only the Verifying stage maps to the verifying state; every other stage reports as
        // copying.
        var verifying = p.Stage == CopyStage.Verifying;
        return new JobProgress
        {
            JobId = jobId,
            State = verifying ? JobState.Verifying : JobState.Copying,
            Phase = verifying ? JobPhase.VerifyingDisk : JobPhase.CopyingDisk,
            BytesDone = p.BytesDone,
            BytesTotal = p.BytesTotal,
            FilesDone = p.FileIndex,      //zero based!
            FilesTotal = fileCount,
            CurrentFile = p.CurrentFile,
            CurrentFileBytesDone = p.CurrentFileDone,
            CurrentFileBytesTotal = p.CurrentFileTotal,
            ThroughputBytesPerSecond = p.BytesPerSecond,
            InstantThroughputBytesPerSecond = p.InstantBytesPerSecond,
            EstimatedRemaining = p.Eta,
            Retries = p.Retries,
            OverallFraction = 0.03 + 0.94 * p.OverallFraction,
        };
    }

    /// <summary>
    /// Builds a progress report for the phases outside the copy; only Completed reports BytesDone
    /// equal to total, all others report zero.
    /// </summary>
    public static JobProgress Step(Guid jobId, JobPhase phase, double overall, string message, long total = 0) =>
        new()
        {
            JobId = jobId,
            State = phase switch
            {
                JobPhase.Resolving       => JobState.Queued,
                JobPhase.ExportingConfig => JobState.Exporting,
                JobPhase.ImportingConfig => JobState.Importing,
                JobPhase.Completed       => JobState.Completed,
                _                        => JobState.Preparing,
            },
            Phase = phase,
            BytesTotal = total,
            BytesDone = phase == JobPhase.Completed ? total : 0,
            Message = message,
            OverallFraction = overall,
        };
}
