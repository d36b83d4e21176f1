/*
 * Implements archive, restore and USB copy against the in-memory demo model. Each job rebuilds its
 * plan through PackagePlanner and refuses to run if blockers appear. The bytes of compaction,
 * writing, verifying, extracting and copying are simulated by SimulateAsync, which reports
 * progress between the fractions each caller chooses. Only two things leave the model:
 * WritePackageAsync writes a real ZIP of manifest, README and import script, and RestoreAsync adds
 * a new machine to the demo. The removable drive list is the only mutable state. It is guarded by
 * _gate and changed by copying and formatting.
 */
using System.Diagnostics;
using Privilix.Core.Abstractions;
using Privilix.Core.Jobs;
using Privilix.Core.Models;
using Privilix.Core.Packaging;
using Privilix.Core.Utilities;
using Privilix.CopyEngine.Zip;
using Privilix.HyperV.Cloning;
using Privilix.HyperV.Demo;
using Privilix.HyperV.Moving;

namespace Privilix.HyperV.Packaging;

/// <summary>
/// Archiving, restoring and copying to USB against the <see cref="DemoHyperVService"/>, through the same
/// plans and phases as <see cref="WmiPackageService"/>. The demo's disks exist only in the model, so
/// their bytes are simulated; an archive is a real ZIP, written and read by the project's own
/// <see cref="ParallelZipWriter"/> and <see cref="ParallelZipReader"/>, holding the package's manifest, README and import
/// script, so it can be inspected and restored, and a restore registers the machine in the model.
/// </summary>
public sealed class DemoPackageService(DemoHyperVService demo) : IArchiveService, IUsbService
{
    /// <summary>
    /// Whole gibibytes are used for drive sizes, the simulated memory and disk sizes of a restored
    /// machine, and nothing else.
    /// </summary>
    private const long GB = 1024L * 1024 * 1024;
    /// <summary>
    /// Guards _drives. Every read and every replacement of an entry takes this lock.
    /// </summary>
    private readonly object _gate = new();

    /// <summary>
    /// The removable drives the demo offers as copy targets, large enough for a machine; their letters
    /// differ from the USB lab's small file-backed devices. A format changes the listed file system.
    /// </summary>
    private readonly List<UsbDrive> _drives =
    [
        new(@"T:\", "T7 SHIELD", "exFAT", 1863 * GB, 1490 * GB, "Samsung PSSD T7 Shield (demo)", "USB", 0x5A7E_0001, 1),
        new(@"U:\", "KINGSTON", "FAT32", 58 * GB, 57 * GB, "Kingston DataTraveler (demo)", "USB", 0x4B1A_0002, 2),
        new(@"V:\", "BACKUP", "NTFS", 931 * GB, 212 * GB, "WD Elements (demo)", "USB", 0x3D0C_0003, 3),
    ];

    // --- archive ---------------------------------------------------------------

    public async Task<ArchivePlan> PlanArchiveAsync(ArchiveRequest request, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        var (vm, files) = await SourceAsync(request.VmId, cancellationToken).ConfigureAwait(false);
        // A null destination becomes empty, so the planner sees the same input as a blank field.
        var destination = request.DestinationPath?.Trim() ?? string.Empty;
        // Only a fully qualified path is probed. Otherwise, free space −1 and an empty file system
        // are passed to the planner as unknown.
        var (free, fileSystem) = Path.IsPathFullyQualified(destination) ? Probe(destination) : (-1L, string.Empty);
        var exists = Path.IsPathFullyQualified(destination) && File.Exists(destination);
        return PackagePlanner.PlanArchive(vm, request, files, free, fileSystem, exists);
    }

    public async Task<ArchiveResult> ArchiveAsync(Guid jobId, ArchivePlan plan, IProgress<JobProgress> progress, IProgress<string> log,
        PauseController pause, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(plan);
        ArgumentNullException.ThrowIfNull(progress);
        ArgumentNullException.ThrowIfNull(log);
        var watch = Stopwatch.StartNew();

        progress.Report(PackageSteps.Step(jobId, JobPhase.Validating, 0.005, "Checking the virtual machine"));
        // The plan is rebuilt so that a destination changed since planning, such as a file now
        // existing there, blocks the job.
        var fresh = await PlanArchiveAsync(plan.Request, cancellationToken).ConfigureAwait(false);
        if (!fresh.CanRun)
        {
            throw new InvalidOperationException(string.Join(" ", fresh.Blockers));
        }

        var (vm, _) = await SourceAsync(plan.Request.VmId, cancellationToken).ConfigureAwait(false);
        log.Report($"Archiving {vm.Name}: {fresh.Files.Count} disk(s), {ByteFormatter.Format(fresh.TotalBytes)} · {PackagePlanner.LevelText(plan.Request.Level)} compression. (Demo: the disks are simulated; the archive holds the manifest.)");

        long saved = 0;
        // Compaction is simulated with a 200 ms pause per compactable file.
        if (fresh.WillCompact)
        {
            foreach (var file in fresh.Files.Where(f => f.Compactable))
            {
                progress.Report(PackageSteps.Step(jobId, JobPhase.Compacting, 0.05, $"Compacting {file.Name}") with { CurrentFile = file.Source });
                await Task.Delay(200, cancellationToken).ConfigureAwait(false);
                // Each compactable file saves one twentieth of its size. A 40 GiB file reports a 2
                // GiB saving and a 38 GiB result.
                var gain = file.Bytes / 20;
                saved += gain;
                log.Report($"{file.Name}: {ByteFormatter.Format(file.Bytes)} → {ByteFormatter.Format(file.Bytes - gain)} (saved {ByteFormatter.Format(gain)}).");
            }
        }

        log.Report("Exporting configuration only (no disks) with Hyper-V…");
        // Writing starts at 0.12 when compaction ran, leaving room for that phase. It ends at 0.85
        // when verification follows, or at 0.98 when it does not.
        var from = fresh.WillCompact ? 0.12 : 0.02;
        var verifyStart = plan.Request.Verify ? 0.85 : 0.98;
        await SimulateAsync(jobId, fresh.Files, JobPhase.Writing, from, verifyStart, progress, pause, cancellationToken).ConfigureAwait(false);

        // The estimate is based on the bytes left after the simulated compaction savings.
        var compressed = PackagePlanner.EstimateArchiveBytes(fresh.TotalBytes - saved, plan.Request.Level);
        // The only real write in archiving. The ZIP holds no disk data.
        await WritePackageAsync(plan.Request.DestinationPath.Trim(), vm, "archive", fresh.Files, plan.Request.Level, cancellationToken).ConfigureAwait(false);
        log.Report($"Archive written ✓ {ByteFormatter.Format(fresh.TotalBytes)} → {ByteFormatter.Format(compressed)}.");

        if (plan.Request.Verify)
        {
            log.Report("Verifying: reading the archive back and checking every chunk's CRC and every file's hash…");
            // Verification is simulated over the same files, from where writing stopped to 0.99.
            await SimulateAsync(jobId, fresh.Files, JobPhase.Verifying, verifyStart, 0.99, progress, pause, cancellationToken).ConfigureAwait(false);
            log.Report("Verification passed ✓ every chunk and file matches.");
        }

        progress.Report(PackageSteps.Step(jobId, JobPhase.Completed, 1, "Completed", fresh.TotalBytes));
        return new ArchiveResult(plan.Request.DestinationPath.Trim(), vm.Name, fresh.TotalBytes, compressed, saved, plan.Request.Verify, watch.Elapsed, 0, fresh.Warnings);
    }

    // --- inspect and restore -------------------------------------------------------

    public Task<VmPackageManifest> InspectAsync(string sourcePath, CancellationToken cancellationToken = default) =>
        WmiPackageService.InspectPackageAsync(sourcePath, null, cancellationToken);

    public async Task<RestorePlan> PlanRestoreAsync(RestoreRequest request, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        // An existing directory is restored as a folder. Any other path is treated as an archive.
        var kind = Directory.Exists(request.SourcePath) ? RestoreSourceKind.Folder : RestoreSourceKind.Archive;
        VmPackageManifest? manifest = null;
        string? problem = null;
        IReadOnlyList<PackageFile> files = [];
        // An unreadable or malformed package is not thrown. Its message is passed to the planner
        // as a problem, so it shows up in the plan.
        try
        {
            manifest = await InspectAsync(request.SourcePath, cancellationToken).ConfigureAwait(false);
            // Manifest paths serve as both source and relative path, since the package's own
            // layout is kept on restore.
            files = manifest.Files.Select(f => new PackageFile(f.Path, f.Path, f.Length, f.Kind)).ToList();
        }
        catch (Exception ex) when (ex is IOException or InvalidDataException or System.Text.Json.JsonException or UnauthorizedAccessException)
        {
            problem = ex.Message;
        }

        // Existing machine names are passed so the planner can reject a name that is already
        // taken.
        var names = (await demo.GetVirtualMachinesAsync(cancellationToken).ConfigureAwait(false)).Select(v => v.Name).ToList();
        var destination = request.DestinationFolder?.Trim() ?? string.Empty;
        var qualified = Path.IsPathFullyQualified(destination);
        var free = qualified ? Probe(destination).FreeBytes : -1;
        // A destination counts as used when the model already places a machine there or when the
        // real folder already has files.
        var used = qualified && (demo.IsVmFolder(destination) || ClonePlanBuilder.RealDestinationHasFiles(destination));
        return PackagePlanner.PlanRestore(request, kind, manifest, files, names, free, used, problem);
    }

    public async Task<RestoreResult> RestoreAsync(Guid jobId, RestorePlan plan, IProgress<JobProgress> progress, IProgress<string> log,
        PauseController pause, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(plan);
        ArgumentNullException.ThrowIfNull(progress);
        ArgumentNullException.ThrowIfNull(log);
        var watch = Stopwatch.StartNew();

        progress.Report(PackageSteps.Step(jobId, JobPhase.Validating, 0.005, "Checking the package"));
        var fresh = await PlanRestoreAsync(plan.Request, cancellationToken).ConfigureAwait(false);
        if (!fresh.CanRun)
        {
            throw new InvalidOperationException(string.Join(" ", fresh.Blockers));
        }

        var manifest = fresh.Manifest!;
        var request = fresh.Request;
        var dest = request.DestinationFolder.Trim();
        log.Report($"Restoring {manifest.VmName} (made {manifest.Created:yyyy-MM-dd} on {manifest.Host}) as {request.NewName} into {dest}. (Demo: nothing is written.)");
        // An archive source reports Extracting and a folder reports Copying. Either way, the bar
        // runs from 0.02 to 0.94.
        await SimulateAsync(jobId, fresh.Files, fresh.SourceKind == RestoreSourceKind.Archive ? JobPhase.Extracting : JobPhase.Copying,
            0.02, 0.94, progress, pause, cancellationToken).ConfigureAwait(false);
        log.Report(fresh.SourceKind == RestoreSourceKind.Archive ? "Extracted and verified ✓" : "Copied ✓");

        // This is the last cancellation point before the model is changed.
        cancellationToken.ThrowIfCancellationRequested();
        progress.Report(PackageSteps.Step(jobId, JobPhase.Configuring, 0.96, "Registering with Hyper-V"));
        log.Report("Importing the configuration as a new virtual machine (new ID)…");
        await Task.Delay(300, cancellationToken).ConfigureAwait(false);

        // The model's own factory shapes the machine; the package supplies its size and disks.
        var disks = manifest.Files.Where(f => f.Kind == PackageFileKind.Disk).ToList();
        // Memory is rounded down to whole GiB with a minimum of 1, so 4 GiB gives 4 and 512 MiB
        // gives 1. Disks are sized the same way. Backslashes are turned into slashes so the file
        // name is found whatever separator the manifest used.
        var template = DemoHyperVService.CreateVirtualMachine(request.NewName, VmState.Off, 0, Math.Max(1, manifest.MemoryStartupBytes / GB), false,
            Math.Max(1, manifest.MemoryStartupBytes / GB), Math.Max(1, manifest.MemoryStartupBytes / GB), vcpu: Math.Max(1, manifest.ProcessorCount),
            checkpoints: 0, uptime: TimeSpan.Zero, root: dest, cpuPct: 0, rep: ReplicationState.NotApplicable,
            gen2: manifest.Generation != (int)VmGeneration.Generation1,
            disks: disks.Select(d => (Path.GetFileName(d.Path.Replace('\\', '/')), Math.Max(1, d.Length / GB), Math.Max(1, d.Length / GB), VhdType.Dynamic)).ToArray());
        var id = Guid.NewGuid();
        // Each template drive is matched by position to the manifest disk that produced it, then
        // given the disk's full path under the destination and its exact length.
        var vm = template with
        {
            Id = id,
            ConfigurationLocation = dest,
            SnapshotFileLocation = Path.Combine(dest, "Snapshots"),
            SmartPagingFilePath = dest,
            HardDrives = template.HardDrives.Select((h, i) => h with
            {
                Path = Path.Combine(dest, disks[i].Path),
                SizeBytes = disks[i].Length,
                FileSizeBytes = disks[i].Length,
            }).ToList(),
            NetworkAdapters = request.RegenerateMacAddresses
                ? template.NetworkAdapters.Select(a => a with { MacAddress = "00155D" + Convert.ToHexString(id.ToByteArray().AsSpan(0, 3)) }).ToList()
                : template.NetworkAdapters,
        };
        // After this call the restored machine appears in later demo queries.
        demo.AddVirtualMachine(vm);
        log.Report($"Registered {request.NewName} ({id}).");

        progress.Report(PackageSteps.Step(jobId, JobPhase.Completed, 1, "Completed", fresh.TotalBytes));
        return new RestoreResult(id, request.NewName, dest, fresh.TotalBytes, request.Verify, watch.Elapsed, fresh.Warnings);
    }

    // --- removable drives ------------------------------------------------------

    public IReadOnlyList<UsbDrive> ListDrives()
    {
        // A copy is returned under the lock, so callers never see an entry replaced while they
        // read it.
        lock (_gate) return _drives.ToList();
    }

    public async Task<UsbCopyPlan> PlanAsync(UsbCopyRequest request, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        var (vm, files) = await SourceAsync(request.VmId, cancellationToken).ConfigureAwait(false);
        // The drive is matched case-insensitively. When no drive matches, null goes to the
        // planner.
        var drive = ListDrives().FirstOrDefault(d => string.Equals(d.Root, request.DriveRoot, StringComparison.OrdinalIgnoreCase));
        return PackagePlanner.PlanUsb(vm, request, files, drive, 0, false);
    }

    public async Task<UsbCopyResult> CopyAsync(Guid jobId, UsbCopyPlan plan, IProgress<JobProgress> progress, IProgress<string> log,
        PauseController pause, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(plan);
        ArgumentNullException.ThrowIfNull(progress);
        ArgumentNullException.ThrowIfNull(log);
        var watch = Stopwatch.StartNew();

        progress.Report(PackageSteps.Step(jobId, JobPhase.Validating, 0.005, "Checking the drive"));
        var fresh = await PlanAsync(plan.Request, cancellationToken).ConfigureAwait(false);
        if (!fresh.CanRun)
        {
            throw new InvalidOperationException(string.Join(" ", fresh.Blockers));
        }

        var drive = fresh.Drive!;
        var archive = plan.Request.Mode == UsbCopyMode.Archive;
        log.Report($"Copying {fresh.VmName} to {drive.DisplayName} · {drive.DeviceName} · {drive.FileSystem} · {(archive ? "compressed archive" : "ready-to-use VM folder")}. (Demo: nothing is written.)");
        string? authenticity = null;
        // The capacity check is simulated and always reports a pass.
        if (plan.Request.CheckAuthenticity)
        {
            progress.Report(PackageSteps.Step(jobId, JobPhase.Validating, 0.01, "Checking the drive's real capacity"));
            await Task.Delay(300, cancellationToken).ConfigureAwait(false);
            authenticity = "All 64 test blocks read back correctly.";
            log.Report("Capacity check passed ✓ " + authenticity);
        }

        await SimulateAsync(jobId, fresh.Files, archive ? JobPhase.Writing : JobPhase.Copying, 0.02, 0.95, progress, pause, cancellationToken).ConfigureAwait(false);
        // Archive mode charges the drive the plan's required bytes. Folder mode charges the full
        // total.
        var written = archive ? fresh.RequiredBytes : fresh.TotalBytes;
        progress.Report(PackageSteps.Step(jobId, JobPhase.Finalizing, 0.96, "Writing configuration and manifest"));
        log.Report("Wrote privilix-vm.json, README.txt and Import-VM.ps1 next to the VM.");
        lock (_gate)
        {
            var i = _drives.FindIndex(d => string.Equals(d.Root, drive.Root, StringComparison.OrdinalIgnoreCase));
            // Free space is reduced but never below zero. A drive with 57 GiB free, charged 60
            // GiB, shows 0.
            if (i >= 0) _drives[i] = _drives[i] with { FreeBytes = Math.Max(0, _drives[i].FreeBytes - written) };
        }

        // Ejecting always succeeds in the demo. Otherwise, the returned note tells the user to
        // remove the drive safely, and it is not logged.
        var (ejected, note) = plan.Request.EjectWhenDone ? Eject(drive.Root) : (false, $"Use 'Safely remove' before unplugging {drive.Letter}.");
        if (plan.Request.EjectWhenDone) log.Report(note + " ✓");
        progress.Report(PackageSteps.Step(jobId, JobPhase.Completed, 1, "Completed", fresh.TotalBytes));
        return new UsbCopyResult(fresh.Destination, fresh.VmName, plan.Request.Mode, fresh.TotalBytes, written, plan.Request.Verify,
            watch.Elapsed, 0, 0, 0, ejected, note, authenticity, fresh.Warnings);
    }

    public async Task FormatAsync(string driveRoot, string fileSystem, string label, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(driveRoot);
        await Task.Delay(800, cancellationToken).ConfigureAwait(false);
        lock (_gate)
        {
            var i = _drives.FindIndex(d => string.Equals(d.Root, driveRoot, StringComparison.OrdinalIgnoreCase));
            if (i < 0) throw new InvalidOperationException($"Volume {driveRoot} was not found.");
            // A quick format leaves the file system's own few megabytes in use.
            _drives[i] = _drives[i] with { FileSystem = fileSystem, Label = label, FreeBytes = _drives[i].TotalBytes - 32 * 1024 * 1024 };
        }
    }

    /// <summary>
    /// The trailing backslash is trimmed for display, so "T:\" is reported as "T:".
    /// </summary>
    public (bool Ok, string Message) Eject(string driveRoot) => (true, $"{driveRoot.TrimEnd('\\')} was ejected. It is safe to remove.");

    // --- shared ----------------------------------------------------------------

    private async Task<(VirtualMachine Vm, List<PackageFile> Files)> SourceAsync(Guid vmId, CancellationToken ct)
    {
        var vm = await demo.GetVirtualMachineAsync(vmId, ct).ConfigureAwait(false) ?? throw new InvalidOperationException("The virtual machine no longer exists.");
        var disks = await demo.GetHardDisksAsync(vmId, ct).ConfigureAwait(false);
        var used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var files = disks.Select(d =>
        {
            var name = d.FileName;
            var stem = Path.GetFileNameWithoutExtension(name);
            var ext = Path.GetExtension(name);
            // Repeated disk names get a counter from 2 upward. A second disk.vhdx becomes
            // disk-2.vhdx and a third becomes disk-3.vhdx, so entries under Virtual Hard Disks
            // never clash.
            for (var n = 2; !used.Add(name); n++) name = $"{stem}-{n}{ext}";
            // Dynamic and differencing disks are flagged as compactable. Fixed disks are not.
            return new PackageFile(d.Path, Path.Combine("Virtual Hard Disks", name), d.FileSizeBytes, PackageFileKind.Disk, d.Type is VhdType.Dynamic or VhdType.Differencing);
        }).ToList();
        return (vm, files);
    }

    /// <summary>The demo volumes answer for their letters; any other path is probed on this machine.</summary>
    private static (long FreeBytes, string FileSystem) Probe(string path)
    {
        // The demo move targets are matched by path prefix before the real host is asked.
        var target = DemoMoveService.Targets.FirstOrDefault(t => path.StartsWith(t.Root, StringComparison.OrdinalIgnoreCase));
        if (target is not null) return (target.FreeBytes, target.FileSystem);
        try
        {
            var drive = new DriveInfo(Path.GetPathRoot(path)!);
            return (drive.AvailableFreeSpace, drive.DriveFormat);
        }
        catch (Exception ex) when (ex is IOException or ArgumentException or UnauthorizedAccessException)
        {
            // A root that cannot be read yields −1 and an empty file system, the same "unknown"
            // that PlanArchiveAsync uses for unqualified paths.
            return (-1, string.Empty);
        }
    }

    /// <summary>Writes the package's manifest, README and import script as a standard ZIP, rooted in a folder named after the machine.</summary>
    private static async Task WritePackageAsync(string destination, VirtualMachine vm, string kind, IReadOnlyList<PackageFile> disks, ArchiveLevel level, CancellationToken ct)
    {
        var vmcx = Path.Combine("Virtual Machines", vm.Id.ToString().ToUpperInvariant() + ".vmcx");
        // The manifest lists a configuration entry with a fixed 94 KiB length, followed by every
        // disk with its relative path, size and source path.
        var manifest = PackageSteps.Manifest(vm, kind, vmcx,
            new[] { new ManifestFile(vmcx, PackageFileKind.Configuration, 94 * 1024, string.Empty) }
                .Concat(disks.Select(d => new ManifestFile(d.RelativePath, PackageFileKind.Disk, d.Bytes, string.Empty, d.Source))));
        var root = PackagePlanner.SafeName(vm.Name) + "/";
        // The destination's folder is created first so a new path can be written to.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(destination))!);
        // All three entries sit under one folder named after the machine, built from in-memory
        // content with no file on disk.
        var sources = new[] { (PackageSteps.ManifestName, PackageSteps.Serialize(manifest)), (PackageSteps.ReadmeName, PackageSteps.Readme(manifest)), (PackageSteps.ImportScriptName, PackageSteps.ImportScript()) }
            .Select(e => new ZipSource(root + e.Item1, null, e.Item2)).ToList();
        await new ParallelZipWriter(new ZipWriterOptions { Level = PackageSteps.ToZip(level) }).WriteAsync(destination, sources, cancellationToken: ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Moves the bar from <paramref name="from"/> to <paramref name="to"/> over the files in 100 ms ticks, about 2 GB/s with jitter,
    /// within 1.5 to 8 seconds, honouring pause and cancellation.
    /// </summary>
    private static async Task SimulateAsync(Guid jobId, IReadOnlyList<PackageFile> files, JobPhase phase, double from, double to,
        IProgress<JobProgress> progress, PauseController pause, CancellationToken ct)
    {
        // The total is at least 1, so an empty file list still finishes after one tick instead of
        // dividing by zero.
        var total = Math.Max(1, files.Sum(f => f.Bytes));
        // Duration is total bytes over 8e9, clamped to 1.5–8 s. 40e9 bytes take 5 s, 4e9 bytes
        // take 1.5 s, and 100e9 bytes take 8 s.
        var wall = TimeSpan.FromSeconds(Math.Clamp(total / 8e9, 1.5, 8));
        // Seeded by the file count, so the same files give the same jitter sequence on every run.
        var rng = new Random(files.Count);
        var rate = new ExponentialMovingAverage(0.3);
        var started = Stopwatch.StartNew();
        long done = 0;
        while (done < total)
        {
            await pause.WaitIfPausedAsync(ct).ConfigureAwait(false);
            await Task.Delay(100, ct).ConfigureAwait(false);
            var jitter = 0.85 + rng.NextDouble() * 0.3;
            // Each tick adds about 100 ms out of the duration, scaled by jitter of 0.85–1.15. With
            // a 5 s duration that is 1.7–2.3 % of the total per tick, and at least one byte.
            done = Math.Min(total, done + Math.Max(1, (long)(total * (100 / wall.TotalMilliseconds) * jitter)));
            // The reported rate is the total over the duration, jittered and then smoothed.
            var bps = rate.Add(total / wall.TotalSeconds * jitter);
            var (index, offset) = (0, 0L);
            while (index < files.Count - 1 && done > offset + files[index].Bytes) offset += files[index++].Bytes;
            // Remaining time is measured against the planned duration and is shown as zero once
            // that has passed.
            var remaining = wall - started.Elapsed;
            progress.Report(new JobProgress
            {
                JobId = jobId,
                State = phase == JobPhase.Verifying ? JobState.Verifying : JobState.Running,
                Phase = phase,
                BytesDone = done,
                BytesTotal = total,
                FilesDone = index,
                FilesTotal = files.Count,
                CurrentFile = files.Count > 0 ? files[index].Source : string.Empty,
                ThroughputBytesPerSecond = bps,
                InstantThroughputBytesPerSecond = bps * jitter,
                EstimatedRemaining = remaining > TimeSpan.Zero ? remaining : TimeSpan.Zero,
                OverallFraction = from + (to - from) * done / total,
            });
        }
    }
}
