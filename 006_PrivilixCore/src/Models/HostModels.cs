namespace Privilix.Core.Models;

/// <summary>One snapshot of the host's details.</summary>
public sealed record HostInfo
{
    public string MachineName { get; init; } = string.Empty;
    public string OsName { get; init; } = string.Empty;
    public string OsVersion { get; init; } = string.Empty;
    public string ProcessorName { get; init; } = string.Empty;
    public int LogicalProcessors { get; init; }
    public long TotalMemoryBytes { get; init; }
    public long AvailableMemoryBytes { get; init; }
    public string HyperVVersion { get; init; } = string.Empty;
    public string DefaultVirtualMachinePath { get; init; } = string.Empty;
    public string DefaultVirtualHardDiskPath { get; init; } = string.Empty;
    public IReadOnlyList<VolumeInfo> Volumes { get; init; } = [];
    public IReadOnlyList<GpuInfo> Gpus { get; init; } = [];
    public IReadOnlyList<NpuInfo> Npus { get; init; } = [];
    public HostCapabilities Capabilities { get; init; } = new();
}

/// <summary>One sample of the host's load.</summary>
public sealed record HostMetrics(
    DateTimeOffset Timestamp,
    double CpuUtilizationPercent,
    long MemoryUsedBytes,
    long MemoryTotalBytes,
    double DiskQueueLength,
    long DiskReadBytesPerSecond,
    long DiskWriteBytesPerSecond)
{
    /// <summary>Share of memory in use, 0 to 1; 0 when the total is unknown.</summary>
    public double MemoryFraction => MemoryTotalBytes > 0 ? Math.Clamp((double)MemoryUsedBytes / MemoryTotalBytes, 0, 1) : 0;
}

/// <summary>What this host can do with Hyper-V, and why not when it cannot.</summary>
public sealed record HostCapabilities
{
    public bool HyperVRoleInstalled { get; init; }
    public bool HyperVManagementNamespaceReachable { get; init; }
    public bool HyperVPowerShellModuleAvailable { get; init; }
    public bool IsElevated { get; init; }
    public bool IsHyperVAdministrator { get; init; }
    public bool IsVirtualMachine { get; init; }
    public bool VirtualizationFirmwareEnabled { get; init; }
    public bool NestedVirtualizationLikely { get; init; }
    public string Diagnostic { get; init; } = string.Empty;

    /// <summary>Elevated or a member of Hyper-V Administrators.</summary>
    public bool CanManageHyperV => IsElevated || IsHyperVAdministrator;

    /// <summary>How the program can serve this host.</summary>
    public HostMode Mode => !HyperVManagementNamespaceReachable ? HostMode.Demo
        : CanManageHyperV ? HostMode.Live : HostMode.ReadOnlyLimited;

    /// <summary>Hyper-V is reachable, but only an elevated start could manage it.</summary>
    public bool WouldBenefitFromElevation => HyperVManagementNamespaceReachable && !CanManageHyperV;
}

public sealed record GpuInfo
{
    public string Name { get; init; } = string.Empty;
    public long DedicatedMemoryBytes { get; init; }
    public string DriverVersion { get; init; } = string.Empty;
    public bool IsVirtualDisplayAdapter { get; init; }
}

public sealed record NpuInfo
{
    public string Name { get; init; } = string.Empty;
    public string Vendor { get; init; } = string.Empty;
    public string ExecutionProvider { get; init; } = string.Empty;
}

/// <summary>A host volume.</summary>
public sealed record VolumeInfo
{
    public string Root { get; init; } = string.Empty;
    public string Label { get; init; } = string.Empty;
    public string FileSystem { get; init; } = string.Empty;
    public long TotalBytes { get; init; }
    public long FreeBytes { get; init; }
    public long UsedBytes => Math.Max(0, TotalBytes - FreeBytes);
    public double UsedFraction => TotalBytes > 0 ? Math.Clamp((double)UsedBytes / TotalBytes, 0, 1) : 0;
}
