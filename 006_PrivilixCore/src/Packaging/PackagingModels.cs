/*
 * Enumerations for a restore's source kind and a USB copy's mode.
 */
namespace Privilix.Core.Packaging;

public enum RestoreSourceKind
{
    Archive,
    Folder
}

public enum UsbCopyMode
{
    VmFolder,
    Archive
}
