/*
 * Drives the delete dialog. Each change of the method index or the verify option starts a new plan
 * request to the job service, and a returned plan fills the file list, the issues and the summary
 * texts. Start is allowed only when the plan can run, no planning is in progress, and the
 * confirmation text matches the VM name exactly. A failed plan clears the plan and the files, so
 * CanStart turns false until a later plan succeeds.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using Privilix.App.Services;
using Privilix.Core.Deletion;
using Privilix.Core.Models;
using Privilix.Core.Utilities;

namespace Privilix.App.ViewModels;

/// <summary>
/// Backs the delete dialog: the method and verify options replan through the job service, and the
/// VM's name typed back confirms the deletion.
/// </summary>
public sealed partial class DeleteDialogViewModel : PlanDialogViewModel
{
    /// <summary>
    /// Used here only to request plans; the dialog itself starts nothing.
    /// </summary>
    private readonly JobService _jobs;

    public DeleteDialogViewModel(JobService jobs, VirtualMachine vm)
    {
        _jobs = jobs;
        Vm = vm;
    }

    public VirtualMachine Vm { get; }

    /// <summary>
    /// Sums FileSizeBytes over every hard drive of the VM, so the figure is space on disk, not the
    /// disks' virtual size.
    /// </summary>
    public string VmSummary =>
        $"{Vm.State.ToDisplayString()} · {Vm.HardDrives.Count} disk(s) · {ByteFormatter.Format(Vm.HardDrives.Sum(d => d.FileSizeBytes))} on disk";

    public string ConfirmHeader => $"Type {Vm.Name} to confirm";

    /// <summary>0 secure erase · 1 delete files · 2 remove from Hyper-V (files kept).</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Method), nameof(IsSecure), nameof(PrimaryText))]
    public partial int MethodIndex { get; set; }

    [ObservableProperty]
    public partial bool VerifyErase { get; set; } = true;

    /// <summary>
    /// Each keystroke re-evaluates IsConfirmed and with it CanStart.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsConfirmed), nameof(CanStart))]
    public partial string ConfirmText { get; set; } = string.Empty;

    /// <summary>
    /// Only PlanCoreAsync and OnPlanFailed set this, and each change re-raises CanStart.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanStart))]
    public partial DeletePlan? Plan { get; private set; }

    [ObservableProperty]
    public partial string SummaryText { get; private set; } = string.Empty;

    [ObservableProperty]
    public partial string CountsText { get; private set; } = string.Empty;

    [ObservableProperty]
    public partial string EstimateText { get; private set; } = string.Empty;

    /// <summary>
    /// Shows a dash until the first plan arrives.
    /// </summary>
    [ObservableProperty]
    public partial string BigNumber { get; private set; } = "—";

    [ObservableProperty]
    public partial string BigNumberLabel { get; private set; } = string.Empty;

    public ObservableCollection<DeletionFile> Files { get; } = [];

    /// <summary>
    /// Index 1 gives DeleteFiles and 2 gives RemoveFromHyperV; 0 and any other index fall back to
    /// SecureErase.
    /// </summary>
    public DeleteMethod Method => MethodIndex switch
    {
        1 => DeleteMethod.DeleteFiles,
        2 => DeleteMethod.RemoveFromHyperV,
        _ => DeleteMethod.SecureErase,
    };

    public bool IsSecure => Method is DeleteMethod.SecureErase or DeleteMethod.SecureErase3Pass;

    public string PrimaryText => IsSecure ? "Erase" : Method == DeleteMethod.RemoveFromHyperV ? "Remove" : "Delete";

    /// <summary>
    /// Trims the typed text and then compares it case-sensitively: for a VM named Web01, " Web01 "
    /// confirms but "web01" does not.
    /// </summary>
    public bool IsConfirmed => string.Equals(ConfirmText.Trim(), Vm.Name, StringComparison.Ordinal);

    public override bool CanStart => Plan is { CanRun: true } && !IsPlanning && IsConfirmed;

    /// <summary>
    /// The replan task is discarded rather than awaited, so the property setter returns at once.
    /// </summary>
    partial void OnMethodIndexChanged(int value) => _ = ReplanAsync(immediate: true);

    partial void OnVerifyEraseChanged(bool value) => _ = ReplanAsync(immediate: true);

    protected override async Task PlanCoreAsync(CancellationToken ct)
    {
        var plan = await _jobs.PlanDeleteAsync(new DeleteRequest { VmId = Vm.Id, Method = Method, VerifyErase = VerifyErase }, ct);
        // A cancelled request leaves the plan already shown untouched.
        if (ct.IsCancellationRequested) return;

        Plan = plan;
        // The bound collection is refilled in place rather than replaced, so the list keeps its
        // binding.
        Files.Clear();
        foreach (var file in plan.Files) Files.Add(file);
        SetIssues(plan.Blockers, plan.Warnings);

        SummaryText = $"{DeletePlanner.ShortName(plan.Method)} · {DeletePlanner.Standard(plan.Method)}";
        CountsText = $"{plan.RemoveCount} file(s) · {ByteFormatter.Format(plan.RemoveBytes)} removed · {plan.KeepCount} kept";
        // There are three cases. With overwrite passes it shows their count and bytes, plus
        // "verified" when the plan verifies. Without passes but with files to remove, it deletes
        // without overwriting. Otherwise nothing is removed and the files stay.
        EstimateText = plan.Passes.Count > 0
            ? $"{plan.Passes.Count} overwrite pass(es) · {ByteFormatter.Format(plan.WriteBytes)} to write{(plan.Verify ? " · verified" : string.Empty)}"
            : plan.RemoveCount > 0 ? "Files are deleted without overwriting" : "Files stay where they are";
        // Secure methods show the bytes to overwrite and the others the bytes to remove.
        BigNumber = ByteFormatter.Format(IsSecure ? plan.EraseBytes : plan.RemoveBytes);
        BigNumberLabel = IsSecure ? "to overwrite" : "to delete";
    }

    protected override void OnPlanFailed()
    {
        // Clearing the plan makes CanStart false, and clearing the files empties the list until a
        // later plan succeeds.
        Plan = null;
        Files.Clear();
    }
}
