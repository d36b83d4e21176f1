/*
 * Turns job, VM, host-metric, disk-space, license and update events into alerts and hands them to
 * an AlertDispatcher, which owns the outbox and sends them to Telegram. It also keeps the per-user
 * alert settings, the bot and the delivery status as observable properties for the UI. Start
 * subscribes the event handlers, runs the delivery loop and begins a storage poll. Each handler
 * builds an Alert and queues it without waiting. Every settings change goes through Save, which
 * replaces Settings, writes them with the bot token encrypted by DPAPI and wakes the dispatcher.
 * Dispose cancels the shared token that the loop, the watcher and pending calls use.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Privilix.Alerts;
using Privilix.App.ViewModels;
using Privilix.Core.Models;
using Privilix.Core.Utilities;
using Privilix.Licensing;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.UI.Dispatching;
using AlertFact = Privilix.Alerts.AlertFact;

namespace Privilix.App.Services;

/// <summary>
/// Wires application events to <see cref="AlertDispatcher"/> (Telegram alerts).
/// Settings are stored per user; the bot token is encrypted with DPAPI.
/// </summary>
public sealed partial class AlertService : ObservableObject, IDisposable
{
    /// <summary>
    /// Options shared by Save and Load; the settings file is written indented.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new() { WriteIndented = true };

    /// <summary>
    /// Extra entropy passed to both ProtectedData.Protect and Unprotect: a token saved with these
    /// bytes can only be read back with the same bytes and the same user.
    /// </summary>
    private static readonly byte[] Entropy = "XeroGent.Alerts.v1"u8.ToArray();

    private readonly JobService _jobs;
    private readonly VmInventoryService _inventory;
    private readonly HostMetricsService _metrics;
    private readonly PlatformService _platform;
    private readonly DispatcherQueue _dispatcher;
    private readonly ILogger<AlertService> _logger;
    private readonly string _settingsPath;
    private readonly string _version;
    private readonly Uri? _apiBase;
    /// <summary>
    /// One HTTP client for the dispatcher and every short-lived TelegramClient; pooled connections
    /// are recycled every ten minutes.
    /// </summary>
    private readonly HttpClient _http = new(new SocketsHttpHandler { PooledConnectionLifetime = TimeSpan.FromMinutes(10) });
    /// <summary>
    /// Cancelled only by Dispose; it stops the delivery loop, the storage watcher and the Telegram
    /// calls made here.
    /// </summary>
    private readonly CancellationTokenSource _cts = new();
    /// <summary>
    /// Trackers for CPU and memory samples; OnMetricsChanged feeds each sample and publishes only
    /// when Observe returns true, and the alert title reports Peak.
    /// </summary>
    private readonly SustainedThreshold _cpu = new(90, 80, TimeSpan.FromMinutes(5));
    private readonly SustainedThreshold _memory = new(92, 85, TimeSpan.FromMinutes(5));

    /// <summary>
    /// Standing from the previous license notice; OnLicenseChanged compares it with the new one to
    /// find a transition.
    /// </summary>
    private LicenseStanding _lastStanding;
    /// <summary>
    /// Makes a second Start call a no-op, so handlers are not subscribed twice.
    /// </summary>
    private bool _started;

    /// <summary>Telegram API base from configuration; null keeps the built-in default.</summary>
    public AlertService(
        JobService jobs,
        VmInventoryService inventory,
        HostMetricsService metrics,
        PlatformService platform,
        DispatcherQueue dispatcher,
        IConfiguration configuration,
        ILogger<AlertService> logger)
    {
        // A missing or empty value leaves _apiBase null, which every client here passes on as the
        // default API base.
        var apiConfigured = configuration?["Alerts:TelegramApi"];
        _apiBase = apiConfigured is { Length: > 0 } ? new Uri(apiConfigured) : null;
        _jobs = jobs;
        _inventory = inventory;
        _metrics = metrics;
        _platform = platform;
        _dispatcher = dispatcher;
        _logger = logger;

        // Settings, outbox and crash-log paths all sit under the per-user local application data
        // folder.
        var dataDirectory = Path.Combine(Environment.GetFolderPath(
            Environment.SpecialFolder.LocalApplicationData), "Privilix");
        _settingsPath = Path.Combine(dataDirectory, "alerts.json");
        _version = typeof(AlertService).Assembly.GetName().Version?.ToString(3) ?? "?";

        // Must run after _inventory and _version are set: Load calls SourceName, which reads both.
        Settings = Load();

        Outbox = new FileAlertOutbox(Path.Combine(dataDirectory, "alerts-outbox.json"));
        // The dispatcher gets a getter rather than a copy, so it always reads the latest Settings
        // after each Save.
        Dispatcher = new AlertDispatcher(Outbox, () => Settings, AlertCatalog.Host, _http,
            TimeProvider.System, logger, _apiBase);
        // Dispatcher events can arrive on any thread; setting the observable properties is
        // marshalled to the UI dispatcher queue.
        Dispatcher.StatusChanged += (_, status) => _dispatcher.TryEnqueue(() => Status = status);
        // When a chat id changes, only destinations with the old id are rewritten; the others and
        // their order are kept, and the result is saved.
        Dispatcher.DestinationMigrated += (_, e) => _dispatcher.TryEnqueue(() =>
            Save(Settings with
            {
                Destinations = [.. Settings.Destinations
                    .Select(d => d.ChatId == e.OldChatId ? d with { ChatId = e.NewChatId } : d)],
            }));
    }

    /// <summary>Delivery loop and the crash path, which still has to try to deliver when it can.</summary>
    public AlertDispatcher Dispatcher { get; }

    /// <summary>
    /// File-backed queue of alerts waiting to be sent, shared with the dispatcher.
    /// </summary>
    public IAlertOutbox Outbox { get; }

    /// <summary>
    /// Replaced as a whole record on each change, never mutated; the generated setter also raises
    /// change notices for the derived properties listed.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Headline), nameof(Summary), nameof(IsReady), nameof(HasToken))]
    public partial AlertSettings Settings { get; private set; }

    /// <summary>
    /// Set from the dispatcher's StatusChanged event; Summary reads its counts and last error.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Summary))]
    public partial AlertDeliveryStatus Status { get; private set; } = AlertDeliveryStatus.Empty;

    /// <summary>The connected bot, resolved with getMe; null until then (or on a bad token).</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Summary), nameof(BotLink))]
    public partial TelegramBot? Bot { get; private set; }

    /// <summary>
    /// IsReady and HasToken read Settings only, so they refresh through the notifications declared
    /// on Settings.
    /// </summary>
    public bool IsReady => Settings.IsReady;

    public bool HasToken => !string.IsNullOrWhiteSpace(Settings.BotToken);

    public string? BotLink => Bot?.Link;

    /// <summary>
    /// Three cases: ready means on; a token with no chat asks for a chat, a token with chats means
    /// paused; no token means not set up.
    /// </summary>
    public string Headline => Settings.IsReady
        ? "Telegram alerts are on"
        : HasToken ? Settings.Destinations.Count == 0 ? "Telegram alerts: add a chat" : "Telegram alerts are paused"
        : "Telegram alerts are not set up";

    /// <summary>
    /// Joins the bot name, chat count and delivery counts; with no token and settings not ready it
    /// shows a fixed invitation instead.
    /// </summary>
    public string Summary
    {
        get
        {
            // With bot alice_bot, two chats, 5 sent and 1 pending this gives "@alice_bot · 2 chats
            // · 5 sent in 24 h · 1 waiting".
            var parts = new List<string>();
            if (Bot is not null)
                parts.Add("@" + Bot.Username);
            parts.Add(Settings.Destinations.Count == 1 ? "1 chat" : $"{Settings.Destinations.Count} chats");
            parts.Add($"{Status.SentLast24Hours} sent in 24 h");
            if (Status.Pending > 0) parts.Add($"{Status.Pending} waiting");
            if (Status.Failed > 0) parts.Add($"{Status.Failed} failed: {Status.LastError}");
            // The parts are built even in the not-set-up case but are then discarded.
            return Settings.IsReady || HasToken
                ? string.Join(" · ", parts)
                : "Get a message on your phone when a job finishes or fails, a VM stops, a disk fills up or the license needs attention.";
        }
    }

    /// <summary>
    /// Entry point once the app is up; until it runs, no application events are turned into alerts.
    /// </summary>
    public void Start()
    {
        if (_started)
            return;
        _started = true;
        // The returned task is not awaited; the loop keeps running until _cts is cancelled.
        Dispatcher.RunAsync(_cts.Token);
        _jobs.Jobs.CollectionChanged += OnJobsChanged;
        _inventory.VmChanged += OnVmChanged;
        _inventory.ConnectionProblem += OnConnectionProblem;
        _metrics.PropertyChanged += OnMetricsChanged;
        _platform.PropertyChanged += OnPlatformChanged;
        // Disk space is polled rather than driven by an event.
        _ = WatchStorageAsync(_cts.Token);
        // The bot name is looked up again only when a token was loaded from disk.
        if (HasToken)
            _ = RefreshBotAsync();
    }

    /// <summary>Validates the token (getMe) and saves it. Returns the bot so the UI can show its name.</summary>
    public async Task<TelegramResult<TelegramBot>> ConnectAsync(string token)
    {
        // A null token becomes an empty string before validation.
        token = (token ?? string.Empty).Trim();
        // A fresh client with the candidate token, so the saved settings stay untouched until
        // getMe succeeds.
        var client = new TelegramClient(_http, token, _apiBase);
        var result = await client.GetMeAsync(_cts.Token);
        // On failure neither Bot nor Settings changes; the caller gets the error result.
        if (result.Ok)
        {
            Bot = result.Value;
            Save(Settings with { BotToken = token, Enabled = true });
        }
        return result;
    }

    /// <summary>
    /// Chats that wrote to the bot recently: the user messages it (or adds it to a group),
    /// this returns the chats it has seen.
    /// </summary>
    public Task<TelegramResult<IReadOnlyList<TelegramChat>>> DetectChatsAsync() =>
        new TelegramClient(_http, Settings.BotToken, _apiBase).GetRecentChatsAsync(_cts.Token);

    /// <summary>Adds the destination, replacing any with the same chat id.</summary>
    public void AddDestination(AlertDestination destination)
    {
        // Filtering first and appending after means a replaced destination moves to the end of the
        // list.
        ArgumentNullException.ThrowIfNull(destination);
        Save(Settings with
        {
            Destinations = [.. Settings.Destinations.Where(d => d.ChatId != destination.ChatId), destination],
        });
    }

    /// <summary>
    /// Removing an unknown chat id still saves the unchanged list.
    /// </summary>
    public void RemoveDestination(string chatId) =>
        Save(Settings with { Destinations = [.. Settings.Destinations.Where(d => d.ChatId != chatId)] });

    /// <summary>
    /// The remaining setters each build a new record with one field changed and save it.
    /// </summary>
    public void SetEnabled(bool enabled) => Save(Settings with { Enabled = enabled });

    /// <summary>
    /// Copies the event map before setting the key, so the previous Settings record keeps its own
    /// dictionary.
    /// </summary>
    public void SetEvent(string key, bool enabled) =>
        Save(Settings with { Events = new Dictionary<string, bool>(Settings.Events) { [key] = enabled } });

    public void SetQuietHours(QuietHours quiet) => Save(Settings with { QuietHours = quiet });

    /// <summary>Removes the token and stops alerting (the bot is left running on the Telegram side).</summary>
    public void Forget()
    {
        // Cleared before saving so the UI no longer shows a bot for the default settings.
        Bot = null;
        Save(new AlertSettings());
    }

    /// <summary>
    /// Sends with the current Settings snapshot, not through the queue.
    /// </summary>
    public Task<TelegramResult<long>> SendTestAsync(AlertDestination destination) =>
        Dispatcher.SendTestAsync(destination, Settings, _cts.Token);

    /// <summary>Puts failed deliveries back in the queue; returns how many were re-queued.</summary>
    public Task<int> RetryAsync() => Dispatcher.RetryFailedAsync(_cts.Token);

    /// <summary>
    /// Resolves the bot for a token loaded at startup; the result is applied on the UI thread, and
    /// any failure clears Bot.
    /// </summary>
    private async Task RefreshBotAsync()
    {
        var result = await new TelegramClient(_http, Settings.BotToken, _apiBase).GetMeAsync(_cts.Token);
        _dispatcher.TryEnqueue(() => Bot = result.Ok ? result.Value : null);
    }

    /// <summary>Queue an alert. Safe to call from any thread.</summary>
    public void Publish(Alert alert) => _ = PublishSafeAsync(alert, null);

    /// <summary>Queue an alert that is sent only once for the given key.</summary>
    public void PublishOnce(string key, Alert alert) => _ = PublishSafeAsync(alert, key);

    /// <summary>
    /// Called from the global exception handler. Queues the error and, for a fatal one, tries one
    /// delivery before the process ends.
    /// </summary>
    public void PublishError(Exception exception, bool fatal)
    {
        // The alert body takes the exception message and at most the first eight lines of its
        // stack trace.
        ArgumentNullException.ThrowIfNull(exception);
        var alert = new Alert
        {
            Event = "app.crash",
            Severity = AlertSeverity.Error,
            Title = fatal ? "XeroGent stopped unexpectedly" : "Unexpected error in XeroGent",
            Facts =
            [
                new AlertFact("Error", exception.GetType().Name),
                new AlertFact("Log folder", Path.Combine(Environment.GetFolderPath(
                    Environment.SpecialFolder.LocalApplicationData), "Privilix", "logs"), Code: true),
            ],
            // The first lines of the stack trace are what identify the bug; the rest is noise on a phone screen.
            Detail = exception.Message + (exception.StackTrace is { } trace
                ? "\n" + string.Join('\n', trace.Split('\n', StringSplitOptions.None).Take(8))
                : string.Empty),
        };

        // Runs on a pool thread and blocks for at most 5 s when fatal or 2 s otherwise; on timeout
        // Wait returns false and the task continues on its own.
        try
        {
            // CancellationToken.None is used because this path must still try even when the
            // service is shutting down.
            Task.Run(async () =>
            {
                var delivered = await Dispatcher.PublishAsync(alert, CancellationToken.None);
                // A single processing pass only runs when the alert was queued and the process is
                // about to end.
                if (delivered && fatal)
                    await Dispatcher.ProcessOnceAsync(CancellationToken.None);
            }).Wait(TimeSpan.FromSeconds(fatal ? 5 : 2));
        }
        catch (AggregateException e)
        {
            // Wait throws AggregateException when the task faults; that is logged and the handler
            // returns normally.
            _logger.LogWarning(e, "Could not record the error alert");
        }
    }

    /// <summary>
    /// Shared by Publish and PublishOnce: once holds the key for one-time alerts, null for normal
    /// ones.
    /// </summary>
    private async Task PublishSafeAsync(Alert alert, string? once)
    {
        try
        {
            // Both calls go through the dispatcher; only the second takes the once key.
            if (once is null)
                await Dispatcher.PublishAsync(alert, _cts.Token);
            else
                await Dispatcher.PublishOnceAsync(once, alert, _cts.Token);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            _logger.LogWarning(e, "Could not queue alert {Event}", alert.Event);
        }
    }

    /// <summary>
    /// Only added items are handled; removals and resets are ignored.
    /// </summary>
    private void OnJobsChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Items that are not JobViewModel are skipped, and a null NewItems yields nothing.
        foreach (var job in e.NewItems?.OfType<JobViewModel>() ?? [])
        {
            // These handlers stay attached until OnJobFinished detaches them.
            job.Finished += OnJobFinished;
            job.DeviceWaitingChanged += OnDeviceWaitingChanged;
            // A started alert has no timings because JobFacts is called with false.
            Publish(new Alert
            {
                Event = "job.started",
                Severity = AlertSeverity.Info,
                Title = KindName(job) + " started · " + job.SourceName,
                Facts = [.. JobFacts(job, false)],
            });
        }
    }

    /// <summary>
    /// success comes from the job's Finished event; the job is read back from sender.
    /// </summary>
    private void OnJobFinished(object? sender, bool success)
    {
        if (sender is not JobViewModel job)
            return;
        // Detached first so a job reports its end only once and a late device event after
        // finishing is not handled here.
        job.Finished -= OnJobFinished;
        job.DeviceWaitingChanged -= OnDeviceWaitingChanged;

        var kind = KindName(job);
        // Three outcomes: success, aborted, or failed; only success includes timings.
        if (success)
        {
            Publish(new Alert
            {
                Event = "job.completed",
                Severity = AlertSeverity.Success,
                Title = kind + " completed · " + job.SourceName,
                Facts = [.. JobFacts(job, true)],
                Detail = job.ResultMessage,
            });
            return;
        }
        // Aborted is checked before failed, so an aborted job never produces a job.failed alert.
        if (job.IsAborted)
        {
            Publish(new Alert
            {
                Event = "job.aborted",
                Severity = AlertSeverity.Warning,
                Title = kind + " aborted · " + job.SourceName,
                Facts = [.. JobFacts(job, false), new AlertFact("Stopped at", $"{job.Overall:P0} after {job.ElapsedText}")],
                Detail = job.ResultMessage,
            });
            return;
        }
        // The P0 format multiplies by 100, so Overall 0.42 shows as 42 %.
        Publish(new Alert
        {
            Event = "job.failed",
            Severity = AlertSeverity.Error,
            Title = kind + " failed · " + job.SourceName,
            Facts = [.. JobFacts(job, false), new AlertFact("Stopped at", $"{job.Overall:P0} after {job.ElapsedText}")],
            Detail = job.ResultMessage,
        });
    }

    /// <summary>
    /// waiting true means the drive went away, false means the copy picked up again.
    /// </summary>
    private void OnDeviceWaitingChanged(object? sender, bool waiting)
    {
        // Events after the job finished publish nothing.
        if (sender is not JobViewModel job || job.IsFinished)
            return;
        // Falls back to a generic name when the job has no USB plan or drive.
        var driveName = job.UsbPlan?.Drive?.DisplayName ?? "the USB drive";
        // The disconnect alert carries a per-job DedupKey; the resume alert has none.
        Publish(waiting
            ? new Alert
            {
                Event = "usb.disconnected",
                Severity = AlertSeverity.Warning,
                Title = "USB drive disconnected · " + job.SourceName,
                Facts = [new AlertFact("Drive", driveName), new AlertFact("Copied", $"{job.Overall:P0}")],
                Detail = "The copy is waiting. Plug the same drive back in (any port): it resumes from the last verified segment.",
                DedupKey = "usb.disconnected:" + job.Id,
            }
            : new Alert
            {
                Event = "usb.reconnected",
                Severity = AlertSeverity.Info,
                Title = "USB copy resumed · " + job.SourceName,
                Facts = [new AlertFact("Drive", driveName), new AlertFact("Copied", $"{job.Overall:P0}")],
            });
    }

    /// <summary>
    /// The first matching flag wins, in this order; a job with none of them is called "Job".
    /// </summary>
    private static string KindName(JobViewModel job) => job.IsClone ? "Clone"
        : job.IsDelete ? "Secure delete"
        : job.IsArchive ? "Archive"
        : job.IsUsb ? "USB copy"
        : job.IsRestore ? "Restore"
        : "Job";

    /// <summary>
    /// Lazy sequence; callers spread it into the Facts list.
    /// </summary>
    private static IEnumerable<AlertFact> JobFacts(JobViewModel job, bool includeTimings)
    {
        yield return new AlertFact("VM", job.SourceName);
        // Only clone and restore jobs name a target VM.
        if (job.IsClone || job.IsRestore)
            yield return new AlertFact("New VM", job.DestName);
        // For a USB job with a drive the drive is shown; otherwise, for anything but a delete, the
        // archive path or the destination root.
        var drive = job.IsUsb ? job.UsbPlan?.Drive : null;
        if (drive is not null)
            yield return new AlertFact("Drive", drive.DisplayName);
        else if (!job.IsDelete && !string.IsNullOrWhiteSpace(job.DestinationRoot))
            yield return new AlertFact("Destination", job.ArchiveResult?.Path ?? job.DestinationRoot, Code: true);
        // Size is left out when TotalBytes is zero or less.
        if (job.TotalBytes > 0)
            yield return new AlertFact("Size", ByteFormatter.Format(job.TotalBytes));
        // Facts below this point appear only in completed alerts.
        if (!includeTimings)
            yield break;
        yield return new AlertFact("Duration", job.ElapsedText);
        // A speed text of one character or none is not shown; delete jobs label it as erase speed.
        var speed = job.CopyAvgText;
        if (speed is { Length: > 1 })
            yield return new AlertFact(job.IsDelete ? "Erase speed" : "Speed", speed);
        // Retries count is formatted with the invariant culture, so it never gets group
        // separators.
        if (job.Verify)
            yield return new AlertFact("Verified", "byte-for-byte (xxHash3)");
        if (job.Retries > 0)
            yield return new AlertFact("Recovered errors", job.Retries.ToString(System.Globalization.CultureInfo.InvariantCulture));
        if (job.ReportPath is { Length: > 0 } report)
            yield return new AlertFact("Erasure report", report, Code: true);
    }

    /// <summary>
    /// Only the four cases below publish; any other kind or transition is ignored.
    /// </summary>
    private void OnVmChanged(object? sender, VmChangeNotice change)
    {
        switch (change.Kind)
        {
            // Fires for a running VM that turned off, crashed or saved, only when the change was
            // not requested from this app.
            case VmChangeKind.State when change.Previous == VmState.Running &&
                                         change.Current is VmState.Off or VmState.Crashed or VmState.Saved &&
                                         !change.RequestedHere:
                Publish(new Alert
                {
                    Event = "vm.stopped",
                    Severity = AlertSeverity.Warning,
                    Title = change.Name + " stopped outside XeroGent",
                    Facts =
                    [
                        new AlertFact("Change", change.Previous.ToDisplayString() + " → " + change.Current.ToDisplayString()),
                        new AlertFact("Location", change.Location, Code: true),
                    ],
                    Detail = "Not requested from XeroGent: a shutdown inside the guest, a crash, the host saving VMs, or another tool.",
                    DedupKey = "vm.stopped:" + change.Id,
                });
                break;
            // The title says critical failure for VmHealth.Critical and major failure for anything
            // else.
            case VmChangeKind.Health:
                Publish(new Alert
                {
                    Event = "vm.health",
                    Severity = AlertSeverity.Error,
                    Title = change.Name + ": health " + (change.Health == VmHealth.Critical ? "critical failure" : "major failure"),
                    Facts =
                    [
                        new AlertFact("State", change.Current.ToDisplayString()),
                        new AlertFact("Location", change.Location, Code: true),
                    ],
                    Detail = "Hyper-V reports a failure for this VM. Check Hyper-V Manager and the Hyper-V-VMMS event log.",
                    DedupKey = "vm.health:" + change.Id,
                });
                break;
            // Created and removed VMs produce informational alerts without a DedupKey.
            case VmChangeKind.Created:
                Publish(new Alert
                {
                    Event = "vm.created",
                    Severity = AlertSeverity.Info,
                    Title = "VM created · " + change.Name,
                    Facts = [new AlertFact("Location", change.Location, Code: true)],
                });
                break;
            case VmChangeKind.Removed:
                Publish(new Alert
                {
                    Event = "vm.removed",
                    Severity = AlertSeverity.Info,
                    Title = "VM removed · " + change.Name,
                    Facts = [new AlertFact("Was in", change.Location, Code: true)],
                });
                break;
        }
    }

    /// <summary>Raised once; the inventory keeps retrying.</summary>
    private void OnConnectionProblem(object? sender, string message) => Publish(new Alert
    {
        Event = "hyperv.connection",
        Severity = AlertSeverity.Error,
        Title = "Hyper-V connection lost",
        Facts = [new AlertFact("Provider", _inventory.ProviderName)],
        Detail = message + "\nXeroGent keeps retrying. Check that the Hyper-V Virtual Machine Management service (vmms) is running.",
    });

    /// <summary>
    /// One handler for all metric properties; only CPU and memory changes are examined.
    /// </summary>
    private void OnMetricsChanged(object? sender, PropertyChangedEventArgs e)
    {
        // The same timestamp goes to Observe so the tracker can measure how long a level lasts.
        var now = DateTimeOffset.UtcNow;
        // Memory is given as a fraction, so it is scaled by 100 before the percent thresholds
        // apply.
        if (e.PropertyName == nameof(HostMetricsService.CpuPercent) &&
            _cpu.Observe(_metrics.CpuPercent, now))
            Publish(new Alert
            {
                Event = "host.cpu",
                Severity = AlertSeverity.Warning,
                Title = $"Host CPU at {_cpu.Peak:0} % for 5 minutes",
                Facts = [new AlertFact("Busiest VMs", TopVms(v => v.CpuUsagePercent, v => $"{v.CpuUsagePercent} %"))],
            });
        else if (e.PropertyName == nameof(HostMetricsService.MemoryFraction) &&
            _memory.Observe(_metrics.MemoryFraction * 100d, now))
            Publish(new Alert
            {
                Event = "host.memory",
                Severity = AlertSeverity.Warning,
                Title = $"Host memory at {_memory.Peak:0} % for 5 minutes",
                Facts =
                [
                    new AlertFact("In use",
                        ByteFormatter.Format(_metrics.MemoryInUseBytes) + " of " + ByteFormatter.Format(_metrics.MemoryTotalBytes)),
                    new AlertFact("Largest VMs", TopVms(v => v.MemoryAssignedBytes, v => ByteFormatter.Format(v.MemoryAssignedBytes))),
                ],
            });
    }

    /// <summary>
    /// Names the three highest running VMs by key with a label each; "—" when none are running.
    /// </summary>
    private string TopVms(Func<VmItemViewModel, long> key, Func<VmItemViewModel, string> label)
    {
        // With VMs a at 70 %, b at 40 %, c at 20 % and d at 10 % this gives "a 70 %, b 40 %, c 20
        // %".
        var top = string.Join(", ", _inventory.Items.Where(v => v.IsRunning).OrderByDescending(key).Take(3)
            .Select(v => v.Name + " " + label(v)));
        return top.Length > 0 ? top : "—";
    }

    /// <summary>The VM volumes, asked on the dispatcher: reading them walks the inventory like every page does.</summary>
    private async Task WatchStorageAsync(CancellationToken ct)
    {
        // Cancellation ends the loop quietly; any other exception is logged and stops the watcher
        // for good.
        try
        {
            // Start a minute in, then every ten.
            await Task.Delay(TimeSpan.FromMinutes(1), ct);
            // The first check runs right after the one-minute delay, then on each ten-minute tick.
            using var timer = new PeriodicTimer(TimeSpan.FromMinutes(10));
            do
            {
                // The inventory is read on the UI thread; this completion source carries the
                // result back here.
                var tcs = new TaskCompletionSource<List<(string Root, int Vms)>>();
                // VMs are grouped by the root of their configuration path, case-insensitively, so
                // C:\ and c:\ count as one volume with the sum of their VMs.
                _dispatcher.TryEnqueue(() => tcs.TrySetResult(_inventory.Items
                    .Select(v => Path.GetPathRoot(v.Snapshot.ConfigurationLocation))
                    .Where(r => !string.IsNullOrEmpty(r))
                    .GroupBy(r => r!, StringComparer.OrdinalIgnoreCase)
                    .Select(g => (g.Key, g.Count())).ToList()));
                // If the UI thread does not answer in 30 seconds, WaitAsync throws
                // TimeoutException, which reaches the general catch.
                var roots = await tcs.Task.WaitAsync(TimeSpan.FromSeconds(30), ct);
                // Each volume is checked on its own, so one unreadable drive does not skip the
                // rest.
                foreach (var (root, vms) in roots)
                    CheckVolume(root, vms);
            } while (await timer.WaitForNextTickAsync(ct));
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception e)
        {
            _logger.LogWarning(e, "Disk space watcher stopped");
        }
    }

    /// <summary>
    /// Two levels: critical below 3 % or 5 GiB free, warning below 10 % or 20 GiB free; above both
    /// nothing is published.
    /// </summary>
    private void CheckVolume(string root, int vms)
    {
        try
        {
            // Drives that are not ready or report no size are skipped without an alert.
            var drive = new DriveInfo(root);
            if (!drive.IsReady || drive.TotalSize <= 0)
                return;
            var free = drive.AvailableFreeSpace;
            var fraction = (double)free / drive.TotalSize;
            // 5L << 30 is 5 GiB; with 1 TiB total and 50 GiB free the fraction is about 4.9 %, not
            // critical but under 10 %, so a warning.
            var critical = fraction < 0.03 || free < 5L << 30;
            // A 100 GiB volume with 15 GiB free is 15 % free but under 20 GiB, so it still warns.
            if (!critical && fraction >= 0.10 && free >= 20L << 30)
                return;        // Above the warning line: nothing to say.
            Publish(new Alert
            {
                Event = "storage.low",
                Severity = critical ? AlertSeverity.Error : AlertSeverity.Warning,
                Title = $"{(critical ? "Disk almost full" : "Low disk space")} · {root.TrimEnd('\\')} {fraction:P0} free",
                Facts =
                [
                    new AlertFact("Free", ByteFormatter.Format(free) + " of " + ByteFormatter.Format(drive.TotalSize)),
                    new AlertFact("VMs on this volume", vms.ToString(System.Globalization.CultureInfo.InvariantCulture)),
                    new AlertFact("Label", string.IsNullOrWhiteSpace(drive.VolumeLabel) ? drive.DriveFormat : drive.VolumeLabel + " (" + drive.DriveFormat + ")"),
                ],
                Detail = critical
                    ? "Running VMs with dynamic disks or checkpoints can pause when the volume fills up. Free space now: delete old checkpoints, archive unused VMs or move them."
                    : null,
                // One key per volume and level.
                DedupKey = "storage.low:" + root + ":" + (critical ? "critical" : "warning"),
            });
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or ArgumentException)
        {
            _logger.LogDebug(e, "Cannot read free space of {Root}", root);
        }
    }

    /// <summary>
    /// License changes go to OnLicenseChanged; an update alert needs a ready state with a manifest.
    /// </summary>
    private void OnPlatformChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Other property names are ignored.
        if (e.PropertyName == nameof(PlatformService.LicenseState))
            OnLicenseChanged(_platform.LicenseState);
        else if (e.PropertyName == nameof(PlatformService.UpdateState) && _platform.UpdateState is { IsReady: true } update
            && update.Manifest is { } manifest)
        {
            // Once per version: the key stops a second alert for the same build.
            PublishOnce("update.ready:" + manifest.Version, new Alert
            {
                Event = "update.ready",
                Severity = AlertSeverity.Info,
                Title = "XeroGent " + manifest.Version + " is ready to install",
                Facts =
                [
                    new AlertFact("Installed", _version),
                    new AlertFact("Install", "Settings › Updates › Install and restart (not while a job runs)"),
                ],
                Detail = string.IsNullOrWhiteSpace(manifest.Notes) ? null : manifest.Notes,
            });
        }
    }

    /// <summary>
    /// Handles the trial countdown first, then alerts on a change of standing.
    /// </summary>
    private void OnLicenseChanged(LicenseState state)
    {
        // Read before overwriting so the comparison below sees the old standing.
        var previous = _lastStanding;
        _lastStanding = state.Standing;

        // A trial with three days or fewer left gets a countdown alert; null DaysLeft means no
        // countdown.
        if (state.Standing == LicenseStanding.Trial && state.DaysLeft is { } left && left <= 3)
        {
            // 3 or 2 days left fall in band 3, 1 or 0 in band 1; the key also includes the device
            // id, so each band alerts once per device.
            var band = left <= 1 ? 1 : 3;          // one alert at 3 days left, one at 1
            PublishOnce("license.trial:" + band + ":" + state.DeviceId, new Alert
            {
                Event = "license.trial",
                Severity = AlertSeverity.Warning,
                Title = left <= 1 ? "Trial ends tomorrow" : $"Trial ends in {left} days",
                Facts = [new AlertFact("After the trial", "Clone, secure delete, archive, USB copy and restore are locked until a license key is entered")],
                Detail = state.Detail,
            });
        }
        // The trial check runs before this, so a countdown alert can appear at startup even though
        // no transition does.
        if (previous == state.Standing || previous == LicenseStanding.None)
            return;                                 // Startup: no transition yet.
        // Only moves into Grace or Locked publish; other new standings are silent.
        if (state.Standing == LicenseStanding.Grace)
            Publish(new Alert
            {
                Event = "license.grace",
                Severity = AlertSeverity.Warning,
                Title = "License offline · grace period",
                Facts = [new AlertFact("Edition", state.Edition.ToString())],
                Detail = state.Detail + (string.IsNullOrEmpty(state.LastError) ? string.Empty : "\nLast error: " + state.LastError),
            });
        else if (state.Standing == LicenseStanding.Locked)
            Publish(new Alert
            {
                Event = "license.locked",
                Severity = AlertSeverity.Error,
                Title = "Pro features locked",
                Facts = [new AlertFact("Was", previous.ToString()), new AlertFact("Now", "Free edition")],
                Detail = state.Detail,
            });
    }

    /// <summary>
    /// Every settings change ends here; Settings is updated in memory even when writing fails.
    /// </summary>
    private void Save(AlertSettings settings)
    {
        // Source is recomputed on every save; assigning Settings raises the property
        // notifications.
        Settings = settings with { Source = SourceName() };
        try
        {
            // The folder may not exist yet on the first save.
            Directory.CreateDirectory(Path.GetDirectoryName(_settingsPath)!);
            // An empty token is stored as null; otherwise it is DPAPI-encrypted for the current
            // user and Base64 encoded.
            var protectedToken = string.IsNullOrEmpty(Settings.BotToken) ? null
                : Convert.ToBase64String(ProtectedData.Protect(
                    Encoding.UTF8.GetBytes(Settings.BotToken), Entropy, DataProtectionScope.CurrentUser));
            // The plain token and the machine-specific Source are blanked in the JSON; the
            // encrypted token travels beside them.
            var stored = new StoredSettings(Settings with { BotToken = string.Empty, Source = string.Empty }, protectedToken);
            // Written to a temporary file first, then moved over the real one, so the settings
            // file is replaced in one step.
            var temporary = _settingsPath + ".tmp";
            File.WriteAllText(temporary, JsonSerializer.Serialize(stored, Json));
            File.Move(temporary, _settingsPath, overwrite: true);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or CryptographicException)
        {
            _logger.LogError(e, "Could not save alert settings");
        }
        // Deliver right away instead of waiting for the next tick or the next alert.
        Dispatcher?.Wake();
    }

    /// <summary>
    /// Any read, JSON, decoding or decryption failure falls back to default settings.
    /// </summary>
    private AlertSettings Load()
    {
        try
        {
            // A missing file gives defaults without logging an error.
            if (File.Exists(_settingsPath))
            {
                var stored = JsonSerializer.Deserialize<StoredSettings>(File.ReadAllText(_settingsPath), Json);
                if (stored is not null)
                {
                    // Reverses Save: Base64 decode, then DPAPI unprotect with the same entropy and
                    // user scope.
                    var token = stored.ProtectedToken is { Length: > 0 } protectedToken
                        ? Encoding.UTF8.GetString(ProtectedData.Unprotect(
                            Convert.FromBase64String(protectedToken), Entropy, DataProtectionScope.CurrentUser))
                        : string.Empty;
                    // The decrypted token and a fresh Source replace the blanked values from disk.
                    return stored.Settings with { BotToken = token, Source = SourceName() };
                }
            }
        }
        catch (Exception e) when (e is IOException or System.Text.Json.JsonException
            or CryptographicException or FormatException or UnauthorizedAccessException)
        {
            _logger.LogError(e, "Alert settings could not be read; alerts are off until they are set up again");
        }
        // Reached both when the file is missing or null and after a logged failure.
        return new AlertSettings { Source = SourceName() };
    }

    /// <summary>
    /// The machine name and version, with a demo suffix when the inventory runs in demo mode.
    /// </summary>
    private string SourceName() => Environment.MachineName + " · XeroGent " + _version +
        (_inventory.Mode == HostMode.Demo ? " · demo" : string.Empty);

    /// <summary>
    /// Event subscriptions made in Start are left in place; only the token source and HTTP client
    /// are released.
    /// </summary>
    public void Dispose()
    {
        // Cancelling first lets the loop and the watcher end before the token source is disposed.
        _cts.Cancel();
        _cts.Dispose();
        _http.Dispose();
    }

    /// <summary>
    /// The on-disk shape: settings with the token and Source blanked, plus the encrypted token or
    /// null.
    /// </summary>
    private sealed record StoredSettings(AlertSettings Settings, string? ProtectedToken);
}
