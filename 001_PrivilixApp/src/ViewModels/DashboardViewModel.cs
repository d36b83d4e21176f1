/*
 * Turns the shared VM inventory and host metrics into dashboard state. Recount recomputes state
 * counters, resource totals and a list of the six busiest running VMs whenever the inventory
 * raises Changed or Loaded. OnHostLoaded copies volumes, GPUs and NPUs from the host snapshot and
 * picks the capability banner whenever the metrics service reports a new Host. The constructor
 * runs both once so the view starts populated, and OnHostLoaded does nothing until a host exists.
 * Activity, Items, Mode and ProviderName pass straight through to the inventory.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using Privilix.App.Services;

namespace Privilix.App.ViewModels;

/// <summary>Dashboard content VM: aggregates the shared inventory into counters and a running-VM list.</summary>
public sealed partial class DashboardViewModel : ObservableObject
{
    private readonly VmInventoryService _inventory;

    public ObservableCollection<VmItemViewModel> RunningItems { get; } = new();
    private void Recount()
    {
        var all = _inventory.Items;
        TotalCount = all.Count;
        RunningCount = all.Count(i => i.State == Core.Models.VmState.Running);
        OffCount = all.Count(i => i.State == Core.Models.VmState.Off);
        // Saved and FastSaved both count as saved; a VM in any state not tested here shows up only
        // in TotalCount.
        SavedCount = all.Count(i => i.State is Core.Models.VmState.Saved or Core.Models.VmState.FastSaved);
        PausedCount = all.Count(i => i.State == Core.Models.VmState.Paused);
        // What every running VM asks of the box right now — the number Task Manager can't give you.
        AssignedVcpus = all.Where(i => i.IsRunning).Sum(i => i.Snapshot.ProcessorCount);
        // Unlike the vCPU total above, this sums over all VMs, not only running ones.
        AssignedMemoryBytes = all.Sum(i => i.MemoryAssignedBytes);
        CheckpointTotal = all.Sum(i => i.CheckpointCount);
        ReplicatingCount = all.Count(i => i.Snapshot.ReplicationState != Core.Models.ReplicationState.Disabled);
        // Running VMs ordered by CPU usage, highest first, capped at six; with eight running VMs
        // only the six busiest are kept.
        var top = all.Where(i => i.IsRunning)
            .OrderByDescending(i => i.CpuUsagePercent)
            .Take(6)
            .ToList();
        // First pass drops entries no longer in the top list, walking backwards so RemoveAt never
        // shifts an index still to be visited.
        for (var i = RunningItems.Count - 1; i >= 0; i--)
            if (!top.Contains(RunningItems[i])) RunningItems.RemoveAt(i);
        // Second pass makes position i hold top[i] by appending, moving an existing entry or
        // inserting a new one, so bound views see small edits instead of a reset; e.g. [A,B] with
        // top [B,A] becomes [B,A] by one Move(1,0), and [A,B] with top [B,C] loses A, then appends
        // C.
        for (var i = 0; i < top.Count; i++)
        {
            if (i >= RunningItems.Count) RunningItems.Add(top[i]);
            else if (!ReferenceEquals(RunningItems[i], top[i]))
            {
                var existing = RunningItems.IndexOf(top[i]);
                if (existing >= 0) RunningItems.Move(existing, i);
                else RunningItems.Insert(i, top[i]);
            }
        }
        // HasRunning is computed rather than generated, so it needs an explicit notification after
        // the list changes.
        OnPropertyChanged(nameof(HasRunning));
    }

    public DashboardViewModel(Services.VmInventoryService inventory, HostMetricsService metrics)
    {
        _inventory = inventory;
        Metrics = metrics;
        // Both inventory events trigger a full recount.
        _inventory.Changed += (_, _) => Recount();
        _inventory.Loaded += (_, _) => Recount();
        // Only a change of the Host property refreshes host-derived state; other metric changes
        // are ignored here.
        metrics.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(HostMetricsService.Host)) OnHostLoaded(); };
        // Covers data that was already loaded before the handlers were attached.
        Recount();
        OnHostLoaded();
    }
    public HostMetricsService Metrics { get; }
    /// <summary>Rolling activity log shared across pages.</summary>
    public ObservableCollection<ActivityEntry> Activity => _inventory.Activity;
    /// <summary>Full fleet for the dashboard distribution bars (shared inventory).</summary>
    public ObservableCollection<VmItemViewModel> Items => _inventory.Items;
    public Core.Models.HostMode Mode => _inventory.Mode;
    public string ProviderName => _inventory.ProviderName;

    [ObservableProperty] public partial int RunningCount { get; private set; }
    [ObservableProperty] public partial int OffCount { get; private set; }
    [ObservableProperty] public partial int SavedCount { get; private set; }
    [ObservableProperty] public partial int PausedCount { get; private set; }
    [ObservableProperty] public partial int TotalCount { get; private set; }
    [ObservableProperty] public partial int AssignedVcpus { get; private set; }
    [ObservableProperty] public partial long AssignedMemoryBytes { get; private set; }
    [ObservableProperty] public partial int CheckpointTotal { get; private set; }
    [ObservableProperty] public partial int ReplicatingCount { get; private set; }
    [ObservableProperty] public partial string Headline { get; private set; } = "Loading host…";
    [ObservableProperty] public partial string CapabilityTitle { get; private set; } = string.Empty;
    [ObservableProperty] public partial string CapabilityMessage { get; private set; } = string.Empty;
    [ObservableProperty] public partial bool ShowCapabilityBar { get; private set; }
    [ObservableProperty] public partial bool CapabilityIsWarning { get; private set; }
    [ObservableProperty] public partial bool CanElevate { get; private set; }
    public bool HasRunning => RunningItems.Count > 0;

    public ObservableCollection<Core.Models.VolumeInfo> Volumes { get; } = new();

    public ObservableCollection<Core.Models.GpuInfo> Gpus { get; } = new();
    public ObservableCollection<Core.Models.NpuInfo> Npus { get; } = new();
    /// <summary>
    /// Computed, so OnHostLoaded raises its change notification by hand.
    /// </summary>
    public bool HasAccelerators => Gpus.Count + Npus.Count > 0;

    private void OnHostLoaded()
    {
        var host = Metrics.Host;
        // Until a host exists, the "Loading host…" headline and empty collections stay as they
        // are.
        if (host == null) return;

        // Each host update clears and refills the collections, so the latest snapshot replaces the
        // previous one rather than adding to it.
        Volumes.Clear();
        foreach (var volume in host.Volumes) Volumes.Add(volume);
        Gpus.Clear();
        foreach (var g in host.Gpus) Gpus.Add(g);
        Npus.Clear();
        foreach (var n in host.Npus) Npus.Add(n);
        OnPropertyChanged(nameof(HasAccelerators));

        // A null or empty version is taken to mean the role is absent, giving e.g. "NAME · OS
        // VERSION · Hyper-V not installed".
        var hv = string.IsNullOrEmpty(host.HyperVVersion) ? "Hyper-V not installed" : "Hyper-V " + host.HyperVVersion;
        Headline = $"{host.MachineName} · {host.OsName} {host.OsVersion} · {hv}";

        var capabilities = host.Capabilities;
        CanElevate = capabilities.WouldBenefitFromElevation;
        // Case order matters: C# takes the first matching case, so the Demo-with-role case must
        // precede plain Demo. Any other mode only hides the bar, leaving title and message at
        // their previous values.
        switch (capabilities.Mode)
        {
            case Core.Models.HostMode.Limited:
                ShowCapabilityBar = true;
                CapabilityIsWarning = true;
                CapabilityTitle = "Limited rights";
                CapabilityMessage = "Hyper-V is reachable but this account is neither elevated nor a member of Hyper-V Administrators. Inventory works; lifecycle operations may be refused.";
                break;
            case Core.Models.HostMode.Demo when capabilities.HyperVRoleInstalled:
                // Hyper-V is present but this instance is blocked from talking to it.
                ShowCapabilityBar = true;
                CapabilityIsWarning = true;
                CapabilityTitle = "Hyper-V found, but access was denied — showing demo data";
                // A diagnostic from the capability probe takes precedence over the fallback text.
                CapabilityMessage = (capabilities.Diagnostic ?? "This account cannot reach Hyper-V.")
                    + " Nothing shown here is your real host.";
                break;
            case Core.Models.HostMode.Demo:
                ShowCapabilityBar = true;
                CapabilityIsWarning = false;
                // A VM without nested virt is all this machine can give; the remedy is host-side.
                CapabilityTitle = "Demo mode — showing a synthetic Hyper-V host";
                // The nested-virtualization hint is appended only when this machine is itself a
                // VM.
                CapabilityMessage = (capabilities.Diagnostic ?? "Hyper-V is not available on this machine.")
                    + (capabilities.IsVirtualMachine
                        ? " This machine is itself a virtual machine; enable nested virtualization on its host and install the Hyper-V role to manage real VMs here."
                        : string.Empty)
                    + " Nothing shown here touches your system.";
                break;
            default:
                ShowCapabilityBar = false;
                break;
        }
    }
}
