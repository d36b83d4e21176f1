/*
 * Simulates a Hyper-V rename against the in-memory demo model and reports the same progress steps
 * as a real rename. The plan is rebuilt through RenameSupport, using the model's folders and disks
 * to decide whether a target path is taken. The display name is then changed through the model,
 * and disk moves are only reported and recorded. A single Relocate call then moves folders and
 * disk paths, and the result is checked by reading the machine back. Any failure after preflight
 * calls Relocate with the old values and rethrows the error wrapped with a rollback note.
 */
using Privilix.Core.Abstractions;
using Privilix.Core.Renaming;
using Privilix.HyperV.Demo;

namespace Privilix.HyperV.Renaming;

/// <summary>
/// Walks the rename the real service runs, step for step, against the <see cref="DemoHyperVService"/>:
/// the plan is built again, the display name changes, the disks and folders move in the model, and
/// the result is verified from what the model then reports. Nothing on the host is touched.
/// </summary>
public sealed class DemoRenameService : IRenameService
{
    private readonly DemoHyperVService _demo;
    /// <summary>
    /// Pause awaited between simulated steps so progress is visible. It honours the cancellation
    /// token, so cancelling during a step inside the try block ends in rollback.
    /// </summary>
    private readonly TimeSpan _stepDelay;

    public DemoRenameService(DemoHyperVService demo, TimeSpan? stepDelay = null)
    {
        _demo = demo;
        _stepDelay = stepDelay ?? TimeSpan.FromMilliseconds(300);
    }

    /// <summary>Plans against the model: a path is taken when a demo machine's folder or disk is there.</summary>
    public Task<RenamePlan> PlanAsync(RenameRequest request, CancellationToken cancellationToken = default) =>
        RenameSupport.BuildPlanAsync(_demo, request, path => _demo.IsVmFolder(path) || _demo.FindDisk(path) is not null, cancellationToken);

    /// <summary>
    /// Returns the items that changed and the time measured from the start of preflight.
    /// </summary>
    public async Task<RenameResult> RenameAsync(RenamePlan plan, IProgress<RenameProgress> progress, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(plan);
        ArgumentNullException.ThrowIfNull(progress);
        var sw = System.Diagnostics.Stopwatch.StartNew();
        var vmId = plan.Request.VmId;
        void Step(RenameStep step, string message, double fraction = 0) => progress.Report(new RenameProgress(step, message, fraction));

        Step(RenameStep.Preflight, "Checking the VM and its files again");
        // The plan is rebuilt instead of trusted, so changes in the model since planning block the
        // run. Examples are another machine taking the name or the machine being removed. Only the
        // request of the passed plan is used.
        var fresh = await PlanAsync(plan.Request, cancellationToken).ConfigureAwait(false);
        if (!fresh.CanRun)
        {
            // Every blocker message is joined by single spaces into one exception; nothing has
            // been changed at this point.
            throw new InvalidOperationException(string.Join(" ", fresh.Blockers));
        }
        await Task.Delay(_stepDelay, cancellationToken).ConfigureAwait(false);
        Step(RenameStep.Preflight, "Preflight passed (Demo: nothing is written)", 1);

        var moved = new List<RenameItem>();
        try
        {
            if (fresh.RenamesDisplayName)
            {
                Step(RenameStep.RenameDisplayName, $"Renaming '{fresh.OldName}' to '{fresh.NewName}'");
                await _demo.RenameAsync(vmId, fresh.NewName, cancellationToken).ConfigureAwait(false);
                Step(RenameStep.RenameDisplayName, $"Display name is now '{fresh.NewName}'", 1);
            }

            if (fresh.Request.RenameFiles)
            {
                // Only disks whose path changes are reported here. Their fraction is i/count, so
                // three disks report 0, 0.33 and 0.67. The model's paths change later in Relocate.
                var disks = fresh.Disks.Where(d => d.Changes).ToList();
                for (var i = 0; i < disks.Count; i++)
                {
                    Step(RenameStep.RenameDevice, $"Renaming {disks[i].OldName} → {disks[i].NewPath}", (double)i / disks.Count);
                    await Task.Delay(_stepDelay, cancellationToken).ConfigureAwait(false);
                    moved.Add(disks[i]);
                }

                // Relocate gets every planned disk mapping, changed or not, so unchanged disks map
                // to themselves.
                if (fresh.MovesFiles)
                {
                    Step(RenameStep.MoveConfiguration, $"Moving the VM configuration to {fresh.NewRoot} (Hyper-V storage migration)");
                    await Task.Delay(_stepDelay, cancellationToken).ConfigureAwait(false);
                    // The model takes the new folders and disk paths in one step.
                    _demo.Relocate(vmId, fresh.NewName, fresh.NewRoot, fresh.NewSnapshotRoot, fresh.NewSmartPagingRoot,
                        fresh.Disks.ToDictionary(d => d.OldPath, d => d.NewPath, StringComparer.OrdinalIgnoreCase));
                    // Disks were already recorded in the loop above, so only the folder,
                    // checkpoint and smart-paging items that change are added.
                    moved.AddRange(fresh.Items.Where(i => i.Kind != RenameItemKind.Disk && i.Changes));
                    Step(RenameStep.MoveConfiguration, "Configuration moved", 1);
                }
            }

            Step(RenameStep.Verify, "Verifying the renamed VM");
            // A missing machine throws inside the try block and therefore triggers rollback.
            var after = await _demo.GetVirtualMachineAsync(vmId, cancellationToken).ConfigureAwait(false)
                ?? throw new InvalidOperationException("The VM disappeared from Hyper-V during the rename.");
            var problems = new List<string>();
            if (!string.Equals(after.Name, fresh.NewName, StringComparison.Ordinal))
            {
                problems.Add($"Hyper-V reports the name '{after.Name}'.");
            }
            if (fresh.Request.RenameFiles)
            {
                // Drive paths are cleaned before the case-insensitive lookup because the plan's
                // NewPath values were cleaned when the plan was built. Every planned disk, moved
                // or not, must still be attached.
                var onVm = new HashSet<string>(after.HardDrives.Select(h => RenamePlanner.Clean(h.Path)), StringComparer.OrdinalIgnoreCase);
                problems.AddRange(fresh.Disks.Where(d => !onVm.Contains(d.NewPath)).Select(d => $"{d.NewName} is not attached to the VM."));
            }
            if (problems.Count > 0)
            {
                throw new InvalidOperationException("Verification failed: " + string.Join(" ", problems));
            }
            Step(RenameStep.Verify, "Name, configuration and every disk verified", 1);
        }
        catch (Exception ex)
        {
            // The model is put back as it was: the old name, folders and disk paths.
            Step(RenameStep.Cleanup, "Rolling back");
            // The disk mapping is reversed (new to old), and the old name and roots are applied.
            // This runs even when the failure came before anything was relocated.
            _demo.Relocate(vmId, fresh.OldName, fresh.OldRoot, fresh.OldSnapshotRoot, fresh.OldSmartPagingRoot,
                fresh.Disks.ToDictionary(d => d.NewPath, d => d.OldPath, StringComparer.OrdinalIgnoreCase));
            // Cancellation gets a fixed message; any other error keeps its own text, and the
            // original exception stays as the inner exception.
            var message = ex is OperationCanceledException ? "Rename cancelled." : ex.Message;
            throw new InvalidOperationException($"{message} Everything was put back as it was.", ex);
        }

        // Only reported: the demo removes no folders.
        if (fresh.MovesConfiguration)
        {
            Step(RenameStep.Cleanup, $"Removing empty folders under {fresh.OldRoot}");
        }
        Step(RenameStep.Cleanup, "Done", 1);
        return new RenameResult(vmId, fresh.OldName, fresh.NewName, moved, [], [], null, sw.Elapsed);
    }
}
