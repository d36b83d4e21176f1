/*
 * Wraps Windows volume, device-control, privilege and file-validity calls behind static methods
 * that check for Windows first, so the P/Invoke entry points below are reached only there. Off
 * Windows the wrappers return false, 0 or a non-owning invalid handle. The bool wrappers also
 * store a not-supported error through Unsupported, so a caller reading Marshal.GetLastPInvokeError
 * sees the same code on either platform. The structs are sequential layouts that callers pass by
 * address as input or output buffers for DeviceIoControl.
 */
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Privilix.CopyEngine.Erase;

/// <summary>
/// Windows volume and storage calls. Off Windows each call fails the way an unsupported query
/// does on Windows (false, ERROR_NOT_SUPPORTED, an invalid handle), so callers take their own
/// "unknown" path.
/// </summary>
internal static unsafe partial class StorageNative
{
    /// <summary>
    /// Compared with what GetDriveType returns; off Windows that is 0, so no root matches it.
    /// </summary>
    public const uint DriveRemote = 4;
    /// <summary>
    /// Both sharing flags together, so opening a volume here does not shut out other readers or
    /// writers.
    /// </summary>
    public const uint FileShareReadWrite = 0x1 | 0x2;
    public const uint OpenExisting = 3;
    /// <summary>
    /// The error a query gives when the output buffer is too small for the whole answer.
    /// </summary>
    public const int ErrorMoreData = 234;
    public const uint IoctlStorageQueryProperty = 0x002D1400;
    public const uint FsctlGetIntegrityInformation = 0x0009027C;
    public const uint FsctlQueryAllocatedRanges = 0x000940CF;
    private const int ErrorNotSupported = 50;

    [StructLayout(LayoutKind.Sequential)]
    public struct StoragePropertyQuery
    {
        /// <summary>
        /// The caller fills PropertyId and QueryType and passes the struct by address, with sizeof
        /// of the struct as the input length.
        /// </summary>
        public int PropertyId;
        public int QueryType;
        public byte AdditionalParameters;
    }

    /// <summary>DEVICE_SEEK_PENALTY_DESCRIPTOR and DEVICE_TRIM_DESCRIPTOR share this layout.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BooleanDescriptor
    {
        public uint Version;
        public uint Size;
        /// <summary>
        /// A nonzero byte means the queried property holds.
        /// </summary>
        public byte Value;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct IntegrityInformation
    {
        public ushort ChecksumAlgorithm;
        public ushort Reserved;
        public uint Flags;
        public uint ChecksumChunkSizeInBytes;
        public uint ClusterSizeInBytes;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct AllocatedRange
    {
        /// <summary>
        /// Each range is an offset and a length in bytes within the file.
        /// </summary>
        public long FileOffset;
        public long Length;
    }

    public static uint GetDriveType(string root) => OperatingSystem.IsWindows() ? GetDriveTypeW(root) : 0;

    public static bool GetVolumeNameForVolumeMountPoint(string mountPoint, char[] buffer, int length)
    {
        if (!OperatingSystem.IsWindows()) return Unsupported();
        // The buffer is pinned only for the call. The length must not exceed buffer.Length,
        // because the native side may write up to that many characters.
        fixed (char* p = buffer) return GetVolumeNameForVolumeMountPointW(mountPoint, p, (uint)length);
    }

    public static bool GetVolumePathName(string path, char[] buffer, int length)
    {
        if (!OperatingSystem.IsWindows()) return Unsupported();
        fixed (char* p = buffer) return GetVolumePathNameW(path, p, (uint)length);
    }

    /// <summary>
    /// Off Windows the handle value is -1 and not owned, so IsInvalid is true and disposing it
    /// closes nothing.
    /// </summary>
    public static SafeFileHandle CreateFile(string path, uint access, uint share, nint security, uint creation, uint flags, nint template)
        => OperatingSystem.IsWindows()
            ? CreateFileW(path, access, share, security, creation, flags, template)
            : new SafeFileHandle(-1, ownsHandle: false);

    public static bool DeviceIoControl(SafeFileHandle handle, uint code, void* input, int inputSize, void* output, int outputSize, out int returned, nint overlapped)
    {
        // Set before the platform check, so the out value is 0 on every failure path, including
        // off Windows.
        returned = 0;
        if (!OperatingSystem.IsWindows()) return Unsupported();
        var ok = DeviceIoControlW(handle, code, input, (uint)inputSize, output, (uint)outputSize, out var got, overlapped);
        // Narrowed from uint to int. The count cannot exceed outputSize, which came in as an int,
        // so it fits.
        returned = (int)got;
        return ok;
    }

    /// <summary>The serial number of the volume at a root such as E:\, or 0.</summary>
    public static uint VolumeSerial(string root)
        => OperatingSystem.IsWindows() && GetVolumeInformationW(root, null, 0, out var serial, out _, out _, null, 0) ? serial : 0;

    /// <summary>
    /// Marks a preallocated file's bytes as written, so a write far into it does not first make
    /// the file system zero everything before it. Needs the manage-volume privilege, which
    /// administrators hold; false without it, and the writes then just take longer.
    /// </summary>
    public static bool TrySkipZeroFill(SafeFileHandle file, long length)
    {
        // Any failure to open the process token returns false before SetFileValidData is tried.
        if (!OperatingSystem.IsWindows() || !OpenProcessToken(-1, 0x20 | 0x8, out var token))
        {
            return false;
        }
        using (token)
        {
            if (!LookupPrivilegeValueW(null, "SeManageVolumePrivilege", out var luid))
            {
                return false;
            }
            // TOKEN_PRIVILEGES with one LUID_AND_ATTRIBUTES, SE_PRIVILEGE_ENABLED.
            var privileges = stackalloc uint[4] { 1, (uint)luid, (uint)(luid >> 32), 2 };
            // Length 0 and null pointers ask for no copy of the previous privileges. The enabled
            // privilege stays on the process token after the token handle is disposed.
            if (!AdjustTokenPrivileges(token, false, privileges, 0, nint.Zero, nint.Zero))
            {
                return false;
            }
        }
        // Runs after the token handle is closed and relies on the privilege enabled above. The
        // length should not run past the file's size, which the caller sets when preallocating.
        return SetFileValidData(file, length);
    }

    /// <summary>
    /// Mimics a failed Win32 call: the not-supported code becomes the last P/Invoke error, then
    /// false is returned.
    /// </summary>
    private static bool Unsupported()
    {
        Marshal.SetLastPInvokeError(ErrorNotSupported);
        return false;
    }

    /// <summary>
    /// Without SetLastError, a failed GetDriveType leaves no error code to read.
    /// </summary>
    [LibraryImport("kernel32.dll", EntryPoint = "GetDriveTypeW", StringMarshalling = StringMarshalling.Utf16)]
    private static partial uint GetDriveTypeW(string root);

    [LibraryImport("kernel32.dll", EntryPoint = "GetVolumeNameForVolumeMountPointW", SetLastError = true, StringMarshalling = StringMarshalling.Utf16)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static partial bool GetVolumeNameForVolumeMountPointW(string mountPoint, char* buffer, uint length);

    [LibraryImport("kernel32.dll", EntryPoint = "GetVolumePathNameW", SetLastError = true, StringMarshalling = StringMarshalling.Utf16)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static partial bool GetVolumePathNameW(string path, char* buffer, uint length);

    [LibraryImport("kernel32.dll", EntryPoint = "CreateFileW", SetLastError = true, StringMarshalling = StringMarshalling.Utf16)]
    private static partial SafeFileHandle CreateFileW(string path, uint access, uint share, nint security, uint creation, uint flags, nint template);

    [LibraryImport("kernel32.dll", EntryPoint = "DeviceIoControl", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static partial bool DeviceIoControlW(SafeFileHandle handle, uint code, void* input, uint inputSize, void* output, uint outputSize, out uint returned, nint overlapped);

    [LibraryImport("kernel32.dll", EntryPoint = "GetVolumeInformationW", SetLastError = true, StringMarshalling = StringMarshalling.Utf16)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static partial bool GetVolumeInformationW(string root, char* name, uint nameLength, out uint serial, out uint maxComponent, out uint flags, char* fileSystem, uint fileSystemLength);

    [LibraryImport("advapi32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static partial bool OpenProcessToken(nint process, uint access, out SafeAccessTokenHandle token);

    [LibraryImport("advapi32.dll", SetLastError = true, StringMarshalling = StringMarshalling.Utf16)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static partial bool LookupPrivilegeValueW(string? system, string name, out long luid);

    [LibraryImport("advapi32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static partial bool AdjustTokenPrivileges(SafeAccessTokenHandle token, [MarshalAs(UnmanagedType.Bool)] bool disableAll, uint* state, uint length, nint previous, nint returned);

    [LibraryImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static partial bool SetFileValidData(SafeFileHandle file, long length);
}
