using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Logging;

namespace Privilix.Licensing;

/// <summary>
/// Finds verified updates, downloads and hashes them, then hands off to the
/// installer. Nothing is installed without proof that the download is the
/// byte-for-byte build the signed manifest asked for. Authenticode is a second
/// gate when a publisher is required: the package must be signed by it.
/// </summary>
public sealed partial class UpdateManager : IDisposable
{
    private readonly UpdateOptions _options;
    private readonly Func<string> _channel;
    private readonly Func<string> _deviceId;
    private readonly HttpClient _http;
    private readonly ILogger _logger;
    private readonly SemaphoreSlim _gate = new(1, 1);
    private Timer? _timer;
    private CancellationTokenSource? _downloadCts;

    public UpdateManager(
        UpdateOptions options,
        Func<string> channelProvider,
        Func<string> deviceIdProvider,
        HttpClient? http = null,
        ILogger? logger = null)
    {
        _options = options ?? throw new ArgumentNullException(nameof(options));
        _channel = channelProvider ?? throw new ArgumentNullException(nameof(channelProvider));
        _deviceId = deviceIdProvider ?? throw new ArgumentNullException(nameof(deviceIdProvider));
        // Thirty minutes, not the default hundred seconds, so a large package on a slow link is
        // not cut off mid-download.
        _http = http ?? new HttpClient { Timeout = TimeSpan.FromMinutes(30) };
        _logger = logger ?? Microsoft.Extensions.Logging.Abstractions.NullLogger.Instance;
        // With no base URL the manager never leaves Idle on its own: Start returns early, so this
        // message is what the user keeps seeing.
        State = new UpdateState(UpdatePhase.Idle, null, 0, string.IsNullOrWhiteSpace(options.BaseUrl)
            ? "No update server is configured."
            : "Not checked yet.");
    }

    public UpdateState State { get; private set; }
    public ClientPolicy? Policy { get; private set; }
    public bool HasServer => !string.IsNullOrWhiteSpace(_options.BaseUrl);

    public DateTimeOffset? LastCheckedAt { get; private set; }

    public DateTimeOffset? NextCheckAt { get; private set; }

    public event EventHandler<UpdateState>? Changed;
    public event EventHandler<ClientPolicy>? PolicyChanged;

    /// <summary>Applies a signed policy token, accepting it only if it verifies
    /// against the pinned keys AND is newer than <paramref name="current"/> AND
    /// differs from it: a stale one cannot replay an older appearance over a newer one.</summary>
    public static ClientPolicy? AcceptPolicy(
        string? token,
        IReadOnlyList<TrustedKey> trustedKeys,
        ClientPolicy? current,
        ILogger? logger = null)
    {
        if (string.IsNullOrWhiteSpace(token))
        {
            return null;
        }
        try
        {
            var verified = JwsCodec.Verify<ClientPolicy>(token, trustedKeys);
            // Equal IssuedAt is refused too, so re-sending the same token never fires
            // PolicyChanged a second time.
            if (current is not null && verified.IssuedAt <= current.IssuedAt)
            {
                return null; // an old signature cannot revert a newer policy
            }
            // Only a CHANGE is worth telling listeners about: an identical
            // policy with a newer stamp is not replayed.
            if (current is not null && (verified with { IssuedAt = 0 }) == (current with { IssuedAt = 0 }))
            {
                return null;
            }
            return verified;
        }
        catch (Exception ex) when (ex is TokenException or JsonException or FormatException)
        {
            logger?.LogWarning(ex, "Ignoring an appearance policy that did not verify");
            return null;
        }
    }

    /// <summary>Begins background checking: shortly after start, then at the
    /// configured interval.</summary>
    public void Start()
    {
        if (!HasServer)
        {
            return;
        }
        // Matches the timer's first due time of twenty seconds below, so NextCheckAt is right
        // before the first tick.
        NextCheckAt = DateTimeOffset.UtcNow.AddSeconds(20);
        _timer = new Timer(
            async _ =>
            {
                // Publish the next beat before doing the check, so whatever
                // counts down to it stays right while the check runs.
                NextCheckAt = DateTimeOffset.UtcNow + _options.CheckInterval;
                // Only network, cancellation and IO failures are logged; any other exception
                // escapes an async void callback and is not caught here.
                try { await CheckAsync(autoDownload: true).ConfigureAwait(false); }
                catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or IOException)
                {
                    _logger.LogDebug(ex, "Scheduled update check failed");
                }
            },
            null,
            TimeSpan.FromSeconds(20),
            _options.CheckInterval);
    }

    /// <summary>Cancels a running download (resume later). Safe whenever none runs.</summary>
    public void CancelDownload() => _downloadCts?.Cancel();

    internal async Task<string?> VerifyPackageAsync(string path, UpdateManifest manifest, CancellationToken ct)
    {
        var info = new FileInfo(path);
        // A SizeBytes of zero or less skips the size test; the hash check still runs.
        if (manifest.SizeBytes > 0 && info.Length != manifest.SizeBytes)
        {
            return $"The package is {info.Length:N0} bytes but should be {manifest.SizeBytes:N0}.";
        }
        // The stream is closed before Authenticode reads the same file, so the file is not held
        // open during that check.
        await using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 1 << 20, FileOptions.SequentialScan | FileOptions.Asynchronous))
        {
            var actual = Convert.ToHexString(await SHA256.HashDataAsync(stream, ct).ConfigureAwait(false));
            // Case is ignored because Convert.ToHexString gives upper case while the manifest may
            // hold either case.
            if (!string.Equals(actual, manifest.Sha256, StringComparison.OrdinalIgnoreCase))
            {
                return "The package's SHA-256 does not match the manifest.";
            }
        }
        // An empty RequiredPublisher means size and hash alone decide; the Authenticode check only
        // runs when a publisher is set.
        if (!string.IsNullOrEmpty(_options.RequiredPublisher))
        {
            var (valid, reason) = Authenticode.Verify(path, _options.RequiredPublisher);
            if (!valid)
            {
                return reason;
            }
        }
        // Null means the package passed; any string is the reason shown for rejecting it.
        return null;
    }

    /// <summary>Runs the downloaded installer and, after it finishes, starts
    /// XeroGent again — so the user closes nothing, they just stop seeing this
    /// window and XeroGent comes back on the new version.</summary>
    public void InstallAndRestart(nint ownerWindow = 0)
    {
        var package = State.PackagePath;
        if (package is null || !File.Exists(package))
        {
            throw new InvalidOperationException("No verified package is ready.");
        }
        // Kept so a refused elevation can restore the Ready state with its package path instead of
        // leaving Installing showing.
        var previous = State;
        Set(State with { Phase = UpdatePhase.Installing, Message = Environment.IsPrivilegedProcess
            ? "Starting the installer…"
            : "Waiting for Windows to allow the installer… If no prompt is visible, click the shield icon on the taskbar." });
        // The script waits for this copy to close (ending it if it does not)
        // before installing. The log is what a failed install is diagnosed
        // from afterwards.
        var log = Path.Combine(_options.DownloadFolder, "install-" + State.Manifest?.Version + ".log");
        var script = Path.Combine(_options.DownloadFolder, "apply-update.ps1");
        // The script waits on this process id, so the installer never starts while this copy still
        // holds its files.
        var current = Environment.ProcessId;
        // Single quotes are doubled because every value is placed inside single-quoted PowerShell
        // strings in the script.
        var app = PowerShellQuote(_options.AppPath);
        File.WriteAllText(script, $$"""
            $ErrorActionPreference = 'Continue'
            try { Wait-Process -Id {{current}} -Timeout 60 -ErrorAction SilentlyContinue } catch {}
            # Never install over a running copy: if XeroGent did not close, end it (this script runs elevated).
            if (Get-Process -Id {{current}} -ErrorAction SilentlyContinue) { Stop-Process -Id {{current}} -Force -ErrorAction SilentlyContinue; Start-Sleep -Seconds 2 }
            Start-Sleep -Seconds 1
            $p = Start-Process -FilePath 'msiexec.exe' -ArgumentList '/i', '"{{PowerShellQuote(package)}}"', '/qn', '/norestart', 'MSIRMSHUTDOWN=0', '/l*v', '"{{PowerShellQuote(log)}}"' -Wait -PassThru
            if ($p.ExitCode -eq 0 -or $p.ExitCode -eq 3010) {
                if (Test-Path '{{app}}') { Start-Process -FilePath '{{app}}' -WorkingDirectory (Split-Path '{{app}}') }
            } else {
                if (Test-Path '{{app}}') { Start-Process -FilePath '{{app}}' -ArgumentList '--update-failed', $p.ExitCode -WorkingDirectory (Split-Path '{{app}}') }
            }
            """, System.Text.Encoding.UTF8);
        // UseShellExecute must be true for the runas verb to take effect and raise the elevation
        // prompt.
        var startInfo = new ProcessStartInfo(
            "powershell.exe",
            $"-NoProfile -ExecutionPolicy Bypass -WindowStyle Hidden -File \"{script}\"")
        {
            UseShellExecute = true,
            WindowStyle = ProcessWindowStyle.Hidden,
            // Let Windows ask for elevation explicitly. If your account can't
            // elevate it shows a credential prompt; if it can and the app was
            // launched non-elevated, it elevates, rather than silently running an
            // unelevated installer.
            Verb = "runas",
            ErrorDialogParentHandle = ownerWindow,
        };
        try
        {
            Process.Start(startInfo);
            Set(State with { Message = "Installing… XeroGent closes now and starts again when the installer is done." });
        }
        catch (System.ComponentModel.Win32Exception)
        {
            // Cancelled the elevation prompt: stay open on the update, don't exit.
            Set(previous with { Message = "Ready to install " + previous.Manifest?.Version + ". Windows did not get permission to install; try again." });
            throw;
        }
    }

    /// <summary>
    /// Null passes through as null, so an unset AppPath becomes an empty quoted path in the script.
    /// </summary>
    private static string? PowerShellQuote(string? value) => value?.Replace("'", "''");

    private void Set(UpdateState state)
    {
        State = state;
        Changed?.Invoke(this, state);
    }

    public static string Describe(UpdateManifest m)
    {
        ArgumentNullException.ThrowIfNull(m);
        // SizeBytes / 1e6 gives decimal megabytes: 52,428,800 bytes shows as 52 MB.
        return $"{m.Version} · {m.SizeBytes / 1e6:0} MB · published {DateTimeOffset.FromUnixTimeSeconds(m.PublishedAt).LocalDateTime.ToString("d", System.Globalization.CultureInfo.CurrentCulture)}";
    }

    /// <summary>
    /// The first eight hash characters make two builds with the same version land in different
    /// files, e.g. Privilix-2.1.0-a1b2c3d4.msi.
    /// </summary>
    private string PackagePath(UpdateManifest manifest) =>
        Path.Combine(_options.DownloadFolder, $"Privilix-{manifest.Version}-{manifest.Sha256[..Math.Min(8, manifest.Sha256.Length)].ToLowerInvariant()}.msi");

    public void Dispose()
    {
        _timer?.Dispose();
        _downloadCts?.Dispose();
        _gate.Dispose();
    }
}
