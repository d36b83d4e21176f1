/*
 * Holds the alert configuration as an immutable record and decides whether alerts can be sent,
 * whether an event is switched on, and which time zone applies.
 */
using System.Text.Json.Serialization;

namespace Privilix.Alerts;

public sealed record AlertSettings
{
    public bool Enabled { get; init; }

    public string BotToken { get; init; } = string.Empty;

    public IReadOnlyList<AlertDestination> Destinations { get; init; } = [];

    public IReadOnlyDictionary<string, bool> Events { get; init; } =
        new Dictionary<string, bool>();

    public QuietHours QuietHours { get; init; } = QuietHours.Default;

    public bool Hashtags { get; init; } = true;

    public string TimeZone { get; init; } = string.Empty;

    public string Source { get; init; } = AlertSource.DefaultValue;

    /// <summary>
    /// Derived, so not serialized: true only when enabled, with a non-blank token and at least one
    /// destination.
    /// </summary>
    [JsonIgnore]
    public bool IsReady =>
        Enabled
        && !string.IsNullOrWhiteSpace(BotToken)
        && Destinations.Count > 0;

    public bool IsEventEnabled(AlertEventDefinition definition)
    {
        ArgumentNullException.ThrowIfNull(definition);
        // An explicit entry overrides the definition's default, even when it is false.
        return Events.TryGetValue(definition.Key, out var value)
            ? value
            : definition.EnabledByDefault;
    }

    public TimeZoneInfo ResolveTimeZone()
    {
        if (string.IsNullOrWhiteSpace(TimeZone))
        {
            return TimeZoneInfo.Local;
        }

        try
        {
            return TimeZoneInfo.FindSystemTimeZoneById(TimeZone);
        }
        catch (Exception exception) when (
            exception is TimeZoneNotFoundException
                or InvalidTimeZoneException)
        {
            // An unknown or invalid id falls back to UTC, while a blank id uses local time.
            return TimeZoneInfo.Utc;
        }
    }
}
