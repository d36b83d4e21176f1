using Privilix.Core.Packaging;

namespace Privilix.Core.Usb;

/// <summary>
/// Which of the current drives the selection points to after a refresh.
///
/// The same disk at the same root is the strongest match, then the same disk, then a
/// volume without a disk number at the same root. Null when the selected drive is gone,
/// so destructive actions still need an explicit pick.
/// </summary>
public static class UsbDriveSelection
{
    public static UsbDrive? Follow(IReadOnlyList<UsbDrive> drives, UsbDrive? current)
    {
        ArgumentNullException.ThrowIfNull(drives);
        static bool sameRoot(UsbDrive d, UsbDrive current) =>
            string.Equals(d.Root, current.Root, StringComparison.OrdinalIgnoreCase);

        // With nothing chosen yet, the first drive is offered, or null on an empty list.
        if (current is null) return drives.Count > 0 ? drives[0] : null;
        // A negative disk number can only be matched by root.
        if (current.DiskNumber < 0)
            return drives.FirstOrDefault(d => sameRoot(d, current));

        // A match on disk number alone comes before a disk-less volume at the same root.
        return drives.FirstOrDefault(d => d.DiskNumber == current.DiskNumber && sameRoot(d, current))
            ?? drives.FirstOrDefault(d => d.DiskNumber == current.DiskNumber)
            ?? drives.FirstOrDefault(d => d.DiskNumber < 0 && sameRoot(d, current));
    }
}
