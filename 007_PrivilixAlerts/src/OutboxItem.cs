/*
 * Tracks one alert queued for a chat and optional thread, with mutable status, attempt count, next
 * attempt time, send time and last error.
 */
namespace Privilix.Alerts;

public sealed class OutboxItem
{
    public Guid Id { get; init; } = Guid.NewGuid();

    public required Alert Alert { get; init; }

    public required string ChatId { get; set; }

    public int? ThreadId { get; init; }

    public DateTimeOffset CreatedAt { get; init; }

    public OutboxStatus Status { get; set; }

    public int Attempts { get; set; }

    public DateTimeOffset NextAttemptAt { get; set; }

    public DateTimeOffset? SentAt { get; set; }

    public string? LastError { get; set; }
}
