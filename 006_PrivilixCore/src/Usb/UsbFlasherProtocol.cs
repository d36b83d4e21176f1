namespace Privilix.Core.Usb;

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
    // Names the USB engines use for the same stages.
    BackingUp = Reading,
    Restoring = Writing,
}

public enum DiskImageKind
{
    RawDisk,
    HybridIso,
    DvdOnlyIso,
    Compressed,
    Unknown,
    // A raw image read off a whole device.
    WholeDevice = RawDisk,
}

public enum PartitionScheme
{
    Mbr,
    Gpt
}

public enum TableAction
{
    Keep,
    Initialize,
    Convert
}

public enum UsbFileSystem
{
    ExFat,
    Ntfs,
    Fat32
}

public enum UsbPreset
{
    Everywhere,
    WindowsOnly,
    BootAndDevices,
    Custom
}

/// <summary>
/// Genuine is the zero member, so a default verdict reads Genuine.
/// </summary>
public enum CapacityVerdict
{
    Genuine,
    Fake,
    Inconclusive,
    Counterfeit = Fake,
}

/// <summary>
/// Backed by byte, so each state takes one byte, and all eight values fit.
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
    // Names the USB engines use for the same states.
    Unread = Pending,
    Untouched = Pending,
    Reading = Working,
    Good = Ok,
    Done = Ok,
    Suspect = Slow,
    Checked = Verified,
    Unreadable = Bad,
    Erased = Trimmed,
}
