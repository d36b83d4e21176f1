/*
 * Holds a Windows system-required power request from construction until Dispose, so the machine
 * stays awake while the owner's work runs. The constructor creates the request with the caller's
 * reason and then sets it. If either step fails, _request is left at 0, which Dispose treats as
 * nothing to release.
 */
using System.Runtime.InteropServices;

namespace Privilix.CopyEngine.Transfer;

/// <summary>
/// Keeps Windows from sleeping while a long operation runs, with <c>reason</c> shown by
/// <c>powercfg /requests</c>. Does nothing off Windows.
/// </summary>
public sealed unsafe partial class KeepAwake : IDisposable
{
    private const int PowerRequestSystemRequired = 1;
    /// <summary>
    /// 0 while no request is held, including off Windows and after Dispose.
    /// </summary>
    private nint _request;

    public KeepAwake(string reason)
    {
        if (!OperatingSystem.IsWindows())
        {
            return;
        }
        // The reason string is pinned only while PowerCreateRequest is called.
        fixed (char* text = reason)
        {
            // POWER_REQUEST_CONTEXT_VERSION 0 with POWER_REQUEST_CONTEXT_SIMPLE_STRING.
            var context = new ReasonContext { Version = 0, Flags = 1, SimpleReasonString = (nint)text };
            _request = PowerCreateRequest(&context);
        }
        if (_request == -1 || !PowerSetRequest(_request, PowerRequestSystemRequired))
        {
            _request = 0;
        }
    }

    public void Dispose()
    {
        // A second Dispose sees 0 here and returns.
        if (_request is 0 or -1)
        {
            return;
        }
        // The request is cleared first, then its handle is closed.
        PowerClearRequest(_request, PowerRequestSystemRequired);
        CloseHandle(_request);
        _request = 0;
    }

    /// <summary>REASON_CONTEXT; the union is sized for its detailed form.</summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct ReasonContext
    {
        public uint Version;
        public uint Flags;
        public nint SimpleReasonString;
        public nint Reserved1;
        public nint Reserved2;
    }

    [LibraryImport("kernel32.dll", SetLastError = true)]
    private static partial nint PowerCreateRequest(ReasonContext* context);

    [LibraryImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static partial bool PowerSetRequest(nint request, int type);

    [LibraryImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static partial bool PowerClearRequest(nint request, int type);

    [LibraryImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static partial bool CloseHandle(nint handle);
}
