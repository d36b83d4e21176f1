/*
 * Clones a Hyper-V VM. It re-plans against the current state, exports the configuration into the
 * destination, and copies and verifies the disks through FileCopyEngine while mapping its progress
 * onto the job. The configuration is then imported as a planned VM, pointed at the copied disks,
 * realized, granted disk access and optionally started. The realized flag and the planned path
 * decide cleanup: a failure before realization destroys the planned VM and empties the
 * destination, while a failure afterwards leaves everything in place and rethrows.
 */
using System.Diagnostics;
using System.Management;
using Privilix.Core.Abstractions;
using Privilix.Core.Cloning;
using Privilix.Core.Jobs;
using Privilix.Core.Models;
using Privilix.Core.Utilities;
using Privilix.CopyEngine;
using Privilix.HyperV.Wmi;
using Microsoft.Extensions.Logging;

namespace Privilix.HyperV.Cloning;

/// <summary>
/// Export configuration → copy and verify every file → re-ID the registration
/// → register. If anything fails before the clone actually exists, what was
/// created is removed again; the source VM is never touched.
/// </summary>
public sealed class WmiCloneService(IHyperVService hyperV, ILoggerFactory loggerFactory) : ICloneService
{
    private readonly ILogger<WmiCloneService> _logger = loggerFactory.CreateLogger<WmiCloneService>();
    /// <summary>
    /// A single WMI scope is created per service instance and reused for every export, import and
    /// realize call.
    /// </summary>
    private readonly VmImporter _importer = new(WmiHelpers.CreateScope(), loggerFactory.CreateLogger<WmiCloneService>());

    /// <summary>
    /// Plans against the real filesystem: file lengths from disk, free space and format from
    /// VolumeProbe, and a directory check for existing entries.
    /// </summary>
    public Task<ClonePlan> PlanAsync(CloneRequest request, CancellationToken cancellationToken = default) =>
        ClonePlanBuilder.BuildAsync(hyperV, request, ClonePlanBuilder.RealFileLength, VolumeProbe.Probe, ClonePlanBuilder.RealDestinationHasFiles, cancellationToken);

    public async Task<CloneResult> CloneAsync(
        Guid jobId,
        ClonePlan plan,
        IProgress<JobProgress> progress,
        IProgress<string> log,
        PauseController pause,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(plan);
        var request = plan.Request;
        var target = request.DestinationFolder;
        var sw = Stopwatch.StartNew();
        var warnings = new List<string>();

        progress.Report(ClonePlanBuilder.Step(jobId, JobPhase.ExportingConfig, 0.005, "Checking the source VM", plan.TotalBytes));

        // Re-verify now; planning happened earlier and the world may have changed.
        var fresh = await PlanAsync(request, cancellationToken).ConfigureAwait(false);

        // Blockers are joined with spaces into the exception message. This happens before the try
        // block, so nothing has been created and no cleanup runs.
        if (!fresh.CanRun) throw new InvalidOperationException(string.Join(" ", fresh.Blockers));
        LogMessage($"Source {plan.SourceName} is Off; {fresh.Files.Count} disk(s), {ByteFormatter.Format(fresh.TotalBytes)} to copy.");

        // Recorded before CreateDirectory so cleanup knows whether to delete the folder itself or
        // only its contents.
        var createdTarget = !Directory.Exists(target);
        Directory.CreateDirectory(target);
        // plannedPath and realized are set inside the registration step and read by the catch
        // block to choose the cleanup.
        string? plannedPath = null;
        var realized = false;

        try
        {
            // --- 1. Export configuration only -----------------------------------
            progress.Report(ClonePlanBuilder.Step(jobId, JobPhase.ExportingConfig, 0.015, "Exporting configuration", plan.TotalBytes));
            LogMessage("Exporting configuration only (no disks) with Hyper-V…");

            // The WMI export blocks, so it runs on the thread pool.
            await Task.Run(() => _importer.ExportConfiguration(request.SourceVmId, target, cancellationToken), cancellationToken)
                .ConfigureAwait(false);

            // The export is searched recursively and the first .vmcx found is used, wherever
            // Hyper-V placed it under the target.
            var vmcx = Directory.EnumerateFiles(target, "*.vmcx", SearchOption.AllDirectories).FirstOrDefault()
                ?? throw new InvalidOperationException("Hyper-V reported a successful export but no .vmcx configuration file was found in the destination.");

            LogMessage("Configuration exported: " + Path.GetRelativePath(target, vmcx));

            // --- 2. Copy and verify the disks -----------------------------------
            var engine = new FileCopyEngine(new CopyEngineOptions { Verify = request.VerifyCopy }, loggerFactory.CreateLogger<FileCopyEngine>());
            // Copies come from the fresh plan, so files that changed since the original plan are
            // copied at their current paths.
            var items = fresh.Files.Select(f => new CopyItem(f.SourcePath, f.DestinationPath)).ToList();
            LogMessage($"Copying {items.Count} disk(s) with unbuffered I/O ({engine.Options.ChunkBytes / 1024 / 1024} MiB chunks{(request.VerifyCopy ? ", verification on" : string.Empty)}).");

            // InlineProgress forwards each engine report synchronously, mapped into the 3%..97%
            // band of the job.
            var copy = await engine.CopyAsync(items, new InlineProgress<CopyProgress>(p => progress.Report(ClonePlanBuilder.Map(jobId, p, items.Count))), pause, cancellationToken).ConfigureAwait(false);

            foreach (var file in copy.Files)
            {
                LogMessage($"{Path.GetFileName(file.Destination)}: {ByteFormatter.Format(file.Length)}, xxh128 {file.Hash}{(file.Verified ? " ✓ verified" : string.Empty)}");
            }

            if (copy.Retries > 0)
            {
                warnings.Add($"{copy.Retries} transient I/O error(s) were retried successfully.");
            }

            // This is the last cancellation check. Everything after it runs to completion or
            // fails.
            cancellationToken.ThrowIfCancellationRequested();

            // --- 3. Re-ID and register ------------------------------------------
            // Not cancellable past this point: a half-registered VM is worse
            // than a finished one, and both steps are quick.
            progress.Report(ClonePlanBuilder.Step(jobId, JobPhase.ImportingConfig, 0.975, "Registering the clone with Hyper-V", plan.TotalBytes));
            LogMessage("Importing the configuration as a new virtual machine (new ID)…");

            // Keys are normalized source paths compared case-insensitively. The lookup returns
            // null for any disk in the configuration that is not in the plan.
            var diskMap = fresh.Files.ToDictionary(
                f => VmImporter.Normalize(f.SourcePath), f => f.DestinationPath, StringComparer.OrdinalIgnoreCase);

            var newId = Guid.Empty;

            // The configuration is imported as a planned VM: it is reconfigured
            // first and only then realized.
            await Task.Run(() =>
            {
                // Snapshots for the clone are placed under the destination folder.
                plannedPath = _importer.ImportPlanned(vmcx, Path.Combine(target, "Snapshots"));

                newId = _importer.ConfigurePlanned(plannedPath, request.NewName, request.RegenerateMacAddresses, target,
                    current => diskMap.TryGetValue(VmImporter.Normalize(current), out var file) ? file : null,
                    warnings, LogMessage);

                LogMessage("Realizing the virtual machine…");
                _importer.Realize(plannedPath);
                // Set only after Realize returns, so an exception inside Realize still triggers
                // full cleanup.
                realized = true;
            }, CancellationToken.None).ConfigureAwait(false);

            LogMessage($"Registered {request.NewName} ({newId}).");

            // Runs after registration, so any failure here reaches the catch block with realized
            // true and nothing is removed.
            _importer.GrantVmAccess(newId,
                fresh.Files.Select(f => f.DestinationPath),
                warnings,
                LogMessage);

            if (request.StartAfterClone)
            {
                LogMessage("Starting " + request.NewName + "…");

                try
                {
                    await hyperV.RequestStateChangeAsync(newId, VmStateRequest.Start, cancellationToken: cancellationToken).ConfigureAwait(false);
                }
                catch (Exception ex) when (ex is InvalidOperationException or ManagementException)
                {
                    warnings.Add("The clone was created but did not start: " + ex.Message);
                }
            }

            progress.Report(ClonePlanBuilder.Step(jobId, JobPhase.Completed, 1, "Completed", plan.TotalBytes));

            // Reports the byte count the engine actually copied, not the planned total.
            return new CloneResult(newId, request.NewName, target, sw.Elapsed, copy.Bytes, request.VerifyCopy, warnings);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Clone {Job} failed", jobId);

            if (!realized)
            {
                // Nothing registered yet: undo our own footprint. The source VM
                // is never modified in any path.
                if (plannedPath is not null)
                {
                    // Removes the imported planned VM so no unrealized registration is left
                    // behind.
                    _importer.TryDestroyPlanned(plannedPath);
                }

                // Without this the destination keeps the partial export and copied disks.
                CleanDestination(target, createdTarget);
                LogMessage("Cleaned up: the destination was emptied and nothing was registered. The source VM was not changed.");
            }

            // After registration the clone is real: keep whatever exists so the
            // administrator can inspect or retry the part that failed.
            throw;
        }

        // Every message goes both to the structured log, tagged with the job ID, and to the job's
        // user-visible log.
        void LogMessage(string message)
        {
            _logger.LogInformation("[clone {Job}] {Message}", jobId, message);
            log.Report(message);
        }
    }

    /// <summary>
    /// A folder this job created is deleted outright. A folder that already existed has every entry
    /// inside it removed, including any that were there before the clone.
    /// </summary>
    private void CleanDestination(string target, bool createdTarget)
    {
        try
        {
            if (!Directory.Exists(target))
            {
                return;
            }

            if (createdTarget)
            {
                Directory.Delete(target, recursive: true);
            }
            else
            {
                foreach (var entry in Directory.EnumerateFileSystemEntries(target))
                {
                    if (Directory.Exists(entry))
                    {
                        Directory.Delete(entry, recursive: true);
                    }
                    else
                    {
                        File.Delete(entry);
                    }
                }
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _logger.LogWarning(ex, "Could not fully clean {Target}", target);
        }
    }
}
