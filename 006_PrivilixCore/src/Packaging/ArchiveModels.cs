using Privilix.Core.Jobs;

namespace Privilix.Core.Packaging;

/// <summary>
/// Ordered from fastest to smallest output.
/// </summary>
public enum ArchiveLevel
{
    Fast,
    Balanced,
    Smallest,
    /// <summary>No compression at all.</summary>
    Store,
}

public enum PackageFileKind
{
    Disk,
    Configuration,
    Other,
    VirtualDisk = Disk,
    VirtualHardDisk = Disk,
}

public enum RestoreSourceKind
{
    Archive,
    Folder,
}

public enum UsbCopyMode
{
    VmFolder,
    Archive,
    // Other spellings: the ready-to-use folder is copied with the exported configuration.
    ExportedConfiguration = VmFolder,
    Mirror = VmFolder,
    CompressedArchive = Archive,
}
