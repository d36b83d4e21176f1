namespace Privilix.HyperV.Moving;

using System.IO;
using Privilix.Core.Abstractions;
using Privilix.Core.Jobs;
using Privilix.Core.Models;
using Privilix.Core.Moving;
using Privilix.Core.Renaming;
using Privilix.CopyEngine;

/// <summary>
/// Helpers shared by move planning and the move job: the phase weights, the progress mapping,
/// the drive inventory, and the differencing-chain walk. <see cref="MovePlanner"/> does the
/// merging and the verdicts on top of them.
/// </summary>
internal static class MoveSupport
{
    /// <summary>The phase weights.</summary>
    public const double CopyStart = 0.02;

    /// <summary>
    /// Copy progress is mapped into CopyStart..CopyEnd, and the switch-over phase runs from CopyEnd
    /// to SwitchEnd, so the three weights must stay in ascending order.
    /// </summary>
    public const double CopyEnd = 0.92;

    public const double SwitchEnd = 0.97;

    /// <summary>
    /// Builds the move plan for the requested machine from its attached disks (falling back to the
    /// disks listed on the machine) and the locations used by the other machines on the host.
    /// </summary>
    public static async Task<MovePlan> BuildPlanAsync(IHyperVService hyperV, MoveRequest request, Func<string, DiskFacts> facts, Func<string, (long Bytes, string FileSystem)> probeVolume, Func<string, bool> folderHasFiles, CancellationToken ct)
    {
        var all = await hyperV.GetVirtualMachinesAsync(ct).ConfigureAwait(false);
        // A machine removed since the request was made ends the build with an exception rather
        // than an empty plan.
        var vm = all.FirstOrDefault(v => v.Id == request.VmId) ?? throw new InvalidOperationException("The virtual machine no longer exists.");

        IReadOnlyList<VirtualHardDisk> attached;
        try { attached = await hyperV.GetHardDisksAsync(vm.Id, ct).ConfigureAwait(false); }
        catch (Exception ex) when (ex is not OperationCanceledException) { attached = Array.Empty<VirtualHardDisk>(); }
        if (attached.Count == 0) attached = vm.HardDrives;

        // The machine being moved is left out, so its own folders and disks never count as used by
        // another machine.
        var others = all.Where(v => v.Id != vm.Id).ToList();
        var env = new MoveEnvironment
        {
            OtherVmRoots = [.. others.Select(v => v.ConfigurationLocation)],
            OtherVmDisks = [.. others.SelectMany(v => v.HardDrives).Select(d => d.Path)],
            ProbeVolume = probeVolume,
            FolderHasFiles = folderHasFiles,
        };

        return MovePlanner.Build(vm, Chain(attached, facts), request, env);
    }

    /// <summary>
    /// Walks the differencing chains of the attached disks up to their roots, so a child is
    /// moved with its parent. This is a walk of the attached hierarchy, not a crawl of the
    /// disk directory, and it is capped at a bounded number of disks; ordering is the planner's
    /// business.
    /// </summary>
    public static List<MoveDiskInfo> Chain(IReadOnlyList<VirtualHardDisk> attached, Func<string, DiskFacts> facts)
    {
        var chain = new List<MoveDiskInfo>();
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var work = new Queue<(string Path, bool Shared, VirtualHardDisk? Item)>(attached.Select(d => (d.Path, true, (VirtualHardDisk?)d)));

        // The 256-disk cap and the seen set both stop a chain whose parent links loop back from
        // being walked forever.
        while (work.Count > 0 && chain.Count < 256)
        {
            var (path, shared, item) = work.Dequeue();
            // Paths are compared after RenamePlanner.Clean and without regard to case, so the same
            // file under two spellings is listed once. Blank paths are dropped.
            if (string.IsNullOrWhiteSpace(path) || !seen.Add(RenamePlanner.Clean(path))) continue;

            var f = facts(path);
            // For an attached disk, the parent path it reports wins over the probed facts. Queued
            // parents have no item, so only the facts count for them.
            var parent = NullIfEmpty(item?.ParentPath) ?? NullIfEmpty(f?.ParentPath);
            var format = item is not null && item.Format != VhdFormat.Unknown ? item.Format : f?.Format ?? VirtualHardDisk.FormatFromPath(path);
            var type = item is not null && item.Type != VhdType.Unknown ? item.Type : f?.Type ?? VhdType.Unknown;
            // A disk with a parent but no known type is taken to be a differencing child.
            if (parent is not null && type == VhdType.Unknown) type = VhdType.Child;

            chain.Add(new MoveDiskInfo(path, f?.Bytes, parent, shared, format, type));
            // A parent is flagged like the attached disks only when it is itself one of them.
            if (parent is not null) work.Enqueue((parent, attached.Any(a => string.Equals(RenamePlanner.Clean(a.Path), RenamePlanner.Clean(parent), StringComparison.OrdinalIgnoreCase)), null));
        }

        return chain;
    }

    /// <summary>
    /// The real inventory of local fixed drives, run off the caller's thread (a <see cref="DriveInfo"/>
    /// read can block on a drive that is spinning up).
    /// </summary>
    public static Task<IReadOnlyList<MoveTarget>> RealTargetsAsync(CancellationToken ct) => Task.Run<IReadOnlyList<MoveTarget>>(() =>
    {
        // Falls back to "C:\" if the system directory yields no root.
        var systemRoot = Path.GetPathRoot(Environment.SystemDirectory) ?? "C:\\";
        var targets = new List<MoveTarget>();
        foreach (var drive in DriveInfo.GetDrives())
        {
            ct.ThrowIfCancellationRequested();
            try
            {
                // A drive can pass IsReady and still throw on the reads below. Such a drive is
                // skipped by the catch.
                if (drive.DriveType != DriveType.Fixed || !drive.IsReady) continue;
                targets.Add(new MoveTarget
                {
                    Root = drive.RootDirectory.FullName.ToUpperInvariant(),
                    Label = drive.VolumeLabel,
                    FileSystem = drive.DriveFormat,
                    FreeBytes = drive.AvailableFreeSpace,
                    TotalBytes = drive.TotalSize,
                    IsSystem = string.Equals(drive.RootDirectory.FullName, systemRoot, StringComparison.OrdinalIgnoreCase),
                });
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { /* not ready / denied */ }
        }

        return targets;
    }, ct);

    /// <summary>Whether the real folder already holds anything; a folder that cannot be read counts as holding something.</summary>
    public static bool RealFolderHasFiles(string folder)
    {
        // A missing folder counts as empty. An unreadable one counts as holding files.
        try { return Directory.Exists(folder) && Directory.EnumerateFileSystemEntries(folder).Any(); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { return true; }
    }

    /// <summary>A step at a fixed fraction, for the synthetic phases of a live move.</summary>
    public static JobProgress Step(Guid jobId, JobPhase phase, double overall, string message, long total = 0) => new()
    {
        JobId = jobId,
        State = phase switch { JobPhase.Verify => JobState.Verifying, JobPhase.Done => JobState.Done, JobPhase.Cancelled => JobState.Cancelled, _ => JobState.Running },
        Phase = phase,
        BytesTotal = total,
        BytesDone = phase == JobPhase.Done ? total : 0,
        Message = message,
        OverallFraction = overall,
    };

    /// <summary>
    /// Copy progress, scaled into its band of the whole move (<see cref="CopyStart"/>..<see cref="CopyEnd"/>).
    /// </summary>
    public static JobProgress Map(Guid jobId, CopyProgress p, int fileCount) => new()
    {
        JobId = jobId,
        State = p.Stage == CopyStage.Verifying ? JobState.Verifying : JobState.Running,
        Phase = p.Stage == CopyStage.Verifying ? JobPhase.Verify : JobPhase.Copy,
        BytesDone = p.BytesDone,
        BytesTotal = p.BytesTotal,
        FilesDone = p.FileIndex,
        FilesTotal = fileCount,
        CurrentFile = p.CurrentFile,
        CurrentFileBytesDone = p.CurrentFileDone,
        CurrentFileBytesTotal = p.CurrentFileTotal,
        ThroughputBytesPerSecond = p.BytesPerSecond,
        InstantThroughputBytesPerSecond = p.InstantBytesPerSecond,
        EstimatedRemaining = p.Eta,
        Retries = p.Retries,
        OverallFraction = CopyStart + ((CopyEnd - CopyStart) * p.OverallFraction),
    };

    /// <summary>A copy progress figure, counted from what has arrived so far.</summary>
    public static JobProgress Arrived(Guid jobId, long done, long total, double rate, double instant, string currentFile, int files)
    {
        // A total of zero or below gives 0. Otherwise the fraction is clamped to 0..1. For
        // example, done 50 of 200 gives 0.25, so OverallFraction is 0.02 + 0.90 × 0.25 = 0.245.
        var fraction = total <= 0 ? 0 : Math.Clamp(done / (double)total, 0, 1);
        return new JobProgress
        {
            JobId = jobId,
            State = JobState.Running,
            Phase = JobPhase.Copy,
            BytesDone = Math.Min(done, total),
            BytesTotal = total,
            FilesTotal = files,
            CurrentFile = currentFile,
            ThroughputBytesPerSecond = rate,
            InstantThroughputBytesPerSecond = instant,
            EstimatedRemaining = rate > 0 && total > done ? TimeSpan.FromSeconds((total - done) / rate) : null,
            OverallFraction = CopyStart + ((CopyEnd - CopyStart) * fraction),
        };
    }

    private static string? NullIfEmpty(string? value) => string.IsNullOrWhiteSpace(value) ? null : value;
}
