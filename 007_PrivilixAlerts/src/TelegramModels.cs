using System;

namespace Privilix.Alerts;

/// <summary>
/// Result of a call to the Telegram Bot API, with the outcome, the returned value
/// and optional error, retry delay and migrated chat id.
/// </summary>
public sealed record TelegramResult<T>(
    TelegramOutcome Outcome,
    T Value,
    string? Error = null,
    TimeSpan? RetryAfter = null,
    string? MigratedTo = null)
{
    /// <summary>True when the call succeeded.</summary>
    public bool Ok => Outcome == TelegramOutcome.Ok;
}

/// <summary>Identity of a Telegram bot.</summary>
public sealed record TelegramBot(long Id, string Username, string Name)
{
    /// <summary>Public link to the bot.</summary>
    public string Link => "https://t.me/" + Username;
}

/// <summary>A Telegram chat the bot can post to.</summary>
public sealed record TelegramChat(string Id, string Type, string Title)
{
    /// <summary>Title followed by a readable chat kind.</summary>
    public string Display => Title + " · " + Type switch
    {
        "private" => "private chat",
        "supergroup" => "group",
        _ => Type
    };
}

/// <summary>An outgoing Telegram message with its delivery options.</summary>
public sealed record TelegramMessage(
    string ChatId,
    string Text,
    int? ThreadId = null,
    bool Silent = false,
    bool Html = true,
    string? ButtonText = null,
    string? ButtonUrl = null);
