/*
 * Drives the dialog that copies one virtual machine's disks to a USB drive. It scans for drives
 * through JobService, picks one, and turns the user's options into a UsbCopyRequest that
 * JobService plans as a preflight. Any change to the drive or an option calls the base class's
 * ReplanAsync. The PlanCoreAsync override then stores the plan, its blockers and warnings, and the
 * space figures the view shows. Formatting goes through the same service, then rescans and
 * replans.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Privilix.App.Services;
using Privilix.Core.Models;
using Privilix.Core.Packaging;
using Privilix.Core.Utilities;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Privilix.App.ViewModels;

/// <summary>Pick a USB drive, pick a copy mode, copy the disks onto it — with an honest preflight.</summary>
public sealed partial class UsbCopyDialogViewModel : PlanDialogViewModel
{
    /// <summary>
    /// One service handles scanning, formatting and planning.
    /// </summary>
    private readonly JobService _jobs;

    public UsbCopyDialogViewModel(JobService jobs, VirtualMachine vm)
    {
        _jobs = jobs;
        Vm = vm;

        // The scan is not awaited here, so the drive list fills in after construction, and picking
        // a drive then triggers a replan.
        RefreshDrivesAsync();
    }

    public VirtualMachine Vm { get; }

    public ObservableCollection<UsbDrive> Drives { get; } = [];

    public string VmSummary => Vm.State.ToDisplayString() + " · " +
                               Vm.HardDrives.Count + " disk(s) · " +
                               ByteFormatter.Format(Vm.HardDrives.Sum(d => d.FileSizeBytes), 1) + " on disk";

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasDrive))]
    public partial UsbDrive? SelectedDrive { get; set; }

    /// <summary>0 = mirror, 1 = archive.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsArchiveMode))]
    public partial int ModeIndex { get; set; }

    [ObservableProperty]
    public partial int LevelIndex { get; set; }

    [ObservableProperty]
    public partial bool Verify { get; set; } = true;

    [ObservableProperty]
    public partial bool CheckCapacity { get; set; }

    [ObservableProperty]
    public partial bool EjectWhenDone { get; set; } = true;

    /// <summary>
    /// CanStart, NeedsFormat and PrimaryText all read Plan, so each plan change notifies them.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanStart), nameof(NeedsFormat), nameof(PrimaryText))]
    public partial UsbCopyPlan? Plan { get; private set; }

    [ObservableProperty]
    public partial string DestinationText { get; private set; } = string.Empty;

    [ObservableProperty]
    public partial string SpaceText { get; private set; } = string.Empty;

    [ObservableProperty]
    public partial double SpaceFraction { get; private set; }

    [ObservableProperty]
    public partial string NoDrivesText { get; private set; } = string.Empty;

    /// <summary>True while a drive is being formatted.</summary>
    [ObservableProperty]
    public partial bool IsFormatting { get; private set; }

    public bool HasDrive => SelectedDrive is not null;

    public bool IsArchiveMode => ModeIndex == 1;

    public bool NeedsFormat => Plan?.NeedsFormat ?? false;

    public override bool CanStart => Plan is { CanRun: true } && !IsPlanning && !IsFormatting;

    /// <summary>
    /// With no plan, the lifted comparison null &gt; 0 is false, so the text falls back to "Copy to
    /// USB".
    /// </summary>
    public string PrimaryText => Plan?.ResumableBytes > 0 ? "Resume copy" : "Copy to USB";

    /// <summary>(Re)scans USB drives off the UI thread, keeping the current pick when it's still there.</summary>
    public async Task RefreshDrivesAsync()
    {
        // The root is captured before Drives is cleared so the same drive can be reselected from
        // the new scan.
        var previous = SelectedDrive?.Root;

        // The searching message only appears when there is nothing listed yet.
        if (Drives.Count == 0)
        {
            NoDrivesText = "Looking for USB drives…";
        }

        var scan = await _jobs.ListUsbDrivesAsync();

        Drives.Clear();
        foreach (var drive in scan.Drives)
        {
            Drives.Add(drive);
        }

        // For example, NotResponding of "E:\" and "F:\" yields " E:, F: did not answer and were
        // skipped."
        var wedged = scan.NotResponding.Count == 0
            ? string.Empty
            : $" {string.Join(", ", scan.NotResponding.Select(r => r.TrimEnd('\\')))} did not answer and {(scan.NotResponding.Count == 1 ? "was" : "were")} skipped.";

        NoDrivesText = (Drives.Count == 0
            ? "No USB drive found. Plug one in, wait a few seconds, then click Rescan."
            : string.Empty) + wedged;

        // Keep the pick if it's still plugged in; otherwise prefer a drive that isn't FAT32,
        // then whatever is there.
        var keep = Drives.FirstOrDefault(d => d.Root == previous);
        // Assigning a different drive runs OnSelectedDriveChanged, which replans.
        SelectedDrive = keep ?? Drives.FirstOrDefault(d => !d.IsFat32) ?? Drives.FirstOrDefault();

        // If the selection was already null, the setter sees no change and raises no handler, so
        // the replan is requested explicitly.
        if (SelectedDrive is null)
        {
            // No drive: still produce a plan, so the dialog can say why copying is blocked.
            ReplanAsync(true);
        }
    }

    /// <summary>Formats the selected drive to exFAT, then replans.</summary>
    public async Task FormatSelectedAsync(string label)
    {
        if (SelectedDrive is not { } drive)
        {
            return;
        }

        IsFormatting = true;
        // CanStart is computed, so it must be raised by hand whenever IsFormatting flips.
        OnPropertyChanged(nameof(CanStart));
        try
        {
            // After formatting, the drive's file system and free space differ, so the list is
            // rescanned, and the selection is kept by Root.
            await _jobs.FormatUsbAsync(drive.Root, "exFAT", label);
            await RefreshDrivesAsync();
        }
        finally
        {
            IsFormatting = false;
            OnPropertyChanged(nameof(CanStart));
        }

        // The replan runs after the finally block, so the flag is already cleared when the new
        // plan arrives.
        await ReplanAsync(true);
    }

    public UsbCopyRequest BuildRequest() =>
        new()
        {
            VmId = Vm.Id,
            DriveRoot = SelectedDrive?.Root ?? string.Empty,
            Mode = IsArchiveMode ? UsbCopyMode.Archive : UsbCopyMode.Mirror,
            Level = (ArchiveLevel)Math.Clamp(LevelIndex, 0, 2),
            Verify = Verify,
            CheckAuthenticity = CheckCapacity,
            EjectWhenDone = EjectWhenDone
        };

    protected override async Task PlanCoreAsync(CancellationToken ct)
    {
        var result = await _jobs.PlanUsbAsync(BuildRequest(), ct);
        // A cancelled, superseded plan is dropped here so it cannot overwrite newer results.
        if (ct.IsCancellationRequested)
        {
            return;
        }

        Plan = result;
        SetIssues(result.Blockers, result.Warnings);

        // An empty destination is shown as a dash.
        DestinationText = string.IsNullOrEmpty(result.Destination) ? "—" : result.Destination;

        if (result.Drive is { } drive)
        {
            SpaceText = $"Needs ≈ {ByteFormatter.Format(result.RequiredBytes, 1)}" +
                        (result.Request.Mode == UsbCopyMode.Archive ? " (estimated)" : string.Empty) +
                        $" · {ByteFormatter.Format(drive.FreeBytes, 1)} free of {ByteFormatter.Format(drive.TotalBytes, 1)}";

            // With 6 GB required and 4 GB free, the ratio of 1.5 clamps to 1. With zero or
            // negative free space, the bar is full and no division happens.
            SpaceFraction = drive.FreeBytes <= 0 ? 1 : Math.Clamp(result.RequiredBytes / (double)drive.FreeBytes, 0, 1);
        }
        else
        {
            SpaceText = string.Empty;
            SpaceFraction = 0;
        }
    }

    /// <summary>
    /// Clearing the plan makes CanStart false until a plan succeeds.
    /// </summary>
    protected override void OnPlanFailed() => Plan = null;

    /// <summary>
    /// Every field that goes into BuildRequest replans on change, so the preflight always matches
    /// the request that would run.
    /// </summary>
    partial void OnSelectedDriveChanged(UsbDrive? value) => ReplanAsync(true);

    partial void OnModeIndexChanged(int value) => ReplanAsync(true);

    partial void OnLevelIndexChanged(int value) => ReplanAsync(true);

    partial void OnVerifyChanged(bool value) => ReplanAsync(true);

    partial void OnCheckCapacityChanged(bool value) => ReplanAsync(true);

    partial void OnEjectWhenDoneChanged(bool value) => ReplanAsync(true);
}
