using System.ComponentModel;
using System.Diagnostics;

namespace Privilix.App.Services;

public enum ElevationOutcome
{
    Succeeded,
    /// <summary>The app is closing; an elevated instance takes over.</summary>
    Restarting,
    /// <summary>The user refused the administrator prompt.</summary>
    Declined,
    Failed,
}

public sealed record ElevationResult(ElevationOutcome Outcome, string Message);

/// <summary>Runs a program with administrator rights through the elevation prompt.</summary>
public static class Elevation
{
    /// <summary>The prompt was cancelled (ERROR_CANCELLED).</summary>
    private const int Cancelled = 1223;

    /// <summary>
    /// Starts <paramref name="fileName"/> elevated; <paramref name="owner"/> parents the prompt.
    /// With <paramref name="waitForExit"/> the result is Succeeded only for exit code 0.
    /// </summary>
    public static Task<ElevationResult> RunAsync(string fileName, string arguments, nint owner, bool waitForExit = true) =>
        Task.Run(() =>
        {
            var info = new ProcessStartInfo(fileName, arguments)
            {
                UseShellExecute = true,
                Verb = "runas",
                ErrorDialogParentHandle = owner,
            };
            try
            {
                using var process = Process.Start(info);
                if (process is null)
                    return new ElevationResult(ElevationOutcome.Failed, $"{Path.GetFileName(fileName)} did not start.");
                if (!waitForExit)
                    return new ElevationResult(ElevationOutcome.Succeeded, string.Empty);
                process.WaitForExit();
                return process.ExitCode == 0
                    ? new ElevationResult(ElevationOutcome.Succeeded, string.Empty)
                    : new ElevationResult(ElevationOutcome.Failed, $"{Path.GetFileName(fileName)} ended with code {process.ExitCode}.");
            }
            catch (Win32Exception ex) when (ex.NativeErrorCode == Cancelled)
            {
                return new ElevationResult(ElevationOutcome.Declined, "Administrator rights were not granted.");
            }
            catch (Exception ex) when (ex is Win32Exception or InvalidOperationException)
            {
                return new ElevationResult(ElevationOutcome.Failed, ex.Message);
            }
        });
}
