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
}

public enum PackageFileKind
{
    Disk,
    Configuration,
    Other,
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
}
