/*
 * Backs the dialog for moving one virtual machine's files to another folder or drive. LoadAsync
 * fills the drive list and starts the first plan, then every method choice or destination edit
 * calls ReplanAsync, which asks JobService for a MovePlan. Apply turns that plan into the notes,
 * blocker and warning text, file list and free-space figures the dialog binds to. Requests overlap
 * freely: each new one cancels the previous through _planCts, and only the latest is allowed to
 * apply its result.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Privilix.App.Services;
using Privilix.Core.Models;
using Privilix.Core.Moving;
using Privilix.Core.Utilities;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Privilix.App.ViewModels;

public sealed partial class MoveDialogViewModel : ObservableObject
{
    /// <summary>
    /// Source of drive lists and move plans; each plan request is built from the current
    /// Destination and Method.
    /// </summary>
    private readonly JobService _jobs;
    /// <summary>
    /// When set, the move is blocked no matter what the plan says: CanStart stays false and this
    /// text heads the blocker list.
    /// </summary>
    private readonly string? _busyReason;
    /// <summary>
    /// Belongs to the newest plan request only; a new request cancels the old one and replaces it.
    /// </summary>
    private CancellationTokenSource? _planCts;
    /// <summary>
    /// Chosen once in LoadAsync from the listed drives and the total disk size, and compared by
    /// reference with each listed target.
    /// </summary>
    private MoveTarget? _recommendedTarget;

    public MoveDialogViewModel(JobService jobs, VirtualMachine vm, string? busyReason)
    {
        _jobs = jobs;
        Vm = vm;
        _busyReason = busyReason;
    }

    public VirtualMachine Vm { get; }

    public ObservableCollection<MoveTargetItem> Targets { get; } = [];

    public ObservableCollection<MoveFile> Files { get; } = [];

    /// <summary>
    /// Sums only hard-drive file sizes; the checkpoint part is added only when there is at least
    /// one checkpoint.
    /// </summary>
    public string Summary =>
        $"{Vm.State.ToDisplayString()} · {Vm.HardDrives.Count} disk(s) · {ByteFormatter.Format(Vm.HardDrives.Sum(d => d.FileSizeBytes))} on disk"
        + (Vm.CheckpointCount > 0 ? $" · {Vm.CheckpointCount} checkpoint(s)" : string.Empty);

    [ObservableProperty]
    public partial string Destination { get; set; } = string.Empty;

    /// <summary>
    /// Setting this does not replan by itself; the Choose commands call ReplanAsync after setting
    /// it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsVerified))]
    [NotifyPropertyChangedFor(nameof(IsLive))]
    [NotifyPropertyChangedFor(nameof(PrimaryText))]
    public partial MoveMethod Method { get; private set; } = MoveMethod.None;

    public bool IsVerified => Method == MoveMethod.Transfer;

    public bool IsLive => Method == MoveMethod.Live;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanStart))]
    [NotifyPropertyChangedFor(nameof(PrimaryText))]
    public partial MovePlan? Plan { get; private set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanStart))]
    public partial bool IsPlanning { get; private set; }

    [ObservableProperty]
    public partial bool IsLoadingTargets { get; private set; } = true;

    [ObservableProperty]
    public partial string VerifiedNote { get; private set; } = "Checking…";

    [ObservableProperty]
    public partial string LiveNote { get; private set; } = "Checking…";

    [ObservableProperty]
    public partial bool VerifiedAvailable { get; private set; }

    [ObservableProperty]
    public partial bool LiveAvailable { get; private set; }

    [ObservableProperty]
    public partial string RecommendationText { get; private set; } = "Recommended: working it out…";

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(UseRecommendedCommand))]
    public partial bool CanUseRecommended { get; private set; }

    [ObservableProperty]
    public partial string BlockersText { get; private set; } = string.Empty;

    [ObservableProperty]
    public partial string WarningsText { get; private set; } = string.Empty;

    [ObservableProperty]
    public partial bool HasBlockers { get; private set; }

    [ObservableProperty]
    public partial bool HasWarnings { get; private set; }

    [ObservableProperty]
    public partial bool HasFiles { get; private set; }

    [ObservableProperty]
    public partial string TotalText { get; private set; } = "—";

    [ObservableProperty]
    public partial string TotalCaption { get; private set; } = "to move";

    [ObservableProperty]
    public partial string FreeText { get; private set; } = "Choose a drive";

    [ObservableProperty]
    public partial string FileSystemText { get; private set; } = string.Empty;

    [ObservableProperty]
    public partial double FreeAfterFraction { get; private set; }

    /// <summary>
    /// Needs a runnable plan, no request in flight and no busy reason, so the button stays off
    /// while a replan is pending.
    /// </summary>
    public bool CanStart => Plan is { CanRun: true } && !IsPlanning && _busyReason is null;

    /// <summary>
    /// The same-volume wording applies only to the verified method, matching the in-place rename
    /// shown by TotalCaption.
    /// </summary>
    public string PrimaryText => Method switch
    {
        MoveMethod.Transfer => Plan?.SameVolume == true ? "Move (rename in place)" : "Start verified move",
        MoveMethod.Live => "Start live move",
        _ => "Move",
    };

    public async Task LoadAsync()
    {
        IReadOnlyList<MoveTarget> targets;
        try
        {
            targets = await _jobs.ListMoveTargetsAsync(CancellationToken.None);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException)
        {
            targets = [];
        }

        var total = Vm.HardDrives.Sum(d => d.FileSizeBytes);
        // Uses the whole on-disk size so the recommended drive has room for every disk.
        _recommendedTarget = MovePlanner.RecommendTarget(targets, Vm.ConfigurationLocation, total);
        // A VM with no configuration folder is treated as living on C: for the default-drive mark.
        var defaultVolume = MoveEnvironment.DefaultVolumeOf(string.IsNullOrWhiteSpace(Vm.ConfigurationLocation) ? "C:\\" : Vm.ConfigurationLocation);

        Targets.Clear();
        // Sorted by root, ignoring case, so the list order does not depend on the order the
        // service returns.
        foreach (var target in targets.OrderBy(t => t.Root, StringComparer.OrdinalIgnoreCase))
        {
            Targets.Add(new MoveTargetItem(
                target,
                MovePlanner.TargetProblem(target, Vm.ConfigurationLocation, total),
                string.Equals(target.Root, defaultVolume, StringComparison.OrdinalIgnoreCase),
                ReferenceEquals(target, _recommendedTarget)));
        }

        // Targets must be in place first, because Apply checks them when it works out
        // CanUseRecommended.
        IsLoadingTargets = false;
        await ReplanAsync(immediate: true);
    }

    [RelayCommand]
    private void ChooseVerified()
    {
        // Ignores the click while the current plan says this method cannot run.
        if (!VerifiedAvailable)
        {
            return;
        }

        Method = MoveMethod.Transfer;
        _ = ReplanAsync();
    }

    [RelayCommand]
    private void ChooseLive()
    {
        if (!LiveAvailable)
        {
            return;
        }

        Method = MoveMethod.Live;
        _ = ReplanAsync();
    }

    public void ChooseTarget(MoveTargetItem item)
    {
        ArgumentNullException.ThrowIfNull(item);
        // Setting Destination triggers OnDestinationChanged, which marks the selected drive and
        // schedules a replan.
        Destination = MovePlanner.SuggestFolder(item.Target.Root, Vm.Name);
    }

    [RelayCommand(CanExecute = nameof(CanUseRecommended))]
    private void UseRecommended()
    {
        // A None recommendation leaves the user's current method untouched.
        if (Plan?.RecommendedMethod is { } method && method != MoveMethod.None)
        {
            Method = method;
        }

        if (_recommendedTarget is { } target)
        {
            Destination = MovePlanner.SuggestFolder(target.Root, Vm.Name);
        }

        // The Destination change above has already scheduled a delayed replan; this immediate one
        // cancels it.
        _ = ReplanAsync(immediate: true);
    }

    public MoveRequest BuildRequest() => new()
    {
        VmId = Vm.Id,
        DestinationFolder = Destination?.Trim() ?? string.Empty,
        Method = Method,
    };

    /// <summary>
    /// Without immediate, waits 250 ms first so that quick typing produces one service call instead
    /// of one per keystroke.
    /// </summary>
    public async Task ReplanAsync(bool immediate = false)
    {
        _planCts?.Cancel();
        var cts = _planCts = new CancellationTokenSource();
        IsPlanning = true;
        try
        {
            if (!immediate)
            {
                // A newer request cancels this token, so the delay throws and the superseded
                // request ends quietly.
                await Task.Delay(250, cts.Token);
            }

            var plan = await _jobs.PlanMoveAsync(BuildRequest(), cts.Token);
            // Checked again after the await, so a slow, superseded plan cannot overwrite a newer
            // one.
            if (!cts.IsCancellationRequested)
            {
                Apply(plan);
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            // Any other failure clears the plan, which turns CanStart off, and shows the exception
            // message as the only blocker.
            Plan = null;
            BlockersText = ex.Message;
            HasBlockers = true;
        }
        finally
        {
            // Only the newest request clears IsPlanning; an older one finishing late leaves it set
            // for the one still running.
            if (ReferenceEquals(cts, _planCts))
            {
                IsPlanning = false;
            }
        }
    }

    private void Apply(MovePlan plan)
    {
        Plan = plan;

        // A null reason means the method is available, and the default note is used in place of
        // the reason.
        VerifiedAvailable = plan.VerifiedUnavailable is null;
        LiveAvailable = plan.LiveUnavailable is null;
        VerifiedNote = plan.VerifiedUnavailable
            ?? "VM GEM copies the disks once, reads every byte back and compares it, switches the VM over, then deletes the originals. On the same drive it simply renames. Needs the VM Off.";
        LiveNote = plan.LiveUnavailable
            ?? "Hyper-V's own storage migration: the VM can keep running, and checkpoints and their disk chain go with it. Hyper-V does not read the copy back.";

        // && binds tighter than ||, so each method is checked against its own availability; a
        // choice that became unavailable is dropped.
        if (Method == MoveMethod.Transfer && !VerifiedAvailable || Method == MoveMethod.Live && !LiveAvailable)
        {
            Method = MoveMethod.None;
        }

        RecommendationText = Recommendation(plan);
        // Stays enabled when the recommended method differs from the current one, or when the
        // recommended drive is not the selected one.
        CanUseRecommended = plan.RecommendedMethod != MoveMethod.None
            && (plan.RecommendedMethod != Method
                || (_recommendedTarget is not null && !Targets.Any(t => t.IsSelected && ReferenceEquals(t.Target, _recommendedTarget))));

        Files.Clear();
        foreach (var file in plan.Files)
        {
            Files.Add(file);
        }

        HasFiles = Files.Count > 0;

        var blockers = plan.Blockers.ToList();
        if (_busyReason is not null)
        {
            // Placed first so the busy reason leads the bullet list.
            blockers.Insert(0, _busyReason);
        }

        BlockersText = string.Join(Environment.NewLine, blockers.Select(b => "• " + b));
        WarningsText = string.Join(Environment.NewLine, plan.Warnings.Select(w => "• " + w));
        HasBlockers = blockers.Count > 0;
        HasWarnings = plan.Warnings.Count > 0;

        TotalText = ByteFormatter.Format(plan.TotalBytes);
        // Only a verified move within one volume is a rename; every other case copies the data.
        TotalCaption = plan.SameVolume && Method == MoveMethod.Transfer
            ? "renamed in place · nothing copied"
            : Method == MoveMethod.Live ? "copied by Hyper-V" : "copied once, then verified";

        FileSystemText = plan.DestinationFileSystem;
        // A negative free-space value means it is unknown, handled in the else branch.
        if (plan.DestinationFreeBytes >= 0)
        {
            FreeText = ByteFormatter.Format(plan.DestinationFreeBytes) + " free → " + ByteFormatter.Format(Math.Max(0, plan.FreeBytesAfter)) + " after";
            // The bar shows the needed share of free space: 40 GB needed on 100 GB free gives 0.4,
            // 150 GB is clamped to 1, and zero free shows a full bar.
            FreeAfterFraction = plan.DestinationFreeBytes == 0 ? 1 : Math.Clamp((double)plan.BytesNeeded / plan.DestinationFreeBytes, 0, 1);
        }
        else
        {
            FreeText = string.IsNullOrWhiteSpace(Destination) ? "Choose a drive" : "Free space unknown";
            FreeAfterFraction = 0;
        }
    }

    private string Recommendation(MovePlan plan)
    {
        if (plan.RecommendedMethod == MoveMethod.None)
        {
            return "Recommended: nothing yet. Neither way of moving can run for this VM right now; the reason is under each method.";
        }

        var method = plan.RecommendedMethod == MoveMethod.Transfer
            ? "the verified move (the VM is off: every byte is checked before the originals go)"
            : Vm.State == VmState.Running ? "Hyper-V's live move (the VM keeps running)" : "Hyper-V's live move (it carries the checkpoints)";
        // With no recommended drive, the text asks the user to type a folder or free space.
        var where = _recommendedTarget is { } target
            ? $" to {target.DisplayName}, {ByteFormatter.Format(target.FreeBytes)} free, {target.FileSystem}"
            : " (no other drive has room for it: type a folder, or free some space)";
        return "Recommended: " + method + where + ".";
    }

    partial void OnDestinationChanged(string value)
    {
        // Blank or one-character input is replaced by "?" before the volume lookup; a blank value
        // also deselects every target below.
        var volume = MoveEnvironment.DefaultVolumeOf(string.IsNullOrWhiteSpace(value) || value.Trim().Length < 2 ? "?" : value.Trim());
        foreach (var item in Targets)
        {
            // At most the drives whose root matches the destination's volume, ignoring case, are
            // marked selected.
            item.IsSelected = !string.IsNullOrWhiteSpace(value) && string.Equals(item.Target.Root, volume, StringComparison.OrdinalIgnoreCase);
        }

        // Debounced, so each keystroke only restarts the 250 ms wait.
        _ = ReplanAsync();
    }
}
