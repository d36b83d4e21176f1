/*
 * Renames a Hyper-V VM and, on request, its disk files and configuration folder, undoing every
 * finished step if a later one fails. PlanAsync hands plan building to RenameSupport. RenameAsync
 * rebuilds that plan and refuses a blocked one. It then renames the display name, renames and
 * re-attaches disks, runs storage migration and checks what Hyper-V reports. Each successful
 * change pushes its inverse onto an undo stack that the catch block unwinds. The VmImporter and
 * StorageMigration helpers share one WMI scope made in the constructor, and empty old folders are
 * removed only after verification passes.
 */
using Privilix.Core.Abstractions;
using Privilix.Core.Renaming;
using Privilix.HyperV.Wmi;
using Microsoft.Extensions.Logging;
using System.IO;

namespace Privilix.HyperV.Renaming;

/// <summary>Renames a VM and the files behind it from the WMI management service (ROOT\Virtualization\v2), PowerShell-free.
///
/// The plan is built again and checked before anything is changed, and a plan that cannot run is refused with its blockers.
/// Moving the configuration goes through Hyper-V storage migration onto the new folder.</summary>
public sealed class WmiRenameService : IRenameService
{
    private readonly IHyperVService _hyperV;
    private readonly ILogger<WmiRenameService> _logger;
    private readonly VmImporter _wmi;
    private readonly StorageMigration _storage;

    /// <summary>
    /// One scope from WmiHelpers.CreateScope is passed to both helpers, and StorageMigration also
    /// receives the importer, so both talk to Hyper-V through the same connection.
    /// </summary>
    public WmiRenameService(IHyperVService hyperV, ILoggerFactory loggerFactory)
    {
        ArgumentNullException.ThrowIfNull(loggerFactory);
        _hyperV = hyperV;
        _logger = loggerFactory.CreateLogger<WmiRenameService>();

        var scope = WmiHelpers.CreateScope();
        _wmi = new VmImporter(scope, _logger);
        _storage = new StorageMigration(_wmi, scope, _logger);
    }

    /// <summary>
    /// Hands the service, the request and RenameSupport.RealExists to RenameSupport.BuildPlanAsync,
    /// which does all of the planning.
    /// </summary>
    public Task<RenamePlan> PlanAsync(RenameRequest request, CancellationToken cancellationToken = default) =>
        RenameSupport.BuildPlanAsync(_hyperV, request, RenameSupport.RealExists, cancellationToken);

    public async Task<RenameResult> RenameAsync(RenamePlan plan, IProgress<RenameProgress> progress,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(plan);
        ArgumentNullException.ThrowIfNull(progress);

        var sw = System.Diagnostics.Stopwatch.StartNew();
        var vmId = plan.Request.VmId;
        var warnings = new List<string>();
        // Last in, first out, so rollback reverses changes in the opposite order they were made;
        // each entry pairs a label for messages with a synchronous inverse action.
        var undo = new Stack<(string What, Action Do)>();

        // Logs and reports one progress message; callers pass 0 at the start of a phase and 1 when
        // it completes.
        void Step(RenameStep step, string message, double fraction = 0)
        {
            _logger.LogInformation("[rename {Vm}] {Message}", vmId, message);
            progress.Report(new RenameProgress(step, message, fraction));
        }

        // 1. Check it all again, and make sure no disk to be renamed is in use.
        Step(RenameStep.Preflight, "Checking the VM and its files again");
        // Only plan.Request is taken from the caller's plan; everything after this point uses the
        // rebuilt plan, so changes made since planning are caught.
        var fresh = await PlanAsync(plan.Request, cancellationToken).ConfigureAwait(false);
        if (!fresh.CanRun)
        {
            // Thrown before any change is made, so there is nothing to roll back and the caller
            // sees the blockers joined by spaces.
            throw new InvalidOperationException(string.Join(" ", fresh.Blockers));
        }

        if (fresh.Request.RenameFiles)
        {
            foreach (var disk in fresh.Disks.Where(d => d.Changes))
            {
                // Every changing disk is checked before the first change, so a locked file stops
                // the rename up front rather than halfway through.
                EnsureNotInUse(disk.OldPath);
            }
        }

        // The undo script is written only when files move or the display name changes; otherwise
        // it stays null.
        var undoScript = fresh.MovesFiles || fresh.RenamesDisplayName
            ? RenameSupport.WriteUndoScript(vmId, fresh)
            : null;
        Step(RenameStep.Preflight, undoScript is null
            ? "Preflight passed"
            : $"Preflight passed · undo script: {undoScript}", 1);

        // Collects the items that were actually moved, for the result returned on success.
        var moved = new List<RenameItem>();
        try
        {
            // 2. The display name.
            if (fresh.RenamesDisplayName)
            {
                Step(RenameStep.RenameDisplayName, $"Renaming '{fresh.OldName}' to '{fresh.NewName}'");
                await _hyperV.RenameAsync(vmId, fresh.NewName, cancellationToken).ConfigureAwait(false);
                // The inverse is pushed only after the rename succeeds, so a failed step is never
                // undone. It uses CancellationToken.None so a cancelled token cannot abort the
                // rollback, and it blocks because undo actions are synchronous.
                undo.Push(("display name", () => _hyperV.RenameAsync(vmId, fresh.OldName, CancellationToken.None).GetAwaiter().GetResult()));
                Step(RenameStep.RenameDisplayName, $"Display name is now '{fresh.NewName}'", 1);
            }

            if (fresh.Request.RenameFiles)
            {
                // 3. Disks: plain file renames first (the attachments still point at the old paths), then the attachments.
                var disks = fresh.Disks.Where(d => d.Changes).ToList();
                if (disks.Count > 0)
                {
                    for (var i = 0; i < disks.Count; i++)
                    {
                        var d = disks[i];
                        Step(RenameStep.RenameDevice, $"Renaming {Path.GetFileName(d.OldPath)} → {d.NewPath}", (double)i / disks.Count);
                        // Creates the destination folder first so the move has a place to land.
                        Directory.CreateDirectory(Path.GetDirectoryName(d.NewPath)!);
                        File.Move(d.OldPath, d.NewPath);
                        // One undo entry per disk: if the third of five moves fails, only the
                        // first two are moved back.
                        undo.Push(($"disk {d.NewName}", () => File.Move(d.NewPath, d.OldPath)));
                        moved.Add(d);
                    }

                    // Maps old paths to new ones case-insensitively, matching Windows paths; e.g.
                    // an attachment at C:\VMs\A.vhdx is pointed at its renamed file.
                    RepointDisks(vmId, disks.ToDictionary(d => d.OldPath, d => d.NewPath, StringComparer.OrdinalIgnoreCase), cancellationToken);
                    // The inverse swaps keys and values, pointing the attachments back at the old
                    // paths.
                    undo.Push(("disk attachments", () => RepointDisks(vmId, disks.ToDictionary(d => d.NewPath, d => d.OldPath, StringComparer.OrdinalIgnoreCase), CancellationToken.None)));
                    // Grants the VM access to the renamed files; messages go through Step and
                    // problems are added to warnings. No undo entry is pushed for this.
                    _wmi.GrantVmAccess(vmId, disks.Select(d => d.NewPath), warnings, m => Step(RenameStep.RenameDevice, m));
                    Step(RenameStep.RenameDevice, $"{disks.Count} disk file(s) renamed and re-attached", 1);
                }

                // 4. Configuration folder: VM Storage Migration, onto the new folder, in both directions so the undo is the same call.
                if (fresh.MovesConfiguration
                    || !string.Equals(fresh.OldSnapshotRoot, fresh.NewSnapshotRoot, StringComparison.OrdinalIgnoreCase)
                    || !string.Equals(fresh.OldSmartPagingRoot, fresh.NewSmartPagingRoot, StringComparison.OrdinalIgnoreCase))
                {
                    // Migration runs when the configuration root changes or when the snapshot or
                    // smart paging roots differ, compared case-insensitively.
                    Step(RenameStep.MoveConfiguration, $"Moving the VM configuration to {fresh.NewRoot} (Hyper-V storage migration)");
                    Directory.CreateDirectory(fresh.NewRoot);
                    // Empty snapshot or paging roots fall back to the new configuration root
                    // through Or; a migration progress of 45 becomes a fraction of 0.45.
                    MoveStorage(vmId, fresh.NewRoot, Or(fresh.NewSnapshotRoot, fresh.NewRoot), Or(fresh.NewSmartPagingRoot, fresh.NewRoot),
                        new Progress<int>(p => Step(RenameStep.MoveConfiguration, $"Moving the VM configuration · {p} %", p / 100.0)), cancellationToken);
                    // The undo is the same migration aimed back at the old roots, without progress
                    // reporting.
                    undo.Push(("configuration", () => MoveStorage(vmId, fresh.OldRoot, Or(fresh.OldSnapshotRoot, fresh.OldRoot), Or(fresh.OldSmartPagingRoot, fresh.OldRoot), null, CancellationToken.None)));
                    // Records the non-disk items that change.
                    moved.AddRange(fresh.Items.Where(i => i.Kind != RenameItemKind.Disk && i.Changes));
                    Step(RenameStep.MoveConfiguration, "Configuration moved", 1);
                }
            }

            // 5. Confirm, through the same frontend, that Hyper-V reports what we set.
            Step(RenameStep.Verify, "Verifying the renamed VM");
            // A missing VM throws inside the try block, so the catch rolls everything back.
            var after = await _hyperV.GetVirtualMachineAsync(vmId, cancellationToken).ConfigureAwait(false)
                ?? throw new InvalidOperationException("The VM disappeared from Hyper-V during the rename.");
            var problems = new List<string>();
            // Compared ordinally, so a name that differs only in case still counts as a problem.
            if (!string.Equals(after.Name, fresh.NewName, StringComparison.Ordinal))
            {
                problems.Add($"Hyper-V reports the name '{after.Name}'.");
            }

            if (fresh.Request.RenameFiles)
            {
                // The reported location is passed through RenamePlanner.Clean before comparing, so
                // formatting differences are not flagged.
                if (fresh.MovesConfiguration && !string.Equals(RenamePlanner.Clean(after.ConfigurationLocation), fresh.NewRoot, StringComparison.OrdinalIgnoreCase))
                {
                    problems.Add($"Hyper-V reports the configuration in {after.ConfigurationLocation}.");
                }

                // Every disk in the plan is checked, not only those that changed: first that
                // Hyper-V has it attached, then that the file exists.
                var onVm = new HashSet<string>(after.HardDrives.Select(h => RenamePlanner.Clean(h.Path)), StringComparer.OrdinalIgnoreCase);
                foreach (var item in fresh.Disks)
                {
                    if (!onVm.Contains(item.NewPath))
                    {
                        problems.Add($"{item.NewName} is not attached to the VM.");
                    }
                    else if (!File.Exists(item.NewPath))
                    {
                        problems.Add($"{item.NewPath} does not exist.");
                    }
                }
            }

            if (problems.Count > 0)
            {
                // This throw leads to a full rollback, just like a failure in any earlier step.
                throw new InvalidOperationException("Verification failed: " + string.Join(" ", problems));
            }

            Step(RenameStep.Verify, "Name, configuration and every disk verified", 1);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Deep rename of {Vm} failed; rolling back {Steps} step(s)", vmId, undo.Count);
            var rollbackProblems = new List<string>();
            while (undo.Count > 0)
            {
                // Each undo runs in its own try block, so one failed undo does not stop the rest;
                // failures are collected for the message.
                var (what, action) = undo.Pop();
                try
                {
                    Step(RenameStep.Cleanup, $"Rolling back the {what}");
                    action();
                }
                catch (Exception rollback)
                {
                    _logger.LogError(rollback, "Rollback of {What} failed", what);
                    rollbackProblems.Add($"{what}: {rollback.Message}");
                }
            }

            // The original exception is kept as the inner exception; if any undo failed, the
            // message points at the undo script.
            var message = ex is OperationCanceledException ? "Rename cancelled." : ex.Message;
            throw new InvalidOperationException(rollbackProblems.Count == 0
                ? $"{message} Everything was put back as it was."
                : $"{message} Rolling back did not fully succeed ({string.Join("; ", rollbackProblems)}). Run the undo script {undoScript} to finish.", ex);
        }

        // After the move the old folder may still hold files that never belonged to the configuration or the disks.
        // Remove whatever is empty by now; report the rest, do not delete it.
        var notRemoved = new List<string>();
        if (fresh.MovesConfiguration)
        {
            Step(RenameStep.Cleanup, $"Removing empty folders under {fresh.OldRoot}");
            // Runs outside the try block, so a cleanup problem never triggers a rollback of the
            // finished rename.
            notRemoved = RenameSupport.RemoveEmptyFolders(fresh.OldRoot);
            if (notRemoved.Count > 0)
            {
                warnings.Add($"{fresh.OldRoot} still holds {notRemoved.Count} file(s) that do not belong to the VM's configuration or disks (for example ISO images). They were left in place.");
            }
        }

        Step(RenameStep.Cleanup, "Done", 1);
        return new RenameResult(vmId, fresh.OldName, fresh.NewName, moved, notRemoved, warnings, undoScript, sw.Elapsed);
    }

    /// <summary>
    /// Returns the fallback for null, empty or whitespace values.
    /// </summary>
    internal static string Or(string value, string fallback) => string.IsNullOrWhiteSpace(value) ? fallback : value;

    private static void EnsureNotInUse(string path)
    {
        try
        {
            // Opening for read and write with FileShare.None fails with an IOException if any
            // other handle is open; other exceptions are not caught here.
            using var _ = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
        }
        catch (IOException ex)
        {
            throw new InvalidOperationException($"{Path.GetFileName(path)} is in use (mounted in Windows, open in another program, or the VM is not really off): {ex.Message}", ex);
        }
    }

    private void RepointDisks(Guid vmId, Dictionary<string, string> pathsByKey, CancellationToken ct) => _storage.RepointDisks(vmId, pathsByKey, ct);

    /// <summary>
    /// Forwards to StorageMigration.MoveStorage, passing null for its fifth argument.
    /// </summary>
    private void MoveStorage(Guid vmId, string configRoot, string snapshotRoot, string pagingRoot, IProgress<int>? progress, CancellationToken ct) => _storage.MoveStorage(vmId, configRoot, snapshotRoot, pagingRoot, null, progress, ct);
}
