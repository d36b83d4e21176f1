/*
 * Sorts the files in a cloning plan into virtual hard disks and configuration.
 */
using Privilix.Core.Packaging;

namespace Privilix.Core.Cloning;

public enum PlannedFileKind
{
    VirtualHardDisk,
    Configuration,
}
