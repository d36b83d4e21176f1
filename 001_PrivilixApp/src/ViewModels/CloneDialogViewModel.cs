/*
 * Backs a dialog that clones a virtual machine. It starts from a suggested name and destination
 * for the source machine. A change to the name, destination or verify option starts a debounced
 * planning run through the job service. Each finished plan fills the file list, the blocker and
 * warning texts, and the space figures. The destination follows the name until the user edits it,
 * and CanStart allows a start only for a runnable plan with no planning pending.
 */
using System.Collections.ObjectModel;
using Privilix.App.Services;
using Privilix.Core.Cloning;
using Privilix.Core.Models;
using Privilix.Core.Utilities;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Privilix.App.ViewModels;

public sealed partial class CloneDialogViewModel : ObservableObject
{
    private readonly JobService _jobs;
    private readonly VirtualMachine _source;
    /// <summary>
    /// Token source of the newest planning run. Replacing it cancels the earlier run, and the
    /// finally block compares against it so only the newest run clears IsPlanning.
    /// </summary>
    private CancellationTokenSource? _planCts;
    /// <summary>
    /// Set on the first user edit of Destination; from then on, name changes no longer overwrite
    /// the destination.
    /// </summary>
    private bool _destinationEdited;
    /// <summary>
    /// Raised around code-driven Destination assignments so OnDestinationChanged does not count
    /// them as user edits.
    /// </summary>
    private bool _suppressDestinationTracking;

    public CloneDialogViewModel(JobService jobs, VirtualMachine source, IEnumerable<string> existingNames)
    {
        _jobs = jobs;
        _source = source;
        _suppressDestinationTracking = true;
        // Assigning NewName runs OnNewNameChanged, which already suggests a destination and starts
        // a debounced replan.
        NewName = ClonePlanner.SuggestName(source.Name, existingNames);
        Destination = ClonePlanner.SuggestDestination(source, NewName);
        _suppressDestinationTracking = false;
    }

    public VirtualMachine Source => _source;
    public string SourceSummary =>
        $"{(_source.Generation == VmGeneration.Generation2 ? "Generation 2" : "Generation 1")} · {_source.State.ToDisplayString()} · {_source.HardDrives.Count} disk(s) · {ByteFormatter.Format(_source.HardDrives.Sum(d => d.FileSizeBytes))} on disk";

    [ObservableProperty] private string newName = string.Empty;
    [ObservableProperty] private string destination = string.Empty;
    [ObservableProperty] private bool verifyCopy = true;
    [ObservableProperty] private bool regenerateMacs = true;
    [ObservableProperty] private bool startAfter;

    public ObservableCollection<PlannedFile> Files { get; } = new();

    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanStart))]
    public partial ClonePlan? Plan { get; private set; }

    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanStart))]
    public partial bool IsPlanning { get; private set; }

    [ObservableProperty] public partial string BlockersText { get; private set; } = string.Empty;
    [ObservableProperty] public partial string WarningsText { get; private set; } = string.Empty;
    [ObservableProperty] public partial bool HasBlockers { get; private set; }
    [ObservableProperty] public partial bool HasWarnings { get; private set; }
    [ObservableProperty] public partial string TotalText { get; private set; } = "—";
    [ObservableProperty] public partial string FreeText { get; private set; } = "—";
    [ObservableProperty] public partial string FileSystemText { get; private set; } = string.Empty;
    [ObservableProperty] public partial double FreeAfterFraction { get; private set; }

    public bool CanStart => Plan is { CanRun: true } && !IsPlanning;

    partial void OnNewNameChanged(string value)
    {
        // A blank or whitespace name leaves the destination unchanged, but a replan still runs so
        // the plan reflects the blank name.
        if (!_destinationEdited && !string.IsNullOrWhiteSpace(value))
        {
            _suppressDestinationTracking = true;
            Destination = ClonePlanner.SuggestDestination(_source, value.Trim());
            _suppressDestinationTracking = false;
        }
        _ = ReplanAsync();
    }

    partial void OnDestinationChanged(string value)
    {
        if (!_suppressDestinationTracking)
        {
            _destinationEdited = true;
        }
        _ = ReplanAsync();
    }

    partial void OnVerifyCopyChanged(bool value) => _ = ReplanAsync();

    public CloneRequest BuildRequest() => new()
    {
        SourceVmId = _source.Id,
        NewName = NewName?.Trim() ?? string.Empty,
        DestinationFolder = Destination?.Trim() ?? string.Empty,
        VerifyCopy = VerifyCopy,
        RegenerateMacAddresses = RegenerateMacs,
        StartAfterClone = StartAfter,
    };

    public async Task ReplanAsync(bool immediate = false)
    {
        // Cancelling the previous source aborts its pending delay or plan call, so only the latest
        // request can apply a result.
        _planCts?.Cancel();
        var cts = _planCts = new CancellationTokenSource();
        IsPlanning = true;
        try
        {
            if (!immediate)
            {
                // A 250 ms debounce means a burst of keystrokes cancels each earlier wait, and
                // only the last one reaches PlanCloneAsync.
                await Task.Delay(250, cts.Token);
            }

            var p = await _jobs.PlanCloneAsync(BuildRequest(), cts.Token);
            // A newer run may have started during the await, so a superseded plan is dropped
            // rather than applied.
            if (cts.IsCancellationRequested) return;
            Apply(p);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            // Failures other than cancellation show their message as a blocker. Plan is cleared,
            // so CanStart becomes false.
            Plan = null;
            BlockersText = ex.Message;
            HasBlockers = true;
        }
        finally
        {
            // A superseded run that finishes late must not clear IsPlanning while the newer run is
            // still pending.
            if (ReferenceEquals(cts, _planCts))
            {
                IsPlanning = false;
            }
        }
    }

    private void Apply(ClonePlan plan)
    {
        Plan = plan;
        Files.Clear();
        foreach (var f in plan.Files) Files.Add(f);
        BlockersText = string.Join(Environment.NewLine, plan.Blockers.Select(b => "• " + b));
        WarningsText = string.Join(Environment.NewLine, plan.Warnings.Select(w => "• " + w));
        HasBlockers = plan.Blockers.Count > 0;
        HasWarnings = plan.Warnings.Count > 0;
        TotalText = ByteFormatter.Format(plan.TotalBytes);
        FileSystemText = string.IsNullOrEmpty(plan.DestinationFileSystem) ? string.Empty : plan.DestinationFileSystem;
        if (plan.DestinationFreeBytes >= 0)
        {
            // Math.Max keeps the "after" figure at zero when the copy exceeds the free space.
            FreeText = ByteFormatter.Format(plan.DestinationFreeBytes) + " free → "
                       + ByteFormatter.Format(Math.Max(0L, plan.FreeBytesAfter)) + " after";
            // The bar fraction is total bytes over free bytes, clamped to 0..1. For example, 30 GB
            // onto 120 GB free gives 0.25. Zero free space reads as full (1), and negative free
            // space means unknown.
            FreeAfterFraction = plan.DestinationFreeBytes == 0
                ? 1
                : Math.Clamp((double)plan.TotalBytes / plan.DestinationFreeBytes, 0, 1);
        }
        else
        {
            FreeText = "Free space unknown";
            FreeAfterFraction = 0;
        }
    }
}
