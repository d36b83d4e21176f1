// Stand-in for the Telegram Bot API, not the real service. A small HttpListener server on 127.0.0.1
// (a free port) for one bot token: getMe answers for that token, getUpdates returns the chats that
// wrote to the bot, sendMessage checks and stores the message and returns its id. It can be told to
// answer the next sendMessage with 429 and retry_after, or that a group moved to a new chat id.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Privilix.Stubs.TelegramApi;

/// <summary>A message the bot sent, as the stand-in stored it.</summary>
public sealed record SentMessage(long MessageId, long ChatId, string Text, string? ParseMode, int? ThreadId, bool Silent);

public sealed partial class TelegramApiServer : IDisposable
{
    private static readonly HashSet<string> HtmlTags =
        ["b", "strong", "i", "em", "u", "ins", "s", "strike", "del", "code", "pre", "a", "blockquote", "tg-spoiler", "span"];

    private readonly HttpListener _listener = new();
    private readonly string _token;
    private readonly string _username;
    private readonly object _gate = new();
    private readonly Dictionary<long, JsonObject> _chats = [];
    private readonly Dictionary<long, long> _migrated = [];
    private readonly List<JsonObject> _updates = [];
    private readonly List<SentMessage> _sent = [];
    private int _retryAfter;
    private long _nextMessageId = 1;

    public TelegramApiServer(string token, string username = "privilix_alerts_bot")
    {
        _token = token;
        _username = username;
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        BaseAddress = new Uri($"http://127.0.0.1:{port}/");
        _listener.Prefixes.Add(BaseAddress.ToString());
        _listener.Start();
        _ = Task.Run(ServeAsync);
    }

    /// <summary>What <c>Alerts:TelegramApi</c> is set to.</summary>
    public Uri BaseAddress { get; }

    /// <summary>Raised for each message the bot sends.</summary>
    public event Action<SentMessage>? Sent;

    public IReadOnlyList<SentMessage> Messages
    {
        get { lock (_gate) return [.. _sent]; }
    }

    /// <summary>A user (or a group) writes to the bot: the chat becomes known and shows in getUpdates.</summary>
    public void ChatWrites(long chatId, string type, string title, string text)
    {
        var chat = new JsonObject { ["id"] = chatId, ["type"] = type, [type == "private" ? "first_name" : "title"] = title };
        lock (_gate)
        {
            _chats[chatId] = chat;
            _updates.Add(new JsonObject
            {
                ["update_id"] = _updates.Count + 1,
                ["message"] = new JsonObject { ["message_id"] = _nextMessageId++, ["date"] = Now(), ["chat"] = chat.DeepClone(), ["text"] = text },
            });
        }
    }

    /// <summary>The next sendMessage is refused with 429 Too Many Requests and this retry_after.</summary>
    public void AnswerTooManyRequests(int retryAfterSeconds)
    {
        lock (_gate) _retryAfter = retryAfterSeconds;
    }

    /// <summary>The group <paramref name="from"/> became the supergroup <paramref name="to"/>; messages to the old id are refused.</summary>
    public void MigrateChat(long from, long to)
    {
        lock (_gate)
        {
            _migrated[from] = to;
            var chat = (JsonObject)(_chats.GetValueOrDefault(from) ?? new JsonObject { ["title"] = "group" }).DeepClone();
            chat["id"] = to;
            chat["type"] = "supergroup";
            _chats[to] = chat;
        }
    }

    public void Dispose() => _listener.Close();

    private async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await _listener.GetContextAsync();
            }
            catch (Exception e) when (e is HttpListenerException or ObjectDisposedException)
            {
                return;
            }
            _ = Task.Run(() => AnswerAsync(context));
        }
    }

    private async Task AnswerAsync(HttpListenerContext context)
    {
        var parameters = new JsonObject();
        foreach (var key in context.Request.QueryString.AllKeys.OfType<string>())
            parameters[key] = context.Request.QueryString[key];
        if (context.Request.HasEntityBody)
        {
            using var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8);
            if (JsonNode.Parse(await reader.ReadToEndAsync()) is JsonObject body)
                foreach (var (key, value) in body)
                    parameters[key] = value?.DeepClone();
        }

        var parts = context.Request.Url!.AbsolutePath.Trim('/').Split('/');
        JsonObject reply;
        // getMe always gives the fixed first_name "Privilix alerts", not a name set for the bot.
        // getUpdates only filters out updates below offset and keeps them all, so a later call
        // with a lower offset gets them again, whereas Telegram forgets updates once a higher
        // offset confirms them.
        if (parts.Length != 2 || parts[0] != "bot" + _token)
            reply = Error(401, "Unauthorized");
        else
            lock (_gate)
                reply = parts[1] switch
                {
                    "getMe" => Ok(new JsonObject
                    {
                        ["id"] = long.Parse(_token.Split(':')[0]),
                        ["is_bot"] = true,
                        ["first_name"] = "Privilix alerts",
                        ["username"] = _username,
                    }),
                    "getUpdates" => Ok(new JsonArray([.. _updates
                        .Where(u => Number(u["update_id"]) >= Number(parameters["offset"]))
                        .Select(u => u.DeepClone())])),
                    "sendMessage" => SendMessage(parameters),
                    _ => Error(404, "Not Found: method not found"),
                };

        context.Response.StatusCode = reply["ok"]!.GetValue<bool>() ? 200 : (int)reply["error_code"]!;
        context.Response.ContentType = "application/json";
        var bytes = Encoding.UTF8.GetBytes(reply.ToJsonString());
        await context.Response.OutputStream.WriteAsync(bytes);
        context.Response.Close();
    }

    private JsonObject SendMessage(JsonObject parameters)
    {
        var chatId = Number(parameters["chat_id"]);
        var text = parameters["text"]?.ToString() ?? string.Empty;
        var parseMode = parameters["parse_mode"]?.ToString();
        if (_retryAfter > 0)
        {
            var after = _retryAfter;
            _retryAfter = 0;
            return Error(429, "Too Many Requests: retry after " + after, new JsonObject { ["retry_after"] = after });
        }
        if (_migrated.TryGetValue(chatId, out var to))
            return Error(400, "Bad Request: group chat was upgraded to a supergroup chat", new JsonObject { ["migrate_to_chat_id"] = to });
        if (!_chats.TryGetValue(chatId, out var chat))
            return Error(400, "Bad Request: chat not found");
        // Length here counts the raw text with its tags, while Telegram applies the 4096-character
        // limit after entities are parsed. A marked-up message near the limit can therefore be
        // refused here and accepted by Telegram.
        if (text.Length == 0 || text.Length > 4096)
            return Error(400, text.Length == 0 ? "Bad Request: message text is empty" : "Bad Request: message is too long");
        if (parseMode == "HTML" && HtmlProblem(text) is { } problem)
            return Error(400, "Bad Request: can't parse entities: " + problem);

        // Message ids come from one counter shared across all chats and with ChatWrites, whereas
        // Telegram numbers messages per chat.
        var thread = parameters["message_thread_id"] is { } t ? (int?)Number(t) : null;
        var message = new SentMessage(_nextMessageId++, chatId, text, parseMode, thread,
            parameters["disable_notification"]?.ToString() is "true" or "True");
        _sent.Add(message);
        Sent?.Invoke(message);
        return Ok(new JsonObject { ["message_id"] = message.MessageId, ["date"] = Now(), ["chat"] = chat.DeepClone(), ["text"] = text });
    }

    /// <summary>Tags must be known and balanced, and every other '&lt;' escaped.</summary>
    private static string? HtmlProblem(string text)
    {
        var open = new Stack<string>();
        var at = 0;
        foreach (Match tag in Tag().Matches(text))
        {
            if (text.IndexOf('<', at, tag.Index - at) >= 0)
                return "unexpected '<'";
            at = tag.Index + tag.Length;
            var name = tag.Groups[2].Value.ToLowerInvariant();
            if (!HtmlTags.Contains(name))
                return "unsupported start tag \"" + name + "\"";
            if (tag.Groups[1].Length == 0)
                open.Push(name);
            else if (!open.TryPop(out var last) || last != name)
                return "unmatched end tag \"" + name + "\"";
        }
        if (text.IndexOf('<', at) >= 0)
            return "unexpected '<'";
        return open.Count > 0 ? "can't find end tag corresponding to start tag \"" + open.Peek() + "\"" : null;
    }

    private static long Number(JsonNode? node) =>
        node is null ? 0 : long.TryParse(node.ToString(), out var value) ? value : 0;

    private static long Now() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

    private static JsonObject Ok(JsonNode result) => new() { ["ok"] = true, ["result"] = result };

    private static JsonObject Error(int code, string description, JsonObject? parameters = null)
    {
        var error = new JsonObject { ["ok"] = false, ["error_code"] = code, ["description"] = description };
        if (parameters is not null)
            error["parameters"] = parameters;
        return error;
    }

    [GeneratedRegex(@"<(/?)([a-zA-Z-]+)[^<>]*>")]
    private static partial Regex Tag();
}
