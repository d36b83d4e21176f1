/*
 * Keeps alert outbox items and one-time marks in memory, with every read and change passing
 * through a single one-permit semaphore. Changes go through LockedAsync, which calls Persist after
 * each one while still holding the lock. The file-backed subclass overrides Persist to write the
 * whole state as JSON, and reloads that state when it is constructed. Finished items are trimmed
 * oldest first once the list grows past its cap.
 */
using System.Text.Json;

namespace Privilix.Alerts;

/// <summary>Counts of the outbox's items by status — the hub's own delivery state.</summary>
public sealed record OutboxCounts(int Pending, int Failed, int SentLast24Hours, int ExpiredLast24Hours, DateTimeOffset? LastSentAt = null);

/// <summary>The in-memory outbox — the default, used when no path is configured.</summary>
public class MemoryAlertOutbox : IAlertOutbox
{
  /// <summary>
  /// This is a soft cap: Trim removes only items that are not pending, so 600 pending items and
  /// nothing else stay at 600.
  /// </summary>
  private const int Keep = 500;
  /// <summary>
  /// Reads take the same permit as writes, so a read never sees a change half applied and Persist
  /// never serializes a list that is mid-change.
  /// </summary>
  private readonly SemaphoreSlim _gate = new(1, 1);

  protected List<OutboxItem> Items { get; } = [];
  protected Dictionary<string, DateTimeOffset> Marks { get; } = new(StringComparer.Ordinal);

  public async Task AddAsync(IReadOnlyList<OutboxItem> items, CancellationToken cancellationToken = default)
  {
    ArgumentNullException.ThrowIfNull(items);
    await LockedAsync(() =>
    {
      Items.AddRange(items);
      Trim();
      return true;
    }, cancellationToken).ConfigureAwait(false);
  }

  public Task<IReadOnlyList<OutboxItem>> GetDueAsync(DateTimeOffset now, int max, CancellationToken cancellationToken = default) =>
    ReadAsync(() =>
    {
      List<OutboxItem> due = [];
      // Filters before Take, so future-dated retries never use up the batch; the oldest CreatedAt
      // go first, and a max of 0 yields an empty list.
      due.AddRange(Items.Where(i => i.Status == OutboxStatus.Pending && i.NextAttemptAt <= now).OrderBy(i => i.CreatedAt).Take(max));
      return (IReadOnlyList<OutboxItem>)due;
    }, cancellationToken);

  public Task<DateTimeOffset?> GetNextDueAsync(CancellationToken cancellationToken = default) =>
    ReadAsync<DateTimeOffset?>(() => Items.Where(i => i.Status == OutboxStatus.Pending).Select(i => (DateTimeOffset?)i.NextAttemptAt).Min(), cancellationToken);

  public async Task UpdateAsync(OutboxItem item, CancellationToken cancellationToken = default)
  {
    ArgumentNullException.ThrowIfNull(item);
    await LockedAsync(() =>
    {
      // An unknown Id changes nothing, but LockedAsync still calls Persist.
      int i = Items.FindIndex(i => i.Id == item.Id);
      if (i >= 0)
      {
        Items[i] = item;
      }

      return i >= 0;
    }, cancellationToken).ConfigureAwait(false);
  }

  public Task<IReadOnlyList<OutboxItem>> GetRecentAsync(int max, CancellationToken cancellationToken = default) =>
    ReadAsync(() =>
    {
      List<OutboxItem> recent = [];
      recent.AddRange(Items.OrderByDescending(i => i.CreatedAt).Take(max));
      return (IReadOnlyList<OutboxItem>)recent;
    }, cancellationToken);

  public Task<OutboxCounts> CountAsync(DateTimeOffset now, CancellationToken cancellationToken = default) =>
    ReadAsync(() =>
    {
      // Sent items are counted by SentAt, but expired items by CreatedAt, inside the same 24-hour
      // window.
      DateTimeOffset since = now.AddHours(-24);
      return new OutboxCounts(
        Items.Count(i => i.Status == OutboxStatus.Pending),
        Items.Count(i => i.Status == OutboxStatus.Failed),
        Items.Count(i => i.Status == OutboxStatus.Sent && i.SentAt >= since),
        Items.Count(i => i.Status == OutboxStatus.Expired && i.CreatedAt >= since),
        Items.Where(i => i.Status == OutboxStatus.Sent).Max(i => i.SentAt));
    }, cancellationToken);

  public Task<int> RetryFailedAsync(DateTimeOffset now, CancellationToken cancellationToken = default) =>
    LockedAsync(() =>
    {
      // ToList fixes the set before the loop changes statuses; the items are changed in place and
      // written out once, after the loop.
      List<OutboxItem> failed = Items.Where(i => i.Status == OutboxStatus.Failed).ToList();
      foreach (OutboxItem item in failed)
      {
        item.Status = OutboxStatus.Pending;
        item.NextAttemptAt = now;
        item.LastError = null;
      }

      return failed.Count;
    }, cancellationToken);

  public Task<bool> TryMarkOnceAsync(string key, DateTimeOffset now, CancellationToken cancellationToken = default) =>
    LockedAsync(() => Marks.TryAdd(key, now), cancellationToken);

  /// <summary>No persistence here; <see cref="FileAlertOutbox"/> overrides it.</summary>
  protected virtual void Persist() { }

  private void Trim()
  {
    // only terminal items make room — a pending item is never evicted
    List<OutboxItem> terminal = Items.Where(i => i.Status is not OutboxStatus.Pending).OrderBy(i => i.CreatedAt).ToList();
    // With 503 items, 10 of them terminal, the loop removes the oldest 3 and then stops.
    for (int i = 0; Items.Count > Keep && i < terminal.Count; i++)
    {
      Items.Remove(terminal[i]);
    }
  }

  private async Task<T> ReadAsync<T>(Func<T> read, CancellationToken cancellationToken)
  {
    await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
    try
    {
      return read();
    }
    finally
    {
      _gate.Release();
    }
  }

  private async Task<T> LockedAsync<T>(Func<T> change, CancellationToken cancellationToken)
  {
    await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
    try
    {
      // If Persist throws, the in-memory change has already happened and the exception still
      // reaches the caller.
      T result = change();
      Persist();
      return result;
    }
    finally
    {
      _gate.Release();
    }
  }
}

/// <summary>The outbox queue, persisted as one JSON file — atomic write-temp-then-move, so a crash mid-write can't half-write the queue.</summary>
public sealed class FileAlertOutbox : MemoryAlertOutbox
{
  private static readonly JsonSerializerOptions Json = new() { WriteIndented = false };

  private readonly string _path;

  public FileAlertOutbox(string path)
  {
    ArgumentException.ThrowIfNullOrWhiteSpace(path);
    _path = path;
    // Runs before the object can be used, so the first Persist writes the loaded items back
    // together with any new ones.
    Load();
  }

  protected override void Persist()
  {
    string? dir = Path.GetDirectoryName(_path);
    if (!string.IsNullOrEmpty(dir))
    {
      Directory.CreateDirectory(dir);
    }

    // The temporary file and the move-with-overwrite leave a reader with either the old file or
    // the new one, never a partial write.
    string tmp = _path + ".tmp";
    File.WriteAllText(tmp, JsonSerializer.Serialize(new State(Items, Marks), Json));
    File.Move(tmp, _path, overwrite: true);
  }

  private void Load()
  {
    try
    {
      if (!File.Exists(_path))
      {
        return;
      }

      State? state = JsonSerializer.Deserialize<State>(File.ReadAllText(_path), Json);
      if (state is null)
      {
        return;
      }

      // The null checks allow a file whose JSON lacks either property.
      Items.AddRange(state.Items ?? []);
      foreach ((string key, DateTimeOffset at) in state.Marks ?? [])
      {
        Marks[key] = at;
      }
    }
    catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
    {
      // a corrupt queue shouldn't take the hub down — keep the bad file for a look, start empty
      try
      {
        // The file is renamed aside so that the next Persist cannot overwrite it; if the rename
        // fails, the outbox still starts empty.
        File.Move(_path, _path + ".corrupt", overwrite: true);
      }
      catch (Exception ex2) when (ex2 is IOException or UnauthorizedAccessException)
      {
      }
    }
  }

  private sealed record State(List<OutboxItem> Items, Dictionary<string, DateTimeOffset> Marks);
}
