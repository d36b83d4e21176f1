/*
 * Opens a whole Windows physical disk for raw sector I/O. Open first takes an exclusive lock on
 * each named volume and dismounts it, then opens the disk unbuffered and write-through and reads
 * the sector size and length from the drive geometry. The volume handles stay in the device and
 * are released only by Dispose, so the volumes stay locked for the device's whole life. Read and
 * Write turn I/O errors that mean the device has gone into DeviceLostException, while Trim,
 * CreateDisk and RefreshLayout each send one DeviceIoControl request on the same disk handle.
 */
using System.Buffers.Binary;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using Privilix.CopyEngine.Erase;

namespace Privilix.CopyEngine.Usb;

/// <summary>
/// A whole physical disk (\\.\PhysicalDriveN) as a block device, opened unbuffered and
/// write-through. Opening for write first locks and dismounts the named volumes, which stay
/// held until the device is disposed. Windows only.
/// </summary>
public sealed unsafe class PhysicalDiskDevice : IBlockDevice, IDisposable
{
    /// <summary>
    /// These are access rights and open flags for CreateFile. FlagWriteThrough has the same value
    /// as GenericRead, but it goes in the flags argument, not the access argument.
    /// </summary>
    private const uint GenericRead = 0x8000_0000;
    private const uint GenericWrite = 0x4000_0000;
    private const uint FlagNoBuffering = 0x2000_0000;
    private const uint FlagWriteThrough = 0x8000_0000;
    private const uint FsctlLockVolume = 0x0009_0018;
    private const uint FsctlDismountVolume = 0x0009_0020;
    private const uint IoctlDiskGetDriveGeometryEx = 0x0007_00A0;
    private const uint IoctlDiskUpdateProperties = 0x0007_0140;
    private const uint IoctlDiskCreateDisk = 0x0007_C058;
    private const uint IoctlStorageManageDataSetAttributes = 0x002D_9404;

    /// <summary>
    /// The device owns _disk, and _volumes holds the locked volume handles whose locks last until
    /// Dispose.
    /// </summary>
    private readonly SafeFileHandle _disk;
    private readonly List<SafeFileHandle> _volumes;

    private PhysicalDiskDevice(int number, SafeFileHandle disk, List<SafeFileHandle> volumes, long length, int sectorSize)
    {
        DiskNumber = number;
        _disk = disk;
        _volumes = volumes;
        Length = length;
        SectorSize = sectorSize;
    }

    public int DiskNumber { get; }
    public string Name => $"Disk {DiskNumber}";
    public long Length { get; }
    public int SectorSize { get; }

    /// <summary>
    /// Volumes are locked even when write is false, so a read-only open also takes the volumes away
    /// from other programs. A null volume list skips locking entirely.
    /// </summary>
    public static PhysicalDiskDevice Open(int number, bool write, IEnumerable<string>? volumes)
    {
        if (!OperatingSystem.IsWindows())
        {
            throw new PlatformNotSupportedException("Raw disk access needs Windows.");
        }
        var held = new List<SafeFileHandle>();
        try
        {
            foreach (var root in volumes ?? [])
            {
                // Each root becomes a device path by dropping its trailing backslashes, so E:\
                // becomes \\.\E:.
                var volume = StorageNative.CreateFile(@"\\.\" + root.TrimEnd('\\'), GenericRead | GenericWrite,
                    StorageNative.FileShareReadWrite, nint.Zero, StorageNative.OpenExisting, 0, nint.Zero);
                // A volume that is already gone needs no lock.
                if (volume.IsInvalid)
                {
                    volume.Dispose();
                    continue;
                }
                // The handle joins held before the lock attempt, so the catch below also closes it
                // when locking throws.
                held.Add(volume);
                if (!Io(volume, FsctlLockVolume))
                {
                    throw new IOException($"{root} is in use. Close the programs using it and try again.");
                }
                // A failed dismount is ignored; only the lock decides whether the open goes on.
                Io(volume, FsctlDismountVolume);
            }

            // Unbuffered access means offsets and buffer sizes passed to Read and Write have to be
            // whole sectors, which is what the IBlockDevice contract asks for.
            var disk = StorageNative.CreateFile($@"\\.\PhysicalDrive{number}", GenericRead | (write ? GenericWrite : 0),
                StorageNative.FileShareReadWrite, nint.Zero, StorageNative.OpenExisting, FlagNoBuffering | FlagWriteThrough, nint.Zero);
            if (disk.IsInvalid)
            {
                throw new IOException($"Disk {number} could not be opened (Win32 error {Marshal.GetLastPInvokeError()}).");
            }
            // DISK_GEOMETRY_EX: bytes per sector at 20, disk size at 24.
            var geometry = stackalloc byte[256];
            // If fewer than 32 bytes come back, the size field at 24 to 31 is not filled in, so
            // that counts as a failure too.
            if (!StorageNative.DeviceIoControl(disk, IoctlDiskGetDriveGeometryEx, null, 0, geometry, 256, out var returned, nint.Zero) || returned < 32)
            {
                // The error code is read before Dispose so that closing the handle cannot
                // overwrite it. The throw still reaches the catch, which releases the locked
                // volumes.
                var error = Marshal.GetLastPInvokeError();
                disk.Dispose();
                throw new IOException($"The size of disk {number} could not be read (Win32 error {error}).");
            }
            var span = new ReadOnlySpan<byte>(geometry, 32);
            return new PhysicalDiskDevice(number, disk, held,
                BinaryPrimitives.ReadInt64LittleEndian(span[24..]), BinaryPrimitives.ReadInt32LittleEndian(span[20..]));
        }
        catch
        {
            // On any failure, every volume handle taken so far is closed, which drops its lock,
            // and then the exception goes on.
            foreach (var volume in held) volume.Dispose();
            throw;
        }
    }

    public int Read(long offset, Span<byte> buffer)
    {
        try
        {
            // RandomAccess.Read returns the count it actually read, so a short count at the end of
            // the device passes straight back to the caller.
            return RandomAccess.Read(_disk, buffer, offset);
        }
        catch (IOException ex) when (Gone(ex))
        {
            throw new DeviceLostException($"{Name} stopped responding ({ex.Message}).", ex);
        }
    }

    public void Write(long offset, ReadOnlySpan<byte> data)
    {
        try
        {
            RandomAccess.Write(_disk, data, offset);
        }
        catch (IOException ex) when (Gone(ex))
        {
            throw new DeviceLostException($"{Name} stopped responding ({ex.Message}).", ex);
        }
    }

    public void Flush()
    {
        // A failed flush throws rather than returning a flag, so a failure to make writes durable
        // surfaces as an IOException.
        if (!NativeMethods.FlushFileBuffers(_disk))
        {
            throw new IOException($"Flushing {Name} failed (Win32 error {Marshal.GetLastPInvokeError()}).");
        }
    }

    /// <summary>TRIM through IOCTL_STORAGE_MANAGE_DATA_SET_ATTRIBUTES with one range.</summary>
    public bool Trim(long offset, long length)
    {
        // DEVICE_MANAGE_DATA_SET_ATTRIBUTES (28 bytes, ranges at 32) then one DEVICE_DATA_SET_RANGE.
        var block = stackalloc byte[48];
        // Clear zeroes the bytes that are not written below. The header gets size 28, action 1,
        // range-list offset 32 at byte 20 and range-list length 16 at byte 24. The single range
        // takes offset and length in bytes, unconverted, at 32 and 40.
        var span = new Span<byte>(block, 48);
        span.Clear();
        BinaryPrimitives.WriteUInt32LittleEndian(span, 28);
        BinaryPrimitives.WriteUInt32LittleEndian(span[4..], 1);      // DeviceDsmAction_Trim
        BinaryPrimitives.WriteUInt32LittleEndian(span[20..], 32);
        BinaryPrimitives.WriteUInt32LittleEndian(span[24..], 16);
        BinaryPrimitives.WriteInt64LittleEndian(span[32..], offset);
        BinaryPrimitives.WriteInt64LittleEndian(span[40..], length);
        // A refusal returns false rather than throwing, which is what IBlockDevice.Trim allows for
        // devices that cannot discard.
        return StorageNative.DeviceIoControl(_disk, IoctlStorageManageDataSetAttributes, block, 48, null, 0, out _, nint.Zero);
    }

    /// <summary>Has Windows re-read the partition table after raw writes.</summary>
    public void RefreshLayout() => Io(_disk, IoctlDiskUpdateProperties);

    /// <summary>Writes an empty MBR or GPT partition table.</summary>
    public void CreateDisk(bool gpt)
    {
        // CREATE_DISK: style, then the MBR signature or the GPT disk ID and entry count.
        var block = stackalloc byte[24];
        var span = new Span<byte>(block, 24);
        span.Clear();
        // The branch below shows that style 1 is written for GPT and 0 for MBR.
        BinaryPrimitives.WriteInt32LittleEndian(span, gpt ? 1 : 0);
        if (gpt)
        {
            // A new random GUID fills bytes 4 to 19, and 128 is written as the entry count at byte
            // 20.
            Guid.NewGuid().TryWriteBytes(span[4..20]);
            BinaryPrimitives.WriteInt32LittleEndian(span[20..], 128);
        }
        else
        {
            // The signature is drawn from 1 to int.MaxValue - 1, so it is never zero.
            BinaryPrimitives.WriteInt32LittleEndian(span[4..], Random.Shared.Next(1, int.MaxValue));
        }
        if (!StorageNative.DeviceIoControl(_disk, IoctlDiskCreateDisk, block, 24, null, 0, out _, nint.Zero))
        {
            throw new IOException($"Windows refused to write a new partition table to {Name} (Win32 error {Marshal.GetLastPInvokeError()}).");
        }
        // The refresh has Windows re-read the new empty table. Io's result is ignored here, so a
        // failed refresh is not reported.
        RefreshLayout();
    }

    public void Dispose()
    {
        // The disk handle closes first, then the volume handles; closing those releases their
        // locks.
        _disk.Dispose();
        foreach (var volume in _volumes) volume.Dispose();
    }

    /// <summary>
    /// Sends a control code with no input or output buffer and reports only whether it succeeded.
    /// </summary>
    private static bool Io(SafeFileHandle handle, uint code)
        => StorageNative.DeviceIoControl(handle, code, null, 0, null, 0, out _, nint.Zero);

    // ERROR_NOT_READY, ERROR_DEV_NOT_EXIST, ERROR_NO_SUCH_DEVICE, ERROR_FILE_INVALID, ERROR_DEVICE_NOT_CONNECTED.
    private static bool Gone(IOException ex) => (ex.HResult & 0xFFFF) is 0x15 or 0x37 or 0x1B1 or 0x3EE or 0x48F;
}
