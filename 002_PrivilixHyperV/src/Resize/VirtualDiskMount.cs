using System.ComponentModel;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Privilix.HyperV.Resize;

/// <summary>
/// A VHD/VHDX attached to this host as a disk without a drive letter (virtdisk.dll), so
/// <see cref="GuestStorage"/> can read and resize its partitions. The attachment lives as long
/// as the handle: disposing detaches it.
/// </summary>
internal sealed class VirtualDiskMount : IDisposable
{
    private const uint AccessAll = 0x003f0000;
    private const uint AttachReadOnly = 0x1;
    private const uint AttachNoDriveLetter = 0x2;

    private readonly SafeFileHandle _handle;

    private VirtualDiskMount(SafeFileHandle handle, int diskNumber)
    {
        _handle = handle;
        DiskNumber = diskNumber;
    }

    /// <summary>The host's number for the attached disk (\\.\PhysicalDriveN).</summary>
    public int DiskNumber { get; }

    public static VirtualDiskMount Attach(string path, bool readOnly)
    {
        // A zero device id and vendor let virtdisk pick VHD or VHDX from the file itself.
        var type = new VirtualStorageType();
        Check(OpenVirtualDisk(ref type, path, AccessAll, 0, IntPtr.Zero, out var handle), "open");
        try
        {
            var parameters = new AttachParameters { Version = 1 };
            Check(AttachVirtualDisk(handle, IntPtr.Zero, AttachNoDriveLetter | (readOnly ? AttachReadOnly : 0), 0, ref parameters, IntPtr.Zero), "attach");

            var size = 520;
            var buffer = new char[size / 2];
            Check(GetVirtualDiskPhysicalPath(handle, ref size, buffer), "locate");
            var physical = new string(buffer).TrimEnd('\0');
            var digits = new string(physical.Reverse().TakeWhile(char.IsDigit).Reverse().ToArray());
            if (!int.TryParse(digits, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var number))
            {
                throw new InvalidOperationException($"Windows attached the disk as {physical}, which names no disk number.");
            }

            return new VirtualDiskMount(handle, number);
        }
        catch
        {
            handle.Dispose();
            throw;
        }
    }

    /// <summary>Detaches the disk from the host now, rather than when the handle closes.</summary>
    public void Detach()
    {
        if (!_handle.IsClosed)
        {
            Check(DetachVirtualDisk(_handle, 0, 0), "detach");
        }
    }

    public void Dispose() => _handle.Dispose();

    private static void Check(int error, string what)
    {
        if (error != 0)
        {
            throw new Win32Exception(error, $"Could not {what} the virtual disk: {new Win32Exception(error).Message}");
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct VirtualStorageType
    {
        public uint DeviceId;
        public Guid VendorId;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct AttachParameters
    {
        public int Version;
        public int Reserved;
    }

    [DllImport("virtdisk.dll", CharSet = CharSet.Unicode)]
    private static extern int OpenVirtualDisk(ref VirtualStorageType type, string path, uint access, uint flags, IntPtr parameters, out SafeFileHandle handle);

    [DllImport("virtdisk.dll", CharSet = CharSet.Unicode)]
    private static extern int AttachVirtualDisk(SafeFileHandle handle, IntPtr securityDescriptor, uint flags, uint providerFlags, ref AttachParameters parameters, IntPtr overlapped);

    [DllImport("virtdisk.dll", CharSet = CharSet.Unicode)]
    private static extern int GetVirtualDiskPhysicalPath(SafeFileHandle handle, ref int size, [Out] char[] path);

    [DllImport("virtdisk.dll", CharSet = CharSet.Unicode)]
    private static extern int DetachVirtualDisk(SafeFileHandle handle, uint flags, uint providerFlags);
}
