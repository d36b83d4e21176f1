using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Serilog;

namespace Privilix.App.Services;

/// <summary>
/// Registers XeroGent as a torrent program so a double-clicked .torrent file or magnet link opens in it. Per-user, no
/// elevation.
/// </summary>
/// <remarks>
/// <para>Windows 10/11 will not let an app claim itself the default — it sets the ProgId and advertises it, then sends the user
/// to Settings, where the association is picked and confirmed once.</para>
/// </remarks>
public static class TorrentAssociation
{
    // The ProgId used for both the .torrent extension and the magnet scheme.
    public const string ProgId = "XeroGent.Torrent";

    /// <summary>
    /// Must equal the RegisteredApplications value name and the registeredAppUser parameter of the
    /// Settings link, since Settings finds the capabilities through it.
    /// </summary>
    private const string AppName = "XeroGent";
    /// <summary>
    /// The name Settings shows in its list of programs.
    /// </summary>
    private const string DisplayName = "VM GEM";

    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    private static extern void SHChangeNotify(int eventId, uint flags, nint item1, nint item2);

    /// <summary>
    /// Writes the handlers and their registry statements. Safe to repeat: the ProgId and capability entries are rewritten
    /// each time, while a .torrent class default or a magnet handler that belongs to another program is left untouched.
    /// </summary>
    public static void Register()
    {
        try
        {
            // ProcessPath can be null; the fallback assumes the executable sits in the base
            // directory under this name.
            var exe = Environment.ProcessPath ?? Path.Combine(AppContext.BaseDirectory, "Privilix.exe");
            // The shell launches us with the file or link as an ordinary argument.
            var command = $"\"{exe}\" \"%1\"";

            using var classes = Registry.CurrentUser.CreateSubKey(@"Software\Classes")!;

            // The handler behind both the file association and the capability registration.
            using (var torrent = classes.CreateSubKey(ProgId)!)
            {
                torrent.SetValue(string.Empty, "Torrent — opens in VM GEM");
                torrent.SetValue("FriendlyTypeName", "BitTorrent file");
                torrent.CreateSubKey("DefaultIcon")!.SetValue(string.Empty, $"\"{exe}\",0");
                torrent.CreateSubKey(@"shell\open")!.SetValue(string.Empty, "Open with VM GEM");
                torrent.CreateSubKey(@"shell\open\command")!.SetValue(string.Empty, command);
                torrent.CreateSubKey("Application")!.SetValue("ApplicationName", AppName);
            }

            // Offered everywhere, claimed where nothing else is.
            using (var ext = classes.CreateSubKey(".torrent")!)
            {
                // Only the value's name matters here, so it carries no data; it lists us under
                // Open with without taking the default.
                ext.CreateSubKey("OpenWithProgids")!.SetValue(ProgId, Array.Empty<byte>(), RegistryValueKind.None);
                // An existing non-empty class default is left in place, so repeating the call
                // never overrides another program's claim.
                if (ClassDefault(".torrent") is not string current || current.Length == 0)
                    ext.SetValue(string.Empty, ProgId);
                ext.SetValue("Content Type", "application/x-bittorrent");
            }

            // magnet: is claimed when nothing handles it yet or when the existing handler is already ours; a foreign
            // default is respected.
            using (var magnet = classes.OpenSubKey("magnet", true) ?? classes.CreateSubKey("magnet")!)
            {
                // A missing command and an empty one both count as unclaimed.
                var current = Registry.ClassesRoot.OpenSubKey(@"magnet\shell\open\command")?.GetValue(string.Empty) as string;
                // Ownership is recognised by the executable name appearing in the command,
                // ignoring case.
                if (current is null or { Length: 0 } || current.Contains("Privilix.exe", StringComparison.OrdinalIgnoreCase))
                {
                    magnet.SetValue(string.Empty, "URL:Magnet link");
                    // An empty URL Protocol value is what marks the key as a URL scheme handler.
                    magnet.SetValue("URL Protocol", string.Empty);
                    magnet.CreateSubKey("DefaultIcon")!.SetValue(string.Empty, $"\"{exe}\",0");
                    magnet.CreateSubKey(@"shell\open\command")!.SetValue(string.Empty, command);
                }
            }

            // The programmatic default path: every program that wants to appear in Settings' list implements this contract;
            // the RegisteredApplications pointer is what Windows reads to find it.
            using (var caps = Registry.CurrentUser.CreateSubKey(@"Software\XeroGent\Capabilities")!)
            {
                caps.SetValue("ApplicationName", DisplayName);
                caps.SetValue("ApplicationDescription", "Torrents, bound to the XeroGent VPN while the VPN-only rule is on.");
                caps.CreateSubKey("FileAssociations")!.SetValue(".torrent", ProgId);
                caps.CreateSubKey("URLAssociations")!.SetValue("magnet", ProgId);
            }
            // The value points at the capabilities key relative to HKCU; without it Settings never
            // lists the program.
            Registry.CurrentUser.CreateSubKey(@"Software\RegisteredApplications")!.SetValue(AppName, @"Software\XeroGent\Capabilities");

            // Tells the shell that associations changed, so Explorer refreshes its cached handlers
            // and icons.
            SHChangeNotify(0x08000000 /* SHCNE_ASSOCCHANGED */, 0, nint.Zero, nint.Zero);
        }
        catch (Exception ex) when (ex is UnauthorizedAccessException or IOException or System.Security.SecurityException)
        {
            // A managed machine may forbid HKCU\Software\Classes. The panel still works; double-clicking a file does not.
            Log.Warning(ex, "Registering the .torrent and magnet handlers failed");
        }
    }

    /// <summary>Which of the two the current user's choices name as ours right now.</summary>
    public static (bool Torrent, bool Magnet) IsDefault()
    {
        try
        {
            return (HandlesExtension(".torrent"), HandlesProtocol("magnet"));
        }
        catch (Exception ex) when (ex is UnauthorizedAccessException or IOException or System.Security.SecurityException)
        {
            // A choice that cannot be read is reported as not ours.
            return (false, false);
        }
    }

    private static bool HandlesExtension(string ext)
    {
        using var choice = Registry.CurrentUser.OpenSubKey($@"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\{ext}\UserChoice");
        // A recorded user choice overrides the class default, even when the class default names
        // us.
        if (choice?.GetValue("ProgId") is string chosen) return chosen == ProgId;
        // No recorded choice: the class default carries whatever was claimed last.
        return ClassDefault(ext) == ProgId;
    }

    private static bool HandlesProtocol(string scheme)
    {
        using (var choice = Registry.CurrentUser.OpenSubKey($@"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\{scheme}\UserChoice"))
        {
            if (choice?.GetValue("ProgId") is string chosen) return chosen == ProgId;
        }
        // No recorded choice: the scheme's own open command tells whether it points at us.
        using var command = Registry.ClassesRoot.OpenSubKey($@"{scheme}\shell\open\command");
        return command?.GetValue(string.Empty) is string open && open.Contains("Privilix.exe", StringComparison.OrdinalIgnoreCase);
    }

    private static string? ClassDefault(string ext)
    {
        using var key = Registry.ClassesRoot.OpenSubKey(ext);
        return key?.GetValue(string.Empty) as string;
    }

    /// <summary>The Settings app, on the page where XeroGent can be chosen for each type.</summary>
    public static void OpenDefaultApps()
    {
        try
        {
            // UseShellExecute so the ms-settings: protocol resolves through the shell.
            Process.Start(new ProcessStartInfo($"ms-settings:defaultapps?registeredAppUser={AppName}") { UseShellExecute = true });
        }
        catch (Exception ex) when (ex is Win32Exception or InvalidOperationException)
        {
            Log.Warning(ex, "Opening Default Apps failed");
        }
    }
}
