/*
 * Collects torrent files and links handed to the app, whether at activation or later. Requests
 * extracts candidate strings from the activation arguments and keeps only those that pass
 * LooksLikeTorrent. Enqueue stores them in a shared concurrent queue and raises Arrived. Consumers
 * check HasPending and drain the queue with TryTake in first-in, first-out order.
 */
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using Microsoft.Windows.AppLifecycle;
using Windows.ApplicationModel.Activation;
using Windows.Storage;

namespace Privilix.App.Services;

public static class OpenWithService
{
    /// <summary>
    /// Raised once for each Enqueue call that added at least one item, and raised on the caller's
    /// thread.
    /// </summary>
    public static event Action? Arrived;

    public static bool HasPending => !Pending.IsEmpty;

    /// <summary>
    /// Returns false, leaving request null, when the queue is empty.
    /// </summary>
    public static bool TryTake(out string request) => Pending.TryDequeue(out request!);

    public static void Enqueue(IEnumerable<string> requests)
    {
        var any = false;
        foreach (var request in requests)
        {
            Pending.Enqueue(request);
            any = true;
        }

        if (any)
            Arrived?.Invoke();
    }

    public static bool LooksLikeTorrent(string text)
    {
        text = text.Trim().Trim('"');
        return text.StartsWith("magnet:", StringComparison.OrdinalIgnoreCase)
               || text.EndsWith(".torrent", StringComparison.OrdinalIgnoreCase)
               || ((text.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
                    || text.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                   && !text.Contains(' '));
    }

    public static IEnumerable<string> Requests(AppActivationArguments activation, string[] fallbackArgs)
    {
        switch (activation.Kind)
        {
            // Keeps each opened file's path only if it passes LooksLikeTorrent.
            case ExtendedActivationKind.File when activation.Data is IFileActivatedEventArgs files:
                return files.Files.Select(f => f.Path).Where(LooksLikeTorrent).ToList();

            // OriginalString keeps the link exactly as it was given, without normalization.
            case ExtendedActivationKind.Protocol when activation.Data is IProtocolActivatedEventArgs protocol:
                return LooksLikeTorrent(protocol.Uri.OriginalString)
                    ? [protocol.Uri.OriginalString]
                    : [];

            case ExtendedActivationKind.Launch when activation.Data is ILaunchActivatedEventArgs launch && !string.IsNullOrWhiteSpace(launch.Arguments):
                // Drops options beginning with "--" before applying the torrent test.
                return Split(launch.Arguments)
                    .Where(a => !a.StartsWith("--", StringComparison.Ordinal))
                    .Where(LooksLikeTorrent)
                    .ToList();
        }

        // Used for any other activation kind, or when a case's pattern or condition fails, such as
        // a launch with blank arguments.
        return fallbackArgs.Where(a => !a.StartsWith("--", StringComparison.Ordinal)).Where(LooksLikeTorrent).ToList();
    }

    /// <summary>
    /// Split a command line the way Windows does, so "D:\My Files\a.torrent" stays one argument.
    /// </summary>
    private static IEnumerable<string> Split(string commandLine)
    {
        // The shell returns one allocation holding both the pointer array and the strings, which
        // LocalFree releases in the finally block; count receives the number of entries.
        var pointer = CommandLineToArgvW(commandLine, out var count);
        // A zero pointer means parsing failed, so no arguments are returned.
        if (pointer == nint.Zero)
            return [];

        try
        {
            var args = new List<string>(count);
            for (var index = 0; index < count; index++)
            {
                // Entry index is stored index times the pointer size bytes into the array.
                var pointed = Marshal.ReadIntPtr(pointer, index * nint.Size);
                var text = Marshal.PtrToStringUni(pointed);
                if (text is not null)
                    args.Add(text);
            }

            // The first element is the program itself when the shell passes it along.
            if (args.Count > 0 && args[0].EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                args.RemoveAt(0);

            return args;
        }
        finally
        {
            LocalFree(pointer);
        }
    }

    [System.Runtime.InteropServices.DllImport("shell32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern nint CommandLineToArgvW(string cmdLine, out int argc);

    [System.Runtime.InteropServices.DllImport("kernel32.dll")]
    private static extern nint LocalFree(nint mem);

    /// <summary>
    /// The concurrent queue lets Enqueue and TryTake run on different threads without an explicit
    /// lock.
    /// </summary>
    private static readonly ConcurrentQueue<string> Pending = new();
}
