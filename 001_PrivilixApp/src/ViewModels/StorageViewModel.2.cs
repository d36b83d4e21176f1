/*
 * Builds a storage inventory from two services: the host's volumes from the metrics service, and
 * one row per virtual hard drive across every VM in the inventory. An inventory change or load, or
 * a change to the metrics service's Host property, runs a full rebuild. Each rebuild clears and
 * refills both collections, then recomputes the counts, byte totals and summary text. The
 * constructor also rebuilds once so the view starts populated.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Privilix.App.Services;
using Privilix.Core.Models;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Privilix.App.ViewModels;

/// <summary>Fleet-wide disk inventory — volumes on this host plus every virtual disk attached to a VM.</summary>
public sealed partial class StorageViewModel : ObservableObject
{
    private readonly VmInventoryService _inventory;
    private readonly HostMetricsService _metrics;

    public ObservableCollection<VolumeInfo> Volumes { get; } = new();
    public ObservableCollection<DiskRow> Disks { get; } = new();

    [ObservableProperty] public partial int DiskCount { get; private set; }
    [ObservableProperty] public partial int ChainCount { get; private set; }          // disks that live inside a checkpoint chain
    [ObservableProperty] public partial long TotalOnDiskBytes { get; private set; }   // sum of actual file sizes
    [ObservableProperty] public partial long TotalProvisionedBytes { get; private set; } // sum of provisioned sizes
    [ObservableProperty] public partial string Summary { get; private set; } = string.Empty;

    public StorageViewModel(VmInventoryService inventory, HostMetricsService metrics)
    {
        _inventory = inventory;
        _metrics = metrics;

        // Every event rebuilds everything rather than patching individual rows.
        inventory.Changed += (_, _) => Rebuild();
        inventory.Loaded += (_, _) => Rebuild();
        // Only changes to Host trigger a rebuild; other metric updates are ignored.
        metrics.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(HostMetricsService.Host)) Rebuild(); };
        Rebuild();
    }

    private void Rebuild()
    {
        Volumes.Clear();
        // When Host is null, Volumes stays empty and Summary reports zero volumes.
        var host = _metrics.Host;
        if (host is not null)
            foreach (var v in host.Volumes) Volumes.Add(v);

        Disks.Clear();
        // Each drive of each VM becomes its own row, so a VM with three drives adds three rows.
        foreach (var vm in _inventory.Items)
            foreach (var hd in vm.Snapshot.HardDrives)
                Disks.Add(new DiskRow(hd.Path, vm.Name, hd.Type, hd.Format, hd.SizeBytes, hd.FileSizeBytes,
                                      hd.IsCheckpointDisk));

        DiskCount = Disks.Count;
        ChainCount = Disks.Count(d => d.IsCheckpointDisk);
        // For two disks provisioned at 10 GB with 2 GB and 3 GB files, on-disk is 5 GB and
        // provisioned is 20 GB.
        TotalOnDiskBytes = Disks.Sum(d => d.FileSizeBytes);
        TotalProvisionedBytes = Disks.Sum(d => d.SizeBytes);
        Summary = $"{Volumes.Count} volumes · {DiskCount} virtual disks · {ChainCount} checkpoint disks";
    }
}

/// <summary>A label/value pair with its semantic role.</summary>
public sealed record FactRow(string Label, string Value, string Kind = "m");
