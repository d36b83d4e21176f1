using Privilix.Core.Packaging;

namespace Privilix.Core.Usb;

/// <summary>
/// What has to happen to a disk's partition table before its volume can be made.
/// </summary>
public static class UsbPartitioning
{
    /// <summary>Windows' own style code for a disk.</summary>
    public static PartitionScheme? StyleOf(int msftPartitionStyle) => msftPartitionStyle switch
    {
        1 => PartitionScheme.Mbr,
        2 => PartitionScheme.Gpt,
        _ => null, // RAW
    };

    /// <param name="current">null when the disk has no partition table at all</param>
    public static TableAction Decide(PartitionScheme? current, PartitionScheme wanted) =>
        current is null ? TableAction.Initialize :
        current == wanted ? TableAction.Keep :
        TableAction.Convert;

    /// <summary>The size limit of MBR with the drive's logical block length.</summary>
    public static long MbrLimitBytes(int sectorBytes) => (long)uint.MaxValue * Math.Max(512, sectorBytes);
}

/// <summary>
/// What the storage module's error codes mean, in the words of the screen they surface on.
///
/// 41000 and 41001 are storage's own refusals, named after what they stand for.
/// </summary>
public static class StorageErrors
{
    /// <summary>The disk has no partition table yet.</summary>
    public const uint NotInitialized = 41000;
    /// <summary>The disk already has a partition table.</summary>
    public const uint AlreadyInitialized = 41001;

    /// <summary>
    /// Codes not listed fall back to a generic phrase, so an unknown code never throws. The phrases
    /// start lowercase with no full stop, so they read as the end of a sentence.
    /// </summary>
    public static string Describe(uint code) => code switch
    {
        1 => "Windows does not support this on this drive",
        2 => "Windows reported an unspecified error",
        3 => "the drive did not answer in time",
        4 => "the operation failed",
        5 => "a value was not accepted",
        4097 => "this size is not supported",
        40001 => "access was denied (restart XeroGent as administrator, and close programs using the drive)",
        40002 => "Windows ran out of resources for the operation",
        NotInitialized => "the disk has no partition table yet",
        AlreadyInitialized => "the disk already has a partition table",
        _ => "Windows reported an error",
    };
}
