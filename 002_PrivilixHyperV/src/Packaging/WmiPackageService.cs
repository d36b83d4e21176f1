/*
 * Packages Hyper-V virtual machines either as one ZIP archive or as a plain folder on a removable
 * drive, and restores such packages as new virtual machines. Each public job method first runs its
 * planning method again on the stored request, so a plan that has gone stale since it was shown
 * fails on its blockers before any I/O starts. SourceAsync turns a virtual machine id into the
 * list of disk files to package. BuildArchiveAsync is shared by archive jobs and by compressed
 * removable-drive copies. When a package is built, the configuration comes from a Hyper-V
 * configuration-only export into a per-job temporary folder that is deleted in a finally block,
 * while the disks are read from where they already are. Progress is reported as a fraction of the
 * whole job, and each phase gets a fixed band.
 */
using Privilix.Core.Abstractions;
using Privilix.Core.Jobs;
using Privilix.Core.Models;
using Privilix.Core.Packaging;
using Privilix.Core.Utilities;
using Privilix.CopyEngine;
using Privilix.CopyEngine.Transfer;
using Privilix.CopyEngine.Zip;
using Privilix.HyperV.Cloning;
using Privilix.HyperV.Wmi;
using Microsoft.Extensions.Logging;
using System.IO.Hashing;

namespace Privilix.HyperV.Packaging;

/// <summary>
/// Hyper-V packaging and removable-drive service.
/// </summary>
/// <remarks>
/// <para>
/// It archives, inspects, restores and copies virtual machines through Hyper-V's own export/import
/// WMI methods (<see cref="VmImporter"/>), compresses and verifies with the managed parallel ZIP
/// writer, and copies to removable media with power-aware, journalled I/O. It is a
/// <see cref="IArchiveService"/> <i>and</i> a <see cref="IUsbService"/>.
/// </para>
/// <para>
/// Everything is a <see cref="Task"/> and every long operation reports
/// <see cref="JobProgress"/>. The only synchronous members are removable-drive enumeration and
/// eject, which are instant.
/// </para>
/// </remarks>
public sealed class WmiPackageService : IArchiveService, IUsbService
{
    /// <summary>
    /// Inventory of virtual machines and their disks. SourceAsync uses it to find the source, and
    /// PlanRestoreAsync uses it for the names that already exist.
    /// </summary>
    private readonly IHyperVService _hyperV;
    private readonly ILogger<WmiPackageService> _logger;
    /// <summary>
    /// Creates the typed loggers handed to the ZIP writer, the file copy engine and the resilient
    /// copier.
    /// </summary>
    private readonly ILoggerFactory _loggerFactory;
    /// <summary>
    /// One importer serves every Hyper-V call this service makes: compaction, disk-type queries,
    /// configuration export, planned import, realization and access grants.
    /// </summary>
    private readonly VmImporter _importer;

    /// <summary>Creates the service over Hyper-V.</summary>
    public WmiPackageService(IHyperVService hyperV, ILoggerFactory loggerFactory)
    {
        _hyperV = hyperV;
        _loggerFactory = loggerFactory;
        _logger = loggerFactory.CreateLogger<WmiPackageService>();
        // The WMI scope is created once, here, so every importer call goes through the same scope
        // for the service's whole lifetime.
        _importer = new VmImporter(WmiHelpers.CreateScope(), _logger);
    }

    /// <inheritdoc />
    public async Task<ArchivePlan> PlanArchiveAsync(ArchiveRequest request, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        // SourceAsync throws InvalidOperationException if the virtual machine was removed, so
        // planning never returns a plan for a machine that is gone.
        var (vm, files) = await SourceAsync(request.VmId, cancellationToken).ConfigureAwait(false);
        // A null destination becomes an empty string. Only a fully qualified path is probed, so a
        // relative or empty destination reaches the planner with free space -1 and an empty volume
        // type.
        var destChoice = request.DestinationPath?.Trim() ?? string.Empty;
        long freeBytes = -1;
        var volumeType = string.Empty;
        if (Path.IsPathFullyQualified(destChoice))
        {
            (freeBytes, volumeType) = VolumeProbe.Probe(destChoice);
        }

        // Only an existing file counts as already there; a directory at that path does not set
        // this flag.
        var destinationExists = Path.IsPathFullyQualified(destChoice) && File.Exists(destChoice);
        return PackagePlanner.PlanArchive(vm, request, files, freeBytes, volumeType, destinationExists);
    }

    /// <inheritdoc />
    public async Task<ArchiveResult> ArchiveAsync(
        Guid jobId,
        ArchivePlan plan,
        IProgress<JobProgress> progress,
        IProgress<string> log,
        PauseController pause,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(plan);
        ArgumentNullException.ThrowIfNull(progress);
        var watch = System.Diagnostics.Stopwatch.StartNew();

        // A small first step (0.5 %) shows that the job started before the slower planning work
        // finishes.
        progress.Report(PackageSteps.Step(jobId, JobPhase.Validating, 0.005, "Checking the virtual machine"));
        // The plan is built again from its request instead of trusting the plan argument, so
        // disks, free space or the machine itself may have changed since the plan was shown. The
        // blockers are joined with spaces into the exception message.
        var fresh = await PlanArchiveAsync(plan.Request, cancellationToken).ConfigureAwait(false);
        if (!fresh.CanRun)
        {
            throw new InvalidOperationException(string.Join(" ", fresh.Blockers));
        }

        // Only the virtual machine record is kept; the disk list used for the job is the one in
        // the fresh plan.
        var (vm, _) = await SourceAsync(plan.Request.VmId, cancellationToken).ConfigureAwait(false);
        // Binds the job id and the log sink so that the helper methods receive a plain
        // Action<string>.
        void Say(string m) => Log(jobId, log, m);
        Say($"Archiving {vm.Name}: {fresh.Files.Count} disk(s), {ByteFormatter.Format(fresh.TotalBytes)} · {PackagePlanner.LevelText(plan.Request.Level)} compression.");

        // When compaction is off, nothing was saved, so 0 is reported.
        var saved = fresh.WillCompact
            ? await CompactAsync(jobId, fresh.Files, progress, Say, cancellationToken).ConfigureAwait(false)
            : 0L;

        using var awake = new KeepAwake("BelviRa is archiving a virtual machine");
        // Compaction takes the band from 0.02 to 0.12, so the writer's band starts at 0.12 after
        // compaction and at 0.02 without it.
        var (result, verified) = await BuildArchiveAsync(
            jobId, vm, fresh.Files, plan.Request.DestinationPath, plan.Request.Level, plan.Request.Verify,
            fresh.WillCompact ? 0.12 : 0.02, progress, Say, pause, cancellationToken).ConfigureAwait(false);
        // The final step carries the uncompressed byte count so the job total matches what was
        // written.
        progress.Report(PackageSteps.Step(jobId, JobPhase.Completed, 1, "Completed", result.Uncompressed));
        return new ArchiveResult(result.Path, vm.Name, result.Uncompressed, result.Compressed, saved, verified, watch.Elapsed, result.Reconnects, fresh.Warnings);
    }

    /// <summary>
    /// Hyper-V full compaction of the attached VHDX files, so dynamically expanding virtual disks
    /// are not packed with their never-written tail.
    /// </summary>
    /// <remarks>
    /// Compaction changes the disk files in place, so the archive that follows holds the compacted
    /// disks. A disk that cannot be compacted is archived as it is, with a note, because compaction
    /// is an optimization, never a prerequisite.
    /// </remarks>
    private async Task<long> CompactAsync(Guid jobId, IReadOnlyList<PackageFile> files, IProgress<JobProgress> progress, Action<string> say, CancellationToken ct)
    {
        // The total bytes saved across all disks. Disks that grew or failed add nothing.
        long saved = 0;
        // Only disks that SourceAsync marked compactable take part: .vhd or .vhdx files of the two
        // disk types it accepts.
        var compactable = files.Where(f => f.Compactable).ToList();
        for (int i = 0; i < compactable.Count; i++)
        {
            var file = compactable[i];
            // The length is read before and after compaction, and the difference is the saving.
            long before = new FileInfo(file.Source).Length;
            say($"Compacting {file.Name} (Hyper-V full compaction)…");
            // The 0.02–0.12 band is split evenly. With 4 disks, disk i = 2 starts at 0.02 + 0.10 ×
            // 2 / 4 = 0.07 and spans 0.025, so 50 % within that disk reports 0.0825.
            var from = 0.02 + (0.10 * i / compactable.Count);
            var span = 0.10 / compactable.Count;
            try
            {
                // CompactDisk is a blocking WMI call, so it runs on the thread pool. Its integer
                // percent is scaled into this disk's slice, and FilesDone counts the disks before
                // this one.
                await Task.Run(() => _importer.CompactDisk(file.Source, new InlineProgress<int>(pct =>
                    progress.Report(PackageSteps.Step(jobId, JobPhase.Compacting, from + (span * pct / 100.0), $"Compacting {file.Name}") with
                    {
                        CurrentFile = file.Source, FilesDone = i, FilesTotal = compactable.Count,
                    })), ct), ct).ConfigureAwait(false);
                long after = new FileInfo(file.Source).Length;
                // Math.Max keeps a disk that grew from lowering the total. For example, 10 GiB →
                // 10.2 GiB adds 0.
                saved += Math.Max(0, before - after);
                say($"{file.Name}: {ByteFormatter.Format(before)} → {ByteFormatter.Format(after)}{(before > after ? $" (saved {ByteFormatter.Format(before - after)})" : " (already compact)")}.");
            }
            catch (Exception ex) when (ex is InvalidOperationException or System.Management.ManagementException)
            {
                // Only these two exception types are swallowed. Cancellation and any other failure
                // leave the loop and fail the whole job.
                say($"Could not compact {file.Name}: {ex.Message}. Archiving it as it is.");
            }
        }

        return saved;
    }

    /// <summary>Exports the configuration, then writes one archive with the managed writer.</summary>
    private async Task<(ZipWriteResult Result, bool Verified)> BuildArchiveAsync(
        Guid jobId,
        VirtualMachine vm,
        IReadOnlyList<PackageFile> disks,
        string destination,
        ArchiveLevel level,
        bool verify,
        double from,
        IProgress<JobProgress> progress,
        Action<string> say,
        PauseController pause,
        CancellationToken ct)
    {
        // The job id in "N" format (32 hex digits, no hyphens) makes the staging folder unique per
        // job. CopyAsync's folder mode builds the same name, but a job takes only one of the two
        // paths.
        var staging = Path.Combine(Path.GetTempPath(), "privilix-pkg-" + jobId.ToString("N"));
        try
        {
            say("Exporting configuration only (no disks) with Hyper-V…");
            Directory.CreateDirectory(staging);
            // The export is synchronous, so it runs on the thread pool. The token is passed to
            // both Task.Run and the export.
            await Task.Run(() => _importer.ExportConfiguration(vm.Id, staging, ct), ct).ConfigureAwait(false);

            // Every exported file is kept, with its path relative to the staging folder. The
            // relative path becomes both its manifest path and its entry name.
            var configFiles = Directory.EnumerateFiles(staging, "*", SearchOption.AllDirectories)
                .Select(f => (Path: f, Relative: Path.GetRelativePath(staging, f))).ToList();
            // FirstOrDefault on a tuple list returns a default tuple whose Relative is null when
            // nothing matches, and that null is what triggers the throw.
            var vmcx = configFiles.FirstOrDefault(c => c.Relative.EndsWith(".vmcx", StringComparison.OrdinalIgnoreCase)).Relative
                       ?? throw new InvalidOperationException("Hyper-V reported a successful export but no .vmcx configuration file was produced.");

            // Every entry is placed under a folder named after the virtual machine. EntryName also
            // turns backslashes into ZIP slashes, so "Virtual Hard Disks\a.vhdx" becomes root +
            // "Virtual Hard Disks/a.vhdx".
            var root = PackagePlanner.SafeName(vm.Name) + "/";
            string EntryName(string relative) => root + relative.Replace('\\', '/');

            // The manifest embeds every entry's tree hash, which the writer only knows after it
            // has hashed the chunks. So the writer is handed a callback that builds the finished
            // manifest from the written entries.
            var preliminary = PackageSteps.Manifest(vm, "archive", vmcx,
                configFiles.Select(c => new ManifestFile(c.Relative, PackageFileKind.Configuration, new FileInfo(c.Path).Length, string.Empty)).Concat(
                disks.Select(d => new ManifestFile(d.RelativePath, PackageFileKind.VirtualDisk, d.Bytes, string.Empty, d.Source))));

            // Entries are written in this order: configuration files, disks, then the README and
            // the import script from in-memory bytes (null path). The manifest is not in this
            // list; the callback below adds it. The README is built from the preliminary manifest,
            // whose hashes are still empty.
            var sources = configFiles.Select(c => new ZipSource(EntryName(c.Relative), c.Path))
                .Concat(disks.Select(d => new ZipSource(EntryName(d.RelativePath), d.Source)))
                .Append(new ZipSource(EntryName("README.txt"), null, PackageSteps.Readme(preliminary)))
                .Append(new ZipSource(EntryName("Import-VM.ps1"), null, PackageSteps.ImportScript()))
                .ToList();

            // Only the level and the target option are set. Workers keeps its default and is read
            // only for the log line.
            var options = new ZipWriterOptions { Level = PackageSteps.ToZip(level), Target = new TargetOptions { WaitForDevice = true } };
            say($"Compressing on {options.Workers} cores (parallel Deflate, standard ZIP64) to {destination}.");
            var writer = new ParallelZipWriter(options, _loggerFactory.CreateLogger<ParallelZipWriter>());
            // With verification on, writing ends at 0.85 and leaves 0.85–0.99 for the read-back;
            // without it, writing runs to 0.98.
            var verifyStart = verify ? 0.85 : 0.98;
            var zip = await writer.WriteAsync(
                destination, sources,
                entries =>
                {
                    // Entries are keyed case-insensitively by name. Duplicate disk file names were
                    // already given numbered suffixes in SourceAsync, so the disk entry names
                    // differ.
                    var byName = entries.ToDictionary(e => e.Name, StringComparer.OrdinalIgnoreCase);
                    // Each manifest path is mapped through EntryName to find its written entry. A
                    // file with no matching entry keeps an empty hash.
                    var manifest = preliminary with
                    {
                        Files = preliminary.Files.Select(f => f with { Hash = byName.TryGetValue(EntryName(f.Path), out var e) ? e.TreeHash : string.Empty }).ToList(),
                    };
                    return new ZipSource(EntryName(PackageSteps.ManifestName), null, PackageSteps.Serialize(manifest));
                },
                new InlineProgress<ZipProgress>(p => progress.Report(PackageSteps.Map(jobId, p, JobPhase.Writing, from, verifyStart))),
                pause, ct).ConfigureAwait(false);
            // The ratio is compressed over uncompressed, with Math.Max(1, …) avoiding a division
            // by zero on an empty archive. For example, 10 GiB → 4 GiB prints 40 %.
            say($"Archive written ✓ {ByteFormatter.Format(zip.Uncompressed)} → {ByteFormatter.Format(zip.Compressed)} ({(double)zip.Compressed / Math.Max(1, zip.Uncompressed):P0} of the original).");
            if (zip.Reconnects > 0)
            {
                say($"The drive disconnected {zip.Reconnects} time(s); the archive resumed from its last commit point each time.");
            }

            // With verification off, the result reports Verified = false even though the writer
            // succeeded.
            if (!verify)
            {
                return (zip, false);
            }

            say("Verifying: reading the archive back and checking every chunk's CRC and every file's hash…");
            // The archive is reopened from the destination path that was just written, so the
            // check reads what actually landed on the target.
            using (var reader = await ParallelZipReader.OpenAsync(destination, _logger, cancellationToken: ct).ConfigureAwait(false))
            {
                // A second decode per file, comparing against the per-file hash the writer
                // recorded while it hashed them on the way in.
                await reader.ExtractAsync(reader.Entries.Where(e => e.Name != "privilix-index.json").ToList(),
                    null, new InlineProgress<ZipProgress>(p =>
                        progress.Report(PackageSteps.Map(jobId, p, JobPhase.Verifying, verifyStart, 0.99))), pause, ct).ConfigureAwait(false);
                // Reached only if extraction raised no error, so this message and Verified = true
                // require that every listed entry was decoded and checked.
                say("Verification passed ✓ every chunk and file matches.");
                return (zip, true);
            }
        }
        finally
        {
            // The staging folder is removed on success, failure and cancellation. A failed delete
            // is only logged, so it never masks the real outcome.
            TryDeleteFolder(staging);
        }
    }

    // --- inspection and restore of packages made by this program -------------------

    /// <inheritdoc />
    public Task<VmPackageManifest> InspectAsync(string sourcePath, CancellationToken cancellationToken = default) =>
        InspectPackageAsync(sourcePath, _logger, cancellationToken);

    /// <summary>Reads the manifest of a package folder or archive; the demo provider reads packages the same way.</summary>
    internal static async Task<VmPackageManifest> InspectPackageAsync(string sourcePath, ILogger? logger, CancellationToken cancellationToken)
    {
        // A folder package keeps its manifest at the top level, the same place CopyAsync's folder
        // mode writes it.
        ArgumentNullException.ThrowIfNull(sourcePath);
        if (Directory.Exists(sourcePath))
        {
            var manifest = Path.Combine(sourcePath, PackageSteps.ManifestName);
            return File.Exists(manifest)
                ? PackageSteps.Deserialize(await File.ReadAllBytesAsync(manifest, cancellationToken).ConfigureAwait(false))
                : throw new FileNotFoundException("This folder is not an Privilix VM package: it has no privilix-vm.json.");
        }

        // Any path that is not an existing directory is opened as an archive, so a missing path
        // fails inside the reader.
        using var reader = await ParallelZipReader.OpenAsync(sourcePath, logger, cancellationToken: cancellationToken).ConfigureAwait(false);
        // ManifestEntry accepts the manifest at the archive root or under any folder, which covers
        // archives rooted in the virtual machine's folder.
        var entry = ManifestEntry(reader) ?? throw new FileNotFoundException("This archive was not made by Privilix: it has no privilix-vm.json.");
        return PackageSteps.Deserialize(await reader.ReadAllBytesAsync(entry.Name, cancellationToken).ConfigureAwait(false));
    }

    /// <inheritdoc />
    public async Task<RestorePlan> PlanRestoreAsync(RestoreRequest request, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        // A path that is not an existing directory, including one that does not exist at all, is
        // treated as an archive. The resulting failure is then recorded as a problem if it is one
        // of the caught types.
        var kind = Directory.Exists(request.SourcePath) ? RestoreSourceKind.Folder : RestoreSourceKind.Archive;
        VmPackageManifest? manifest = null;
        string? problem = null;
        // Stays empty when inspection fails, so the planner sees no files together with the
        // problem text.
        IReadOnlyList<PackageFile> files = [];
        try
        {
            manifest = await InspectAsync(request.SourcePath, cancellationToken).ConfigureAwait(false);

            // For a folder, Source is the absolute path inside the package, and Within throws
            // InvalidDataException (caught below) if a path escapes it. For an archive, Source is
            // just the manifest path.
            files = manifest.Files.Select(f => new PackageFile(
                kind == RestoreSourceKind.Folder ? Within(request.SourcePath, f.Path) : f.Path, f.Path, f.Length, f.Kind)).ToList();
            if (kind == RestoreSourceKind.Folder)
            {
                // A file must exist and have exactly the manifest's length. Only the first
                // mismatch is reported.
                var missing = files.FirstOrDefault(f => !File.Exists(f.Source) || new FileInfo(f.Source).Length != f.Bytes);
                if (missing is not null)
                {
                    problem = $"{missing.RelativePath} is missing or incomplete in the package. Was the copy finished?";
                }
            }
        }
        catch (Exception ex) when (ex is IOException or InvalidDataException or System.Text.Json.JsonException or UnauthorizedAccessException)
        {
            // These exception types turn into a plan problem instead of an exception, so the
            // caller still gets a plan that shows why it cannot run. Any other exception
            // propagates.
            problem = ex.Message;
        }

        // The names of the existing virtual machines are handed to the planner together with the
        // requested new name.
        var vms = (await _hyperV.GetVirtualMachinesAsync(cancellationToken).ConfigureAwait(false)).Select(v => v.Name).ToList();
        var destination = request.DestinationFolder?.Trim() ?? string.Empty;
        long free = -1;
        if (Path.IsPathFullyQualified(destination))
        {
            free = VolumeProbe.Probe(destination).FreeBytes;
        }

        // Only a fully qualified destination is checked for existing files; anything else counts
        // as empty.
        var alreadyThere = Path.IsPathFullyQualified(destination) && ClonePlanBuilder.RealDestinationHasFiles(destination);
        return PackagePlanner.PlanRestore(request, kind, manifest, files, vms, free, alreadyThere, problem);
    }

    /// <inheritdoc />
    public async Task<RestoreResult> RestoreAsync(
        Guid jobId,
        RestorePlan plan,
        IProgress<JobProgress> progress,
        IProgress<string> log,
        PauseController pause,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(plan);
        ArgumentNullException.ThrowIfNull(progress);
        var watch = System.Diagnostics.Stopwatch.StartNew();
        // This local Log hides the instance method, so this.Log is needed to reach the
        // three-argument overload.
        void Log(string m) => this.Log(jobId, log, m);

        progress.Report(PackageSteps.Step(jobId, JobPhase.Validating, 0.005, "Checking the package"));
        // The plan is built again, as in ArchiveAsync, so the package and destination are checked
        // as they are now.
        var fresh = await PlanRestoreAsync(plan.Request, cancellationToken).ConfigureAwait(false);
        if (!fresh.CanRun)
        {
            throw new InvalidOperationException(string.Join(" ", fresh.Blockers));
        }

        // The null-forgiving operator assumes that a plan which can run carries a manifest.
        var manifest = fresh.Manifest!;
        var request = fresh.Request;
        var dest = request.DestinationFolder;
        // This flag is captured before CreateDirectory, so cleanup deletes only a folder this job
        // created, never one that already existed.
        var createdDest = !Directory.Exists(dest);
        Directory.CreateDirectory(dest);

        // plannedPath and realized decide what the catch block must undo.
        string? plannedPath = null;
        bool realized = false;
        var warnings = new List<string>();

        try
        {
            Log($"Restoring {manifest.VmName} (made {manifest.Created:yyyy-MM-dd} on {manifest.Host}) as {request.NewName} into {dest}.");

            if (fresh.SourceKind == RestoreSourceKind.Archive)
            {
                using var reader = await ParallelZipReader.OpenAsync(request.SourcePath, _logger, cancellationToken: cancellationToken).ConfigureAwait(false);
                // The prefix is the manifest entry name with the manifest name cut off. An entry
                // "VM/" + manifest name gives "VM/", and a root-level manifest gives "".
                var prefix = ManifestEntry(reader)!.Name[..^PackageSteps.ManifestName.Length];
                // Only the entries the manifest names are extracted; the manifest, README and
                // import script are not.
                var wanted = manifest.Files.ToDictionary(f => prefix + f.Path.Replace('\\', '/'), f => Within(dest, f.Path), StringComparer.OrdinalIgnoreCase);
                var entries = reader.Entries.Where(e => wanted.ContainsKey(e.Name)).ToList();
                Log($"Extracting {entries.Count} file(s), {ByteFormatter.Format(entries.Sum(e => e.Length))}, on all cores with per-chunk CRC checks…");
                // The selector looks up each entry's target path in the same dictionary that chose
                // the entries.
                await reader.ExtractAsync(entries, e => wanted[e.Name],
                    new InlineProgress<ZipProgress>(p => progress.Report(PackageSteps.Map(jobId, p, JobPhase.Extracting, 0.02, 0.94))), pause, cancellationToken).ConfigureAwait(false);
                Log("Extracted and verified ✓");
            }
            else
            {
                // A folder package is copied file by file. Verification follows the request, and
                // the targets keep their package-relative paths under dest.
                var engine = new FileCopyEngine(new CopyEngineOptions { Verify = request.Verify }, _loggerFactory.CreateLogger<FileCopyEngine>());
                var items = fresh.Files.Select(f => new CopyItem(f.Source, Within(dest, f.RelativePath))).ToList();
                Log($"Copying {items.Count} file(s) from the package with unbuffered I/O{(request.Verify ? ", verification on" : string.Empty)}…");
                // Copy progress is mapped by ClonePlanBuilder.Map using the number of items.
                await engine.CopyAsync(items, new InlineProgress<CopyProgress>(p =>
                    progress.Report(ClonePlanBuilder.Map(jobId, p, items.Count))), pause, cancellationToken).ConfigureAwait(false);
            }

            // Checked before registration, so a cancelled copy never reaches the import. From here
            // on the token is not passed into the Task.Run, so registration runs to its end once
            // it starts.
            cancellationToken.ThrowIfCancellationRequested();

            // --- import as a new virtual machine, then rename, re-key and file it
            progress.Report(PackageSteps.Step(jobId, JobPhase.Configuring, 0.96, "Registering with Hyper-V"));
            Log("Importing the configuration as a new virtual machine (new ID)…");
            // The configuration file's path comes from the manifest and is resolved inside dest,
            // like every other restored file.
            var vmcx = Within(dest, manifest.ConfigurationFile);
            var disks = manifest.Files.Where(f => f.Kind == PackageFileKind.VirtualDisk).ToList();

            // Assigned inside the closure below. It stays Guid.Empty only if ConfigurePlanned
            // never returns.
            Guid newId = Guid.Empty;
            await Task.Run(() =>
            {
                // Register as a planned virtual machine, configure its name, MAC addresses and
                // disks, and only then realize it.
                plannedPath = _importer.ImportPlanned(vmcx, Path.Combine(dest, "Snapshots"));

                // Remap each attached disk to the restored VHDX that holds its data: first by its
                // original path, then by its file name.
                string? Remap(string current)
                {
                    // Both sides are normalized and compared case-insensitively. When the original
                    // path does not match, the file name decides. For example, an attached
                    // "D:\Old\data.vhdx" with no original-path match resolves to dest\Virtual Hard
                    // Disks\data.vhdx. With no match at all, null is returned.
                    var normalized = VmImporter.Normalize(current);
                    var match =
                        disks.FirstOrDefault(d => !string.IsNullOrEmpty(d.OriginalPath) &&
                                                  string.Equals(VmImporter.Normalize(d.OriginalPath), normalized, StringComparison.OrdinalIgnoreCase))
                        ?? disks.FirstOrDefault(d => string.Equals(Path.GetFileName(d.Path), Path.GetFileName(current), StringComparison.OrdinalIgnoreCase));
                    return match is { } m ? Within(dest, m.Path) : null;
                }

                // Receives the new name, the MAC-address choice, the destination folder, the disk
                // remapping, and the shared warnings list and log.
                newId = _importer.ConfigurePlanned(plannedPath, request.NewName, request.RegenerateMacAddresses, dest, Remap, warnings, Log);
                Log("Realizing the virtual machine…");
                // realized is set only after Realize returns. If Realize throws, the planned
                // machine is still destroyed in the catch block.
                _importer.Realize(plannedPath);
                realized = true;
            }, CancellationToken.None).ConfigureAwait(false);
            // Runs after realization and outside the Task.Run. Its problems go to the warnings
            // list rather than failing the restore.
            _importer.GrantVmAccess(newId, disks.Select(d => Within(dest, d.Path)), warnings, Log);
            Log($"Registered {request.NewName} ({newId}).");

            progress.Report(PackageSteps.Step(jobId, JobPhase.Completed, 1, "Completed", fresh.TotalBytes));
            // The reported byte count is the plan's total, not a count of the bytes actually
            // moved.
            return new RestoreResult(newId, request.NewName, dest, fresh.TotalBytes, true, watch.Elapsed, warnings);
        }
        catch (Exception ex)
        {
            // Every failure is logged with the job id before cleanup and before the rethrow.
            _logger.LogError(ex, "Restore {Job} failed", jobId);
            // Once the machine has been realized it stays registered, and nothing is undone.
            if (!realized)
            {
                if (plannedPath is not null)
                {
                    // Removes a planned machine that was imported but never realized.
                    _importer.TryDestroyPlanned(plannedPath);
                }

                if (createdDest)
                {
                    // Deletes the destination recursively, including any files already extracted,
                    // but only when this job created it.
                    TryDeleteFolder(dest);
                }

                // Cleanup is best-effort; the original exception is then rethrown with its stack
                // intact.
                Log("Cleaned up: nothing was registered.");
            }

            throw;
        }
    }

    /// <summary>Combines a package-relative path with its folder, requiring the result to stay inside that folder.</summary>
    private static string Within(string root, string relative)
    {
        // If relative is rooted, Path.Combine returns it unchanged, and the prefix check below
        // then rejects it.
        var combined = Path.Combine(root, relative);
        // A trailing separator is added so that root "D:\Restore" does not accept
        // "D:\RestoreOld\x.vhdx" as inside it.
        var rootFull = Path.GetFullPath(root);
        if (!Path.EndsInDirectorySeparator(rootFull))
        {
            rootFull += Path.DirectorySeparatorChar;
        }

        // Both sides are resolved to full paths. For example, root "D:\Restore" with relative
        // "..\x.vhdx" resolves to "D:\x.vhdx", which lacks the prefix "D:\Restore\" and throws.
        if (!Path.GetFullPath(combined).StartsWith(rootFull, StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidDataException($"The package names a file outside its folder: {relative}");
        }

        return combined;
    }

    /// <summary>Finds the manifest entry whatever folder the writer rooted the archive in.</summary>
    private static ZipDirectoryEntry? ManifestEntry(ParallelZipReader reader) =>
        reader.Entries.FirstOrDefault(e => e.Name == PackageSteps.ManifestName || e.Name.EndsWith("/" + PackageSteps.ManifestName, StringComparison.OrdinalIgnoreCase));


    // --- Removable drives ------------------------------------------------------

    /// <inheritdoc />
    public IReadOnlyList<UsbDrive> ListDrives() =>
        RemovableDrives.List().Select(d => new UsbDrive(d.Root, d.Label, d.FileSystem, d.TotalBytes, d.FreeBytes, d.DeviceName, d.Bus, d.SerialNumber)).ToList();

    /// <inheritdoc />
    public async Task<UsbCopyPlan> PlanAsync(UsbCopyRequest request, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        // Throws if the virtual machine no longer exists, like the other planning methods.
        var (vm, files) = await SourceAsync(request.VmId, cancellationToken).ConfigureAwait(false);
        // The drive is matched by its root, case-insensitively. An unplugged or unknown drive
        // reaches the planner as null.
        var drive = ListDrives().FirstOrDefault(d => string.Equals(d.Root, request.DriveRoot, StringComparison.OrdinalIgnoreCase));
        long resumable = 0;
        var wasHere = false;
        if (drive is not null)
        {
            // The destination the mode implies: inspect the same folder the copy will use, so a
            // half-written folder of this virtual machine can be offered for resuming.
            var dest = PackagePlanner.UsbDestination(drive.Root, vm.Name, request.Mode);
            // Archive mode only asks whether the target file exists; it has no resume state.
            if (request.Mode == UsbCopyMode.CompressedArchive)
            {
                wasHere = File.Exists(dest);
            }
            else
            {
                (resumable, wasHere) = ResumeState(dest, files);
            }
        }

        // resumable stays 0 and wasHere false when no drive was found.
        return PackagePlanner.PlanUsb(vm, request, files, drive, resumable, wasHere);
    }

    /// <summary>What already exists in a destination folder, and how much of it can be resumed.</summary>
    /// <remarks>
    /// Resumable means: a copy journal whose file list and lengths still match this plan's source
    /// disks. The journal is only written after its destination file is on the medium (the
    /// write-through contract), so everything the verified prefix counts is really there; the
    /// drive is then checked again at copy time, since nothing keeps it connected in between.
    /// Anything else in the folder merely says one is there.
    /// </remarks>
    internal static (long ResumableBytes, bool WasHere) ResumeState(string dest, IReadOnlyList<PackageFile> files)
    {
        // A missing or empty folder means nothing is there to resume or overwrite.
        if (!Directory.Exists(dest) || !Directory.EnumerateFileSystemEntries(dest).Any())
        {
            return (0, false);
        }

        var journal = TransferJournal.TryLoad(dest);
        // The segment size comes from default TransferOptions. CopyAsync also sets only Verify on
        // its TransferOptions, so both use the same segment size.
        var segment = new TransferOptions().SegmentBytes;
        // Each source disk's current length and last-write time go to Matches, so the journal is
        // compared against the disks as they are now.
        var wanted = files.Select(f =>
        {
            var info = new FileInfo(f.Source);
            return (new TransferFile(f.Source, f.RelativePath), info.Length, info.LastWriteTimeUtc);
        }).ToList();
        if (journal is null || !journal.Matches(wanted, segment))
        {
            // The folder has content but cannot be resumed, so it is reported as present with 0
            // resumable bytes.
            return (0, true);
        }

        // Committed bytes only: past the last commit point, previously written bytes are
        // rewritten regardless (resume truncates back to the boundary).
        var committed = journal.Files.Sum(f => f.Complete ? f.Length : Math.Min(f.Length, (long)f.Segments.Count * segment));
        // WasHere is false here because a resumable folder is reported through its byte count
        // instead.
        return (committed, false);
    }

    /// <inheritdoc />
    public async Task<UsbCopyResult> CopyAsync(
        Guid jobId,
        UsbCopyPlan plan,
        IProgress<JobProgress> progress,
        IProgress<string> log,
        PauseController pause,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(plan);
        ArgumentNullException.ThrowIfNull(progress);
        var watch = System.Diagnostics.Stopwatch.StartNew();
        // Same shadowing as in RestoreAsync: the local Log forwards to the instance overload.
        void Log(string m) => this.Log(jobId, log, m);

        progress.Report(PackageSteps.Step(jobId, JobPhase.Validating, 0.005, "Checking the drive"));
        // Planning again re-reads the drive list and the resume state, so a drive that was removed
        // since planning becomes a blocker.
        var fresh = await PlanAsync(plan.Request, cancellationToken).ConfigureAwait(false);
        if (!fresh.CanRun)
        {
            throw new InvalidOperationException(string.Join(" ", fresh.Blockers));
        }

        // The null-forgiving operator assumes that a plan which can run has a drive.
        var drive = fresh.Drive!;
        var (vm, _) = await SourceAsync(plan.Request.VmId, cancellationToken).ConfigureAwait(false);
        using var awake = new KeepAwake("BelviRa is copying a VM to a USB drive");
        Log($"Copying {vm.Name} to {drive.DisplayName} · {drive.DeviceName} · {drive.FileSystem} · {(plan.Request.Mode == UsbCopyMode.CompressedArchive ? "compressed archive" : "ready-to-use VM folder")}.");
        Log("Keep-awake is on: Windows and the USB port will not sleep during the copy.");

        // The capacity test runs before any copy I/O, so a drive that lies about its size is
        // caught before anything is written to it.
        string? authenticity = null;
        if (plan.Request.CheckAuthenticity)
        {
            progress.Report(PackageSteps.Step(jobId, JobPhase.Validating, 0.01, "Checking the drive's real capacity"));
            Log("Checking the drive's real capacity (64 test blocks across the free space)…");
            var check = await RemovableDrives.CheckAuthenticityAsync(drive.Root, cancellationToken).ConfigureAwait(false);
            authenticity = check.Message;
            Log(check.Verdict == AuthenticityVerdict.Genuine ? "Capacity check passed ✓ " + check.Message : check.Message);
            // Only a Fake verdict stops the job. Any other verdict that is not Genuine is logged
            // and the copy goes on.
            if (check.Verdict == AuthenticityVerdict.Fake)
            {
                throw new InvalidOperationException("Fake-capacity drive: " + check.Message);
            }
        }

        // fresh.Destination is a file path in this mode, and the archive is written there
        // directly, with its band starting at 0.02.
        if (plan.Request.Mode == UsbCopyMode.CompressedArchive)
        {
            // One pass, straight to the removable drive, with the managed writer.
            var (result, verified) = await BuildArchiveAsync(
                jobId, vm, fresh.Files, fresh.Destination, plan.Request.Level, plan.Request.Verify,
                0.02, progress, Log, pause, cancellationToken).ConfigureAwait(false);
            var (ejected, note) = Finish(jobId, drive, plan.Request.EjectWhenDone, progress, Log);
            // Resumed bytes are always 0 in this mode because the archive path has no journal.
            return new UsbCopyResult(result.Path, vm.Name, UsbCopyMode.CompressedArchive, result.Uncompressed, result.Compressed, verified, watch.Elapsed, result.Reconnects, result.Retries, 0, ejected, note, authenticity, fresh.Warnings);
        }

        var dest = fresh.Destination;
        // The same naming as in BuildArchiveAsync. This job takes only this branch, so the two
        // never share the folder.
        var staging = Path.Combine(Path.GetTempPath(), "privilix-pkg-" + jobId.ToString("N"));
        try
        {
            // Configuration only: the export writes the configuration, and the disks themselves
            // move with the resilient copier (write-through, commit points, journalled resume,
            // adaptive pacing).
            Log("Exporting configuration only (no disks) with Hyper-V…");
            Directory.CreateDirectory(staging);
            await Task.Run(() => _importer.ExportConfiguration(vm.Id, staging, cancellationToken), cancellationToken).ConfigureAwait(false);
            // Only a notice; the copier itself decides from its journal where each file resumes.
            if (fresh.ResumableBytes > 0)
            {
                Log($"Resuming an interrupted copy: {ByteFormatter.Format(fresh.ResumableBytes)} is already on the drive.");
            }

            Log("Copying disks with write-through I/O, 64 MiB commit points and adaptive pacing; unplugging only pauses the copy.");
            // Only Verify is set, so SegmentBytes keeps the default that ResumeState used to count
            // committed bytes.
            var resilient = new ResilientCopier(new TransferOptions { Verify = plan.Request.Verify }, _loggerFactory.CreateLogger<ResilientCopier>());
            // Tracks the device state so the log gets one line per disconnect and one per
            // reconnect, not one per progress report.
            bool waiting = false;
            var transfer = await resilient.CopyAsync(
                dest, fresh.Files.Select(f => new TransferFile(f.Source, f.RelativePath)).ToList(),
                new InlineProgress<TransferProgress>(p =>
                {
                    // Parsed as (p.Stage == WaitingForDevice) != waiting, so it is true only when
                    // the waiting state flips.
                    if (p.Stage == TransferStage.WaitingForDevice != waiting)
                    {
                        waiting = !waiting;
                        Log(waiting ? $"{drive.Letter} disconnected. Plug it back in; the copy continues from its last commit point." : $"{drive.Letter} is back. Resuming.");
                    }

                    // Disk copying takes the 0.02–0.95 band; the configuration and manifest finish
                    // from 0.96.
                    progress.Report(PackageSteps.Map(jobId, p, 0.02, 0.95));
                }), pause, cancellationToken).ConfigureAwait(false);
            foreach (var file in transfer.Files)
            {
                Log($"{Path.GetFileName(file.Destination)}: {ByteFormatter.Format(file.Length)} on the drive{(file.Verified ? " ✓ verified" : string.Empty)}{(file.ResumedAt > 0 ? $" (resumed at {ByteFormatter.Format(file.ResumedAt)})" : string.Empty)}");
            }

            progress.Report(PackageSteps.Step(jobId, JobPhase.Finalizing, 0.96, "Writing configuration and manifest"));
            var configFiles = new List<ManifestFile>();
            string? vmcx = null;
            // Exported files are copied into dest under the same relative paths and hashed with
            // XxHash128 as lowercase hex, so the manifest carries a hash for each file.
            foreach (var path in Directory.EnumerateFiles(staging, "*", SearchOption.AllDirectories))
            {
                var relative = Path.GetRelativePath(staging, path);
                var bytes = await File.ReadAllBytesAsync(path, cancellationToken).ConfigureAwait(false);
                await WriteThroughAsync(Path.Combine(dest, relative), bytes, drive, cancellationToken).ConfigureAwait(false);
                configFiles.Add(new ManifestFile(relative, PackageFileKind.Configuration, bytes.Length, Convert.ToHexString(XxHash128.Hash(bytes)).ToLowerInvariant()));
                // ??= keeps the first .vmcx found. Files that do not match assign null while vmcx
                // is still null, which changes nothing.
                vmcx ??= relative.EndsWith(".vmcx", StringComparison.OrdinalIgnoreCase) ? relative : null;
            }

            // Each disk hash is taken from transfer.Files at the same index, pairing the copier's
            // results with fresh.Files by position. A missing .vmcx is recorded as an empty
            // string.
            var manifest = PackageSteps.Manifest(vm, "usb", vmcx ?? string.Empty,
                configFiles.Concat(fresh.Files.Select((f, i) => new ManifestFile(f.RelativePath, PackageFileKind.VirtualDisk, f.Bytes, transfer.Files[i].Hash, f.Source))));
            // The manifest is written after the disks and the configuration, so a folder that has
            // a manifest also has everything that was written before it.
            await WriteThroughAsync(Path.Combine(dest, PackageSteps.ManifestName), PackageSteps.Serialize(manifest), drive, cancellationToken).ConfigureAwait(false);
            await WriteThroughAsync(Path.Combine(dest, PackageSteps.ReadmeName), PackageSteps.Readme(manifest), drive, cancellationToken).ConfigureAwait(false);
            await WriteThroughAsync(Path.Combine(dest, PackageSteps.ImportScriptName), PackageSteps.ImportScript(), drive, cancellationToken).ConfigureAwait(false);
            Log("Wrote privilix-vm.json, README.txt and Import-VM.ps1 next to the VM.");

            var (ejected, note) = Finish(jobId, drive, plan.Request.EjectWhenDone, progress, Log);
            // The second byte count is the bytes actually written in this run (for example, 20 GiB
            // with 8 GiB resumed gives 12 GiB). Verified reflects the request rather than a
            // separate check.
            return new UsbCopyResult(dest, vm.Name, UsbCopyMode.ExportedConfiguration, transfer.Bytes, transfer.Bytes - transfer.ResumedBytes,
                plan.Request.Verify, watch.Elapsed, transfer.Reconnects, transfer.Retries, transfer.ResumedBytes, ejected, note, authenticity, fresh.Warnings);
        }
        finally
        {
            // The staging folder is removed whether the copy succeeded, failed or was cancelled.
            TryDeleteFolder(staging);
        }
    }

    /// <summary>Flush and eject when asked.</summary>
    private static (bool Ejected, string Note) Finish(Guid jobId, UsbDrive drive, bool eject, IProgress<JobProgress> progress, Action<string> say)
    {
        // Without eject, the job completes at 1 and the note reminds the user to remove the drive
        // safely.
        if (!eject)
        {
            progress.Report(PackageSteps.Step(jobId, JobPhase.Completed, 1, "Completed"));
            return (false, $"Use 'Safely remove' before unplugging {drive.Letter}.");
        }

        progress.Report(PackageSteps.Step(jobId, JobPhase.Finalizing, 0.99, $"Ejecting {drive.Letter}"));
        say($"Flushing and ejecting {drive.Letter}…");
        // A failed eject does not throw: it returns false, and its message becomes the result
        // note.
        var (ok, message) = RemovableDrives.Eject(drive.Root);
        say(ok ? message + " ✓" : "Could not eject: " + message);
        progress.Report(PackageSteps.Step(jobId, JobPhase.Completed, 1, "Completed"));
        return (ok, message);
    }

    /// <inheritdoc />
    public Task FormatAsync(string driveRoot, string fileSystem, string label, CancellationToken cancellationToken = default) =>
        Task.Run(() =>
        {
            // Formats the volume that already exists with Windows Storage's MSFT_Volume.Format.
            ArgumentNullException.ThrowIfNull(driveRoot);
            // The drive letter is the first character of the root, uppercased, so "e:\" gives 'E'.
            var letter = char.ToUpperInvariant(driveRoot[0]);
            // The letter is compared with the root of the Windows folder, so the system volume is
            // refused before any WMI call.
            var systemRoot = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.Windows));
            if (systemRoot is not null && char.ToUpperInvariant(systemRoot[0]) == letter)
            {
                throw new InvalidOperationException("The Windows drive cannot be formatted.");
            }

            // All volumes in the Windows Storage namespace are listed, and the one with the
            // matching letter is chosen below.
            using var searcher = new System.Management.ManagementObjectSearcher(new System.Management.ManagementScope("\\\\.\\root\\Microsoft\\Windows\\Storage"), new System.Management.ObjectQuery("SELECT * FROM MSFT_Volume"));
            using var volumes = searcher.Get();
            // Volumes without a drive letter have a null DriveLetter, and the pattern skips them.
            var volume = volumes.OfType<System.Management.ManagementObject>().FirstOrDefault(v => v["DriveLetter"] is { } l && char.ToUpperInvariant(Convert.ToChar(l, System.Globalization.CultureInfo.InvariantCulture)) == letter)
                         ?? throw new InvalidOperationException($"Volume {letter}: was not found.");
            using var parameters = volume.GetMethodParameters("Format");
            parameters["FileSystem"] = fileSystem;
            parameters["FileSystemLabel"] = label;
            // Full = false asks for a quick format; Force = true lets the format go ahead even
            // while the volume is in use.
            parameters["Full"] = false;
            parameters["Force"] = true;
            using var result = volume.InvokeMethod("Format", parameters, null);
            // A missing result is treated as return value 1, so it counts as a failure and not a
            // success.
            var code = Convert.ToUInt32(result?["ReturnValue"] ?? 1u, System.Globalization.CultureInfo.InvariantCulture);
            if (code != 0)
            {
                throw new InvalidOperationException($"Windows could not format {letter}: (code {code}). Close any window using the drive and try again.");
            }
        }, cancellationToken);

    /// <inheritdoc />
    public (bool Ok, string Message) Eject(string driveRoot) => RemovableDrives.Eject(driveRoot);

    // --- Shared ----------------------------------------------------------------

    /// <summary>The virtual machine and the disk files to copy, by the same inventory Hyper-V uses.</summary>
    private async Task<(VirtualMachine Vm, List<PackageFile> Files)> SourceAsync(Guid vmId, CancellationToken ct)
    {
        // The machine is looked up by id among all machines, so a deleted machine throws here.
        var vms = await _hyperV.GetVirtualMachinesAsync(ct).ConfigureAwait(false);
        var vm = vms.FirstOrDefault(v => v.Id == vmId) ?? throw new InvalidOperationException("The virtual machine no longer exists.");
        // Falls back to the disks on the machine record when the disk query returns none.
        var disks = await _hyperV.GetHardDisksAsync(vmId, ct).ConfigureAwait(false);
        if (disks.Count == 0)
        {
            disks = vm.HardDrives;
        }

        // Makes disk file names unique, ignoring case. For example, C:\a\disk.vhdx, D:\b\disk.vhdx
        // and E:\c\disk.vhdx become disk.vhdx, disk-2.vhdx and disk-3.vhdx. The set is only
        // touched in the sequential Select inside one Task.Run.
        var used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // Runs on the thread pool because DiskType queries WMI for each disk.
        var files = await Task.Run(() => disks.Select(d =>
        {
            var name = Path.GetFileName(d.Path);
            var stem = Path.GetFileNameWithoutExtension(name);
            var ext = Path.GetExtension(name);
            for (int n = 2; !used.Add(name); n++)
            {
                name = $"{stem}-{n}{ext}";
            }

            // The extension test comes first and short-circuits, so DiskType is queried only for
            // .vhd and .vhdx files.
            bool compactable =
                (ext.Equals(".vhdx", StringComparison.OrdinalIgnoreCase) || ext.Equals(".vhd", StringComparison.OrdinalIgnoreCase)) &&
               _importer.DiskType(d.Path) is 3 or 4; // Dynamic / differencing
            // The inventory's length may be stale; the file's real length wins.
            return new PackageFile(d.Path, Path.Combine("Virtual Hard Disks", name), ClonePlanBuilder.RealFileLength(d.Path) ?? d.FileSizeBytes, PackageFileKind.VirtualDisk, compactable);
        }).ToList(), ct).ConfigureAwait(false);
        // The returned file list keeps the order of the disks from the inventory.
        return (vm, files);
    }

    /// <summary>Writes a file to a removable drive with unbuffered, write-through I/O: durable on the device.</summary>
    private static async Task WriteThroughAsync(string path, byte[] bytes, UsbDrive drive, CancellationToken ct)
    {
        // Nothing keeps the device open between files, so one that disconnected between the
        // capacity check and this call fails to open rather than to write: wait for it here
        // instead of failing the copy, so a reconnected drive is the same operation resuming.
        while (true)
        {
            // Each attempt starts from scratch: it creates the folder, recreates the file and
            // writes all the bytes.
            try
            {
                // Creates any parent folders of the relative configuration path on the drive.
                Directory.CreateDirectory(Path.GetDirectoryName(path)!);
                // FileMode.Create truncates an existing file, so a retry or a resumed job rewrites
                // small files completely.
                await using var fs = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None, 4096, FileOptions.WriteThrough | FileOptions.Asynchronous);
                await fs.WriteAsync(bytes, ct).ConfigureAwait(false);
                // An explicit flush to disk after the write-through write, so the call returns
                // only once the data is durable.
                fs.Flush(flushToDisk: true);
                return;
            }
            catch (IOException) when (!RemovableDrives.IsPresent(drive.Root, drive.SerialNumber))
            {
                // Retries every second while the drive is absent, matched by root and serial
                // number. An IOException while the drive is present propagates, and cancellation
                // ends the delay by throwing.
                await Task.Delay(1000, ct).ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// Sends each message both to the structured logger, tagged with the job id, and to the job's
    /// own log sink.
    /// </summary>
    private void Log(Guid jobId, IProgress<string> log, string message)
    {
        _logger.LogInformation("[package {Job}] {Message}", jobId, message);
        log.Report(message);
    }

    /// <summary>
    /// Only IOException and UnauthorizedAccessException are swallowed and logged as warnings; any
    /// other exception propagates.
    /// </summary>
    private void TryDeleteFolder(string folder)
    {
        try
        {
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, recursive: true);
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _logger.LogWarning(ex, "Could not remove {Folder}", folder);
        }
    }
}
