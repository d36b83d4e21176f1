/*
 * Wraps the Telegram Bot API as JSON POST requests. Every call goes through CallAsync, which
 * builds the URL from the base, the token and the method name, then turns any reply or network
 * failure into an outcome: ok, migrated, retry-after, transient or permanent. The public methods
 * shape the result field into a bot, a chat list or a message id, and pass failures through Fail
 * with their code, error and hints unchanged. Network and parsing failures come back as results
 * rather than exceptions; only cancellation through the caller's own token is thrown.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Privilix.Alerts;

/// <summary>The few Bot API calls the alerts use: getMe, getUpdates and sendMessage.</summary>
public sealed partial class TelegramClient
{
    /// <summary>The public Bot API; <c>Alerts:TelegramApi</c> overrides it.</summary>
    public static Uri DefaultBase { get; } = new("https://api.telegram.org/");

    private readonly HttpClient _http;
    private readonly string _token;
    private readonly Uri _base;

    public TelegramClient(HttpClient http, string token, Uri? apiBase = null)
    {
        ArgumentNullException.ThrowIfNull(http);
        _http = http;
        // A null token becomes empty, so URL building still works; the token is not checked here.
        _token = token ?? string.Empty;
        _base = apiBase ?? DefaultBase;
    }

    /// <summary>Shape of a BotFather token: the bot id, a colon, then the secret.</summary>
    public static bool IsPlausibleToken(string? token) => token is not null && TokenShape().IsMatch(token);

    public async Task<TelegramResult<TelegramBot>> GetMeAsync(CancellationToken cancellationToken = default)
    {
        var result = await CallAsync("getMe", new JsonObject(), cancellationToken).ConfigureAwait(false);
        if (!result.Ok)
            return Fail<TelegramBot>(result);
        // A successful reply is assumed to carry a result object with an id; a missing id throws
        // here instead of returning a failure.
        var bot = result.Value!;
        return new(TelegramOutcome.Ok, new TelegramBot(
            (long)bot["id"]!, (string?)bot["username"] ?? string.Empty, (string?)bot["first_name"] ?? string.Empty));
    }

    /// <summary>The chats that wrote to the bot (or added it) in its pending updates, newest first.</summary>
    public async Task<TelegramResult<IReadOnlyList<TelegramChat>>> GetRecentChatsAsync(CancellationToken cancellationToken = default)
    {
        var result = await CallAsync("getUpdates", new JsonObject(), cancellationToken).ConfigureAwait(false);
        if (!result.Ok)
            return Fail<IReadOnlyList<TelegramChat>>(result);
        var chats = new List<TelegramChat>();
        // Walked in reverse, so with repeats skipped below the list runs newest first and each
        // chat keeps the details from its latest update.
        foreach (var update in result.Value!.AsArray().Reverse())
        {
            // Takes the first property of the update whose object has a chat, so any kind of
            // update that names a chat counts.
            var chat = (update as JsonObject)?.Select(p => (p.Value as JsonObject)?["chat"]).FirstOrDefault(c => c is not null);
            if (chat is null)
                continue;
            // ToJsonString keeps the id's exact digits and sign as text, without converting it
            // through a numeric type.
            var id = chat["id"]!.ToJsonString();
            // The group title comes first, then the first and last names joined by a space, and
            // then, below, the username and finally the id.
            var title = (string?)chat["title"]
                ?? string.Join(' ', new[] { (string?)chat["first_name"], (string?)chat["last_name"] }.Where(n => !string.IsNullOrEmpty(n)));
            // A chat seen in a newer update is not added again.
            if (chats.All(c => c.Id != id))
                chats.Add(new TelegramChat(id, (string?)chat["type"] ?? "private", title.Length > 0 ? title : (string?)chat["username"] ?? id));
        }
        return new(TelegramOutcome.Ok, chats);
    }

    /// <summary>Sends a message; when Telegram refuses its HTML, <paramref name="plainText"/> goes out instead without markup.</summary>
    public async Task<TelegramResult<long>> SendMessageAsync(TelegramMessage message, string? plainText = null, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(message);
        // Link previews are always disabled; the message's Silent flag decides whether the message
        // notifies.
        var body = new JsonObject
        {
            ["chat_id"] = message.ChatId,
            ["text"] = message.Text,
            ["disable_notification"] = message.Silent,
            ["link_preview_options"] = new JsonObject { ["is_disabled"] = true },
        };
        if (message.Html)
            body["parse_mode"] = "HTML";
        if (message.ThreadId is { } thread)
            body["message_thread_id"] = thread;
        // A button URL adds a single row holding one button, labelled with ButtonText or, failing
        // that, the URL itself.
        if (message.ButtonUrl is { Length: > 0 } url)
            body["reply_markup"] = new JsonObject
            {
                ["inline_keyboard"] = new JsonArray(new JsonArray(new JsonObject { ["text"] = message.ButtonText ?? url, ["url"] = url })),
            };

        var result = await CallAsync("sendMessage", body, cancellationToken).ConfigureAwait(false);
        // A 400 on an HTML message is taken as a markup refusal and retried once as plain text;
        // the retry passes no fallback, so it cannot repeat, and a 400 that reports a migration is
        // left for the caller.
        if (!result.Ok && result.Code == 400 && message.Html && plainText is not null && result.MigratedTo is null)
            return await SendMessageAsync(message with { Text = plainText, Html = false }, null, cancellationToken).ConfigureAwait(false);
        return result.Ok ? new(TelegramOutcome.Ok, (long)result.Value!["message_id"]!) : Fail<long>(result);
    }

    private static TelegramResult<T> Fail<T>(Reply reply) =>
        new(reply.Outcome, default!, reply.Error, reply.RetryAfter, reply.MigratedTo);

    private async Task<Reply> CallAsync(string method, JsonObject body, CancellationToken cancellationToken)
    {
        try
        {
            // The base is trimmed so a base with or without a trailing slash yields exactly one
            // slash before the bot path; the full URL carries the token.
            using var response = await _http.PostAsJsonAsync(new Uri(_base.AbsoluteUri.TrimEnd('/') + "/bot" + _token + "/" + method), body, cancellationToken)
                .ConfigureAwait(false);
            // The body is read whatever the HTTP status, because Telegram also reports errors as
            // JSON.
            var reply = await response.Content.ReadFromJsonAsync<JsonObject>(cancellationToken).ConfigureAwait(false);
            if (reply?["ok"]?.GetValue<bool>() == true)
                return new(TelegramOutcome.Ok, reply["result"], (int)response.StatusCode);

            // Telegram's own error code is preferred, with the HTTP status used when the body
            // gives none.
            var code = (int?)reply?["error_code"] ?? (int)response.StatusCode;
            var error = (string?)reply?["description"] ?? $"Telegram answered {code}";
            var parameters = reply?["parameters"];
            // A migration is checked before a rate limit, so a reply carrying both is treated as a
            // migration.
            if (parameters?["migrate_to_chat_id"] is { } to)
                return new(TelegramOutcome.Migrated, null, code, error, MigratedTo: to.ToJsonString());
            if (parameters?["retry_after"] is { } after)
                return new(TelegramOutcome.RetryAfter, null, code, error, TimeSpan.FromSeconds((int)after));
            // For example, a 429 without retry_after or any 5xx is transient, while 400, 403 and
            // other 4xx codes are permanent.
            return new(code is 429 or >= 500 ? TelegramOutcome.Transient : TelegramOutcome.Permanent, null, code, error);
        }
        catch (Exception e) when (e is HttpRequestException or JsonException or NotSupportedException
            || (e is TaskCanceledException && !cancellationToken.IsCancellationRequested))
        {
            // Code 0 marks a call that got no usable answer; a TaskCanceledException not raised by
            // the caller's token counts as a timeout and lands here too.
            return new(TelegramOutcome.Transient, null, 0, "Telegram could not be reached: " + e.Message);
        }
    }

    /// <summary>
    /// At least five digits, a colon, then at least thirty letters, digits, underscores or hyphens,
    /// matched across the whole string.
    /// </summary>
    [GeneratedRegex(@"^\d{5,}:[A-Za-z0-9_-]{30,}$", RegexOptions.CultureInvariant)]
    private static partial Regex TokenShape();

    /// <summary>
    /// Code holds Telegram's error code or the HTTP status, and 0 when no answer was read.
    /// </summary>
    private sealed record Reply(
        TelegramOutcome Outcome,
        JsonNode? Value,
        int Code,
        string? Error = null,
        TimeSpan? RetryAfter = null,
        string? MigratedTo = null)
    {
        public bool Ok => Outcome == TelegramOutcome.Ok;
    }
}
