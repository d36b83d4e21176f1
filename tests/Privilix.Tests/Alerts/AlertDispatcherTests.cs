using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Time.Testing;
using Privilix.Alerts;
using Privilix.Stubs.TelegramApi;

namespace Privilix.Tests.Alerts;

/// <summary>The dispatcher as AlertService joins it, against the Bot API stand-in on loopback.</summary>
public sealed class AlertDispatcherTests : IDisposable
{
    private const string Token = "123456789:AAEabcdefghijklmnopqrstuvwxyz012345";
    private readonly TelegramApiServer _api = new(Token);
    private readonly HttpClient _http = new();
    /// <summary>
    /// The clock starts at noon UTC, outside the 22:00 to 07:00 quiet window that one test sets.
    /// </summary>
    private readonly FakeTimeProvider _clock = new(new DateTimeOffset(2026, 5, 19, 12, 0, 0, TimeSpan.Zero));
    /// <summary>
    /// Each test instance gets its own temp folder, which Dispose deletes together with any outbox
    /// file written there.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("privilix-alerts-").FullName;
    private AlertSettings _settings;

    public AlertDispatcherTests()
    {
        _api.ChatWrites(1001, "private", "Ops", "/start");
        _settings = new AlertSettings
        {
            Enabled = true,
            BotToken = Token,
            TimeZone = "UTC",
            Destinations = [new AlertDestination { ChatId = "1001", Title = "Ops" }],
        };
    }

    [Fact]
    public async Task PublishedAlertIsDeliveredByTheLoop()
    {
        using var cts = new CancellationTokenSource();
        var dispatcher = Dispatcher();
        // The loop runs unawaited in the background, and it is cancelled only after the message
        // has been seen.
        _ = dispatcher.RunAsync(cts.Token);

        Assert.True(await dispatcher.PublishAsync(Failed(), CancellationToken.None));

        // SingleOrDefault yields null until exactly one message exists, so polling continues, and
        // it would throw if more than one arrived.
        var sent = await WaitForAsync(() => _api.Messages.SingleOrDefault());
        cts.Cancel();
        Assert.Equal(1001, sent.ChatId);
        Assert.Equal("HTML", sent.ParseMode);
        Assert.StartsWith("🔴 <b>Clone failed · web01</b>\n<b>VM:</b> web01", sent.Text);
    }

    [Fact]
    public async Task TooManyRequestsWaitsRetryAfterThenDelivers()
    {
        var statuses = new List<AlertDeliveryStatus>();
        var dispatcher = Dispatcher();
        dispatcher.StatusChanged += (_, s) => statuses.Add(s);
        _api.AnswerTooManyRequests(3);

        await dispatcher.PublishAsync(Failed(), CancellationToken.None);
        await dispatcher.ProcessOnceAsync(CancellationToken.None);
        Assert.Empty(_api.Messages);
        Assert.Equal(1, statuses[^1].Pending);
        Assert.Contains("Too Many Requests", statuses[^1].LastError);

        // Two of the three seconds have passed, so delivery is still held back.
        _clock.Advance(TimeSpan.FromSeconds(2));
        await dispatcher.ProcessOnceAsync(CancellationToken.None);
        Assert.Empty(_api.Messages);

        // The full 3 s has now elapsed. The status returns to nothing pending, no failures, one
        // sent in the last 24 hours and no error.
        _clock.Advance(TimeSpan.FromSeconds(1));
        await dispatcher.ProcessOnceAsync(CancellationToken.None);
        Assert.Single(_api.Messages);
        Assert.Equal((0, 0, 1, null), (statuses[^1].Pending, statuses[^1].Failed, statuses[^1].SentLast24Hours, statuses[^1].LastError));
    }

    [Fact]
    public async Task MigratedGroupIsReportedAndTheAlertFollowsIt()
    {
        _api.ChatWrites(-200, "group", "Team", "hello bot");
        _api.MigrateChat(-200, -1002000);
        _settings = _settings with { Destinations = [new AlertDestination { ChatId = "-200", Title = "Team" }] };
        var dispatcher = Dispatcher();
        DestinationMigratedEventArgs? moved = null;
        dispatcher.DestinationMigrated += (_, e) => moved = e;

        await dispatcher.PublishAsync(Failed(), CancellationToken.None);
        await dispatcher.ProcessOnceAsync(CancellationToken.None);
        Assert.Equal(("-200", "-1002000"), (moved?.OldChatId, moved?.NewChatId));

        await dispatcher.ProcessOnceAsync(CancellationToken.None);
        Assert.Equal(-1002000, Assert.Single(_api.Messages).ChatId);
    }

    [Fact]
    public async Task TestMessageGoesOutAtOnceOutsideTheQueue()
    {
        // The outbox is held here so the test can check afterwards that the test message was never
        // queued.
        var outbox = new MemoryAlertOutbox();

        var result = await Dispatcher(outbox).SendTestAsync(_settings.Destinations[0], _settings, CancellationToken.None);

        Assert.True(result.Ok);
        var sent = Assert.Single(_api.Messages);
        Assert.Equal(sent.MessageId, result.Value);
        Assert.Contains("<b>Test alert</b>", sent.Text);
        Assert.Empty(await outbox.GetRecentAsync(10));
    }

    [Fact]
    public async Task RepeatsInsideTheCooldownFoldIntoOneLaterAlert()
    {
        var dispatcher = Dispatcher();
        var stopped = new Alert { Event = "vm.stopped", Severity = AlertSeverity.Warning, Title = "web01 stopped", DedupKey = "vm.stopped:1" };

        Assert.True(await dispatcher.PublishAsync(stopped, CancellationToken.None));
        // The same DedupKey inside the cooldown is refused with false, yet it is not lost: it
        // reappears later, counted in the folded alert.
        Assert.False(await dispatcher.PublishAsync(stopped, CancellationToken.None));
        await dispatcher.ProcessOnceAsync(CancellationToken.None);
        Assert.Single(_api.Messages);

        // Two minutes on, the held repeat goes out as a second message marked "×1 more".
        _clock.Advance(TimeSpan.FromMinutes(2));
        await dispatcher.ProcessOnceAsync(CancellationToken.None);
        Assert.Equal(2, _api.Messages.Count);
        Assert.Contains("web01 stopped · ×1 more", _api.Messages[1].Text);
    }

    [Fact]
    public async Task QuietHoursHoldNonCriticalAlertsUntilTheyEnd()
    {
        // 23:00 falls inside the 22:00 to 07:00 window. The settings give TimeZone "UTC", so these
        // clock times are the times the window is checked against.
        _clock.SetUtcNow(new DateTimeOffset(2026, 5, 19, 23, 0, 0, TimeSpan.Zero));
        _settings = _settings with { QuietHours = new QuietHours(true, new TimeOnly(22, 0), new TimeOnly(7, 0)) };
        var dispatcher = Dispatcher();

        await dispatcher.PublishAsync(new Alert { Event = "vm.stopped", Severity = AlertSeverity.Warning, Title = "web01 stopped" }, CancellationToken.None);
        await dispatcher.PublishAsync(Failed(), CancellationToken.None);
        await dispatcher.ProcessOnceAsync(CancellationToken.None);
        Assert.Contains("Clone failed", Assert.Single(_api.Messages).Text);

        // 06:59 is still inside the window, so the warning stays held.
        _clock.SetUtcNow(new DateTimeOffset(2026, 5, 20, 6, 59, 0, TimeSpan.Zero));
        await dispatcher.ProcessOnceAsync(CancellationToken.None);
        Assert.Single(_api.Messages);

        // At exactly 07:00 the window has ended, so its end is exclusive and the held warning goes
        // out.
        _clock.SetUtcNow(new DateTimeOffset(2026, 5, 20, 7, 0, 0, TimeSpan.Zero));
        await dispatcher.ProcessOnceAsync(CancellationToken.None);
        Assert.Contains("web01 stopped", _api.Messages[1].Text);
    }

    [Fact]
    public async Task SwitchesAndMinimumSeverityDecideWhoIsSent()
    {
        // The second chat asks for Critical and up, so it should get only the failed-job alert.
        _api.ChatWrites(2002, "private", "Pager", "/start");
        _settings = _settings with
        {
            Destinations = [.. _settings.Destinations, new AlertDestination { ChatId = "2002", Title = "Pager", MinSeverity = AlertSeverity.Critical }],
        };
        var dispatcher = Dispatcher();
        var warning = new Alert { Event = "vm.stopped", Severity = AlertSeverity.Warning, Title = "web01 stopped" };

        Assert.True(await dispatcher.PublishAsync(warning, CancellationToken.None));
        Assert.True(await dispatcher.PublishAsync(Failed(), CancellationToken.None));
        Assert.False(await dispatcher.PublishAsync(new Alert { Event = "job.started", Title = "Clone started" }, CancellationToken.None));
        Assert.False(await dispatcher.PublishAsync(new Alert { Event = "no.such.event", Title = "?" }, CancellationToken.None));
        // These reassignments reach the existing dispatcher through the settings lambda. Turning
        // job.failed off, and then Enabled false, each refuse a publish. Events is emptied again
        // before the last step so the final pass is unaffected.
        _settings = _settings with { Events = new Dictionary<string, bool> { ["job.failed"] = false } };
        Assert.False(await dispatcher.PublishAsync(Failed("Archive failed"), CancellationToken.None));
        _settings = _settings with { Events = new Dictionary<string, bool>(), Enabled = false };
        Assert.False(await dispatcher.PublishAsync(Failed("Restore failed"), CancellationToken.None));
        _settings = _settings with { Enabled = true };
        await dispatcher.ProcessOnceAsync(CancellationToken.None);

        // Order() sorts the pairs because the order across chats is not pinned down. Each title is
        // cut from the text between the first <b> and </b>.
        Assert.Equal(
            [(1001L, "Clone failed · web01"), (1001L, "web01 stopped"), (2002L, "Clone failed · web01")],
            _api.Messages.Select(m => (m.ChatId, m.Text.Split("</b>")[0].Split("<b>")[1])).Order());
    }

    [Fact]
    public async Task QueuedAlertSurvivesARestartOfTheFileOutbox()
    {
        var path = Path.Combine(_folder, "alerts-outbox.json");
        // Only published, never processed, so the item stays in the file.
        await Dispatcher(new FileAlertOutbox(path)).PublishAsync(Failed(), CancellationToken.None);

        // A fresh instance on the same path stands in for a restart and must read back the queued
        // item.
        var after = new FileAlertOutbox(path);
        var item = Assert.Single(await after.GetDueAsync(_clock.GetUtcNow(), 10));
        // The stored alert's severity is Critical even though Failed() sets Error, so the severity
        // that is kept is not the one that was published.
        Assert.Equal((AlertSeverity.Critical, "VM", "web01"), (item.Alert.Severity, item.Alert.Facts[0].Label, item.Alert.Facts[0].Value));

        await Dispatcher(after).ProcessOnceAsync(CancellationToken.None);
        Assert.Single(_api.Messages);
        // A third instance reads the Sent status that the processing wrote to the file.
        Assert.Equal(OutboxStatus.Sent, (await new FileAlertOutbox(path).GetRecentAsync(1))[0].Status);
    }

    [Fact]
    public async Task RefusedChatFailsVisiblyAndCanBeRetried()
    {
        // The working chat is sent after the refused one; the refusal's reason stays until that chat gets its alert.
        _settings = _settings with { Destinations = [new AlertDestination { ChatId = "555", Title = "Nobody" }, .. _settings.Destinations] };
        var dispatcher = Dispatcher();
        AlertDeliveryStatus? status = null;
        dispatcher.StatusChanged += (_, s) => status = s;

        await dispatcher.PublishAsync(Failed(), CancellationToken.None);
        await dispatcher.ProcessOnceAsync(CancellationToken.None);
        Assert.Equal((0, 1, "Bad Request: chat not found"), (status!.Pending, status.Failed, status.LastError));

        _api.ChatWrites(555, "private", "Nobody", "/start");
        // Exactly the one failed item is put back for delivery.
        Assert.Equal(1, await dispatcher.RetryFailedAsync(CancellationToken.None));
        await dispatcher.ProcessOnceAsync(CancellationToken.None);
        Assert.Equal([1001L, 555L], _api.Messages.Select(m => m.ChatId));
        Assert.Null(status.LastError);
    }

    public void Dispose()
    {
        _api.Dispose();
        _http.Dispose();
        Directory.Delete(_folder, recursive: true);
    }

    private AlertDispatcher Dispatcher(IAlertOutbox? outbox = null) =>
        new(outbox ?? new MemoryAlertOutbox(), () => _settings, AlertCatalog.Host, _http, _clock, NullLogger.Instance, _api.BaseAddress);

    private static Alert Failed(string title = "Clone failed · web01") => new()
    {
        Event = "job.failed",
        Severity = AlertSeverity.Error,
        Title = title,
        Facts = [new AlertFact("VM", "web01")],
    };

    /// <summary>
    /// Polls up to 100 times at 50 ms intervals, about 5 s in all, returning the first non-null
    /// value the probe gives.
    /// </summary>
    private static async Task<T> WaitForAsync<T>(Func<T?> probe)
    {
        for (var i = 0; i < 100; i++)
        {
            if (probe() is { } value)
                return value;
            await Task.Delay(50);
        }
        throw new TimeoutException("Nothing reached the stand-in in 5 s");
    }
}
