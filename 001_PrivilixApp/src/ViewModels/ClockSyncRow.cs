using Privilix.Core.ClockSync;
using Privilix.Core.Models;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Privilix.App.ViewModels;

/// <summary>One VM's row in the Time sync History.
///
/// The row's own ServiceEnabled, Mode and RowState hold its
/// state. Action, PlanText and CanRun derive from
/// ClockSyncPlanner, reading only the row's own values.</summary>
public sealed partial class ClockSyncRow : ObservableObject
{
    /// <summary>
    /// Action always plans with ClockSyncMode.Auto, so a Mode override changes PlanText but never
    /// CanRun or CanToggle.
    /// </summary>
    public ClockSyncRow(VmItemViewModel vm)
    {
        Vm = vm;
        // State is copied once here, so it and StateText stay fixed for the row's life, while Id
        // and Name read through to Vm.
        State = vm.State;
    }

    public VmItemViewModel Vm { get; }

    public Guid Id => Vm.Id;

    public string Name => Vm.Name;

    /// <summary>
    /// With State fixed, Action and CanRun change only with ServiceEnabled, and PlanText also
    /// changes with Mode.
    /// </summary>
    public VmState State { get; }

    public string StateText => State.ToDisplayString();

    /// <summary>The row's own service-enabled value; null when
    /// the service state is unknown.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Action), nameof(PlanText),
        nameof(ServiceText), nameof(ServiceKind), nameof(CanRun), nameof(CanToggle))]
    private bool? serviceEnabled;

    /// <summary>
    /// Selection is independent of IsLocked and CanRun, and locking a row does not clear it.
    /// </summary>
    [ObservableProperty]
    private bool isSelected;

    /// <summary>True while the row's VM must not be acted on.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanToggle))]
    private bool isLocked;

    /// <summary>The row's own sweep outcome.</summary>
    [ObservableProperty]
    private ClockSyncRowState rowState = ClockSyncRowState.Idle;

    /// <summary>Per-row result text.</summary>
    [ObservableProperty]
    private string _detail = string.Empty;

    /// <summary>The row's own run-mode override. Null follows the
    /// automatic plan; PlanText then describes both rules.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PlanText))]
    private ClockSyncMode? mode;

    /// <summary>The current service capability, worded for an
    /// ordinary person. Unknown state is neutral wording.</summary>
    public string ServiceText => ServiceEnabled switch
    {
        true => "Time sync on",
        false => "Time sync off",
        null => "Time sync —",
    };

    /// <summary>Machine-readable twin of <see cref="ServiceText"/>
    /// ("on", "off" or "unknown").</summary>
    public string ServiceKind => ServiceEnabled switch
    {
        true => "on",
        false => "off",
        null => "unknown",
    };

    /// <summary>True when some action applies, i.e. the automatic
    /// plan does not resolve to OffStandaloneEnable.</summary>
    public bool CanRun => Action != ClockSyncAction.OffStandaloneEnable;

    /// <summary>True when an action applies and the row is not
    /// locked.</summary>
    public bool CanToggle => CanRun && !IsLocked;

    /// <summary>The action the automatic plan resolves to on the
    /// current service capability.</summary>
    public ClockSyncAction Action => ClockSyncPlanner.PlanFor(State, ServiceEnabled, ClockSyncMode.Auto);

    /// <summary>A description of the chosen mode's apply rule, or
    /// of both rules when no mode is chosen.</summary>
    public string PlanText => Mode is { } chosen
        ? ClockSyncPlanner.Describe(ClockSyncPlanner.PlanFor(State, ServiceEnabled, chosen))
        : ClockSyncPlanner.DescribeBoth(State, ServiceEnabled);
}
