using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privilix.App.Services;
using Privilix.Core.Models;
using Privilix.Core.Packaging;
using Privilix.Core.Utilities;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Privilix.App.ViewModels;

/// <summary>
/// <para>
/// Backs the archive dialog for a virtual machine.
/// </para>
/// <para>
/// Everything that shapes the result is a plain property, and every change of one triggers a replan
/// (<see cref="PlanDialogViewModel.ReplanAsync"/>; the destination is debounced, the level and toggles replan
/// immediately) — so the dialog shows the file plan, the total / free-space estimate and any warnings before the user
/// has committed to anything. Each new replan cancels the in-flight predecessor, so the result always reflects the
/// options that are actually set.
/// </para>
/// </summary>
public sealed partial class ArchiveDialogViewModel : PlanDialogViewModel
{
    private readonly JobService _jobs;

    public ArchiveDialogViewModel(JobService jobs, VirtualMachine vm)
    {
        _jobs = jobs;
        Vm = vm;
        // Setting Destination here runs OnDestinationChanged, so the first plan is requested as
        // the dialog is built, debounced like any path edit.
        Destination = PackagePlanner.SuggestArchivePath(vm, DateTime.Now);
    }

    /// <summary>The VM being archived.</summary>
    public VirtualMachine Vm { get; }

    /// <summary>One line of context beside the heading — the VM's state, generation and footprint, so the user sees what is about to be packaged.</summary>
    public string VmSummary =>
        $"{Vm.State.ToDisplayString()}"
        + $" · {(Vm.Generation == VmGeneration.Generation2 ? "Generation 2" : "Generation 1")}"
        + $" · {Vm.HardDrives.Count} disk(s) · {ByteFormatter.Format(Vm.HardDrives.Sum(d => d.FileSizeBytes))} on disk";

    [ObservableProperty]
    private string? destination;

    /// <summary>
    /// Out-of-range values are clamped by Level, so 7 plans as maximum and -1 as fast.
    /// </summary>
    [ObservableProperty]
    private int levelIndex = 1; // 0 fast · 1 balanced · 2 maximum

    [ObservableProperty]
    private bool compactFirst = true;

    [ObservableProperty]
    private bool verify = true;

    /// <summary>
    /// The latest plan for these options — the file list, the total / free-space line and the size guess are all part
    /// of it, so the dialog shows what will actually be archived before the user commits to anything.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanStart))]
    public partial ArchivePlan? Plan { get; private set; }

    [ObservableProperty]
    public partial string TotalText { get; private set; } = "—";

    [ObservableProperty]
    public partial string EstimateText { get; private set; } = "—";

    [ObservableProperty]
    public partial string FreeText { get; private set; } = string.Empty;

    [ObservableProperty]
    public partial double FreeFraction { get; private set; }

    /// <summary>The rows of <see cref="Plan"/>'s file list, for the list view.</summary>
    public ObservableCollection<PackageFile> Files { get; } = [];

    /// <summary>Whether "Archive" may be enabled: the plan can run and no replan is pending.</summary>
    public override bool CanStart => Plan is { CanRun: true } && !IsPlanning;

    /// <summary>The chosen section — maps onto <see cref="ArchiveLevel"/> (0 fast · 1 balanced · 2 maximum).</summary>
    public ArchiveLevel Level => (ArchiveLevel)Math.Clamp(LevelIndex, 0, 2);

    protected override async Task PlanCoreAsync(CancellationToken ct)
    {
        var plan = await _jobs.PlanArchiveAsync(new ArchiveRequest
        {
            VmId = Vm.Id,
            DestinationPath = Destination?.Trim() ?? string.Empty,
            Level = Level,
            CompactFirst = CompactFirst,
            Verify = Verify,
        }, ct);
        // The planning service may finish without observing the token, so the check is needed even
        // when no exception was thrown.
        if (ct.IsCancellationRequested)
        {
            // A newer replan owns the dialog now — applying the stale result would publish a Plan for options that are
            // no longer set. The newer replan resets IsPlanning in its own finally block.
            return;
        }

        // Set before the issues so CanStart and the blocker text describe the same plan.
        Plan = plan;

        // Rebuilt in place rather than replaced, because the list view binds to this one
        // collection instance.
        Files.Clear();
        foreach (var file in plan.Files)
        {
            Files.Add(file);
        }

        SetIssues(plan.Blockers, plan.Warnings);

        TotalText = ByteFormatter.Format(plan.TotalBytes);
        EstimateText = "≈ " + ByteFormatter.Format(plan.EstimatedBytes);

        // A negative free-space value means the destination's free space could not be determined.
        if (plan.DestinationFreeBytes >= 0)
        {
            FreeText = $"{plan.DestinationFileSystem} · {ByteFormatter.Format(plan.DestinationFreeBytes)} free";
            // Share of free space the estimate uses, capped at 1; e.g. 3 GB estimated on 12 GB
            // free gives 0.25, and 20 GB on 12 GB gives 1. Zero free counts as full instead of
            // dividing by zero.
            FreeFraction = plan.DestinationFreeBytes == 0 ? 1 : Math.Clamp((double)plan.EstimatedBytes / plan.DestinationFreeBytes, 0, 1);
        }
        else
        {
            FreeText = "Free space unknown";
            FreeFraction = 0;
        }
    }

    // ---- Reactions ----
    // The destination is debounced by ReplanAsync; discrete choices replan immediately.
    protected override void OnPlanFailed() => Plan = null;

    /// <summary>
    /// Fire-and-forget is acceptable because ReplanAsync catches every exception and reports it as
    /// a blocker.
    /// </summary>
    partial void OnDestinationChanged(string? value) => _ = ReplanAsync();
    partial void OnLevelIndexChanged(int value) => _ = ReplanAsync(immediate: true);
    partial void OnCompactFirstChanged(bool value) => _ = ReplanAsync(immediate: true);
    partial void OnVerifyChanged(bool value) => _ = ReplanAsync(immediate: true);
}
