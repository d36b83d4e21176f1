/*
 * Enumerations for rename steps and the kinds of item a rename handles.
 */
namespace Privilix.Core.Renaming;

public enum RenameStep
{
    Preflight,
    DisplayName,
    Disks,
    Configuration,
    Verify,
    Cleanup
}

public enum RenameItemKind
{
    Folder,
    Checkpoints,
    SmartPaging,
    Disk
}
