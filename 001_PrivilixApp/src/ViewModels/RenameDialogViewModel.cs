/*
 * Turns a typed VM name and the deep-rename switch into a debounced, cancellable plan from the
 * rename service, then runs that plan and reports its phases. Each change to NewName or
 * DeepRename, and each callback from a preview row, calls SchedulePlan. SchedulePlan cancels the
 * previous background planning, waits briefly, asks the service for a plan and posts the result
 * back to the UI thread, where only the newest request is applied. Apply rebuilds or updates the
 * preview rows and the blocker and warning lists. RunAsync builds the step list from the current
 * plan, runs the rename on a worker thread and maps progress reports onto the steps; after that no
 * further planning happens.
 */
using Privilix.Core.Abstractions;
using Privilix.Core.Models;
using Privilix.Core.Renaming;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI.Dispatching;
using System.Collections.ObjectModel;

namespace Privilix.App.ViewModels;

/// <summary>
/// Drives the "Rename VM" dialog: a live preview of the Hyper-V display name, the configuration
/// folder and every disk as the name is typed, and then the stepwise rename with its log.
/// </summary>
public sealed partial class RenameDialogViewModel : ObservableObject
{
    private readonly IRenameService _service;
    private readonly string? _busyReason;
    /// <summary>
    /// Captured at construction, so the view model has to be created on the UI thread that planning
    /// results are posted back to.
    /// </summary>
    private readonly DispatcherQueue _dispatcher = DispatcherQueue.GetForCurrentThread();
    /// <summary>
    /// Cancels the pending planning task when a newer one is scheduled.
    /// </summary>
    private CancellationTokenSource? _planCts;
    /// <summary>
    /// Incremented on every schedule; a result is applied only while its captured version still
    /// matches, so a slow older plan that finishes after a newer request cannot overwrite it.
    /// </summary>
    private int _planVersion;

    public RenameDialogViewModel(IRenameService service, VirtualMachine vm, string? busyReason)
    {
        ArgumentNullException.ThrowIfNull(vm);
        _service = service;
        Vm = vm;
        _busyReason = busyReason;
        // Assigning through the generated property runs OnNewNameChanged, so a plan is already
        // scheduled here whenever the name differs from null; Start then replaces it with a fresh
        // one.
        NewName = vm.Name;
    }

    public VirtualMachine Vm { get; }

    /// <summary>The planned changes shown in the preview.</summary>
    public ObservableCollection<RenamePreviewRow> Rows { get; } = [];
    /// <summary>
    /// Holds the busy reason and the plan's blockers, or only the error message when planning
    /// threw.
    /// </summary>
    public ObservableCollection<string> Blockers { get; } = [];
    public ObservableCollection<string> Warnings { get; } = [];

    /// <summary>What the phases did, ticked off as they complete.</summary>
    public ObservableCollection<RenameStepRow> Steps { get; } = [];

    /// <summary>The name the VM should get; every change schedules a new plan.</summary>
    [ObservableProperty]
    public partial string? NewName { get; set; }

    /// <summary>Rename the configuration folder and the disks to follow the new name.</summary>
    [ObservableProperty]
    public partial bool DeepRename { get; set; } = true;

    /// <summary>The plan is shown and can be revised; nothing has been started yet.</summary>
    public bool IsEditing => !IsRunning && !IsFinished;
    /// <summary>
    /// Rows changes do not notify this on their own, which is why Apply raises it explicitly.
    /// </summary>
    public bool HasRows => Rows.Count > 0;

    /// <summary>At least one change is needed and nothing blocks it; the dialog's primary button.</summary>
    public bool CanStart
    {
        get
        {
            var plan = Plan;
            // Also false while a newer plan is being worked out, so a plan that no longer matches
            // the typed name cannot be started.
            return plan is not null && plan.CanRun && _busyReason is null
                && !IsPlanning && !IsRunning && !IsFinished;
        }
    }

    /// <summary>One line describing what the rename will (or would) do.</summary>
    public string Summary
    {
        get
        {
            var plan = Plan;
            if (plan is null)
            {
                return "Working out the plan…";
            }

            if (!plan.Request.RenameFiles)
            {
                return "Only the name shown in Hyper-V changes. Folders and files keep their names.";
            }

            // For example, a changed display name, a moved folder and two changed disks give
            // "Renames the display name, VM folder and configuration, 2 disk files." followed by
            // the same-volume note.
            var disks = plan.Disks.Count(d => d.Changes);
            var parts = new List<string>();
            if (plan.RenamesDisplayName)
            {
                parts.Add("display name");
            }

            if (plan.MovesConfiguration)
            {
                parts.Add("VM folder and configuration");
            }

            if (disks > 0)
            {
                parts.Add(disks == 1 ? "1 disk file" : $"{disks} disk files");
            }

            return parts.Count == 0
                ? "Nothing changes."
                : "Renames the " + string.Join(", ", parts) + ". Same-volume moves: no data is copied, it takes seconds.";
        }
    }

    /// <summary>The plan the rename will run, or null while it cannot be made yet.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanStart), nameof(Summary), nameof(HasRows))]
    public partial RenamePlan? Plan { get; private set; }

    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanStart))]
    public partial bool IsPlanning { get; private set; }

    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanStart), nameof(IsEditing))]
    public partial bool IsRunning { get; private set; }

    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanStart), nameof(IsEditing))]
    public partial bool IsFinished { get; private set; }

    /// <summary>True once everything is renamed and verified.</summary>
    [ObservableProperty] public partial bool Succeeded { get; private set; }
    [ObservableProperty] public partial string ResultTitle { get; private set; } = string.Empty;
    [ObservableProperty] public partial string ResultText { get; private set; } = string.Empty;
    [ObservableProperty] public partial string? UndoScriptPath { get; private set; }

    public RenameResult? Result { get; private set; }

    /// <summary>Starts planning as soon as the dialog opens.</summary>
    public void Start() => SchedulePlan();

    partial void OnNewNameChanged(string? value) => SchedulePlan();

    partial void OnDeepRenameChanged(bool value) => SchedulePlan();

    // ---------------------------------------------------------------------- planning

    private void SchedulePlan()
    {
        // Once a run has started or ended, edits no longer replan, so the plan that ran stays on
        // screen.
        if (IsRunning || IsFinished)
        {
            return;
        }

        _planCts?.Cancel();
        _planCts = new CancellationTokenSource();
        var token = _planCts.Token;
        // Captured before the task starts so the callbacks below can compare it with the latest
        // version.
        var version = ++_planVersion;
        IsPlanning = true;

        // Disk renames the user typed overrule the derived ones.
        var edits = Rows.Where(r => r.IsDisk && r.IsUserEdited)
                        .ToDictionary(r => r.OldPath, r => r.EditableName, StringComparer.OrdinalIgnoreCase);
        // Read here on the UI thread, so the background task works with the values as they were
        // when it was scheduled.
        var name = NewName ?? string.Empty;
        var deep = DeepRename;

        // A keystroke within the delay cancels the token and ends this task with
        // OperationCanceledException, so only the last of a quick burst of edits reaches the
        // service.
        _ = Task.Run(async () =>
        {
            try
            {
                await Task.Delay(220, token);   // let the user finish typing
                var plan = await _service.PlanAsync(
                    new RenameRequest(Vm.Id, name, deep) { DiskFileNames = edits }, token);
                // Runs Apply on the UI thread, and only if no newer schedule happened in the
                // meantime.
                _dispatcher.TryEnqueue(() =>
                {
                    if (version == _planVersion)
                    {
                        Apply(plan);
                    }
                });
            }
            catch (OperationCanceledException)
            {
                // A newer plan replaced this one.
            }
            catch (Exception ex)
            {
                // Clears Plan so that CanStart turns false, and shows the message as the only
                // blocker; the preview rows are left as they were.
                _dispatcher.TryEnqueue(() =>
                {
                    if (version == _planVersion)
                    {
                        Blockers.Clear();
                        Blockers.Add(ex.Message);
                        Plan = null;
                        IsPlanning = false;
                    }
                });
            }
        }, token);
    }

    private void Apply(RenamePlan plan)
    {
        // Every disk file is listed even when its name stays the same, together with every other
        // item that changes.
        var changes = plan.Items.Where(i => i.Changes || i.Kind == RenameItemKind.File).ToList();
        // Rows are reused when count, kinds and old paths match in the same order. For example,
        // typing one more letter changes only the new paths, so the existing row objects bound to
        // the view are updated rather than replaced.
        var reuse = Rows.Count == changes.Count
            && Rows.Zip(changes).All(p => p.First.Kind == p.Second.Kind && p.First.OldPath == p.Second.OldPath);

        if (reuse)
        {
            foreach (var (row, item) in Rows.Zip(changes))
            {
                row.Update(item, true);
            }
        }
        else
        {
            Rows.Clear();
            foreach (var item in changes)
            {
                // Each new row gets a callback that ignores its argument and reschedules the plan.
                Rows.Add(new RenamePreviewRow(item, _ => SchedulePlan()));
            }
        }

        Blockers.Clear();
        if (_busyReason is not null)
        {
            Blockers.Add(_busyReason);
        }

        // An unchanged name does not repeat the "nothing would change" blocker.
        var nameUnchanged = string.Equals((NewName ?? string.Empty).Trim(), Vm.Name, StringComparison.Ordinal);
        foreach (var blocker in plan.Blockers)
        {
            // The blocker is dropped only when the trimmed name equals the current name exactly
            // and the message begins with that prefix; any other blocker is always kept.
            if (!nameUnchanged || !blocker.StartsWith("Nothing would change", StringComparison.Ordinal))
            {
                Blockers.Add(blocker);
            }
        }

        Warnings.Clear();
        foreach (var warning in plan.Warnings)
        {
            Warnings.Add(warning);
        }

        // Set after the lists are filled, so CanStart, Summary and HasRows are re-read against the
        // complete state.
        Plan = plan;
        IsPlanning = false;
        // Raised again in case the setter saw an equal plan and sent no change notification.
        OnPropertyChanged(nameof(HasRows));
    }

    // ---------------------------------------------------------------------- applying

    public async Task RunAsync()
    {
        var plan = Plan;
        if (plan is null || !plan.CanRun || IsRunning)
        {
            return;
        }

        // Steps follow the fixed order Preflight, RenameVm, RenameDisks, MoveConfiguration,
        // Verify, Cleanup. For example, a display-name-only change gives Preflight, RenameVm,
        // Verify and Cleanup.
        Steps.Clear();
        Steps.Add(new RenameStepRow(RenameStep.Preflight, "Check the VM, its files and write the undo script"));
        if (plan.RenamesDisplayName)
        {
            Steps.Add(new RenameStepRow(RenameStep.RenameVm, "Rename the VM in Hyper-V"));
        }

        if (plan.Request.RenameFiles && plan.Disks.Any(d => d.Changes))
        {
            Steps.Add(new RenameStepRow(RenameStep.RenameDisks, "Rename the disk files and re-attach them"));
        }

        // The configuration step appears when any item that is not a disk file changes.
        if (plan.Request.RenameFiles && plan.Items.Any(i => i.Kind != RenameItemKind.File && i.Changes))
        {
            Steps.Add(new RenameStepRow(RenameStep.MoveConfiguration, "Move the configuration with Hyper-V storage migration"));
        }

        Steps.Add(new RenameStepRow(RenameStep.Verify, "Verify the name, folders and every disk"));
        Steps.Add(new RenameStepRow(RenameStep.Cleanup, "Remove the empty old folders"));

        IsRunning = true;
        // Progress captures the UI thread's synchronization context here, so this callback runs on
        // the UI thread although the service reports from a worker.
        var progress = new Progress<RenameProgress>(p =>
        {
            // Reports for a step that is not listed are ignored.
            var at = Steps.ToList().FindIndex(s => s.Step == p.Step);
            if (at < 0)
            {
                return;
            }

            // A report for a later step marks every earlier step done unless it failed. For
            // example, a report for the step at index 2 completes the steps at 0 and 1.
            for (var i = 0; i < at; i++)
            {
                if (Steps[i].State != RenameStepState.Failed)
                {
                    Steps[i].State = RenameStepState.Done;
                    Steps[i].Fraction = 1;
                }
            }

            Steps[at].State = p.Fraction >= 1 ? RenameStepState.Done : RenameStepState.Active;
            Steps[at].Detail = p.Message;
            Steps[at].Fraction = p.Fraction;
        });

        try
        {
            // An exception from the service is rethrown here and lands in the catch block.
            Result = await Task.Run(() => _service.RenameAsync(plan, progress));
            // Steps that never sent a report are also ticked off once the service returns.
            foreach (var step in Steps)
            {
                step.State = RenameStepState.Done;
                step.Fraction = 1;
            }

            Succeeded = true;
            UndoScriptPath = Result.UndoScriptPath;
            ResultTitle = Result.OldName + " is now " + Result.NewName;
            var diskFiles = Result.Moved.Count(m => m.Kind == RenameItemKind.File);
            // For example: "Renamed in 4.2 s: folder <new root>, 2 disk file(s), verified.",
            // followed by any warnings from the result.
            ResultText = (plan.Request.RenameFiles
                    ? $"Renamed in {Result.Elapsed.TotalSeconds:0.0} s: " +
                      (plan.MovesConfiguration ? $"folder {plan.NewRoot}, " : string.Empty) + $"{diskFiles} disk file(s), verified."
                    : "Display name changed.")
                + (Result.Warnings.Count > 0 ? " " + string.Join(" ", Result.Warnings) : string.Empty);
        }
        catch (Exception ex)
        {
            // Only the step in progress is marked failed; done steps stay done and unreached ones
            // keep their state.
            foreach (var step in Steps.Where(s => s.State == RenameStepState.Active))
            {
                step.State = RenameStepState.Failed;
            }

            Succeeded = false;
            ResultTitle = "Rename failed";
            ResultText = ex.Message;
        }
        finally
        {
            // IsFinished is set on success and failure alike, which turns IsEditing and CanStart
            // false and stops SchedulePlan from replanning.
            IsRunning = false;
            IsFinished = true;
        }
    }
}
