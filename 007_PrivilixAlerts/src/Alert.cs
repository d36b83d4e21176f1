namespace Privilix.Alerts;

/// <summary>One thing that happened, as it is queued and rendered for every chat.</summary>
public sealed record Alert
{
    public Guid Id { get; init; } = Guid.NewGuid();

    /// <summary>The catalog key, e.g. <c>job.failed</c>.</summary>
    public required string Event { get; init; }

    public AlertSeverity Severity { get; init; }

    public required string Title { get; init; }

    public IReadOnlyList<AlertFact> Facts { get; init; } = [];

    public string? Detail { get; init; }

    /// <summary>Repeats with the same key fold into one alert inside the event's cooldown; the event key when null.</summary>
    public string? DedupKey { get; init; }

    /// <summary>When it happened; the dispatcher stamps its clock when left unset.</summary>
    public DateTimeOffset At { get; init; }
}

/// <summary>A labelled line of an alert; <paramref name="Code"/> renders it monospaced.</summary>
public sealed record AlertFact(string Label, string Value, bool Code = false, bool Link = false);

/// <summary>An event the host can raise, with its default on/off state and cooldown.</summary>
public sealed record AlertEventDefinition(
    string Key,
    string Category,
    string Name,
    string Description,
    AlertSeverity Severity,
    bool EnabledByDefault = true,
    TimeSpan? Cooldown = null);

/// <summary>A chat that receives alerts at or above <see cref="MinSeverity"/>.</summary>
public sealed record AlertDestination
{
    public required string ChatId { get; init; }

    public string Title { get; init; } = string.Empty;

    public AlertSeverity MinSeverity { get; init; } = AlertSeverity.Info;

    /// <summary>Forum topic of a group chat; null posts to the main thread.</summary>
    public int? ThreadId { get; init; }
}

/// <summary>The source line at the foot of every message.</summary>
public static class AlertSource
{
    /// <summary>The machine's name, until the host stamps its own source.</summary>
    public static string DefaultValue { get; } = Environment.MachineName;
}
