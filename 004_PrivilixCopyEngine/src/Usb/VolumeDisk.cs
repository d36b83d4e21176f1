using Privilix.Core.Packaging;
using Privilix.CopyEngine.Erase;

namespace Privilix.CopyEngine.Usb;

/// <summary>Which physical disk holds a volume.</summary>
public static unsafe class VolumeDisk
{
    private const uint IoctlStorageGetDeviceNumber = 0x002D_1080;

    /// <summary>
    /// The number of the disk behind a volume root such as E:\ (a bare disk's root names its own
    /// number), or -1 when Windows does not say.
    /// </summary>
    public static int NumberOf(string? root)
    {
        if (UsbDrive.TryParseDiskRoot(root, out var disk))
        {
            return disk;
        }
        if (string.IsNullOrEmpty(root) || !OperatingSystem.IsWindows())
        {
            return -1;
        }
        using var volume = StorageNative.CreateFile(@"\\.\" + root.TrimEnd('\\'), 0, StorageNative.FileShareReadWrite,
            nint.Zero, StorageNative.OpenExisting, 0, nint.Zero);
        // STORAGE_DEVICE_NUMBER: device type, device number, partition number.
        var number = stackalloc int[3];
        return !volume.IsInvalid
            && StorageNative.DeviceIoControl(volume, IoctlStorageGetDeviceNumber, null, 0, number, 3 * sizeof(int), out var returned, nint.Zero)
            && returned >= 2 * sizeof(int)
            ? number[1]
            : -1;
    }
}
