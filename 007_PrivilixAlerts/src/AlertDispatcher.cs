/*
 * Connects published alerts to a persistent outbox and a Telegram sender. PublishAsync filters
 * each alert by settings and catalog, lets the throttle admit it or fold it into earlier repeats,
 * and stores one outbox item per qualifying chat. RunAsync calls ProcessOnceAsync repeatedly; each
 * pass queues closed folds, then loads due items and expires, defers or delivers each one before
 * saving it. A semaphore keeps passes from overlapping, and a swappable TaskCompletionSource lets
 * Wake cut the loop's sleep short. Delivery outcomes update the shared error state and raise
 * StatusChanged and DestinationMigrated for the host.
 */
using Microsoft.Extensions.Logging;

namespace Privilix.Alerts;

/// <summary>
/// The delivery loop: a published alert passes the event switches and the throttle, is queued in the
/// outbox once per chat that takes its severity, and is sent to Telegram with retries, holding
/// non-critical alerts through quiet hours.
/// </summary>
public sealed class AlertDispatcher
{
    /// <summary>
    /// The most items loaded in one pass; any extra due items wait for the next pass, which follows
    /// after MinPause because their due time has already passed.
    /// </summary>
    private const int Batch = 20;
    /// <summary>
    /// Attempts are counted before each send, so attempts 1 to 5 that fail transiently are
    /// rescheduled and a transient failure on the sixth marks the item failed.
    /// </summary>
    private const int MaxAttempts = 6;
    /// <summary>
    /// Measured from CreatedAt, so items held back by quiet hours, retries or disabled alerts also
    /// expire once they pass this age.
    /// </summary>
    private static readonly TimeSpan MaxAge = TimeSpan.FromHours(24);
    /// <summary>
    /// The longest sleep between passes, and the back-off after a pass that threw.
    /// </summary>
    private static readonly TimeSpan Idle = TimeSpan.FromMinutes(1);
    /// <summary>
    /// The shortest sleep between passes, and the wait used when a rate-limit reply gives no delay.
    /// </summary>
    private static readonly TimeSpan MinPause = TimeSpan.FromSeconds(1);

    private readonly IAlertOutbox _outbox;
    private readonly Func<AlertSettings> _settings;
    private readonly IReadOnlyList<AlertEventDefinition> _catalog;
    private readonly HttpClient _http;
    private readonly TimeProvider _time;
    private readonly ILogger _logger;
    private readonly Uri? _apiBase;
    private readonly AlertThrottle _throttle = new();
    /// <summary>
    /// A single-slot gate, so a pass started directly and the loop's own pass never work on the
    /// outbox at the same time.
    /// </summary>
    private readonly SemaphoreSlim _pass = new(1, 1);
    /// <summary>
    /// Completed by Wake and replaced after each loop turn; RunContinuationsAsynchronously keeps
    /// the waiting loop from resuming on the thread that called Wake.
    /// </summary>
    private TaskCompletionSource _wake = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private string? _lastError;
    private DateTimeOffset? _lastErrorAt;
    /// <summary>The chats whose last delivery failed; the last error stays while any of them is left.</summary>
    private readonly HashSet<string> _failing = [];

    /// <param name="settings">Read on every call, so a saved change applies at once.</param>
    /// <param name="apiBase">The Bot API base; null keeps <see cref="TelegramClient.DefaultBase"/>.</param>
    public AlertDispatcher(
        IAlertOutbox outbox,
        Func<AlertSettings> settings,
        IReadOnlyList<AlertEventDefinition> catalog,
        HttpClient http,
        TimeProvider time,
        ILogger logger,
        Uri? apiBase = null)
    {
        _outbox = outbox;
        _settings = settings;
        _catalog = catalog;
        _http = http;
        _time = time;
        _logger = logger;
        _apiBase = apiBase;
    }

    /// <summary>Queue counts and the last problem, after every change.</summary>
    public event EventHandler<AlertDeliveryStatus>? StatusChanged;

    /// <summary>Telegram moved a group to a new chat id (it became a supergroup).</summary>
    public event EventHandler<DestinationMigratedEventArgs>? DestinationMigrated;

    /// <summary>Delivers due items until cancelled, sleeping until the next due time, a fold closing, or <see cref="Wake"/>.</summary>
    public Task RunAsync(CancellationToken cancellationToken) => Task.Run(async () =>
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            // Captured before the pass, so a Wake that arrives during the pass completes this
            // instance and the wait below returns at once instead of the wake being lost.
            var wake = _wake;
            try
            {
                await ProcessOnceAsync(cancellationToken).ConfigureAwait(false);
                // The wait lasts the computed pause; when it runs out without a wake, WaitAsync
                // throws TimeoutException, which the empty catch treats as the normal end of a
                // sleep.
                await wake.Task.WaitAsync(await PauseAsync(cancellationToken).ConfigureAwait(false), _time, cancellationToken)
                    .ConfigureAwait(false);
            }
            catch (TimeoutException)
            {
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                // Only this loop's own cancellation ends it; any other cancellation falls through
                // to the general handler and the loop keeps running.
                break;
            }
            catch (Exception e)
            {
                _logger.LogWarning(e, "Alert delivery pass failed");
                // If cancellation arrives during this delay, its exception is thrown from inside
                // the catch, escapes the loop and ends the task as cancelled.
                await Task.Delay(Idle, _time, cancellationToken).ConfigureAwait(false);
            }
            // Installs a fresh source for the next wait, but only if the field still holds the one
            // captured above, so a source swapped in elsewhere is left as it is.
            Interlocked.CompareExchange(ref _wake, new(TaskCreationOptions.RunContinuationsAsynchronously), wake);
        }
    }, cancellationToken);

    /// <summary>Ends the loop's wait, so queued items go out now.</summary>
    public void Wake() => _wake.TrySetResult();

    /// <summary>Queues the alert for every chat that takes its severity. False when it was not queued (off, folded, no chat).</summary>
    public async Task<bool> PublishAsync(Alert alert, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(alert);
        var settings = _settings();
        var now = _time.GetUtcNow();
        // An alert that is not ready, not in the catalog or switched off returns here without
        // touching the throttle or the outbox.
        if (Accepted(alert, settings) is not { } definition)
            return false;
        // Stamped before the throttle sees the alert, so fold timing and rendering work from a
        // real time rather than the default.
        if (alert.At == default)
            alert = alert with { At = now };
        // Repeats are grouped by DedupKey or, failing that, by event key; an event with no
        // cooldown passes TimeSpan.Zero.
        if (!_throttle.Admit(alert.DedupKey ?? alert.Event, alert, definition.Cooldown ?? TimeSpan.Zero, now))
        {
            // A folded repeat still wakes the loop, so the loop recomputes its sleep with the
            // throttle's next flush time included.
            Wake();
            return false;
        }
        var queued = await EnqueueAsync(alert, settings, now, cancellationToken).ConfigureAwait(false);
        // Raised even when no chat took the alert, so subscribers always see fresh counts after a
        // publish.
        await RaiseStatusAsync(cancellationToken).ConfigureAwait(false);
        return queued;
    }

    /// <summary>As <see cref="PublishAsync"/>, but only the first alert ever published under <paramref name="key"/>.</summary>
    public async Task<bool> PublishOnceAsync(string key, Alert alert, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(alert);
        // Acceptance is checked first, so a disabled event does not spend its once-key; the key is
        // marked before publishing, so a later rejection by the throttle or by every chat's
        // severity still spends it.
        return Accepted(alert, _settings()) is not null
            && await _outbox.TryMarkOnceAsync(key, _time.GetUtcNow(), cancellationToken).ConfigureAwait(false)
            && await PublishAsync(alert, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>One delivery pass: queues closed folds, expires stale items, then sends what is due.</summary>
    public async Task ProcessOnceAsync(CancellationToken cancellationToken)
    {
        await _pass.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var settings = _settings();
            var now = _time.GetUtcNow();
            // Closed folds are queued before the due items are loaded, so they can go out in this
            // same pass.
            foreach (var folded in _throttle.Flush(now))
                await EnqueueAsync(folded, settings, now, cancellationToken).ConfigureAwait(false);

            // A new client is built on every pass, so a saved change to the bot token applies on
            // the next pass.
            var client = new TelegramClient(_http, settings.BotToken, _apiBase);
            var zone = settings.ResolveTimeZone();
            foreach (var item in await _outbox.GetDueAsync(now, Batch, cancellationToken).ConfigureAwait(false))
            {
                // Age is checked before readiness, so stale items still expire while alerts are
                // switched off.
                if (now - item.CreatedAt > MaxAge)
                    item.Status = OutboxStatus.Expired;
                else if (!settings.IsReady)
                    continue;
                else if (item.Alert.Severity < AlertSeverity.Critical
                    && settings.QuietHours.Contains(TimeOnly.FromDateTime(TimeZoneInfo.ConvertTime(now, zone).DateTime)))
                    item.NextAttemptAt = QuietEnd(settings.QuietHours.End, now, zone);
                else
                    await DeliverAsync(client, item, settings, now, cancellationToken).ConfigureAwait(false);
                // Reached for expired, deferred and delivered items alike, so each item's new
                // status and times are stored.
                await _outbox.UpdateAsync(item, cancellationToken).ConfigureAwait(false);
            }
        }
        finally
        {
            _pass.Release();
        }
        // Status is raised after the gate is released, so a slow status subscriber does not hold
        // up other passes.
        await RaiseStatusAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>Sends a test message to one chat right away, outside the queue.</summary>
    public async Task<TelegramResult<long>> SendTestAsync(AlertDestination destination, AlertSettings settings, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(destination);
        ArgumentNullException.ThrowIfNull(settings);
        var alert = new Alert
        {
            Event = AlertCatalog.Test,
            Severity = AlertSeverity.Info,
            Title = "Test alert",
            Facts = [new AlertFact("Chat", destination.Title), new AlertFact("Receives", destination.MinSeverity + " and above")],
            At = _time.GetUtcNow(),
        };
        // Passed to both renderings, so the plain-text fallback carries the note too.
        const string Note = "Alerts from this host will arrive here.";
        var result = await new TelegramClient(_http, settings.BotToken, _apiBase).SendMessageAsync(
            new TelegramMessage(destination.ChatId, TelegramFormatter.Render(alert, settings, Note), destination.ThreadId),
            TelegramFormatter.RenderPlain(alert, settings, Note), cancellationToken).ConfigureAwait(false);
        // Every result other than a migration that carries a new chat id, failures included, goes
        // back to the caller unchanged.
        if (result.Outcome != TelegramOutcome.Migrated || result.MigratedTo is not { } to)
            return result;
        Migrate(destination.ChatId, to);
        // Sends again to the new id after announcing the move; each further migration reply
        // recurses once more.
        return await SendTestAsync(destination with { ChatId = to }, settings, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>Puts failed items back in the queue, due now; returns how many.</summary>
    public async Task<int> RetryFailedAsync(CancellationToken cancellationToken)
    {
        var count = await _outbox.RetryFailedAsync(_time.GetUtcNow(), cancellationToken).ConfigureAwait(false);
        // The re-queued items are due now, so the loop is woken to send them without waiting out
        // its sleep.
        Wake();
        await RaiseStatusAsync(cancellationToken).ConfigureAwait(false);
        return count;
    }

    /// <summary>
    /// An alert counts only when alerts are ready, its event is in the catalog and that event is
    /// enabled; otherwise the result is null.
    /// </summary>
    private AlertEventDefinition? Accepted(Alert alert, AlertSettings settings) =>
        settings.IsReady && AlertCatalog.Find(_catalog, alert.Event) is { } definition && settings.IsEventEnabled(definition)
            ? definition
            : null;

    private async Task<bool> EnqueueAsync(Alert alert, AlertSettings settings, DateTimeOffset now, CancellationToken cancellationToken)
    {
        // One item per chat whose minimum severity the alert meets, each due at once. For example,
        // a Warning alert with one chat at Info and one at Critical yields a single item.
        List<OutboxItem> items = [.. settings.Destinations
            .Where(d => alert.Severity >= d.MinSeverity)
            .Select(d => new OutboxItem { Alert = alert, ChatId = d.ChatId, ThreadId = d.ThreadId, CreatedAt = now, NextAttemptAt = now })];
        // With no qualifying chat nothing is stored and the loop is not woken.
        if (items.Count == 0)
            return false;
        await _outbox.AddAsync(items, cancellationToken).ConfigureAwait(false);
        Wake();
        return true;
    }

    private async Task DeliverAsync(TelegramClient client, OutboxItem item, AlertSettings settings, DateTimeOffset now, CancellationToken cancellationToken)
    {
        // Counted before sending, so the back-off below uses this attempt's number.
        item.Attempts++;
        var result = await client.SendMessageAsync(
            new TelegramMessage(item.ChatId, TelegramFormatter.Render(item.Alert, settings), item.ThreadId),
            TelegramFormatter.RenderPlain(item.Alert, settings), cancellationToken).ConfigureAwait(false);
        switch (result.Outcome)
        {
            case TelegramOutcome.Ok:
                item.Status = OutboxStatus.Sent;
                item.SentAt = now;
                item.LastError = null;
                // A success removes only this chat from the failing set; the shown error clears
                // once no chat is still failing.
                _failing.Remove(item.ChatId);
                if (_failing.Count == 0)
                {
                    _lastError = null;
                    _lastErrorAt = null;
                }
                return;
            // The item stays pending, re-addressed to the new chat and due at once. It returns
            // before the error bookkeeping, so the move is not logged as a failure, though the
            // attempt still counts.
            case TelegramOutcome.Migrated when result.MigratedTo is { } to:
                Migrate(item.ChatId, to);
                item.ChatId = to;
                item.NextAttemptAt = now;
                return;
            case TelegramOutcome.RetryAfter:
                // Waits as long as Telegram asked, or MinPause when no delay came with the reply.
                item.NextAttemptAt = now + (result.RetryAfter ?? MinPause);
                break;
            case TelegramOutcome.Transient when item.Attempts < MaxAttempts:
                // The delay doubles from 30 seconds: attempts 1 to 5 give 30, 60, 120, 240 and 480
                // seconds.
                item.NextAttemptAt = now + TimeSpan.FromSeconds(30 << (item.Attempts - 1));
                break;
            default:
                // Permanent errors, migrations without an id and transient errors at the attempt
                // limit end here, and the item stays failed until RetryFailedAsync queues it
                // again.
                item.Status = OutboxStatus.Failed;
                break;
        }
        // Reached for rate limits, transient retries and failures alike, so each one marks its
        // chat as failing and becomes the latest error.
        item.LastError = result.Error;
        _failing.Add(item.ChatId);
        _lastError = result.Error;
        _lastErrorAt = now;
        _logger.LogWarning("Alert {Event} to chat {Chat} not delivered ({Outcome}): {Error}",
            item.Alert.Event, item.ChatId, result.Outcome, result.Error);
    }

    private void Migrate(string from, string to)
    {
        _logger.LogInformation("Telegram chat {Old} moved to {New}", from, to);
        // The dispatcher keeps no destination list of its own, so only subscribers can store the
        // new chat id.
        DestinationMigrated?.Invoke(this, new DestinationMigratedEventArgs(from, to));
    }

    /// <summary>Until the next due item or fold, between a second and a minute; a minute while alerts are off.</summary>
    private async Task<TimeSpan> PauseAsync(CancellationToken cancellationToken)
    {
        // The outbox is not queried while alerts are not ready, because the pass would skip every
        // due item anyway.
        DateTimeOffset? next = _settings().IsReady
            ? await _outbox.GetNextDueAsync(cancellationToken).ConfigureAwait(false)
            : null;
        // The earlier of the next due item and the next fold to close decides when the loop should
        // wake.
        if (_throttle.NextFlush() is { } flush && (next is null || flush < next))
            next = flush;
        var pause = next is { } at ? at - _time.GetUtcNow() : Idle;
        // Clamped between a second and a minute: a due time 200 ms away gives 1 s, one already
        // past also gives 1 s, and one 10 minutes away gives 1 minute.
        return pause < MinPause ? MinPause : pause > Idle ? Idle : pause;
    }

    /// <summary>The next time the quiet window ends, on the settings' clock.</summary>
    private static DateTimeOffset QuietEnd(TimeOnly end, DateTimeOffset now, TimeZoneInfo zone)
    {
        var local = TimeZoneInfo.ConvertTime(now, zone).DateTime;
        var at = local.Date + end.ToTimeSpan();
        // An end at or before the current local time means tomorrow: at 23:30 with an end of
        // 07:00, today's 07:00 is past, so the next day's 07:00 is used.
        if (at <= local)
            at = at.AddDays(1);
        // The offset is taken at the target time rather than at now, so a clock change between now
        // and the end of the window still gives the right instant.
        return new DateTimeOffset(at, zone.GetUtcOffset(at));
    }

    private async Task RaiseStatusAsync(CancellationToken cancellationToken)
    {
        // Counts come from the outbox at the current time, while the error fields come from this
        // dispatcher's memory.
        var counts = await _outbox.CountAsync(_time.GetUtcNow(), cancellationToken).ConfigureAwait(false);
        StatusChanged?.Invoke(this, new AlertDeliveryStatus(
            counts.Pending, counts.Failed, counts.SentLast24Hours, counts.LastSentAt, _lastError, _lastErrorAt));
    }
}
