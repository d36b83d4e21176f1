/*
 * Builds VirtualMachine models for the planner tests, each with a new Guid. Every configuration,
 * snapshot, paging and disk path is combined under one temp root, so the paths are fully qualified
 * on any OS.
 */
using Privilix.Core.Models;

namespace Privilix.Tests.Core;

/// <summary>Machines for the planner tests, under fully qualified temp paths.</summary>
internal static class CoreTestData
{
    public static readonly string Root = Path.Combine(Path.GetTempPath(), "privilix-core-tests");

    /// <summary>
    /// Each disk becomes a dynamic disk of 10 GiB (10L &lt;&lt; 30) under
    /// &lt;Root&gt;/&lt;name&gt;/Virtual Hard Disks, with its format taken from the disk name.
    /// </summary>
    public static VirtualMachine Vm(string name, VmState state = VmState.Off, int checkpoints = 0, params string[] diskNames) => new()
    {
        Id = Guid.NewGuid(),
        Name = name,
        State = state,
        Generation = VmGeneration.Generation2,
        CheckpointCount = checkpoints,
        ConfigurationLocation = Path.Combine(Root, name),
        SnapshotFileLocation = Path.Combine(Root, name, "Snapshots"),
        SmartPagingFilePath = Path.Combine(Root, name),
        HardDrives = diskNames.Select(d => new VirtualHardDisk
        {
            Path = Path.Combine(Root, name, "Virtual Hard Disks", d),
            Format = VirtualHardDisk.FormatFromPath(d),
            Type = VhdType.Dynamic,
            FileSizeBytes = 10L << 30,
        }).ToList(),
    };
}
