using Privilix.Core.Models;

namespace Privilix.Core.DiskResize;

/// <summary>
/// Discovery of the resources an offline data-disk resize needs.
/// </summary>
public sealed record DiskResizeInfo
{
    /// <summary>Creates an instance.</summary>
    public DiskResizeInfo() => this.HostVolume = string.Empty;

    /// <summary>ID of the virtual machine.</summary>
    public required Guid VmId { get; init; }

    /// <summary>Name of the virtual machine.</summary>
    public required string VmName { get; init; }

    /// <summary>Current VM state.</summary>
    public required VmState VmState { get; init; }

    /// <summary>Number of checkpoints of the virtual machine.</summary>
    public int CheckpointCount { get; init; }

    /// <summary>Target file path.</summary>
    public required string Path { get; init; }

    /// <summary>Format of the target VHD/VHDX.</summary>
    public VhdFormat Format { get; init; }

    /// <summary>Fixed/dynamic disk type.</summary>
    public VhdType Type { get; init; }

    /// <summary>Bus the target VHD is attached to, such as `SCSI` or `IDE`; empty when not attached or not found.</summary>
    public string Controller { get; init; } = string.Empty;

    /// <summary>Current VHD/VHDX disk size.</summary>
    public required long CurrentSizeBytes { get; init; }

    /// <summary>Size of the VHD/VHDX file.</summary>
    public long FileSizeBytes { get; init; }

    /// <summary>Hyper-V's not-shrink-below boundary; -1 when it cannot be obtained.</summary>
    public long HyperVMinimumBytes { get; init; } = -1;

    /// <summary>True when an owner other than the target VM is detected.</summary>
    public bool InUseElsewhere { get; init; }

    /// <summary>Free space on the host volume holding the VHD/VHDX; -1 when unknown.</summary>
    public long HostFreeBytes { get; init; } = -1;

    /// <summary>Friendly name of that volume, such as "C:"; empty when unknown.</summary>
    public string HostVolume { get; init; } = string.Empty;

    /// <summary>True when the disk can be mounted on the host.</summary>
    public bool CanMountOnHost { get; init; }

    /// <summary>Partition layout of the disk; null when not known.</summary>
    public GuestLayout? Layout { get; init; }

    /// <summary>Note about the layout, such as why it is not known.</summary>
    public string LayoutNote { get; init; } = string.Empty;

    /// <summary>Target VHD/VHDX's file name.</summary>
    public string FileName => System.IO.Path.GetFileName(this.Path);
}
