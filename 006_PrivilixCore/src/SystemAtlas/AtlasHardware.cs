/*
 * Immutable records that describe a host's hardware: processor, memory with its modules, graphics
 * adapters, accelerators, disks with their volumes, network adapters and virtual switches. Nesting
 * carries the relations: a memory record holds its modules, a disk holds its volumes, and a volume
 * holds the virtual machines whose files sit on it. Lists default to empty arrays, so consumers
 * can enumerate them without null checks. Every member uses an init accessor, so a record is
 * filled once by an object initializer and changed afterwards only through a with expression.
 */
namespace Privilix.Core.SystemAtlas;

// The hardware dimensions of an AtlasSnapshot. Strings default to empty, never null; a
// bool? left null means the value could not be read.

public sealed record AtlasCpu
{
    public string Name { get; init; } = string.Empty;
    public string Manufacturer { get; init; } = string.Empty;
    /// <summary>
    /// These counts are plain ints with no unread state, so a count that was never set stays 0 and
    /// looks the same as a real zero.
    /// </summary>
    public int Sockets { get; init; }
    public int Cores { get; init; }
    public int LogicalProcessors { get; init; }
    public int MaxClockMhz { get; init; }
    public int L2CacheKb { get; init; }
    public int L3CacheKb { get; init; }
    /// <summary>
    /// Unlike the two nullable flags below, this is a plain bool, so false covers both an absent
    /// hypervisor and one that was never set.
    /// </summary>
    public bool HypervisorPresent { get; init; }
    public bool? VirtualizationFirmwareEnabled { get; init; }
    public bool? Slat { get; init; }
}

public sealed record AtlasMemory
{
    /// <summary>
    /// Byte counts are long because int stops at 2,147,483,647, which is below 2 GiB, and memory
    /// sizes routinely exceed that.
    /// </summary>
    public long TotalBytes { get; init; }
    public long AvailableBytes { get; init; }
    public long MaxCapacityBytes { get; init; }
    public int SlotCount { get; init; }
    public string ChannelMode { get; init; } = string.Empty;
    /// <summary>
    /// An empty array, not null, when no modules were added.
    /// </summary>
    public IReadOnlyList<AtlasMemoryModule> Modules { get; init; } = Array.Empty<AtlasMemoryModule>();
}

public sealed record AtlasMemoryModule
{
    public string Locator { get; init; } = string.Empty;
    public string Bank { get; init; } = string.Empty;
    public long CapacityBytes { get; init; }
    public string Type { get; init; } = string.Empty;
    public int SpeedMts { get; init; }
    public int ConfiguredSpeedMts { get; init; }
    public string Manufacturer { get; init; } = string.Empty;
    public string PartNumber { get; init; } = string.Empty;
    public string SerialNumber { get; init; } = string.Empty;
}

public sealed record AtlasGpu
{
    public string Name { get; init; } = string.Empty;
    public string DriverVersion { get; init; } = string.Empty;
    public long MemoryBytes { get; init; }
    public string Resolution { get; init; } = string.Empty;
}

public sealed record AtlasAccelerator
{
    public string Name { get; init; } = string.Empty;
    public string Kind { get; init; } = string.Empty;
    public string Manufacturer { get; init; } = string.Empty;
}

public sealed record AtlasDisk
{
    public int Number { get; init; }
    public string Model { get; init; } = string.Empty;
    public string SerialNumber { get; init; } = string.Empty;
    /// <summary>
    /// Held as long for the same reason as the memory sizes, since a disk of even a few gigabytes
    /// overflows int.
    /// </summary>
    public long SizeBytes { get; init; }
    public string MediaType { get; init; } = string.Empty;
    public string BusType { get; init; } = string.Empty;
    public string Health { get; init; } = string.Empty;
    public string FirmwareVersion { get; init; } = string.Empty;
    public string PartitionStyle { get; init; } = string.Empty;
    public bool IsBoot { get; init; }
    public IReadOnlyList<AtlasVolume> Volumes { get; init; } = Array.Empty<AtlasVolume>();
}

public sealed record AtlasVolume
{
    public string Path { get; init; } = string.Empty;
    public string Label { get; init; } = string.Empty;
    public string FileSystem { get; init; } = string.Empty;
    public long SizeBytes { get; init; }
    /// <summary>
    /// Nothing here checks that FreeBytes stays at or below SizeBytes; the two values are stored
    /// independently.
    /// </summary>
    public long FreeBytes { get; init; }
    /// <summary>Virtual machines whose files live on this volume.</summary>
    public IReadOnlyList<AtlasVmPlacement> Vms { get; init; } = Array.Empty<AtlasVmPlacement>();
}

/// <summary>
/// A positional record, so two placements are equal when their Name, DiskCount and FileBytes all
/// match.
/// </summary>
public sealed record AtlasVmPlacement(string Name, int DiskCount, long FileBytes);

public sealed record AtlasNetworkAdapter
{
    public string Name { get; init; } = string.Empty;
    public string Description { get; init; } = string.Empty;
    public string MacAddress { get; init; } = string.Empty;
    /// <summary>
    /// Long because adapter speeds overflow int: 10 Gb/s is 10,000,000,000 bits per second, well
    /// above int's 2,147,483,647.
    /// </summary>
    public long SpeedBitsPerSecond { get; init; }
    public string Kind { get; init; } = string.Empty;
    public string Status { get; init; } = string.Empty;
    /// <summary>IP addresses; left out of a shared report.</summary>
    public IReadOnlyList<string> Addresses { get; init; } = Array.Empty<string>();
}

public sealed record AtlasSwitch
{
    public string Name { get; init; } = string.Empty;
    public string Type { get; init; } = string.Empty;
    /// <summary>The physical adapter an external switch is bound to.</summary>
    public string Adapter { get; init; } = string.Empty;
}
