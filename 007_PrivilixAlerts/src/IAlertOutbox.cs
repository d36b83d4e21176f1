/*
 * Declares the asynchronous storage contract for outbox items: batch adds, due-item reads capped
 * by count, single updates, recent listing, counts, and keyed retry and once-marking calls.
 */
namespace Privilix.Alerts;

public interface IAlertOutbox
{
    Task AddAsync(IReadOnlyList<OutboxItem> items, CancellationToken cancellationToken = default);

    /// <summary>
    /// Callers pass the current time, so the due cut-off comes from them and not from a store
    /// clock.
    /// </summary>
    Task<IReadOnlyList<OutboxItem>> GetDueAsync(DateTimeOffset now, int max, CancellationToken cancellationToken = default);

    Task<DateTimeOffset?> GetNextDueAsync(CancellationToken cancellationToken = default);

    Task UpdateAsync(OutboxItem item, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<OutboxItem>> GetRecentAsync(int max, CancellationToken cancellationToken = default);

    Task<OutboxCounts> CountAsync(DateTimeOffset now, CancellationToken cancellationToken = default);

    Task<int> RetryFailedAsync(DateTimeOffset now, CancellationToken cancellationToken = default);

    Task<bool> TryMarkOnceAsync(string key, DateTimeOffset now, CancellationToken cancellationToken = default);
}
