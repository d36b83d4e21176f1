/*
 * Rebuilds a host-volume list, a virtual-disk list and their totals whenever the VM inventory or
 * the host metrics change. The constructor subscribes to the inventory's Changed and Loaded events
 * and to changes of the metrics' Host property, then builds once so the view starts filled. Each
 * rebuild clears both collections, refills them, and then recomputes counts, byte totals and
 * summary text from the new disk list.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Privilix.App.Services;
using Privilix.Core.Models;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Privilix.App.ViewModels;

/// Storage distilled: the host's volumes plus the virtual disks of every VM, derived
/// from the inventory snapshots. A disk only says "checkpoint" when the owning VM's
/// snapshot marks it as one.
public sealed partial class StorageViewModel : ObservableObject
{
    [ObservableProperty] private string _summary = string.Empty;
    [ObservableProperty] private int _diskCount;
    [ObservableProperty] private int _chainCount;
    [ObservableProperty] private long _totalOnDiskBytes;
    [ObservableProperty] private long _totalProvisionedBytes;

    private readonly VmInventoryService _inventory;
    private readonly HostMetricsService _metrics;

    public StorageViewModel(VmInventoryService inventory, HostMetricsService metrics)
    {
        _inventory = inventory;
        _metrics = metrics;
        inventory.Changed += (_, _) => Rebuild();
        inventory.Loaded += (_, _) => Rebuild();
        metrics.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(HostMetricsService.Host)) Rebuild();
        };
        Rebuild();
    }

    public ObservableCollection<VolumeInfo> Volumes { get; } = [];
    public ObservableCollection<DiskRow> Disks { get; } = [];

    private void Rebuild()
    {
        Volumes.Clear();
        var host = _metrics.Host;
        // A null host leaves Volumes empty, but disks are still listed.
        if (host is not null)
            foreach (var v in host.Volumes) Volumes.Add(v);

        Disks.Clear();
        foreach (var item in _inventory.Items)
        {
            foreach (var d in item.Snapshot.HardDrives)
                Disks.Add(new DiskRow(d.Path, item.Name, d.Type, d.Format, d.SizeBytes, d.FileSizeBytes, d.IsCheckpointDisk));
        }
        DiskCount = Disks.Count;
        // Counts only disks whose snapshot flags them as checkpoints; for example, three disks
        // with one flagged give ChainCount 1.
        ChainCount = Disks.Count(d => d.IsCheckpointDisk);
        // Sums actual file sizes here and declared sizes below; both are zero when no disks exist.
        TotalOnDiskBytes = Disks.Sum(d => d.FileSizeBytes);
        TotalProvisionedBytes = Disks.Sum(d => d.SizeBytes);
        Summary = $"{Volumes.Count} volumes · {DiskCount} virtual disks · {ChainCount} checkpoint disks";
    }
}
