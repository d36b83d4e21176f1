/*
 * Builds a licence manager and an update manager from configuration and republishes their state as
 * bindable properties for the license chip, the activation dialogs and the update card. Both
 * managers share the base URL and trusted keys, and the update manager reads the channel and
 * device id from the licence manager each time it needs them. Change events from either manager
 * are queued onto the dispatcher, and every state assignment raises notifications for the many
 * display strings derived from it. Start must be called to begin licence initialisation and the
 * update schedule. The install methods hand the ready package over, then exit the app with a timed
 * hard kill as a fallback.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Net.Http;
using System.Reflection;
using Privilix.App.Helpers;
using Privilix.Licensing;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using LicenseManager = Privilix.Licensing.LicenseManager;

namespace Privilix.App.Services;

/// <summary>
/// VM GEM's link to the licensing platform: the license and the signed auto-update, built on
/// the shared licensing engine. The activation flow, the license chip and the update card read
/// from here.
/// </summary>
public sealed partial class PlatformService : ObservableObject, IDisposable
{
    /// <summary>
    /// Events from the managers are not assumed to arrive on the UI thread, so state assignments
    /// are posted through this queue before bindings see them.
    /// </summary>
    private readonly DispatcherQueue _dispatcher;
    private readonly ILogger<PlatformService> _logger;
    private readonly string _appVersion;

    /// <summary>True when running in-memory in demo mode.</summary>
    public bool IsDemo { get; }

    public PlatformService(IConfiguration configuration, DispatcherQueue dispatcher,
        ILogger<PlatformService> logger, bool demo)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        _dispatcher = dispatcher;
        _logger = logger;
        _appVersion = Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? "0.0.0";

        var baseUrl = configuration["Platform:BaseUrl"] ?? string.Empty;
        // ServerHost is only for display; when BaseUrl is missing or not absolute it falls back to
        // a fixed name, while the managers still receive the raw, possibly empty, baseUrl.
        ServerHost = Uri.TryCreate(baseUrl, UriKind.Absolute, out var u) ? u.Host : "the Brightmoor server";

        // Blank entries are dropped before each PEM is parsed, and a missing section yields an
        // empty key list rather than null.
        var trustedKeys = configuration.GetSection("Platform:PublicKeys").Get<string[]>()
            ?.Where(k => !string.IsNullOrWhiteSpace(k)).Select(TrustedKey.FromPem).ToList() ?? [];

        PortalUrl = configuration["Platform:PortalUrl"] ?? string.Empty;
        Publisher = configuration["Platform:Publisher"] ?? string.Empty;

        // Machine-wide folder under CommonApplicationData; only the DPAPI store uses it, since
        // demo mode keeps licence state in memory and persists nothing.
        var stateFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Privilix");
        IsDemo = demo;
        ISecureStore store = demo ? new MemoryStore() : new DpapiStore(stateFolder);

        // License is assigned before Updates is built; the two provider lambdas below read License
        // each time they are invoked, so they pick up the latest channel and device id.
        License = new LicenseManager(
            new LicenseOptions { BaseUrl = baseUrl, TrustedKeys = trustedKeys, AppVersion = _appVersion, PortalUrl = PortalUrl },
            store, new WindowsFingerprint(), logger: logger);

        // CurrentVersion parses the same three-part string and falls back to 0.0.0; downloads go
        // to a per-user folder, unlike the machine-wide licence state.
        Updates = new UpdateManager(
            new UpdateOptions
            {
                BaseUrl = baseUrl,
                TrustedKeys = trustedKeys,
                CurrentVersion = System.Version.TryParse(_appVersion, out var v) ? v : new Version(0, 0, 0),
                RequiredPublisher = Publisher,
                DownloadFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "Privilix", "Updates"),
            },
            channelProvider: () => License.Channel,
            deviceIdProvider: () => License.State.DeviceId,
            logger: logger);

        // Seeding both states synchronously gives bindings values before any Changed event fires.
        // If the dispatcher queue has shut down, TryEnqueue returns false and that state change is
        // dropped.
        LicenseState = License.State;
        UpdateState = Updates.State;
        License.Changed += (_, s) => _dispatcher.TryEnqueue(() => LicenseState = s);
        Updates.Changed += (_, s) => _dispatcher.TryEnqueue(() => UpdateState = s);
    }

    public LicenseManager License { get; }

    public UpdateManager Updates { get; }

    /// <summary>The newest presentation policy, from the licence or from an update check.</summary>
    public ClientPolicy Policy =>
        (Updates.Policy?.IssuedAt ?? 0) > (License.Policy?.IssuedAt ?? 0) ? Updates.Policy! : License.Policy ?? ClientPolicy.Default;

    /// <summary>The licensing server's host name.</summary>
    public string ServerHost { get; }

    /// <summary>The customer portal link (buy / renew); empty when not configured.</summary>
    public string PortalUrl { get; }

    /// <summary>The certificate subject the update installer must be signed by; empty allows any signature.</summary>
    public string Publisher { get; }

    public string AppVersion => _appVersion;

    public bool HasPlatform => License.HasPlatform;

    /// <summary>
    /// Assigning this property raises change notifications for every listed dependent, so the chip
    /// and licence flags refresh together; a new property derived from LicenseState has to be added
    /// here or its binding will go stale.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ChipText), nameof(ChipKind), nameof(IsFreeEdition), nameof(IsTrial),
        nameof(IsLicensed), nameof(CanDeactivate), nameof(DeviceIdPretty))]
    public partial LicenseState LicenseState { get; private set; }

    /// <summary>
    /// Every update-card string is recomputed only through this notification list, including
    /// UpdateScheduleText, which reads the manager's check times rather than UpdateState.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasNewUpdate), nameof(NewVersion), nameof(IsUpdateReady),
        nameof(IsUpdateBusy), nameof(UpdateProgressPercent), nameof(HasUpdateNotes), nameof(UpdateNotes),
        nameof(UpdateBannerTitle), nameof(UpdateBannerText),
        nameof(UpdateShowsDetails), nameof(UpdatePercentText), nameof(UpdatePhaseText), nameof(UpdateBytesText),
        nameof(UpdateSpeedText), nameof(UpdateEtaText), nameof(UpdateElapsedText), nameof(UpdatePackageText),
        nameof(UpdatePublishedText), nameof(UpdateVerificationText), nameof(UpdateScheduleText),
        nameof(UpdateDescription), nameof(UpdateStep))]
    public partial UpdateState UpdateState { get; private set; }

    /// <summary>True while a package is in flight or waiting; the card's numbers are live.</summary>
    public bool UpdateShowsDetails => UpdateState.Manifest != null
        && UpdateState.Phase is not (UpdatePhase.Idle or UpdatePhase.UpToDate);

    /// <summary>
    /// Progress is treated as a fraction: 0.374 gives Math.Round(37.4) = "37%". Math.Round rounds
    /// halves to even, so 0.125 shows "12%".
    /// </summary>
    public string UpdatePercentText => UpdateState.Phase switch
    {
        UpdatePhase.Installing or UpdatePhase.Ready => "100%",
        UpdatePhase.Available => "0%",
        _ => $"{Math.Round(UpdateState.Progress * 100)}%",
    };

    /// <summary>
    /// Phases not listed here, such as Idle and UpToDate, read "up to date".
    /// </summary>
    public string UpdatePhaseText => UpdateState.Phase switch
    {
        UpdatePhase.Checking => "checking",
        UpdatePhase.Available => "waiting to download",
        UpdatePhase.Downloading => "downloading",
        UpdatePhase.Verifying => "verifying",
        UpdatePhase.Ready => "ready to install",
        UpdatePhase.Installing => "installing",
        UpdatePhase.Failed => "failed",
        _ => "up to date",
    };

    /// <summary>"12 MB of 60 MB"; the full size twice once ready.</summary>
    public string UpdateBytesText
    {
        get
        {
            // An unknown or zero total shows a dash instead of "x of 0".
            if (UpdateState.BytesTotal <= 0) return "—";
            // Once Ready or Installing, the total is printed twice. Otherwise the done count is
            // clamped to the total, so 70 MB done of 60 MB reads "60 MB of 60 MB", and zero or
            // negative reads "0 MB".
            return UpdateState.Phase is UpdatePhase.Ready or UpdatePhase.Installing
                ? $"{Formatters.Bytes(UpdateState.BytesTotal)} of {Formatters.Bytes(UpdateState.BytesTotal)}"
                : $"{(UpdateState.BytesDone <= 0 ? "0 MB" : Formatters.Bytes(Math.Min(UpdateState.BytesDone, UpdateState.BytesTotal)))} of {Formatters.Bytes(UpdateState.BytesTotal)}";
        }
    }

    /// <summary>
    /// Speed appears only while downloading with a positive rate; any other phase shows a dash,
    /// even if a stale rate remains in the state.
    /// </summary>
    public string UpdateSpeedText => UpdateState.Phase is UpdatePhase.Downloading && UpdateState.BytesPerSecond > 0
        ? Formatters.Rate(UpdateState.BytesPerSecond) : "—";

    /// <summary>Rounded UP so it never promises "instant"; "measuring…" until a speed exists.</summary>
    public string UpdateEtaText => UpdateState.Phase switch
    {
        UpdatePhase.Downloading => UpdateState.Remaining is { } r
            ? r.TotalSeconds < 5 ? "a few seconds"
            : r.TotalMinutes < 1 ? $"about {Math.Ceiling(r.TotalSeconds / 5) * 5:0} s"
            : $"about {Math.Ceiling(r.TotalMinutes):0} min"
            : "measuring…",
        UpdatePhase.Verifying => "a few seconds",
        UpdatePhase.Ready or UpdatePhase.Installing => "done",
        _ => "—",
    };

    /// <summary>Time spent on the package; "—" outside the download-to-install phases.</summary>
    public string UpdateElapsedText
    {
        get
        {
            // Both conditions must hold: an elapsed time must exist, and the phase must lie
            // between Downloading and Installing.
            if (UpdateState.Elapsed is not { } e || UpdateState.Phase is not (UpdatePhase.Downloading or UpdatePhase.Verifying
                or UpdatePhase.Ready or UpdatePhase.Installing)) return "—";
            // Under a minute, seconds are rounded by the format, so 42.6 s reads "43 s". Otherwise
            // 95 s gives TotalMinutes 1.58, which reads "1 min 35 s".
            return e.TotalMinutes < 1 ? $"{e.TotalSeconds:0} s" : $"{(int)e.TotalMinutes} min {e.Seconds:00} s";
        }
    }

    /// <summary>"VM GEM 0.42.15 · 60 MB · stable", the card's third column.</summary>
    public string UpdatePackageText
    {
        get
        {
            var m = UpdateState.Manifest;
            // The mandatory suffix is added only when the manifest marks the release as mandatory.
            return m == null ? "—" : $"VM GEM {m.Version} · {Formatters.Bytes(m.SizeBytes)} · {m.Channel}{(m.Mandatory ? " · mandatory" : string.Empty)}";
        }
    }

    /// <summary>The date the release was published.</summary>
    public string UpdatePublishedText => UpdateState.Manifest is { PublishedAt: > 0 } m
        ? Formatters.DateTime(DateTimeOffset.FromUnixTimeSeconds(m.PublishedAt)) : "—";

    /// <summary>What the check actually covers; "verified" is only true on a Ready or Installing state.</summary>
    public string UpdateVerificationText => UpdateState.Phase switch
    {
        UpdatePhase.Ready or UpdatePhase.Installing =>
            $"SHA-256 verified · signature {(string.IsNullOrEmpty(Publisher) ? "not required (development build)" : $"by {Publisher} verified")}",
        UpdatePhase.Verifying => "checking SHA-256 and signature…",
        UpdatePhase.Failed => "failed — see the message above",
        _ => "after download: SHA-256 and code signature",
    };

    /// <summary>"last 15:00 · next 21:00", the footer's check schedule.</summary>
    public string UpdateScheduleText
    {
        get
        {
            var last = Updates.LastCheckedAt is { } l ? Formatters.Time(l) : "never";
            // A scheduled time already in the past reads "soon", and no schedule reads a dash. The
            // text is re-read only when UpdateState changes, not as the clock passes.
            var next = Updates.NextCheckAt is { } n ? n > DateTimeOffset.UtcNow ? Formatters.Time(n) : "soon" : "—";
            return $"last {last} · next {next}";
        }
    }

    /// <summary>A new version number, or a phase the app is mid-way through. False when already up to date.</summary>
    public bool HasNewUpdate => UpdateState.Manifest != null
        && UpdateState.Phase is UpdatePhase.Available or UpdatePhase.Downloading
            or UpdatePhase.Verifying or UpdatePhase.Ready;

    /// <summary>The version the card is about; empty without a manifest.</summary>
    public string NewVersion => UpdateState.Manifest?.Version ?? string.Empty;

    /// <summary>
    /// Idle, UpToDate, Checking and Available all fall through to the general schedule text.
    /// </summary>
    public string UpdateDescription => UpdateState.Phase switch
    {
        UpdatePhase.Downloading => "Downloading in the background. You can keep working; nothing is installed until you confirm.",
        UpdatePhase.Verifying => "Checking the package against the signed manifest before it can be installed.",
        UpdatePhase.Ready => "Downloaded and verified. Installing takes about a minute; settings, license, reports and job history are kept.",
        UpdatePhase.Installing => "Handing over to the installer. VM GEM closes, installs in place and starts again.",
        UpdatePhase.Failed => "Click Check now to try again. The partial download is kept and resumed.",
        _ => "Checked at start-up and every 6 hours. Packages are downloaded in the background and verified (SHA-256 and code signature) before you are asked to install.",
    };

    /// <summary>Which step of the flow the bar draws; -1 hides it (up to date).</summary>
    public int UpdateStep => UpdateState.Phase switch
    {
        UpdatePhase.Checking => 0,
        UpdatePhase.Available or UpdatePhase.Downloading => 1,
        UpdatePhase.Verifying => 2,
        UpdatePhase.Ready or UpdatePhase.Installing => 3,
        UpdatePhase.Failed => UpdateState.PackagePath == null ? 1 : 2,
        _ => -1,
    };

    /// <summary>The text of the license chip, e.g. "Trial · 11 d".</summary>
    public string ChipText => LicenseState.Standing switch
    {
        LicenseStanding.Unlicensed => "License…",
        LicenseStanding.Trial => LicenseState.DaysLeft is { } _d ? $"Trial · {_d} d" : "Trial",
        LicenseStanding.Activated => LicenseState.Edition.ToString(),
        LicenseStanding.Offline => $"{LicenseState.Edition} · offline",
        _ => "Free",
    };

    /// <summary>Tone of the chip: neutral, blue (trial), green (licensed), amber (offline).</summary>
    public string ChipKind => LicenseState.Standing switch
    {
        LicenseStanding.Activated => "g",
        LicenseStanding.Trial => "b",
        LicenseStanding.Offline => "a",
        _ => "m",
    };

    /// <summary>
    /// Only the Free standing counts here; the other standings, including Unlicensed, are not the
    /// free edition.
    /// </summary>
    public bool IsFreeEdition => LicenseState.Standing == LicenseStanding.Free;

    public bool IsTrial => LicenseState.IsTrial;

    public bool IsLicensed => LicenseState.IsLicensed;

    /// <summary>
    /// Deactivation is offered exactly when the licence state reports licensed.
    /// </summary>
    public bool CanDeactivate => LicenseState.IsLicensed;

    /// <summary>The device code, spaced for display.</summary>
    public string DeviceIdPretty => string.IsNullOrEmpty(LicenseState.DeviceId)
        ? "—" : DeviceFingerprint.Pretty(LicenseState.DeviceId);

    public bool IsUpdateReady => UpdateState.IsReady;

    public bool IsUpdateBusy => UpdateState.IsBusy;

    /// <summary>Download progress as a 0-100 percentage for the card's bar.</summary>
    public double UpdateProgressPercent => UpdateState.Progress * 100;

    /// <summary>
    /// Whitespace-only notes count as no notes, so the notes section stays hidden.
    /// </summary>
    public bool HasUpdateNotes => !string.IsNullOrWhiteSpace(UpdateState.Manifest?.Notes);

    public string UpdateNotes => UpdateState.Manifest?.Notes ?? string.Empty;

    /// <summary>
    /// Without a manifest, the version interpolates as empty; the banner is bound only while an
    /// update is ready.
    /// </summary>
    public string UpdateBannerTitle => $"VM GEM {UpdateState.Manifest?.Version} is ready to install";

    public string UpdateBannerText
    {
        get
        {
            // Splitting on '\n' with TrimEntries also strips a trailing '\r'. For example, "\n
            // Faster scans \r\nOther" yields "Faster scans".
            var firstNoteLine = UpdateNotes.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .FirstOrDefault();
            return string.IsNullOrEmpty(firstNoteLine)
                ? "Downloaded and verified. Installs in about a minute; settings, license and reports are kept."
                : $"{firstNoteLine} · Installs in about a minute; settings, license and reports are kept.";
        }
    }

    /// <summary>Install a verified update, asking first unless told not to; refuses while a job is running.</summary>
    public async Task PromptInstallAsync(XamlRoot xamlRoot, bool askFirst = true)
    {
        // A no-op unless a verified package is ready, so a stale button or a repeated click cannot
        // start an install.
        if (!UpdateState.IsReady) return;

        // Installing exits the app, which would cut off a running job, so the install is refused
        // with an explanation instead. This check also applies when askFirst is false.
        if (App.GetService<JobService>().HasActive)
        {
            var busy = new ContentDialog
            {
                XamlRoot = xamlRoot,
                Title = "A job is running",
                Content = new TextBlock
                {
                    Text = "Installing the update closes VM GEM. Wait for the running job to finish, then install.",
                    TextWrapping = TextWrapping.Wrap,
                },
                CloseButtonText = "OK",
            };
            await busy.ShowAsync();
            return;
        }

        // Skipping the confirmation still goes through the ready and job checks above.
        if (!askFirst)
        {
            InstallUpdateAndExit();
            return;
        }

        // Release notes are appended under a heading only when they contain text.
        var notes = string.IsNullOrWhiteSpace(UpdateNotes) ? string.Empty
            : $"\n\nWhat's new:\n{UpdateNotes}";
        var dialog = new ContentDialog
        {
            XamlRoot = xamlRoot,
            Title = $"Install VM GEM {UpdateState.Manifest?.Version}?",
            Content = new ScrollViewer
            {
                MaxHeight = 360,
                Content = new TextBlock
                {
                    Text = "VM GEM closes, installs the verified package in place (settings, license, "
                        + "reports and job history are kept) and starts again. It takes about a minute; "
                        + "Windows may ask for permission." + notes,
                    TextWrapping = TextWrapping.Wrap,
                    MaxWidth = 460,
                },
            },
            PrimaryButtonText = "Install and restart",
            CloseButtonText = "Later",
            DefaultButton = ContentDialogButton.Primary,
        };
        // Only the primary button installs; "Later" or dismissing the dialog leaves the Ready
        // state untouched for another try.
        if (await dialog.ShowAsync() == ContentDialogResult.Primary)
            InstallUpdateAndExit();
    }

    public void Start()
    {
        // Licence initialisation runs on the thread pool without being awaited. Only network,
        // cancellation, IO and token exceptions are caught and logged; any other exception faults
        // the discarded task.
        _ = Task.Run(async () =>
        {
            try { await License.InitializeAsync(); }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or IOException or TokenException)
            { _logger.LogWarning(ex, "License initialisation failed"); }
        });
        // The update schedule starts at once and does not wait for licence initialisation to
        // finish.
        Updates.Start();
    }

    /// <summary>Whether the plan includes the given feature.</summary>
    public bool IsEnabled(string feature) => License.IsEnabled(feature);

    /// <summary>If the plan lacks a paid feature, explain what unlocks it; only navigate when the user asks to.</summary>
    public async Task<bool> EnsureFeatureAsync(string feature, XamlRoot xamlRoot)
    {
        // Returns true without any dialog when the plan has the feature. Every other path returns
        // false, even when the user chooses to open Settings or the portal.
        if (IsEnabled(feature)) return true;
        var name = Features.DisplayName(feature);
        var edition = Features.RequiredEdition(feature);
        // WinUI hides a dialog button whose text is null, so the "Buy a license" button appears
        // only when a portal link is configured.
        var dialog = new ContentDialog
        {
            XamlRoot = xamlRoot,
            Title = $"{name} is a {edition} feature",
            Content = new TextBlock
            {
                Text = (LicenseState.Standing == LicenseStanding.Unlicensed
                    ? "The license is still being checked. Try again in a moment."
                    : $"{LicenseState.Headline}. {LicenseState.Detail}"
                      + $"\n\nEnter a license key in Settings to unlock {name}"
                      + (string.IsNullOrEmpty(PortalUrl) ? "." : ", or buy one online."))
                    + string.Empty,
                TextWrapping = TextWrapping.Wrap,
                MaxWidth = 440,
            },
            PrimaryButtonText = "Open Settings",
            SecondaryButtonText = string.IsNullOrEmpty(PortalUrl) ? null : "Buy a license",
            CloseButtonText = "Not now",
            DefaultButton = ContentDialogButton.Primary,
        };
        var result = await dialog.ShowAsync();
        // Primary navigates to the "settings" route, Secondary opens the portal, and "Not now"
        // does nothing.
        if (result == ContentDialogResult.Primary) App.GetService<NavigationService>().NavigateTo("settings");
        else if (result == ContentDialogResult.Secondary) OpenPortal();
        return false;
    }

    public void OpenPortal()
    {
        // Without a configured portal link this does nothing.
        if (string.IsNullOrEmpty(PortalUrl)) return;
        // UseShellExecute lets the shell open the URL in the default handler. Launch failures are
        // logged rather than thrown to the caller.
        try { Process.Start(new ProcessStartInfo(PortalUrl) { UseShellExecute = true }); }
        catch (Exception ex) when (ex is Win32Exception or InvalidOperationException)
        { _logger.LogWarning(ex, "Could not open {Url}", PortalUrl); }
    }

    /// <summary>
    /// Hands the verified package to the installer and exits once the handover succeeded.
    /// Any failure restores a retryable state with the installer one click away.
    /// </summary>
    public void InstallUpdateAndExit()
    {
        // The Ready state is captured before the handover so that RestoreReady can put it back if
        // the installer fails to start.
        var ready = UpdateState;
        try
        {
            _logger.LogInformation("Handing update {Version} to Windows Installer (elevated: {Elevated})",
                ready.Manifest?.Version, Environment.IsPrivilegedProcess);
            // Any exception here, not just expected ones, is caught below, and the method returns
            // without exiting.
            Updates.InstallAndRestart();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Could not start the update");
            // The exception message is shown to the user alongside the alternative of running
            // setup manually.
            Updates.RestoreReady(ready, "The installer could not be started (" + ex.Message +
                "). Use \u201cRun setup myself\u201d, or install from brightmoor.example.");
            return;
        }

        // Exit only after the handover succeeded: normal shutdown first, then a hard kill
        // 10 s later in case it hangs.
        ExitForInstaller(ready);
    }

    /// <summary>"Run setup myself": same flow, but the wizard opens and the user clicks through it.</summary>
    public void OpenSetupAndExit()
    {
        // Same snapshot-and-restore pattern as InstallUpdateAndExit, but the manager opens the
        // interactive wizard instead of a direct install.
        var ready = UpdateState;
        try
        {
            _logger.LogInformation("Opening the setup wizard for update {Version}", ready.Manifest?.Version);
            Updates.OpenSetupWizard();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Could not open the setup wizard");
            Updates.RestoreReady(ready, "The setup wizard could not be opened (" + ex.Message +
                "). Download the installer from brightmoor.example.");
            return;
        }
        // Reached only when the wizard opened without throwing.
        ExitForInstaller(ready);
    }

    private void ExitForInstaller(UpdateState ready)
    {
        _logger.LogInformation("Update {Version} handed to the installer; exiting", ready.Manifest?.Version);
        // The watchdog is started before the normal shutdown is requested. If shutdown completes
        // first, the process ends and this task never runs.
        _ = Task.Run(async () =>
        {
            // ConfigureAwait(false) keeps the continuation on the thread pool rather than the
            // dispatcher, which may already be shutting down.
            await Task.Delay(TimeSpan.FromSeconds(10)).ConfigureAwait(false);
            _logger.LogWarning("Normal shutdown did not finish within 10 s after the update handover; ending the process");
            // Serilog is flushed first so that the warning above and earlier log lines reach their
            // sinks before the hard kill.
            Serilog.Log.CloseAndFlush();
            var current = Process.GetCurrentProcess();
            using (current) current.Kill();
        });
        // Requests a normal application shutdown; the installer has already been started by this
        // point.
        App.Current.Exit();
    }

    /// <summary>
    /// Disposes the licence manager first, then the update manager.
    /// </summary>
    public void Dispose()
    {
        License.Dispose();
        Updates.Dispose();
    }
}
