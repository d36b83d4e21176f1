/*
 * Wraps one virtual machine snapshot as bindable properties and exposes the lifecycle commands for
 * its row. The constructor and Update copy snapshot fields into observable properties, and the
 * display strings are computed from those on each read. Changes to State or IsBusy re-evaluate
 * every command's CanExecute. Each command hands this item and a VmStateRequest to the shared
 * inventory service. Turn off and Reset first ask for confirmation through the service's optional
 * ConfirmAsync delegate.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Privilix.App.Services;
using Privilix.Core.Models;
using Privilix.Core.Utilities;

namespace Privilix.App.ViewModels;

/// <summary>
/// One observed VM: an observable snapshot plus the lifecycle commands.
/// </summary>
public sealed partial class VmItemViewModel : ObservableObject
{
    /// <summary>
    /// Shared service that performs state changes and may supply the confirmation handler; the
    /// commands depend on it.
    /// </summary>
    private readonly VmInventoryService _inventory;

    /// <summary>
    /// The constructor sets the same fields as Update but raises no extra notifications, because
    /// nothing is bound yet.
    /// </summary>
    public VmItemViewModel(VirtualMachine vm, VmInventoryService inventory)
    {
        _inventory = inventory;

        Snapshot = vm;
        Id = vm.Id;

        // Seed every observable straight from the snapshot.
        Name = vm.Name;
        State = vm.State;
        CpuUsagePercent = vm.CpuUsagePercent;
        MemoryAssignedBytes = vm.MemoryAssignedBytes;
        Uptime = vm.Uptime;
        CheckpointCount = vm.CheckpointCount;
    }

    /// <summary>
    /// Identity is fixed at construction, so a later snapshot passed to Update is not checked
    /// against it.
    /// </summary>
    public Guid Id { get; }

    /// <summary>The latest full snapshot.</summary>
    [ObservableProperty]
    public partial VirtualMachine Snapshot { get; private set; }

    [ObservableProperty]
    public partial string Name { get; private set; }

    [ObservableProperty]
    private bool isSelected;

    /// <summary>
    /// A state change re-raises the state-derived flags and refreshes all seven commands, so the
    /// buttons enable or disable with no manual call.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsRunning), nameof(IsOff), nameof(IsTransitional), nameof(StateText))]
    [NotifyCanExecuteChangedFor(nameof(StartCommand), nameof(ShutDownCommand), nameof(TurnOffCommand),
        nameof(SaveCommand), nameof(PauseCommand), nameof(ResumeCommand), nameof(ResetCommand))]
    public partial VmState State { get; private set; }

    [ObservableProperty]
    public partial int CpuUsagePercent { get; private set; }

    [ObservableProperty]
    public partial long MemoryAssignedBytes { get; private set; }

    [ObservableProperty]
    public partial TimeSpan Uptime { get; private set; }

    [ObservableProperty]
    public partial int CheckpointCount { get; private set; }

    /// <summary>
    /// IsBusy appears in every CanX guard, so while it is true none of the seven commands can run.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(StartCommand), nameof(ShutDownCommand), nameof(TurnOffCommand),
        nameof(SaveCommand), nameof(PauseCommand), nameof(ResumeCommand), nameof(ResetCommand))]
    private bool isBusy;

    /// <summary>0–100 for the in-flight state change command; 0 when idle.</summary>
    [ObservableProperty]
    private int operationProgress;

    /// <summary>The last failure message from a state change; null when there is none.</summary>
    [ObservableProperty]
    private string? lastError;

    public bool IsRunning => State == VmState.Running;
    public bool IsOff => State == VmState.Off;
    public bool IsTransitional => State.IsTransitional();
    public string StateText => State.ToDisplayString();
    /// <summary>
    /// Any generation value other than the two known ones shows "Gen ?".
    /// </summary>
    public string Generation => Snapshot.Generation switch
    {
        VmGeneration.Generation2 => "Gen 2",
        VmGeneration.Generation1 => "Gen 1",
        _ => "Gen ?"
    };

    /// <summary>
    /// Segoe Fluent Icons glyph for the row, keyed off the VM name.
    /// </summary>
    public string IconGlyph => Name.Contains("GPU", StringComparison.OrdinalIgnoreCase) ? "\uE7F4"
        : (Name.Contains("GOLD", StringComparison.OrdinalIgnoreCase) || Name.Contains("TEMPLATE", StringComparison.OrdinalIgnoreCase)) ? "\uE81E"
        : "\uE7F8";

    /// <summary>Pushes a fresh snapshot in; the display properties re-derive.</summary>
    public void Update(VirtualMachine vm)
    {
        // Generated setters raise PropertyChanged only when the value actually differs, so an
        // unchanged snapshot field stays silent here.
        Snapshot = vm;
        Name = vm.Name;
        State = vm.State; // [NotifyPropertyChangedFor] re-raises the state-derived properties
        CpuUsagePercent = vm.CpuUsagePercent;
        MemoryAssignedBytes = vm.MemoryAssignedBytes;
        Uptime = vm.Uptime;
        CheckpointCount = vm.CheckpointCount;

        // Generation and IconGlyph read Snapshot and Name but no attribute ties them to those
        // properties, so they are raised by hand.
        OnPropertyChanged(nameof(Generation));
        OnPropertyChanged(nameof(IconGlyph));

        // The derived display values are not observable themselves, so
        // re-raise them after every snapshot.
        foreach (var name in DisplayProperties)
            OnPropertyChanged(name);
    }

    // --- Derived display values ----------------------------------------

    public bool IsLive => State is VmState.Running or VmState.Paused;

    /// <summary>
    /// Used for display only; CanStart separately accepts Off, Saved and FastSaved.
    /// </summary>
    public bool IsPausedOrSaved => State is VmState.Paused or VmState.Saved or VmState.FastSaved;

    public bool ShowCpuBar => IsRunning;

    public string CpuText => IsRunning ? $"{CpuUsagePercent}%" : "—";

    public string MemoryText
    {
        get
        {
            // Assigned memory is shown only while Running or Paused and only when it is positive;
            // an Off VM with a stale nonzero value falls through to startup memory.
            if (IsLive && MemoryAssignedBytes > 0)
            {
                return ByteFormatter.Format(MemoryAssignedBytes);
            }

            // Not live or nothing assigned: fall back to the startup memory.
            var startup = Snapshot.MemoryStartupBytes;
            // Startup memory goes through the two-argument Format overload, unlike the assigned
            // figure above; zero or less shows a dash.
            return startup > 0 ? ByteFormatter.Format(startup, 0) : "—";
        }
    }

    public string MemoryCaption => IsLive && MemoryAssignedBytes > 0
        ? (Snapshot.DynamicMemoryEnabled ? "assigned · dynamic" : "assigned")
        : "at start";

    public string UptimeText
    {
        get
        {
            // Zero or negative uptime, or any state other than Running or Paused, shows a dash.
            if (!IsLive || Uptime <= TimeSpan.Zero)
            {
                return "—";
            }

            if (Uptime.TotalDays >= 1)
            {
                // Whole days plus the hour component: 1 day 3 h 20 m shows "1 d 3 h".
                return $"{(int)Uptime.TotalDays} d {Uptime.Hours} h";
            }

            // 2 h 5 m shows "2 h 5 m"; under an hour the minutes are clamped to at least 1, so 30
            // seconds shows "1 m" rather than "0 m".
            return Uptime.TotalHours >= 1
                ? $"{(int)Uptime.TotalHours} h {Uptime.Minutes} m"
                : $"{Math.Max(1, Uptime.Minutes)} m";
        }
    }

    /// <summary>
    /// Sums every drive's file size; with no drives the sum is 0 and StorageText shows a dash.
    /// </summary>
    public long StorageBytes => Snapshot.HardDrives.Sum(d => d.FileSizeBytes);

    public string StorageText => StorageBytes > 0 ? ByteFormatter.Format(StorageBytes) : "—";

    public string StorageCaption
    {
        get
        {
            var drives = Snapshot.HardDrives.Count;
            // Chooses the singular or plural wording by count: 0 gives "no disks", 1 gives "1
            // disk", 3 gives "3 disks".
            return drives == 0 ? "no disks" : drives == 1 ? "1 disk" : $"{drives} disks";
        }
    }

    public bool HasCheckpoints => CheckpointCount > 0;

    /// <summary>
    /// Only a count of exactly 1 is singular, so 0 reads "0 checkpoints"; HasCheckpoints is what
    /// hides it.
    /// </summary>
    public string CheckpointText => CheckpointCount == 1 ? "1 checkpoint" : $"{CheckpointCount} checkpoints";

    /// <summary>
    /// The display properties derived from the snapshot; re-raised on every update.
    /// </summary>
    private static readonly string[] DisplayProperties =
    {
        nameof(CpuText), nameof(ShowCpuBar), nameof(MemoryText), nameof(MemoryCaption), nameof(IsLive),
        nameof(UptimeText), nameof(StorageText), nameof(StorageCaption), nameof(HasCheckpoints), nameof(CheckpointText),
        nameof(IsPausedOrSaved)
    };

    // --- Commands -------------------------------------------------------

    private bool CanStart() => !IsBusy && State is VmState.Off or VmState.Saved or VmState.FastSaved;
    /// <summary>
    /// In the guards above and below, the is/or pattern applies only to State, so each one reads as
    /// not busy and the state is one of the listed values.
    /// </summary>
    private bool CanShutDown() => !IsBusy && State == VmState.Running;
    /// <summary>
    /// Turn off is allowed from any settled non-Off state, Saved and Paused included, but not while
    /// IsTransitional reports a state in flux.
    /// </summary>
    private bool CanTurnOff() => !IsBusy && State != VmState.Off && !State.IsTransitional();
    private bool CanSave() => !IsBusy && State is VmState.Running or VmState.Paused;
    private bool CanPause() => !IsBusy && State == VmState.Running;
    private bool CanResume() => !IsBusy && State == VmState.Paused;
    private bool CanReset() => !IsBusy && State is VmState.Running or VmState.Paused;

    /// <summary>
    /// The simple commands return the service task directly, so a failure surfaces through the
    /// command's task.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanStart))]
    private Task StartAsync() => _inventory.RequestStateChangeAsync(this, Core.Models.VmStateRequest.Start);

    [RelayCommand(CanExecute = nameof(CanShutDown))]
    private Task ShutDownAsync() => _inventory.RequestStateChangeAsync(this, Core.Models.VmStateRequest.ShutDown);

    [RelayCommand(CanExecute = nameof(CanTurnOff))]
    private async Task TurnOffAsync()
    {
        // The state change is requested only when the confirmation returns true; a declined or
        // missing confirmation leaves the VM untouched.
        if (await ConfirmAsync("Turn off " + Name + "?",
                "This cuts power immediately, like pulling the plug. Unsaved work inside the guest is lost and its file system may need repair. Use Shut down for a clean stop.",
                "Turn off"))
        {
            await _inventory.RequestStateChangeAsync(this, Core.Models.VmStateRequest.TurnOff);
        }
    }

    [RelayCommand(CanExecute = nameof(CanSave))]
    private Task SaveAsync() => _inventory.RequestStateChangeAsync(this, Core.Models.VmStateRequest.Save);

    [RelayCommand(CanExecute = nameof(CanPause))]
    private Task PauseAsync() => _inventory.RequestStateChangeAsync(this, Core.Models.VmStateRequest.Pause);

    [RelayCommand(CanExecute = nameof(CanResume))]
    private Task ResumeAsync() => _inventory.RequestStateChangeAsync(this, Core.Models.VmStateRequest.Resume);

    [RelayCommand(CanExecute = nameof(CanReset))]
    private async Task ResetAsync()
    {
        if (await ConfirmAsync("Reset " + Name + "?",
                "This is a hard restart, like pressing the reset button. Unsaved work inside the guest is lost.",
                "Reset"))
        {
            await _inventory.RequestStateChangeAsync(this, Core.Models.VmStateRequest.Reset);
        }
    }

    /// <summary>
    /// Host-owned confirmation. Falls back to cancelling when no confirmation
    /// handler is set.
    /// </summary>
    private Task<bool> ConfirmAsync(string title, string message, string confirmText)
    {
        // With no handler set, the null-conditional yields null and the fallback returns false, so
        // Turn off and Reset quietly do nothing.
        return _inventory.ConfirmAsync?.Invoke(title, message, confirmText) ?? Task.FromResult(false);
    }
}
