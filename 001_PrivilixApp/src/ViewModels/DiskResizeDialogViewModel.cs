using System.Collections.ObjectModel;
using Privilix.App.Services;
using Privilix.Core;
using Privilix.Core.Abstractions;
using Privilix.Core.DiskResize;
using Privilix.Core.Models;
using Privilix.Core.Utilities;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Privilix.App.ViewModels;

/// <summary>
/// Drives the Resize disk dialog: pick a disk, look at the measured facts, then plan and watch a resize.
/// </summary>
/// <remarks>
/// The rules, the possible states and the sentences a user reads come from <see cref="DiskResizePlanner"/>.
/// Here a chosen direction and a number of gibibytes are turned into a plan, shown, run, and afterwards
/// the result is shown.
/// </remarks>
public sealed partial class DiskResizeDialogViewModel : ObservableObject
{
    private readonly IDiskResizeService _service;
    private readonly VmInventoryService _inventory;
    private readonly string _busyReason;
    private CancellationTokenSource? _inspectCts;

    /// <summary>Creates the viewmodel for <paramref name="vm"/>'s disks.</summary>
    /// <param name="chosenPath">The disk pressed in the grid, if any.</param>
    /// <param name="busyReason">Why another operation on the virtual machine is already running.</param>
    public DiskResizeDialogViewModel(IDiskResizeService service, VmInventoryService inventory,
        VirtualMachine vm, IReadOnlyList<VirtualHardDisk> disks, string chosenPath, string busyReason)
    {
        ArgumentNullException.ThrowIfNull(vm);
        ArgumentNullException.ThrowIfNull(disks);

        _service = service;
        _inventory = inventory;
        _busyReason = busyReason;
        Vm = vm;

        // Disks without a path are left out, because the path is what InspectAsync reads.
        foreach (VirtualHardDisk disk in disks.Where(d => !string.IsNullOrEmpty(d.Path)))
        {
            Disks.Add(new DiskChoice(disk));
        }

        // Matched case-insensitively against the disk pressed in the grid. A single disk is picked
        // even without a match. The constructor does not read the chosen disk; that is left to
        // InspectAsync.
        DiskChoice? chosen = Disks.FirstOrDefault(d => string.Equals(d.Path, chosenPath, StringComparison.OrdinalIgnoreCase))
            ?? (Disks.Count == 1 ? Disks[0] : null);
        if (chosen is not null)
        {
            chosen.IsSelected = true;
            SelectedDisk = chosen;
        }
    }

    /// <summary>The virtual machine being resized for.</summary>
    public VirtualMachine Vm { get; }

    /// <summary>The virtual machine's name and state, for the dialog's subtitle.</summary>
    public string Subtitle => Vm.Name + " · " + Vm.State.ToDisplayString();

    public ObservableCollection<DiskChoice> Disks { get; } = new();
    public ObservableCollection<ResizeStepRow> Steps { get; } = new();

    /// <summary>Whether the virtual machine has more than one disk, so a list is shown.</summary>
    public bool HasManyDisks => Disks.Count > 1;

    /// <summary>Whether the virtual machine has no disk at all.</summary>
    public bool HasNoDisks => Disks.Count == 0;

    /// <summary>Tooltip reason while another virtual machine operation keeps the dialog read only.</summary>
    public string BusyReason => _busyReason;
    public bool IsBusy => !string.IsNullOrEmpty(_busyReason);

    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasDisk))]
    public partial DiskChoice? SelectedDisk { get; private set; }

    public bool HasDisk => SelectedDisk is not null;

    /// <summary>The disk's measured facts, or null while inspecting or before a pick.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasInfo), nameof(CurrentText), nameof(FactsText), nameof(HostText), nameof(LayoutText), nameof(Layout))]
    public partial DiskResizeInfo? Info { get; private set; }
    public bool HasInfo => Info is not null;

    /// <summary>The disk's partition table, if one was read.</summary>
    public GuestLayout? Layout => Info?.Layout;

    /// <summary>True while the disk's measured facts are being read.</summary>
    [ObservableProperty]
    public partial bool IsInspecting { get; private set; }

    /// <summary>Why the disk could not be read; empty when it could.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasInspectError))]
    public partial string InspectError { get; private set; } = string.Empty;
    public bool HasInspectError => InspectError.Length > 0;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsExtend), nameof(IsShrink), nameof(HasDirection))]
    public partial DiskResizeDirection? Direction { get; private set; }

    public bool IsExtend => Direction == DiskResizeDirection.Extend;
    public bool IsShrink => Direction == DiskResizeDirection.Shrink;
    public bool HasDirection => Direction is not null;

    /// <summary>The size to resize to, in gibibytes; NaN while nothing valid is entered.</summary>
    [ObservableProperty]
    public partial double SizeGb { get; set; } = double.NaN;

    /// <summary>Whether to grow or shrink the partition with the disk.</summary>
    [ObservableProperty]
    public partial bool ResizeVolume { get; set; }

    /// <summary>What the next run will do, or null while nothing is selected.</summary>
    [ObservableProperty]
    public partial DiskResizePlan? Plan { get; private set; }

    [ObservableProperty]
    public partial bool IsVolumeAvailable { get; private set; }
    [ObservableProperty]
    public partial string VolumeText { get; private set; } = string.Empty;
    [ObservableProperty]
    public partial bool NeedsElevation { get; private set; }
    [ObservableProperty]
    public partial string RecommendationText { get; private set; } = string.Empty;
    [ObservableProperty]
    public partial bool CanUseRecommended { get; private set; }
    [ObservableProperty]
    public partial string LimitsText { get; private set; } = string.Empty;
    [ObservableProperty]
    public partial double MinimumGb { get; private set; }
    [ObservableProperty]
    public partial double MaximumGb { get; private set; } = 65536;
    [ObservableProperty]
    public partial string BlockerText { get; private set; } = string.Empty;
    [ObservableProperty]
    public partial string WarningText { get; private set; } = string.Empty;
    [ObservableProperty]
    public partial string GuestHint { get; private set; } = string.Empty;
    [ObservableProperty]
    public partial string ChangeText { get; private set; } = string.Empty;

    public bool HasBlocker => BlockerText.Length > 0;
    public bool HasWarning => WarningText.Length > 0;
    public bool HasGuestHint => GuestHint.Length > 0;
    public bool HasSteps => Steps.Count > 0;

    /// <summary>True while the resize is running.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanStart), nameof(IsEditing), nameof(PrimaryText))]
    public partial bool IsRunning { get; private set; }
    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanStart), nameof(IsEditing), nameof(PrimaryText))]
    public partial bool IsFinished { get; private set; }
    [ObservableProperty]
    public partial bool Succeeded { get; private set; }
    [ObservableProperty]
    public partial string ResultTitle { get; private set; } = string.Empty;
    [ObservableProperty]
    public partial string ResultText { get; private set; } = string.Empty;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(CurrentText), nameof(FactsText))]
    public partial DiskResizeResult? Result { get; private set; }

    /// <summary>Whether the choices can still be changed: nothing is running and nothing has finished.</summary>
    public bool IsEditing => !IsRunning && !IsFinished;

    /// <summary>
    /// Needs a runnable plan, no other operation on the virtual machine, and a dialog that has not
    /// run yet.
    /// </summary>
    public bool CanStart => IsEditing && !IsBusy && Plan is { CanRun: true };

    /// <summary>The text of the primary button: what is about to happen.</summary>
    public string PrimaryText
    {
        get
        {
            if (IsFinished)
            {
                return string.Empty;
            }
            // Names the direction and target only when the plan has a positive target and a
            // positive size is entered. Otherwise the button reads "Resize".
            return Plan is { TargetBytes: > 0 } && Direction is { } direction && SizeGb > 0
                ? (direction == DiskResizeDirection.Extend ? "Extend" : "Shrink") + " to " + ByteFormatter.Format(Plan.TargetBytes)
                : "Resize";
        }
    }

    /// <summary>The size the disk has now, or after a successful run.</summary>
    public string CurrentText
    {
        get
        {
            // After a run that changed the size, the new size is shown. A result with equal sizes
            // falls back to the measured size.
            if (Result is { } outcome && outcome.NewSizeBytes != outcome.OldSizeBytes)
            {
                return ByteFormatter.Format(outcome.NewSizeBytes);
            }
            return Info is null ? "—" : ByteFormatter.Format(Info.CurrentSizeBytes);
        }
    }

    /// <summary>A second line under the size: format, type, file size on the host.</summary>
    public string FactsText
    {
        get
        {
            if (Result is { } outcome && outcome.NewSizeBytes != outcome.OldSizeBytes && Info is { } before)
            {
                return $"was {ByteFormatter.Format(outcome.OldSizeBytes)} · {(before.Format == VhdFormat.Vhdx ? "VHDX" : before.Format.ToString().ToUpperInvariant())} · {before.Type.ToString().ToLowerInvariant()}";
            }
            if (Info is not { } info)
            {
                return string.Empty;
            }
            return $"{(info.Format == VhdFormat.Vhdx ? "VHDX" : info.Format.ToString().ToUpperInvariant())} · {info.Type.ToString().ToLowerInvariant()} · {ByteFormatter.Format(info.FileSizeBytes)} on the host"
                + (string.IsNullOrEmpty(info.Controller) ? string.Empty : " · " + info.Controller);
        }
    }

    /// <summary>What is free on the host volume the file lives on.</summary>
    public string HostText
    {
        get
        {
            // A negative free size counts as unknown and shows nothing.
            if (Info is not { HostFreeBytes: >= 0 } info)
            {
                return string.Empty;
            }
            return ByteFormatter.Format(info.HostFreeBytes) + " free on " + (info.HostVolume.Length > 0 ? info.HostVolume : "the host volume");
        }
    }

    /// <summary>The partition table and its last partition, if one could be read.</summary>
    public string LayoutText
    {
        get
        {
            if (Info is not { } info)
            {
                return string.Empty;
            }
            return info.Layout is { } layout
                ? layout.PartitionStyle + " · " + PartitionCountText(layout.Partitions.Count)
                    + (layout.Last is { } last ? " · last: " + last.DisplayName : string.Empty)
                : info.LayoutNote;
        }
    }

    /// <summary>Picks a disk from the list and reads it.</summary>
    public async Task SelectDiskAsync(DiskChoice choice)
    {
        // Ignored while a run is going or has finished, so the disk cannot change under a plan.
        if (!IsEditing || choice is null)
        {
            return;
        }
        foreach (DiskChoice disk in Disks)
        {
            disk.IsSelected = ReferenceEquals(disk, choice);
        }
        SelectedDisk = choice;
        await InspectAsync();
    }

    /// <summary>
    /// Reads the selected disk, cancelling any earlier read that has not finished.
    /// </summary>
    public async Task InspectAsync()
    {
        DiskChoice? disk = SelectedDisk;
        if (disk is null)
        {
            return;
        }

        // Cancels the earlier read before the new source replaces it. The finally block below
        // compares against _inspectCts, so only the newest read may clear IsInspecting.
        _inspectCts?.Cancel();
        CancellationTokenSource cts = _inspectCts = new CancellationTokenSource();

        IsInspecting = true;
        InspectError = string.Empty;
        // Drops the facts of the previous disk, and Recalculate then clears the plan, so no plan
        // for the old disk stays visible while the new one is read.
        Info = null;
        Recalculate();

        try
        {
            DiskResizeInfo info = await _service.InspectAsync(Vm.Id, disk.Path, cts.Token);
            if (!cts.IsCancellationRequested)
            {
                // A newer pick may be on its way; this reading is only wanted if it was not superseded.
                Info = info;
            }
        }
        catch (OperationCanceledException)
        {
            // Picked something else before this one came back.
        }
        catch (Exception e)
        {
            InspectError = "Could not read " + disk.Name + ": " + e.Message;
        }
        finally
        {
            // An older read that comes back late must not switch off the spinner of the read that
            // replaced it.
            if (ReferenceEquals(cts, _inspectCts))
            {
                IsInspecting = false;
            }
        }

        // Runs on every path, including errors and superseded reads. In those cases Info is still
        // null, so the plan is cleared.
        Recalculate();
    }

    /// <summary>Chooses extending.</summary>
    [RelayCommand]
    private void ChooseExtend() => ChooseDirection(DiskResizeDirection.Extend);

    /// <summary>Chooses shrinking.</summary>
    [RelayCommand]
    private void ChooseShrink() => ChooseDirection(DiskResizeDirection.Shrink);

    private void ChooseDirection(DiskResizeDirection direction)
    {
        if (!IsEditing || Direction == direction)
        {
            return;
        }
        Direction = direction;
        // A size entered for one direction may not fit the other, so it is cleared.
        SizeGb = double.NaN;
        ResizeVolume = false;
        // Called explicitly because SizeGb may already be NaN and ResizeVolume already false. In
        // that case neither change handler fires.
        Recalculate();
    }

    /// <summary>Fills in the recommended size and, when it is possible, resizing the guest volume with it.</summary>
    [RelayCommand]
    private void UseRecommended()
    {
        if (Info is null || Direction is not { } direction)
        {
            return;
        }
        (long? bytes, _) = DiskResizePlanner.Recommend(Info, direction);
        if (bytes is { } target)
        {
            // Rounded to hundredths of a gibibyte.
            SizeGb = Math.Round(target / (double)DiskResizePlanner.GiB, 2);
            // Setting SizeGb above has already re-planned once without the volume. This second
            // setting re-plans again with it.
            ResizeVolume = DiskResizePlanner.Volume(Info, direction).Available;
        }
        Recalculate();
    }

    /// <summary>
    /// Re-checks the plan and every line derived from it. Purely local; never touches the host.
    /// </summary>
    public void Recalculate()
    {
        // Once a run has started or finished, the plan and texts are frozen. Late changes to
        // SizeGb or ResizeVolume must not replace the result view.
        if (!IsEditing)
        {
            return;
        }

        DiskResizeInfo? info = Info;
        if (info is null || Direction is not { } direction)
        {
            Plan = null;
            Steps.Clear();
            BlockerText = string.Empty;
            WarningText = string.Empty;
            GuestHint = string.Empty;
            ChangeText = string.Empty;
            RecommendationText = Info is null ? string.Empty : "Recommended: choose Extend or Shrink first.";
            CanUseRecommended = false;
            LimitsText = string.Empty;
            IsVolumeAvailable = false;
            VolumeText = string.Empty;
            NeedsElevation = false;
            NotifyDerived();
            return;
        }

        // Whether the guest volume can be resized along with the disk.
        VolumeOption volume = DiskResizePlanner.Volume(info, direction);
        IsVolumeAvailable = volume.Available;
        VolumeText = volume.Text;
        // Elevation is only suggested when the volume cannot be resized, the host cannot mount the
        // disk and the virtual machine is off.
        NeedsElevation = !volume.Available && !info.CanMountOnHost && info.VmState == VmState.Off;

        if (!volume.Available && ResizeVolume)
        {
            // The volume cannot be resized, so the option is switched off; its change recalculates.
            ResizeVolume = false;
            return;
        }

        (long? recommended, string recommendationText) = DiskResizePlanner.Recommend(info, direction);
        RecommendationText = recommendationText;
        CanUseRecommended = recommended is not null;

        (long minimum, long maximum) = DiskResizePlanner.Limits(info, direction, ResizeVolume);
        // Clamped to the maximum so the input range never runs backwards. For a minimum of 120 GiB
        // and a maximum of 100 GiB, both ends show 100, and LimitsText says that no size is
        // possible.
        MinimumGb = Math.Round(Math.Min(minimum, maximum) / (double)DiskResizePlanner.GiB, 2);
        MaximumGb = Math.Round(maximum / (double)DiskResizePlanner.GiB, 2);
        LimitsText = minimum > maximum
            ? "No size is possible in this direction now."
            : direction == DiskResizeDirection.Shrink
                ? $"From {ByteFormatter.Format(minimum)} up to just under {ByteFormatter.Format(info.CurrentSizeBytes)}."
                : $"Larger than {ByteFormatter.Format(info.CurrentSizeBytes)}, up to {ByteFormatter.Format(maximum, 0)}.";

        // NaN, zero or a negative entry becomes a target of 0, which the planner gets as "nothing
        // entered". Any other value is rounded to a whole byte.
        long targetBytes = double.IsNaN(SizeGb) || SizeGb <= 0
            ? 0
            : (long)Math.Round(SizeGb * DiskResizePlanner.GiB);

        DiskResizePlan plan = DiskResizePlanner.Plan(info, direction, targetBytes, ResizeVolume);
        Plan = plan;

        List<string> blockers = plan.Blockers.ToList();
        if (IsBusy)
        {
            // The busy reason goes first because it blocks the run whatever the plan says.
            // Plan.CanRun does not know about it, which is why CanStart also checks IsBusy.
            blockers.Insert(0, _busyReason);
        }
        BlockerText = string.Join("\n", blockers);
        WarningText = string.Join("\n", plan.Warnings);
        GuestHint = plan.GuestHint;

        // Shown only for a runnable plan. The sign is written separately and the size is taken as
        // an absolute value, so 100 GiB to 80 GiB reads "−20 GiB".
        ChangeText = !plan.CanRun
            ? string.Empty
            : ByteFormatter.Format(info.CurrentSizeBytes) + " → " + ByteFormatter.Format(plan.TargetBytes)
              + " (" + (plan.DeltaBytes >= 0 ? "+" : "−") + ByteFormatter.Format(Math.Abs(plan.DeltaBytes)) + ")"
              + (plan.ResizeVolume && plan.Partition is { } partition
                  ? " · " + partition.DisplayName + " " + (direction == DiskResizeDirection.Extend
                      ? "grows with it"
                      : "shrinks to " + ByteFormatter.Format(plan.PartitionTargetBytes) + " first")
                  : " · the volume inside stays as it is");

        Steps.Clear();
        foreach (DiskResizeStep step in plan.Steps)
        {
            Steps.Add(new ResizeStepRow(step, DiskResizePlanner.Describe(step, plan)));
        }

        NotifyDerived();
    }

    private void NotifyDerived()
    {
        OnPropertyChanged(nameof(HasBlocker));
        OnPropertyChanged(nameof(HasWarning));
        OnPropertyChanged(nameof(HasGuestHint));
        OnPropertyChanged(nameof(HasSteps));
        OnPropertyChanged(nameof(CanStart));
        OnPropertyChanged(nameof(PrimaryText));
    }

    /// <summary>Runs the plan and reports the progress of each step.</summary>
    public async Task RunAsync()
    {
        if (!CanStart || Plan is not { } plan)
        {
            return;
        }

        IsRunning = true;

        // Created on the UI thread, so Progress<T> posts each report back to it, and the bound
        // rows can be updated directly. A report for a step that has no row is ignored.
        Progress<DiskResizeProgress> progress = new(p =>
        {
            ResizeStepRow? row = Steps.FirstOrDefault(s => s.Step == p.Step);
            if (row is not null)
            {
                row.State = p.State;
                row.Detail = p.Detail;
                row.Percent = p.Percent;
            }
        });

        DiskResizeResult result;
        try
        {
            result = await _service.ResizeAsync(plan, progress);
        }
        catch (Exception e)
        {
            // An exception becomes a failed result with equal old and new sizes, so the title
            // below reads "The disk was not resized".
            result = new DiskResizeResult
            {
                Succeeded = false,
                OldSizeBytes = plan.Info.CurrentSizeBytes,
                NewSizeBytes = plan.Info.CurrentSizeBytes,
                Detail = "Nothing was changed: " + e.Message,
            };
        }

        if (!result.Succeeded)
        {
            // After a failure, steps that never started are marked skipped, so none of them looks
            // like it is still waiting.
            foreach (ResizeStepRow step in Steps.Where(s => s.State == DiskResizeStepState.Pending))
            {
                step.State = DiskResizeStepState.Skipped;
            }
        }

        Result = result;
        Succeeded = result.Succeeded;
        ResultTitle = result.Succeeded
            ? (plan.Direction == DiskResizeDirection.Extend ? "Disk extended" : "Disk shrunk")
            : (result.NewSizeBytes == result.OldSizeBytes ? "The disk was not resized" : "Finished, with a problem");
        ResultText = result.Detail + (result.Succeeded && result.GuestHint.Length > 0 ? " " + result.GuestHint : string.Empty);
        // On failure the hint from the plan stays. Only a successful run replaces it with the
        // result's hint.
        GuestHint = result.Succeeded ? result.GuestHint : GuestHint;

        string verb = plan.Direction == DiskResizeDirection.Extend ? "extended" : "shrunk";
        _inventory.AddActivity(
            "\uEDA2",
            result.Succeeded
                ? $"{Vm.Name}: {plan.Info.FileName} {verb} to {ByteFormatter.Format(result.NewSizeBytes)}"
                  + (result.VolumeResized ? ", volume too" : string.Empty)
                : $"{Vm.Name}: resizing {plan.Info.FileName} failed: {result.Detail}",
            result.Succeeded ? ActivityKind.Success : ActivityKind.Error);

        IsRunning = false;
        // Set last. From here on IsEditing is false, so Recalculate does nothing and the result
        // view stays as it is.
        IsFinished = true;
        NotifyDerived();
    }

    private static string PartitionCountText(int partitions) => partitions == 1 ? "1 partition" : $"{partitions} partitions";

    /// <summary>
    /// Every change to the size or the volume option re-plans. The nested Recalculate in the volume
    /// check relies on this.
    /// </summary>
    partial void OnSizeGbChanged(double value) => Recalculate();

    partial void OnResizeVolumeChanged(bool value) => Recalculate();
}
