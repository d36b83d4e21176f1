/*
 * Init-only records describe virtual machines, their disks, network adapters, checkpoints and
 * switches as the host reports them. A few members are derived from the stored fields rather than
 * stored: critical health, the disk's file name and checkpoint-disk detection. VmStateExtensions
 * turns states into display text, which the planners lower-case inside their blocker messages. It
 * also tells which states are between two steady ones.
 */
namespace Privilix.Core.Models;

/// <summary>A virtual machine as the host reports it.</summary>
public sealed record VirtualMachine
{
    /// <summary>
    /// Id and Name are required, so every object initializer must set them.
    /// </summary>
    public required Guid Id { get; init; }
    public required string Name { get; init; }
    public VmState State { get; init; }
    public VmHealth Health { get; init; }
    public VmGeneration Generation { get; init; }
    public string ConfigurationVersion { get; init; } = string.Empty;
    public int ProcessorCount { get; init; }
    public int CpuUsagePercent { get; init; }
    public long MemoryStartupBytes { get; init; }
    public long MemoryAssignedBytes { get; init; }
    public long MemoryDemandBytes { get; init; }
    public long MemoryMinimumBytes { get; init; }
    public long MemoryMaximumBytes { get; init; }
    public bool DynamicMemoryEnabled { get; init; }
    public TimeSpan Uptime { get; init; }
    public DateTimeOffset? CreationTime { get; init; }
    /// <summary>
    /// DeletePlanner treats this as the root under which leftover folders may be removed.
    /// PackagePlanner.SuggestArchivePath places archives in its parent folder. An empty value lifts
    /// the first restriction and sends the suggested archive to the temp folder.
    /// </summary>
    public string ConfigurationLocation { get; init; } = string.Empty;
    public string SnapshotFileLocation { get; init; } = string.Empty;
    public string SmartPagingFilePath { get; init; } = string.Empty;
    public bool SecureBootEnabled { get; init; }
    public bool TpmEnabled { get; init; }
    public CheckpointType CheckpointType { get; init; }
    /// <summary>
    /// DeletePlanner copies this count into its plan unchanged.
    /// </summary>
    public int CheckpointCount { get; init; }
    public ReplicationState ReplicationState { get; init; }
    public ReplicationHealth ReplicationHealth { get; init; }
    public HeartbeatStatus Heartbeat { get; init; }
    public IReadOnlyList<NetworkAdapter> NetworkAdapters { get; init; } = [];
    /// <summary>
    /// Defaults to an empty list, so a machine without disks needs no null checks.
    /// </summary>
    public IReadOnlyList<VirtualHardDisk> HardDrives { get; init; } = [];
    public IReadOnlyList<string> Tags { get; init; } = [];

    /// <summary>Hyper-V reports a major or critical failure.</summary>
    public bool IsCritical => Health is VmHealth.MajorFailure or VmHealth.CriticalFailure;
}

/// <summary>A virtual hard disk attached to a machine.</summary>
public sealed record VirtualHardDisk
{
    /// <summary>
    /// Path is required, and the derived members below read it directly.
    /// </summary>
    public required string Path { get; init; }
    public VhdFormat Format { get; init; }
    public VhdType Type { get; init; }
    public string? ParentPath { get; init; }
    public long SizeBytes { get; init; }
    public long FileSizeBytes { get; init; }
    public long BlockSizeBytes { get; init; }
    public int LogicalSectorSizeBytes { get; init; }
    public int PhysicalSectorSizeBytes { get; init; }
    public bool IsSparse { get; init; }
    public FileSystemKind FileSystem { get; init; }
    public string ControllerType { get; init; } = string.Empty;
    public int ControllerLocation { get; init; }

    /// <summary>
    /// The class is written as System.IO.Path because this record's own Path property hides it
    /// inside the type.
    /// </summary>
    public string FileName => System.IO.Path.GetFileName(Path);

    /// <summary>Checkpoint (differencing) disks carry the .avhd/.avhdx extension.</summary>
    public bool IsCheckpointDisk =>
        Path.EndsWith(".avhdx", StringComparison.OrdinalIgnoreCase) || Path.EndsWith(".avhd", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The extension is lower-cased, so the match ignores case. Checkpoint extensions map to their
    /// base format: Disk.AVHDX gives ".avhdx", which gives Vhdx. An unlisted or missing extension
    /// gives Unknown.
    /// </summary>
    public static VhdFormat FormatFromPath(string path) =>
        System.IO.Path.GetExtension(path).ToLowerInvariant() switch
        {
            ".vhd" or ".avhd" => VhdFormat.Vhd,
            ".vhdx" or ".avhdx" => VhdFormat.Vhdx,
            ".vhds" => VhdFormat.Vhds,
            _ => VhdFormat.Unknown,
        };
}

/// <summary>
/// SwitchName is nullable, so an adapter can be described without a switch name.
/// </summary>
public sealed record NetworkAdapter
{
    public string Name { get; init; } = string.Empty;
    public string MacAddress { get; init; } = string.Empty;
    public bool IsDynamicMac { get; init; }
    public string? SwitchName { get; init; }
}

/// <summary>
/// ParentId links checkpoints into a tree; Disks lists the disks recorded for this checkpoint.
/// </summary>
public sealed record Checkpoint
{
    public required Guid Id { get; init; }
    public Guid VirtualMachineId { get; init; }
    public string Name { get; init; } = string.Empty;
    /// <summary>
    /// Nullable, so a checkpoint can be recorded without a parent ID.
    /// </summary>
    public Guid? ParentId { get; init; }
    public DateTimeOffset CreationTime { get; init; }
    public CheckpointType Type { get; init; }
    public bool IsCurrent { get; init; }
    public IReadOnlyList<VirtualHardDisk> Disks { get; init; } = [];
}

/// <summary>
/// Id and Name are required; ExternalAdapterName is optional.
/// </summary>
public sealed record VirtualSwitch
{
    public required Guid Id { get; init; }
    public required string Name { get; init; }
    public SwitchType Type { get; init; }
    public string? ExternalAdapterName { get; init; }
    public bool AllowManagementOs { get; init; }
}

public static class VmStateExtensions
{
    /// <summary>
    /// FastSaved and FastSaving share the text of Saved and Saving, so the text alone cannot tell
    /// them apart. Any state not listed shows as "Unknown".
    /// </summary>
    public static string ToDisplayString(this VmState state) => state switch
    {
        VmState.Off => "Off",
        VmState.Running => "Running",
        VmState.Stopping => "Stopping",
        VmState.Saved => "Saved",
        VmState.Paused => "Paused",
        VmState.Starting => "Starting",
        VmState.Reset => "Resetting",
        VmState.Saving => "Saving",
        VmState.Pausing => "Pausing",
        VmState.Resuming => "Resuming",
        VmState.FastSaved => "Saved",
        VmState.FastSaving => "Saving",
        VmState.ForceShutdown => "Shutting down",
        VmState.ForceReboot => "Restarting",
        VmState.Hibernated => "Hibernated",
        VmState.ComponentServicing => "Servicing",
        VmState.Other => "Other",
        _ => "Unknown",
    };

    /// <summary>True while the machine is on its way between two steady states.</summary>
    public static bool IsTransitional(this VmState state) => state is
        VmState.Stopping or VmState.Starting or VmState.Reset or VmState.Saving or VmState.Pausing
        or VmState.Resuming or VmState.FastSaving or VmState.ForceShutdown or VmState.ForceReboot
        or VmState.ComponentServicing;
}
