/*
 * Shows the VM inventory as a filtered, searchable list, loads details for the selected machine
 * and keeps aggregate totals. The constructor subscribes to inventory collection changes and to
 * each item's property changes, and every relevant change goes through ApplyFilter. ApplyFilter
 * syncs Filtered in place, restores the previous selection and recomputes the totals from all
 * items. Setting Selected flags the item as selected and starts LoadDetailsAsync, which cancels
 * any earlier load before filling Checkpoints and Disks.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Privilix.App.Services;
using Privilix.Core.Models;

namespace Privilix.App.ViewModels;

public sealed partial class VirtualMachinesViewModel : ObservableObject
{
    private readonly VmInventoryService _inventory;
    /// <summary>
    /// Belongs to the most recent details load and is replaced on each load; it is only checked
    /// after both fetches finish, so results from a superseded load are dropped rather than
    /// stopped.
    /// </summary>
    private CancellationTokenSource? _detailCts;

    public ObservableCollection<VmItemViewModel> Filtered { get; } = new();
    public ObservableCollection<Checkpoint> Checkpoints { get; } = new();
    public ObservableCollection<VirtualHardDisk> Disks { get; } = new();

    public VirtualMachinesViewModel(VmInventoryService inventory)
    {
        _inventory = inventory;
        inventory.Items.CollectionChanged += OnItemsChanged;
        inventory.Changed += (_, _) => ApplyFilter();
        // Items already in the inventory need handlers here, because CollectionChanged only
        // reports items added later.
        foreach (var vm in inventory.Items)
            vm.PropertyChanged += OnItemPropertyChanged;
        ApplyFilter();
    }

    public HostMode Mode => _inventory.Mode;
    public bool IsLoading => _inventory.IsLoading;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasSelection), nameof(SelectedSnapshot),
        nameof(ShowStart), nameof(ShowRunningActions), nameof(ShowResume), nameof(ShowTurnOff), nameof(CanConnect))]
    private VmItemViewModel? _selected;

    [ObservableProperty]
    private string _searchText = string.Empty;

    [ObservableProperty]
    private VmFilter _filter = VmFilter.All;

    [ObservableProperty]
    public partial bool IsLoadingDetails { get; private set; }

    [ObservableProperty]
    public partial string Summary { get; private set; } = string.Empty;

    [ObservableProperty]
    public partial int RunningCount { get; private set; }

    [ObservableProperty]
    public partial int OffCount { get; private set; }

    [ObservableProperty]
    public partial int OtherCount { get; private set; }

    [ObservableProperty]
    public partial string MemoryInUseText { get; private set; } = "—";

    [ObservableProperty]
    public partial string StorageTotalText { get; private set; } = "—";

    [ObservableProperty]
    public partial int CheckpointTotal { get; private set; }

    /// <summary>
    /// A null Selected fails the pattern, so the result is false when nothing is selected.
    /// </summary>
    public bool ShowStart => Selected?.State is VmState.Off or VmState.Saved or VmState.FastSaved;
    public bool ShowRunningActions => Selected?.State == VmState.Running;
    public bool ShowResume => Selected?.State == VmState.Paused;
    public bool ShowTurnOff => Selected != null && Selected.State != VmState.Off
                               && !Selected.State.IsTransitional();
    /// <summary>
    /// Connecting is disabled entirely in HyperVOnMac mode.
    /// </summary>
    public bool CanConnect => Selected != null && Mode != HostMode.HyperVOnMac;
    public bool HasSelection => Selected != null;

    /// <summary>
    /// Stays false while the inventory is loading, so the empty state does not show during a
    /// refresh.
    /// </summary>
    public bool IsEmpty => Filtered.Count == 0 && !_inventory.IsLoading;

    public IReadOnlyList<string> AllNames =>
        _inventory.Items.Select(static i => i.Name).ToList();

    public VirtualMachine? SelectedSnapshot => Selected?.Snapshot;

    public long SelectedDiskBytes => Disks.Sum(static d => d.FileSizeBytes);

    public int FilterIndex
    {
        get => (int)Filter;
        // Negative values, such as -1 from a control with no selection, are ignored and leave
        // Filter unchanged.
        set { if (value >= 0) Filter = (VmFilter)value; }
    }

    [RelayCommand]
    private Task RefreshAsync() => _inventory.RefreshAsync();

    /// <summary>Reads the selected machine's checkpoints and disks again.</summary>
    public Task ReloadDetailsAsync() => LoadDetailsAsync(Selected);

    [RelayCommand]
    private void SelectFilter(string? key) =>
        Filter = Enum.TryParse<VmFilter>(key, ignoreCase: true, out var f) ? f : VmFilter.All;

    private void OnItemsChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        if (e.NewItems != null)
            foreach (VmItemViewModel vm in e.NewItems)
                vm.PropertyChanged += OnItemPropertyChanged;
        if (e.OldItems != null)
            foreach (VmItemViewModel vm in e.OldItems)
                vm.PropertyChanged -= OnItemPropertyChanged;

        // IsLoading has no change event of its own, so it is raised on every collection change.
        OnPropertyChanged(nameof(IsLoading));
        ApplyFilter();
    }

    private void OnItemPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only State and Name changes can alter filter results or search matches; other item
        // properties are ignored.
        if (e.PropertyName is nameof(VmItemViewModel.State) or nameof(VmItemViewModel.Name))
        {
            ApplyFilter();
            // CanConnect and HasSelection depend only on which item is selected, so they are not
            // raised here.
            if (sender == Selected)
            {
                OnPropertyChanged(nameof(SelectedSnapshot));
                OnPropertyChanged(nameof(ShowStart));
                OnPropertyChanged(nameof(ShowRunningActions));
                OnPropertyChanged(nameof(ShowResume));
                OnPropertyChanged(nameof(ShowTurnOff));
            }
        }
    }

    private void ApplyFilter()
    {
        // Captured before syncing so the selection can be restored if the item is still listed
        // afterward.
        var previous = Selected;
        var matches = _inventory.Items.Where(Matches).ToList();

        // Incremental sync — avoids ListView flicker on every poll tick.
        for (int i = Filtered.Count - 1; i >= 0; i--)
            if (!matches.Contains(Filtered[i])) Filtered.RemoveAt(i);
        // Moves or inserts each match into position i. Example: Filtered [A,B,C] with matches
        // [C,A] becomes [A,C] after removal, then C moves from index 1 to 0, giving [C,A].
        for (int i = 0; i < matches.Count; i++)
        {
            if (i >= Filtered.Count)
                Filtered.Add(matches[i]);
            else if (!ReferenceEquals(Filtered[i], matches[i]))
            {
                var idx = Filtered.IndexOf(matches[i]);
                if (idx >= 0) Filtered.Move(idx, i);
                else Filtered.Insert(i, matches[i]);
            }
        }

        // Reassigning the same reference does not raise a change, so details are not reloaded.
        if (previous != null && Filtered.Contains(previous))
            Selected = previous;

        // Totals cover every item, not just the filtered ones.
        var all = _inventory.Items;
        Summary = $"{all.Count} virtual machines · {all.Count(i => i.IsRunning)} running · {Filtered.Count} shown";
        RunningCount = all.Count(i => i.State == VmState.Running);
        OffCount = all.Count(i => i.State == VmState.Off);
        // Derived by subtraction, e.g. 10 items, 4 running and 3 off give 3 other.
        OtherCount = all.Count - RunningCount - OffCount;

        // Only live machines count toward memory; zero memory shows "0 GB", while zero storage
        // shows a dash.
        var mem = all.Where(i => i.IsLive).Sum(i => i.MemoryAssignedBytes);
        MemoryInUseText = mem > 0 ? Core.Utilities.ByteFormatter.Format(mem, 1) : "0 GB";
        var storage = all.Sum(i => i.StorageBytes);
        StorageTotalText = storage > 0 ? Core.Utilities.ByteFormatter.Format(storage, 1) : "—";
        CheckpointTotal = all.Sum(i => i.CheckpointCount);

        OnPropertyChanged(nameof(IsEmpty));
    }

    private bool Matches(VmItemViewModel item)
    {
        // The state filter is applied first, then a non-blank search text must appear, ignoring
        // case, in the name, configuration path, any tag or the state text.
        var byFilter = Filter switch
        {
            VmFilter.Running => item.State == VmState.Running,
            VmFilter.Off => item.State == VmState.Off,
            VmFilter.Other => item.State is not (VmState.Running or VmState.Off),
            _ => true,
        };
        if (!byFilter) return false;

        if (string.IsNullOrWhiteSpace(SearchText)) return true;
        var q = SearchText;
        return item.Name.Contains(q, StringComparison.OrdinalIgnoreCase)
            || item.Snapshot.ConfigurationLocation.Contains(q, StringComparison.OrdinalIgnoreCase)
            || item.Snapshot.Tags.Any(t => t.Contains(q, StringComparison.OrdinalIgnoreCase))
            || item.StateText.Contains(q, StringComparison.OrdinalIgnoreCase);
    }

    private async Task LoadDetailsAsync(VmItemViewModel? item)
    {
        // Cancels the earlier load and clears its results before anything else, so a null
        // selection leaves empty lists.
        _detailCts?.Cancel();
        Checkpoints.Clear();
        Disks.Clear();
        OnPropertyChanged(nameof(SelectedDiskBytes));
        if (item == null) { IsLoadingDetails = false; return; }

        // Kept in a local so that a newer load replacing the field does not change this run's
        // cancellation check.
        var cts = _detailCts = new CancellationTokenSource();
        IsLoadingDetails = true;
        try
        {
            // Both requests start before the await, so they run concurrently.
            var disksTask = _inventory.GetDisksAsync(item.Id);
            var cpTask = _inventory.GetCheckpointsAsync(item.Id);
            await Task.WhenAll(disksTask, cpTask);
            if (cts.IsCancellationRequested) return;

            // Falls back to the snapshot's hard drives when the service returns no disks.
            foreach (var d in disksTask.Result.Count > 0 ? disksTask.Result : item.Snapshot.HardDrives)
                Disks.Add(d);
            foreach (var cp in cpTask.Result)
                Checkpoints.Add(cp);
            OnPropertyChanged(nameof(SelectedDiskBytes));
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Failures are recorded on the item rather than thrown; an OperationCanceledException
            // still faults the returned task.
            item.LastError = ex.Message;
        }
        finally
        {
            // A cancelled run leaves the flag alone, because the newer load that cancelled it owns
            // it.
            if (!cts.IsCancellationRequested) IsLoadingDetails = false;
        }
    }

    partial void OnSelectedChanged(VmItemViewModel? value)
    {
        // The task is discarded; errors reach the user only through item.LastError.
        _ = LoadDetailsAsync(value);
    }

    partial void OnSelectedChanged(VmItemViewModel? oldValue, VmItemViewModel? newValue)
    {
        // Keeps each item's own IsSelected flag matching the current selection.
        if (oldValue != null) oldValue.IsSelected = false;
        if (newValue != null) newValue.IsSelected = true;
    }

    partial void OnSearchTextChanged(string value) => ApplyFilter();

    partial void OnFilterChanged(VmFilter value)
    {
        // Raised so that controls bound by index follow filter changes made through SelectFilter.
        OnPropertyChanged(nameof(FilterIndex));
        ApplyFilter();
    }
}
