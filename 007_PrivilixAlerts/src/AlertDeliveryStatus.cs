using System.Text.Json.Serialization;

namespace Privilix.Alerts;

/// <summary>
/// What the queue looks like now: how many messages wait, and whether the last delivery worked
/// (a failed delivery is visible, never silently swallowed).
/// </summary>
public sealed record AlertDeliveryStatus(
    int Pending,
    int Failed,
    int SentLast24Hours,
    DateTimeOffset? LastSentAt,
    string? LastError,
    DateTimeOffset? LastErrorAt)
{
    /// <summary>No queue yet: nothing sent, nothing failed.</summary>
    public static AlertDeliveryStatus Empty { get; } = new(0, 0, 0, null, null, null);
}
