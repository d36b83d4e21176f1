using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Privilix.CopyEngine;

/// <summary>Platform calls the engines share.</summary>
internal static partial class NativeMethods
{
    /// <summary>
    /// Flushes a file's written data to the device: FlushFileBuffers on Windows, fsync elsewhere.
    /// False on failure, with the error left for <see cref="Marshal.GetLastPInvokeError"/>.
    /// </summary>
    public static bool FlushFileBuffers(SafeFileHandle handle)
    {
        if (OperatingSystem.IsWindows())
        {
            return FlushFileBuffersWin32(handle);
        }
        var added = false;
        try
        {
            handle.DangerousAddRef(ref added);
            return Fsync((int)handle.DangerousGetHandle()) == 0;
        }
        finally
        {
            if (added)
            {
                handle.DangerousRelease();
            }
        }
    }

    [LibraryImport("kernel32.dll", EntryPoint = "FlushFileBuffers", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static partial bool FlushFileBuffersWin32(SafeFileHandle handle);

    [LibraryImport("libc", EntryPoint = "fsync", SetLastError = true)]
    private static partial int Fsync(int fd);
}
