/*
 * Enumerations shared by the USB tools: capacity verdicts, per-cell states, partition schemes,
 * file systems, presets and operation stages.
 */
using Privilix.Core.Packaging;

namespace Privilix.Core.Usb;

public enum CapacityVerdict
{
    Genuine,
    Fake,
    Inconclusive,
}

/// <summary>
/// Backed by byte, so each cell state takes one byte.
/// </summary>
public enum CellState : byte
{
    Pending,
    Working,
    Ok,
    Slow,
    Bad,
    Written,
    Verified,
    Trimmed,
}

public enum PartitionScheme
{
    Mbr,
    Gpt,
}

public enum UsbFileSystem
{
    ExFat,
    Ntfs,
    Fat32,
}

public enum UsbPreset
{
    Everywhere,
    WindowsOnly,
    BootAndDevices,
    Custom,
}

public enum UsbToolStage
{
    Idle,
    Preparing,
    Scanning,
    Writing,
    Reading,
    Verifying,
    Trimming,
    Partitioning,
    Formatting,
    Benchmarking,
    Finishing,
    Done,
    Failed,
}
