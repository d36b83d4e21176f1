using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Privilix.App.Services;
using Privilix.Core.ClockSync;

namespace Privilix.App.ViewModels;

/// <summary>
/// The state behind the "fix drifting virtual-machine time" dialog.
///
/// <para><b>Three dialog states, told apart by negation ("not finished",
/// "is running").</b></para>
/// </summary>
public sealed partial class ClockSyncDialogViewModel : ObservableObject
{
    private readonly VmInventoryService _inventory;
    private readonly List<ClockSyncResult> _results = new List<ClockSyncResult>();

    public ClockSyncDialogViewModel(
        VmInventoryService inventory,
        IEnumerable<VmItemViewModel> vms,
        Guid? chosen = null)
    {
        ArgumentNullException.ThrowIfNull(vms);

        _inventory = inventory;
        HostNameText = inventory.Mode == Privilix.Core.Models.HostMode.Demo
            ? "Demo host"
            : Environment.MachineName;

        // Running machines come first, then by name ignoring case.
        foreach (VmItemViewModel vm in vms.OrderBy(v => v.IsRunning ? 0 : 1)
                                          .ThenBy(v => v.Name, StringComparer.OrdinalIgnoreCase))
        {
            // Only the row whose Id matches chosen starts selected; with no chosen Id nothing
            // does.
            var row = new ClockSyncRow(vm) { IsSelected = chosen is Guid guid && guid == vm.Id };
            row.PropertyChanged += OnRowChanged;
            Rows.Add(row);
        }

        // The initial IsSelected values are set before the handler is attached, so OnRowChanged
        // never sees them and the count has to be taken here once.
        Recount();
        Tick();
    }

    public ObservableCollection<ClockSyncRow> Rows { get; } = new ObservableCollection<ClockSyncRow>();

    public bool HasRows => Rows.Count > 0;

    /// <summary>Whose notion of "now" the clocks are being brought back to — see <see cref="VmInventoryService.Mode"/>.</summary>
    public string HostNameText { get; }

    /// <summary>The host's time, redrawn with <see cref="Tick"/>.</summary>
    [ObservableProperty]
    public partial string HostTimeText { get; private set; } = string.Empty;

    [ObservableProperty]
    public partial string HostDateText { get; private set; } = string.Empty;

    [ObservableProperty]
    public partial string HostZoneText { get; private set; } = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanStart), nameof(PrimaryText), nameof(SecondaryText), nameof(SelectionText))]
    public partial int SelectedCount { get; private set; }

    /// <summary>
    /// Reading which machines still have Hyper-V's time service switched on.
    /// It has to finish before a row can say "often pulls it back" or "the
    /// service is off", hence the lock until it does or fails.
    /// </summary>
    [ObservableProperty]
    public partial bool IsLoadingStatus { get; private set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasStatusError))]
    public partial string StatusError { get; private set; } = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanStart), nameof(IsEditing), nameof(PrimaryText), nameof(SecondaryText))]
    public partial bool IsRunning { get; private set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanStart), nameof(IsEditing), nameof(PrimaryText), nameof(SecondaryText))]
    public partial bool IsFinished { get; private set; }

    [ObservableProperty]
    public partial bool Succeeded { get; private set; }

    [ObservableProperty]
    public partial string ResultTitle { get; private set; } = string.Empty;

    [ObservableProperty]
    public partial string ResultText { get; private set; } = string.Empty;

    public IReadOnlyList<ClockSyncResult> Results => _results;

    public bool HasStatusError => StatusError.Length > 0;

    public bool IsEditing => !IsRunning && !IsFinished;

    public bool CanStart => IsEditing && SelectedCount > 0;

    public string Recommendation =>
        ClockSyncPlanner.Recommendation(
            Rows.Count,
            Rows.Count(r => r.State == Privilix.Core.Models.VmState.Running));

    /// <summary>"Save and start (Recommended)" — the number goes in once something is chosen.</summary>
    public string PrimaryText =>
        IsFinished ? string.Empty
            : "Save and start" + (SelectedCount > 0 ? " " + SelectedCount : string.Empty) + " (Recommended)";

    public string SecondaryText =>
        IsFinished ? string.Empty
            : "Quick re-arm" + (SelectedCount > 0 ? " " + SelectedCount : string.Empty);

    /// <summary>
    /// What is under the chooser's title: how many are chosen.
    /// </summary>
    public string SelectionText => SelectedCount switch
    {
        0 => "Nothing chosen yet",
        1 => "1 virtual machine chosen",
        var count => string.Format(CultureInfo.CurrentCulture, "{0} virtual machines chosen", count),
    };

    /// <summary>
    /// Redraws the host's clock.
    /// </summary>
    public void Tick()
    {
        DateTimeOffset now = DateTimeOffset.Now;
        HostTimeText = now.ToString("HH:mm:ss", CultureInfo.CurrentCulture);
        HostDateText = now.ToString("dddd, d MMMM yyyy", CultureInfo.CurrentCulture);

        TimeSpan offset = now.Offset;
        // This is a typographic minus sign, not a hyphen. Duration() drops the sign because the hh
        // format cannot show one, so an offset of −5 hours reads "UTC−05:00".
        string sign = offset < TimeSpan.Zero ? "−" : "+";
        HostZoneText = TimeZoneInfo.Local.StandardName + " · UTC" + sign + offset.Duration().ToString(@"hh\:mm");
    }

    /// <summary>Reads each row's Time Synchronization service, then unlocks the dialog.</summary>
    public async Task LoadAsync()
    {
        IsLoadingStatus = true;
        try
        {
            IReadOnlyDictionary<Guid, bool?> states = await _inventory.GetTimeSyncServiceStateAsync();
            foreach (ClockSyncRow row in Rows)
            {
                // A machine missing from the reply gets null, the same unknown state as a null
                // reading.
                row.ServiceEnabled = states.TryGetValue(row.Id, out bool? enabled) ? enabled : null;
            }
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Not being able to look is not the same as reading "switched off".
            StatusError = "Could not read the Time Synchronization services: " + ex.Message
                          + ". Each machine is treated as if the service were on.";
        }
        finally
        {
            // This unlocks the dialog on success, failure and cancellation; cancellation still
            // propagates to the caller.
            IsLoadingStatus = false;
        }
    }

    [RelayCommand]
    private void SelectAll()
    {
        // Rows that cannot run are deselected as well.
        foreach (ClockSyncRow row in Rows) row.IsSelected = row.CanRun;
    }

    [RelayCommand]
    private void SelectRunning()
    {
        // Rows that are not running are deselected, even if they were chosen before.
        foreach (ClockSyncRow row in Rows) row.IsSelected = row.State == Privilix.Core.Models.VmState.Running && row.CanRun;
    }

    [RelayCommand]
    private void ClearSelection()
    {
        foreach (ClockSyncRow row in Rows) row.IsSelected = false;
    }

    // ------------------------------------------------------------------
    // Running it
    // ------------------------------------------------------------------

    /// <summary>
    /// Runs the sync on every <b>selected</b> row.
    /// <paramref name="mode"/> is whichever the user pressed, and it is the
    /// one that is applied to all of them — the listed rows' Repair/Re-arm
    /// switches are not consulted.
    /// </summary>
    public async Task RunAsync(ClockSyncMode mode)
    {
        // This blocks a second start while running or after finishing, and a start with nothing
        // runnable chosen.
        if (!CanStart) return;

        IsRunning = true;

        // Every row, chosen or not, is locked and shown with the pressed mode.
        foreach (ClockSyncRow row in Rows)
        {
            row.IsLocked = true;
            row.Mode = mode;
        }

        // The selection is copied before the first await, so which rows run is fixed at this
        // point. They run one at a time.
        foreach (ClockSyncRow row in Rows.Where(r => r.IsSelected && r.CanRun).ToList())
        {
            row.RowState = ClockSyncRowState.Active;
            row.Detail = "Working…";

            ClockSyncResult result = await _inventory.SyncClockAsync(
                row.Vm,
                mode,
                new Progress<string>(line => row.Detail = line));

            _results.Add(result);
            // The final detail replaces the last progress line.
            row.Detail = result.Detail;
            // Any outcome other than Applied or Scheduled shows as Failed.
            row.RowState = result.Outcome switch
            {
                ClockSyncOutcome.Applied => ClockSyncRowState.Synced,
                ClockSyncOutcome.Scheduled => ClockSyncRowState.Scheduled,
                _ => ClockSyncRowState.Failed,
            };
        }

        // Only NotApplied counts as failure, so Scheduled still counts as success. For example,
        // with 3 results and 1 NotApplied the title is "Finished, with problems", and with 3
        // NotApplied it is "No clock was changed".
        int failed = _results.Count(r => r.Outcome == ClockSyncOutcome.NotApplied);
        Succeeded = failed == 0;
        ResultTitle = failed == 0
            ? "Clocks aligned to the host"
            : failed == _results.Count
                ? "No clock was changed"
                : "Finished, with problems";
        ResultText = ClockSyncPlanner.Summarize(_results);

        IsRunning = false;
        IsFinished = true;
    }

    // ------------------------------------------------------------------
    // Selection bookkeeping
    // ------------------------------------------------------------------

    private void OnRowChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // ServiceEnabled can change CanRun, which decides whether a selected row is counted.
        if (e.PropertyName is nameof(ClockSyncRow.IsSelected) or nameof(ClockSyncRow.ServiceEnabled))
        {
            Recount();
        }
    }

    /// <summary>
    /// Selected rows that cannot run are left out of the count, and so out of CanStart.
    /// </summary>
    private void Recount() => SelectedCount = Rows.Count(r => r.IsSelected && r.CanRun);
}
