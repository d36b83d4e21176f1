namespace Privilix.Alerts;

/// <summary>Renders an <see cref="Alert"/> into Telegram's Bot API HTML markup and plain text.</summary>
/// <remarks>
/// <para>
/// The formatter is the single place that decides how an alert looks in chat. It is a
/// pure function of <c>(alert, settings)</c> — no clock, no I/O — so the same alert
/// renders byte-for-byte the same on every deployment, which keeps screenshots stable
/// and makes the output trivially testable.
/// </para>
/// <para>
/// HTML parse mode was chosen over MarkdownV2 deliberately: in MarkdownV2 every literal
/// character — dots, dashes, parentheses, hash signs — must be backslash-escaped or
/// Telegram rejects the whole message, which produces an endless stream of 400s. HTML
/// needs escaping only for <c>&amp;</c>, <c>&lt;</c> and <c>&gt;</c>.
/// </para>
/// <para>
/// Every bounded value (title, fact, detail) is truncated to a safe length and the
/// final message is guaranteed to stay within <see cref="MaxLength"/>, so the
/// formatter never produces a payload Telegram will refuse to accept.
/// </para>
/// </remarks>
public static class TelegramFormatter
{
    /// <summary>Telegram's hard limit on a text message, in UTF-16 code units.</summary>
    public const int MaxLength = 4096;

    private const int MaxTitle = 200;
    private const int MaxFactValue = 400;
    private const int MaxFacts = 20;

    /// <summary>Emoji marker at the front of every alert, chosen by severity.</summary>
    public static string Mark(AlertSeverity severity) => severity switch
    {
        AlertSeverity.Critical => "🔴",
        AlertSeverity.Warning => "🟠",
        AlertSeverity.Success => "✅",
        _ => "🔵",
    };

    /// <summary>Derives a stable hashtag from an event key, e.g. <c>security.login_failed</c> → <c>#security_login_failed</c>.</summary>
    /// <remarks>Telegram hashtags cannot contain dots or dashes, so every disallowed character becomes an underscore.</remarks>
    public static string Hashtag(string eventKey)
    {
        ArgumentNullException.ThrowIfNull(eventKey);

        var builder = new System.Text.StringBuilder("#");
        foreach (var ch in eventKey)
        {
            // Letters and digits of any script are kept, lowercased; everything else, including
            // spaces, becomes an underscore. An empty key yields "#" alone.
            builder.Append(char.IsLetterOrDigit(ch) ? char.ToLowerInvariant(ch) : '_');
        }
        return builder.ToString();
    }

    /// <summary>Escapes the three characters Telegram's HTML subset reads as markup.</summary>
    public static string Escape(string text)
    {
        // Null and empty both become an empty string, so callers can pass optional text directly.
        if (string.IsNullOrEmpty(text)) return string.Empty;
        return text
            .Replace("&", "&amp;", StringComparison.Ordinal)
            .Replace("<", "&lt;", StringComparison.Ordinal)
            .Replace(">", "&gt;", StringComparison.Ordinal);
    }

    /// <summary>Formats <paramref name="at"/> in the given zone, e.g. <c>19 May 14:04</c>.</summary>
    public static string Time(DateTimeOffset at, TimeZoneInfo zone)
    {
        // A null zone falls back to UTC.
        var local = TimeZoneInfo.ConvertTime(at, zone ?? TimeZoneInfo.Utc);
        // Invariant culture keeps month names in English whatever the server locale.
        return local.ToString("d MMM HH:mm", System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>Renders the alert to an HTML message ready for <c>sendMessage</c> with <c>parse_mode=HTML</c>.</summary>
    public static string Render(Alert alert, AlertSettings settings, string? note = null)
    {
        ArgumentNullException.ThrowIfNull(alert);
        ArgumentNullException.ThrowIfNull(settings);

        var head = new System.Text.StringBuilder();
        head.Append(Mark(alert.Severity)).Append(" <b>").Append(Escape(Clip(alert.Title, MaxTitle))).Append("</b>");

        foreach (var fact in alert.Facts.Take(MaxFacts))
        {
            // The check runs before each fact and a fact is appended whole, so the head can pass
            // 3000 by one fact's length.
            if (head.Length > 3000) break;
            var value = Escape(Clip(fact.Value, MaxFactValue));
            head.Append('\n')
                .Append("<b>").Append(Escape(fact.Label)).Append(":</b> ")
                .Append(fact.Code ? "<code>" + value + "</code>" : value);
        }

        var footer = new System.Text.StringBuilder();
        if (!string.IsNullOrWhiteSpace(note))
        {
            footer.Append("\n<i>").Append(Escape(note)).Append("</i>");
        }
        footer
            .Append("\n<i>")
            .Append(Escape(settings.Source)).Append(" · ")
            .Append(Time(alert.At, settings.ResolveTimeZone()))
            .Append("</i>");
        if (settings.Hashtags)
        {
            footer.Append('\n').Append(Hashtag(alert.Event));
        }

        if (!string.IsNullOrWhiteSpace(alert.Detail))
        {
            // Budget the collapsible block from what is left after the head and the footer,
            // so the final message cannot exceed Telegram's 4096 limit.
            const string Open = "\n<blockquote expandable>";
            const string Close = "</blockquote>";
            // The footer is built before the detail so this budget is known; it is appended only
            // after the detail to keep the quote between the facts and the source line.
            var budget = MaxLength - head.Length - footer.Length - Open.Length - Close.Length;
            var detail = FitEscaped(alert.Detail.Trim(), budget);
            // An empty result means nothing fitted, so no empty quote block is emitted.
            if (detail.Length > 0)
            {
                head.Append(Open).Append(detail).Append(Close);
            }
        }

        var result = head.Append(footer).ToString();
        // The final length check caps the output at MaxLength even if the earlier budgets are
        // exceeded.
        return result.Length <= MaxLength ? result : result[..MaxLength];
    }

    /// <summary>Renders the alert as plain text — the fallback used when HTML cannot be sent.</summary>
    public static string RenderPlain(Alert alert, AlertSettings settings, string? note = null)
    {
        ArgumentNullException.ThrowIfNull(alert);
        ArgumentNullException.ThrowIfNull(settings);

        var builder = new System.Text.StringBuilder();
        builder.Append(Mark(alert.Severity)).Append(' ').Append(Clip(alert.Title, MaxTitle));

        foreach (var fact in alert.Facts.Take(MaxFacts))
        {
            // Plain text is sent without a parse mode, so nothing here is escaped.
            builder.Append('\n').Append(fact.Label).Append(": ").Append(Clip(fact.Value, MaxFactValue));
        }

        if (!string.IsNullOrWhiteSpace(alert.Detail))
        {
            // The detail is cut at a fixed 2500 characters; the final length check still caps the
            // whole message.
            builder.Append("\n\n").Append(Clip(alert.Detail.Trim(), 2500));
        }
        if (!string.IsNullOrWhiteSpace(note))
        {
            // Unlike the HTML version, the note comes after the detail and before the source line.
            builder.Append('\n').Append(note);
        }
        builder
            .Append('\n')
            .Append(settings.Source).Append(" · ")
            .Append(Time(alert.At, settings.ResolveTimeZone()));
        if (settings.Hashtags)
        {
            builder.Append('\n').Append(Hashtag(alert.Event));
        }

        var result = builder.ToString();
        return result.Length <= MaxLength ? result : result[..MaxLength];
    }

    /// <summary>Truncates to <paramref name="max"/> characters, marking the cut with an ellipsis.</summary>
    internal static string Clip(string? text, int max)
    {
        if (string.IsNullOrEmpty(text)) return string.Empty;
        // Keeps max - 1 characters plus the ellipsis, so the result is exactly max long:
        // Clip("abcdef", 4) gives "abc…".
        return text.Length <= max ? text : text[..Math.Max(0, max - 1)] + "…";
    }

    /// <summary>Returns an escaped detail that fits inside <paramref name="budget"/> escaped characters.</summary>
    /// <remarks>
    /// Escaping is applied to the raw text first and re-checked, because <c>&amp;</c>,
    /// <c>&lt;</c> and <c>&gt;</c> can expand to several times their raw length. The raw
    /// prefix is shortened by about half the overshoot until its escaped form fits.
    /// </remarks>
    private static string FitEscaped(string text, int budget)
    {
        // Budgets below MaxFacts (20) return no detail at all, so the quote block is omitted
        // rather than holding only an ellipsis.
        if (budget < MaxFacts) return string.Empty;

        var whole = Escape(text);
        if (whole.Length <= budget) return whole;

        // The raw prefix can never be longer than the budget, since escaping only lengthens text.
        var length = Math.Min(text.Length, budget);
        while (length > 0)
        {
            // The ellipsis is escaped together with the prefix, so its length counts against the
            // budget.
            var escaped = Escape(text[..length] + "…");
            if (escaped.Length <= budget)
            {
                return escaped;
            }
            // Shrinks by roughly half the overshoot, at least one character: with escaped length
            // 410 against a budget of 400, the raw prefix loses 6 characters before the next try.
            length -= Math.Max(1, (escaped.Length - budget) / 2 + 1);
        }
        return string.Empty;
    }
}
