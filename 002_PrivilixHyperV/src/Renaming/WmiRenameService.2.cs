/*
 * Renames a Hyper-V virtual machine and, when asked, renames its disk files and relocates its
 * configuration, snapshot and smart-paging folders through WMI. RenameAsync first rebuilds the
 * plan with PlanAsync and checks that no changing disk is open. It then applies each change in
 * turn and pushes an undo action for each one, re-reads the VM to verify the result, and finally
 * removes empty folders. RepointDisks and MoveStorage share one ManagementScope and the VmImporter
 * built on it, so all WMI work goes through the same connection.
 */
using System.Diagnostics;
using Privilix.Core;
using Privilix.Core.Abstractions;
using Privilix.Core.Models;
using Privilix.Core.Renaming;
using Privilix.HyperV.Wmi;
using Microsoft.Extensions.Logging;
using System.Management;

namespace Privilix.HyperV.Renaming;

public sealed class WmiRenameService : IRenameService
{
    /// <summary>
    /// Only storage attachments with this subtype are repointed, so other attachments that happen
    /// to share a path are skipped.
    /// </summary>
    private const string VhdSubType = "Microsoft:Hyper-V:Virtual Hard Disk";
    /// <summary>
    /// Filters settings queries to the VM's realized (live) settings object rather than any
    /// checkpoint's settings.
    /// </summary>
    private const string RealizedSystem = "Microsoft:Hyper-V:System:Realized";

    private readonly IHyperVService _hyperV;
    private readonly ILogger<WmiRenameService> _logger;
    private readonly VmImporter _wmi;
    private readonly ManagementScope _scope;

    public WmiRenameService(IHyperVService hyperV, ILoggerFactory loggerFactory)
    {
        ArgumentNullException.ThrowIfNull(loggerFactory);
        _hyperV = hyperV;
        _logger = loggerFactory.CreateLogger<WmiRenameService>();
        _scope = WmiHelpers.CreateScope();
        _wmi = new VmImporter(_scope, _logger);
    }

    /// <summary>
    /// RenameAsync calls this again before acting, so a plan shown earlier is never executed as-is.
    /// </summary>
    public Task<RenamePlan> PlanAsync(RenameRequest request, CancellationToken cancellationToken = default)
        => RenameSupport.BuildPlanAsync(_hyperV, request, RenameSupport.RealExists, cancellationToken);

    public async Task<RenameResult> RenameAsync(RenamePlan plan, IProgress<RenameProgress> progress, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(plan);
        ArgumentNullException.ThrowIfNull(progress);

        var sw = Stopwatch.StartNew();
        var vmId = plan.Request.VmId;
        var warnings = new List<string>();

        // Every message is logged and forwarded; fraction defaults to 0 at the start of a step,
        // and callers pass 1 when the step finishes.
        void Report(RenameStep step, string message, double fraction = 0)
        {
            _logger.LogInformation("[rename {Vm}] {Message}", vmId, message);
            progress.Report(new RenameProgress(step, message, fraction));
        }

        // Always re-plan right before changing anything: the world may have moved on since the
        // preview, and a stale plan could put one VM's disks on top of another's.
        Report(RenameStep.Preflight, "Checking the VM and its files again");
        var fresh = await PlanAsync(plan.Request, cancellationToken).ConfigureAwait(false);
        // A blocked plan throws here, before the try block, so there is nothing to roll back;
        // blockers are joined with spaces into one message.
        if (!fresh.CanRun)
        {
            throw new InvalidOperationException(string.Join(" ", fresh.Blockers));
        }

        // Opening each disk read/write tells us whether anything still has it open: a parent disk
        // of another VM, one mounted in Windows, or a VM that is not fully off.
        if (fresh.Request.RenameFiles)
        {
            // Only disks whose path actually changes are checked; unchanged disks may stay open.
            foreach (var disk in fresh.Disks.Where(d => d.Changes))
            {
                EnsureNotInUse(disk.OldPath);
            }
        }

        // Null when neither files nor the name change, for example a request that only renames
        // files that already have their target names.
        var undoScript = fresh.MovesFiles || fresh.RenamesDisplayName ? RenameSupport.WriteUndoScript(vmId, fresh) : null;
        Report(RenameStep.Preflight, undoScript is null ? "Preflight passed" : $"Preflight passed · undo script: {undoScript}", 1);

        // Undo actions run last-in-first-out, so later steps such as the configuration move are
        // reversed before the disk moves they depend on. Each action passes CancellationToken.None
        // so that a cancelled rename can still be reversed.
        var undo = new Stack<(string What, Action Undo)>();
        var moved = new List<RenameItem>();

        try
        {
            if (fresh.RenamesDisplayName)
            {
                Report(RenameStep.RenameDisplayName, $"Renaming '{fresh.OldName}' to '{fresh.NewName}'");
                await _hyperV.RenameAsync(vmId, fresh.NewName, cancellationToken).ConfigureAwait(false);
                // Pushed only after the rename succeeds, so a rename that failed is not reverted.
                undo.Push(("display name", () => _hyperV.RenameAsync(vmId, fresh.OldName, CancellationToken.None).GetAwaiter().GetResult()));
                Report(RenameStep.RenameDisplayName, $"Display name is now '{fresh.NewName}'", 1);
            }

            if (fresh.Request.RenameFiles)
            {
                var disks = fresh.Disks.Where(d => d.Changes).ToList();
                if (disks.Count > 0)
                {
                    for (var i = 0; i < disks.Count; i++)
                    {
                        var disk = disks[i];
                        Report(RenameStep.RenameFiles, $"Renaming {Path.GetFileName(disk.OldPath)} → {disk.NewPath}", (double) i / disks.Count);
                        Directory.CreateDirectory(Path.GetDirectoryName(disk.NewPath)!);
                        File.Move(disk.OldPath, disk.NewPath);
                        // Each move pushes its own undo, so a failure on the third disk moves back
                        // only the first two.
                        undo.Push(($"disk {disk.NewName}", () => File.Move(disk.NewPath, disk.OldPath)));
                        moved.Add(disk);
                    }

                    // Tell Hyper-V where each disk now lives. Nothing is written to a .vmcx or .vhdx.
                    RepointDisks(vmId, disks.ToDictionary(d => d.OldPath, d => d.NewPath, StringComparer.OrdinalIgnoreCase), cancellationToken);
                    // The reverse map is pushed only after the forward repoint has succeeded.
                    undo.Push(("disk attachments", () => RepointDisks(vmId, disks.ToDictionary(d => d.NewPath, d => d.OldPath, StringComparer.OrdinalIgnoreCase), CancellationToken.None)));

                    // Messages from granting the VM access to the new paths go to the same
                    // progress stream, and any warnings are collected for the result.
                    _wmi.GrantVmAccess(vmId, disks.Select(d => d.NewPath), warnings,
                        m => Report(RenameStep.RenameFiles, m));
                    Report(RenameStep.RenameFiles, $"{disks.Count} disk file(s) renamed and re-attached", 1);
                }

                // A storage migration is needed if any of the three roots changes; paths are
                // compared case-insensitively, as Windows paths are.
                if (fresh.MovesConfiguration || !string.Equals(fresh.OldSnapshotRoot, fresh.NewSnapshotRoot, StringComparison.OrdinalIgnoreCase)
                    || !string.Equals(fresh.OldSmartPagingRoot, fresh.NewSmartPagingRoot, StringComparison.OrdinalIgnoreCase))
                {
                    Report(RenameStep.MoveConfiguration, $"Moving the VM configuration to {fresh.NewRoot} (Hyper-V storage migration)");
                    Directory.CreateDirectory(fresh.NewRoot);
                    // A blank snapshot or paging root falls back to the new main root.
                    MoveStorage(vmId, fresh.NewRoot, Or(fresh.NewSnapshotRoot, fresh.NewRoot), Or(fresh.NewSmartPagingRoot, fresh.NewRoot),
                        new Progress<int>(p => Report(RenameStep.MoveConfiguration, $"Moving the VM configuration · {p} %", p / 100.0)), cancellationToken);
                    // Migrating back uses the old roots with the same fallback and no progress
                    // reporter.
                    undo.Push(("configuration", () => MoveStorage(vmId, fresh.OldRoot, Or(fresh.OldSnapshotRoot, fresh.OldRoot), Or(fresh.OldSmartPagingRoot, fresh.OldRoot), null, CancellationToken.None)));
                    // The migration carries every non-disk item with it, so all changed ones are
                    // recorded as moved.
                    moved.AddRange(fresh.Items.Where(i => i.Kind != RenameItemKind.DiskFile && i.Changes));
                    Report(RenameStep.MoveConfiguration, "Configuration moved", 1);
                }
            }

            Report(RenameStep.Verify, "Verifying the renamed VM");
            // A missing VM throws inside the try block, which triggers rollback.
            var after = await _hyperV.GetVirtualMachineAsync(vmId, cancellationToken).ConfigureAwait(false)
                ?? throw new InvalidOperationException("The VM disappeared from Hyper-V during the rename.");

            var problems = new List<string>();
            // The name is compared case-sensitively, unlike paths, so a change only in letter case
            // must also be reflected.
            if (!string.Equals(after.Name, fresh.NewName, StringComparison.Ordinal))
            {
                problems.Add($"Hyper-V reports the name '{after.Name}'.");
            }
            if (fresh.Request.RenameFiles)
            {
                // Clean normalizes the reported location before comparing it with the planned
                // root.
                if (fresh.MovesConfiguration && !string.Equals(RenamePlanner.Clean(after.ConfigurationLocation), fresh.NewRoot, StringComparison.OrdinalIgnoreCase))
                {
                    problems.Add($"Hyper-V reports the configuration in {after.ConfigurationLocation}.");
                }
                var attached = new HashSet<string>(after.HardDrives.Select(h => RenamePlanner.Clean(h.Path)), StringComparer.OrdinalIgnoreCase);
                // Every disk in the plan is checked, not only changed ones, so each must be
                // attached at its NewPath and exist on disk.
                foreach (var disk in fresh.Disks)
                {
                    if (!attached.Contains(disk.NewPath))
                    {
                        problems.Add($"{disk.NewName} is not attached to the VM.");
                    }
                    else if (!File.Exists(disk.NewPath))
                    {
                        problems.Add($"{disk.NewPath} does not exist.");
                    }
                }
            }

            if (problems.Count > 0)
            {
                // Thrown inside the try block so that a failed verification rolls back like any
                // other failure.
                throw new InvalidOperationException("Verification failed: " + string.Join(" ", problems));
            }
            Report(RenameStep.Verify, "Name, configuration and every disk verified", 1);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Deep rename of {Vm} failed; rolling back {Steps} step(s)", vmId, undo.Count);
            var rollbackProblems = new List<string>();
            while (undo.Count > 0)
            {
                var step = undo.Pop();
                // Each undo runs in its own try block, so one failing step does not stop the
                // remaining ones; failures are collected for the message.
                try
                {
                    Report(RenameStep.Cleanup, $"Rolling back the {step.What}");
                    step.Undo();
                }
                catch (Exception inner)
                {
                    _logger.LogError(inner, "Rollback of {What} failed", step.What);
                    rollbackProblems.Add($"{step.What}: {inner.Message}");
                }
            }

            // A cancellation gets a fixed summary instead of the exception text; the original
            // exception is kept as the inner exception.
            var cancelled = ex is OperationCanceledException;
            var summary = cancelled ? "Rename cancelled." : ex.Message;
            // Callers always receive InvalidOperationException, whether the rename failed or was
            // cancelled.
            throw new InvalidOperationException(
                rollbackProblems.Count == 0
                    ? $"{summary} Everything was put back as it was."
                    : $"{summary} Rolling back did not fully succeed ({string.Join("; ", rollbackProblems)}). Run the undo script {undoScript} to finish.",
                ex);
        }

        var leftover = new List<string>();
        // Runs only after verification succeeded; files left in the old root become a warning, not
        // a failure.
        if (fresh.MovesConfiguration)
        {
            Report(RenameStep.Cleanup, $"Removing empty folders under {fresh.OldRoot}");
            leftover = RenameSupport.RemoveEmptyFolders(fresh.OldRoot);
            if (leftover.Count > 0)
            {
                warnings.Add($"{fresh.OldRoot} still holds {leftover.Count} file(s) that do not belong to the VM's configuration or disks (for example ISO images). They were left in place.");
            }
        }
        Report(RenameStep.Cleanup, "Done", 1);

        return new RenameResult(vmId, fresh.OldName, fresh.NewName, moved, leftover, warnings, undoScript, sw.Elapsed);
    }

    /// <summary>Uses the recorded snapshot/paging location, or the main one for files that have never been rooted anywhere else.</summary>
    private static string Or(string? value, string fallback)
        => string.IsNullOrWhiteSpace(value) ? fallback : value;

    /// <summary>
    /// Fails with a readable reason unless the file can be opened read/write without sharing.
    /// The underlying sharing violation stays attached as the inner exception.
    /// </summary>
    private static void EnsureNotInUse(string path)
    {
        try
        {
            // Opening with FileShare.None fails with IOException while any other handle is open;
            // the stream is closed at once. An UnauthorizedAccessException is not an IOException
            // and passes through unwrapped.
            using var stream = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
        }
        catch (IOException ex)
        {
            throw new InvalidOperationException(
                $"{Path.GetFileName(path)} is in use (mounted in Windows, open in another program, or the VM is not really off): {ex.Message}", ex);
        }
    }

    private void RepointDisks(Guid vmId, Dictionary<string, string> map, CancellationToken ct)
    {
        // The GUID is upper-cased for the query, in the same way as in MoveStorage.
        using var settings = _wmi.QueryFirst($"SELECT * FROM Msvm_VirtualSystemSettingData WHERE VirtualSystemType = '{RealizedSystem}' AND VirtualSystemIdentifier = '{vmId.ToString().ToUpperInvariant()}'")
            ?? throw new InvalidOperationException("The VM's settings were not found.");

        // The storage attachments are what Hyper-V uses to find each disk, not the file itself.
        var attachments = new List<string>();
        // The tripled braces in the interpolated string produce literal braces around the settings
        // path, as ASSOCIATORS OF requires.
        foreach (ManagementObject attachment in _wmi.QueryAll($"ASSOCIATORS OF {{{settings.Path.RelativePath}}} WHERE ResultClass = Msvm_StorageAllocationSettingData").OfType<ManagementObject>())
        {
            using (attachment)
            {
                if (WmiHelpers.GetString(attachment, "ResourceSubType") != VhdSubType)
                {
                    continue;
                }
                // Only the first HostResource entry is read; after Clean, it is looked up
                // case-insensitively through the map's comparer.
                var current = RenamePlanner.Clean(WmiHelpers.GetStringArray(attachment, "HostResource").FirstOrDefault());
                if (!map.TryGetValue(current, out var repointed))
                {
                    continue;
                }
                attachment["HostResource"] = new[] { repointed };
                // Each modified attachment is serialized as CIM DTD 2.0 text, which is the form
                // passed to ModifyResourceSettings.
                attachments.Add(attachment.GetText(TextFormat.CimDtd20));
            }
        }
        // Nothing has been sent yet, so a mismatch aborts without changes. Example: for 3 mapped
        // disks with only 2 attachments found, the message reads "Found 2 of 3".
        if (attachments.Count != map.Count)
        {
            throw new InvalidOperationException($"Found {attachments.Count} of {map.Count} disk attachments to update.");
        }

        using var service = _wmi.ManagementService();
        using var inParameters = service.GetMethodParameters("ModifyResourceSettings");
        inParameters["ResourceSettings"] = attachments.ToArray();
        // All matched attachments are updated in one call, and the resulting job is awaited with
        // the caller's token.
        using var result = service.InvokeMethod("ModifyResourceSettings", inParameters, null);
        _wmi.WaitForJob(result, "Re-attach renamed disks", ct);
    }

    /// <summary>
    /// Relocates a VM through Hyper-V's own storage-migration service. Hyper-V updates the
    /// configuration and any snapshot files it references; the VM stays off.
    /// </summary>
    private void MoveStorage(Guid vmId, string configRoot, string snapshotRoot, string pagingRoot, IProgress<int>? progress, CancellationToken ct)
    {
        // Both queries use the same upper-cased identifier.
        var id = vmId.ToString().ToUpperInvariant();
        using var computer = _wmi.QueryFirst($"SELECT * FROM Msvm_ComputerSystem WHERE Name = '{id}'")
            ?? throw new InvalidOperationException("The VM was not found.");
        using var settings = _wmi.QueryFirst($"SELECT * FROM Msvm_VirtualSystemSettingData WHERE VirtualSystemType = '{RealizedSystem}' AND VirtualSystemIdentifier = '{id}'")
            ?? throw new InvalidOperationException("The VM's settings were not found.");

        // These roots are changed only on the in-memory copy; they reach Hyper-V as
        // NewSystemSettingData in the migration call.
        settings["ConfigurationDataRoot"] = configRoot;
        settings["SnapshotDataRoot"] = snapshotRoot;
        settings["SwapFileDataRoot"] = pagingRoot;

        using var service = _wmi.QueryFirst("SELECT * FROM Msvm_VirtualSystemMigrationService")
            ?? throw new InvalidOperationException("Hyper-V storage migration (Msvm_VirtualSystemMigrationService) is not available on this host.");
        using var migrationClass = new ManagementClass(_scope, new ManagementPath("Msvm_VirtualSystemMigrationSettingData"), null);
        using var migration = migrationClass.CreateInstance();
        migration!["MigrationType"] = (ushort) 0x8001; // storage-only

        // The short name is tried first; a form that Hyper-V rejects with
        // "Invalid parameter (32773)" moves on to the next one.
        Exception? lastFailure = null;
        // Destinations are tried in order: the machine name, then "localhost", then no destination
        // at all.
        foreach (var destination in new[] { Environment.MachineName, "localhost", null as string })
        {
            // Fresh parameters are built for each attempt, so nothing carries over from a rejected
            // destination.
            using var inParameters = service.GetMethodParameters("MigrateVirtualSystemToHost");
            inParameters["ComputerSystem"] = computer.Path.Path;
            inParameters["DestinationHost"] = destination;
            inParameters["MigrationSettingData"] = migration.GetText(TextFormat.CimDtd20);
            inParameters["NewSystemSettingData"] = settings.GetText(TextFormat.CimDtd20);
            try
            {
                using var result = service.InvokeMethod("MigrateVirtualSystemToHost", inParameters, null);
                _wmi.WaitForJob(result, "Move VM configuration", ct, progress);
                // The first accepted destination ends the method.
                return;
            }
            catch (InvalidOperationException ex) when (ex.Message.Contains("Invalid parameter", StringComparison.OrdinalIgnoreCase)
                                                       || ex.Message.Contains("32773", StringComparison.Ordinal))
            {
                _logger.LogInformation(ex, "Storage migration rejected destination host {Destination}; trying the next form", destination ?? "(none)");
                lastFailure = ex;
            }
        }
        // When every form is rejected, the last rejection is rethrown.
        throw lastFailure ?? new InvalidOperationException("Hyper-V refused the storage migration.");
    }
}
