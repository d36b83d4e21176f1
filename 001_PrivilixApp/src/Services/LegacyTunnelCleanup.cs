/*
 * Stops a leftover WireGuard tunnel Windows service and deletes its per-user configuration folder.
 * It keeps two pieces of static state: ServiceInstalled, which records whether the service exists,
 * and Report, which holds plain-language sentences describing what happened. Run handles the stop
 * and the delete. RemoveServiceAsync uninstalls the service through wireguard.exe if that file is
 * present and through sc.exe otherwise, then queries the service again to clear ServiceInstalled
 * once it is gone.
 */
using System.ComponentModel;
using System.ServiceProcess;
using Microsoft.Extensions.Logging;

namespace Privilix.App.Services;

public static class LegacyTunnelCleanup
{
    /// <summary>
    /// WireGuard names a tunnel's service "WireGuardTunnel$" plus the tunnel name, which is the
    /// same name passed to /uninstalltunnelservice below.
    /// </summary>
    public const string ServiceName = "WireGuardTunnel$BelviRa";

    /// <summary>
    /// Recomputed on every read, for example ...\AppData\Local\Privilix\vpn.
    /// </summary>
    public static string Folder => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "Privilix",
        "vpn");

    /// <summary>
    /// Becomes true when a status query succeeds and false when the service is reported missing. It
    /// keeps its previous value when the query fails for any other reason.
    /// </summary>
    public static bool ServiceInstalled { get; private set; }
    /// <summary>
    /// Holds the sentences from the last Run joined by spaces, or null when no step added a
    /// sentence.
    /// </summary>
    public static string? Report { get; private set; }

    public static void Run(ILogger logger)
    {
        ArgumentNullException.ThrowIfNull(logger);

        var done = new List<string>();
        try
        {
            using var service = new ServiceController(ServiceName);
            // Reading Status throws InvalidOperationException for a missing service, so reaching
            // the next line proves the service exists.
            var status = service.Status;
            ServiceInstalled = true;

            switch (status)
            {
                // A service that is already stopping is treated as off and is left alone.
                case ServiceControllerStatus.Stopped:
                case ServiceControllerStatus.StopPending:
                    done.Add("The old VPN tunnel is off.");
                    break;
                default:
                    try
                    {
                        service.Stop();
                        // Waits at most 20 seconds; a service that has not stopped by then throws
                        // the TimeoutException caught below.
                        service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(20));
                        done.Add("The old VPN tunnel was switched off.");
                        logger.LogInformation("Legacy VPN tunnel {Service} stopped", ServiceName);
                    }
                    catch (Exception exception) when (exception is InvalidOperationException
                                                          or Win32Exception
                                                          or System.ServiceProcess.TimeoutException)
                    {
                        // The failure is reported rather than rethrown, so the folder cleanup
                        // below still runs.
                        done.Add("The old VPN tunnel could not be stopped from this account; removing the service stops it.");
                        logger.LogWarning(exception, "Legacy VPN tunnel {Service} could not be stopped", ServiceName);
                    }
                    break;
            }
        }
        catch (InvalidOperationException)
        {
            // No service means nothing to stop, so no sentence is added.
            ServiceInstalled = false;
        }
        catch (Win32Exception exception)
        {
            // The query was refused, so ServiceInstalled keeps its prior value and no sentence is
            // added.
            logger.LogDebug(exception, "Legacy VPN tunnel service could not be queried");
        }

        try
        {
            // Runs whatever the outcome of the service step.
            if (Directory.Exists(Folder))
            {
                Directory.Delete(Folder, recursive: true);
                done.Add("Its configuration and keys on this PC were deleted.");
                logger.LogInformation("Legacy VPN folder {Folder} deleted", Folder);
            }
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            done.Add($"Its configuration folder could not be deleted ({Folder}).");
            logger.LogWarning(exception, "Legacy VPN folder {Folder} could not be deleted", Folder);
        }

        // For example, an already-stopped service plus a deleted folder gives "The old VPN tunnel
        // is off. Its configuration and keys on this PC were deleted."
        Report = done.Count == 0 ? null : string.Join(' ', done);
    }

    public static async Task<ElevationResult> RemoveServiceAsync(nint owner)
    {
        // ProgramW6432 names the 64-bit Program Files folder even inside a 32-bit process; without
        // it, the process's own Program Files folder is used.
        var wireguard = Path.Combine(
            Environment.GetEnvironmentVariable("ProgramW6432") ?? Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
            "WireGuard",
            "wireguard.exe");

        var result = File.Exists(wireguard)
            ? await Elevation.RunAsync(wireguard, "/uninstalltunnelservice BelviRa", owner)
            : await Elevation.RunAsync(Path.Combine(Environment.SystemDirectory, "sc.exe"),
                "delete \"" + ServiceName + "\"",
                owner);

        if (result.Outcome == ElevationOutcome.Succeeded)
        {
            try
            {
                using var service = new ServiceController(ServiceName);
                // The value is discarded; the read only probes whether the service still exists.
                _ = service.Status;
            }
            catch (InvalidOperationException)
            {
                // Only a missing service clears the flag; if the service still answers, the flag
                // is left unchanged.
                ServiceInstalled = false;
            }
        }

        return result;
    }
}
