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
    // Other spellings the USB engines report.
    BackingUp = Reading,
    Erasing = Writing,
    Restoring = Writing,
    FormattingCustom = Formatting,
    Finished = Done,
}

public enum DiskImageKind
{
    RawDisk,
    HybridIso,
    DvdOnlyIso,
    Compressed,
    Unknown,
    DiskImage = RawDisk,
    WholeDevice = RawDisk,
    Iso = HybridIso,
    BootableIso = HybridIso,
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
    Ok = Genuine,
    Verified = Genuine,
    Counterfeit = Fake,
    Failed = Fake,
    Unverifiable = Inconclusive,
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
    // Other spellings the USB engines mark cells with.
    Untouched = Pending,
    Unread = Pending,
    Free = Pending,
    Reading = Working,
    Erasing = Working,
    Allocation = Working,
    Good = Ok,
    Tested = Ok,
    Checked = Verified,
    Done = Ok,
    Suspect = Slow,
    Unreadable = Bad,
    Overwritten = Written,
    BenchmarkWritten = Written,
    Used = Written,
    Erased = Trimmed,
    Active = Working,
    Skipped = Trimmed,
}
