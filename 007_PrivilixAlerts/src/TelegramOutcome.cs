namespace Privilix.Alerts;

/// <summary>
/// Sorts a Telegram send result into success, retry-after, migrated, permanent or transient cases.
/// </summary>
public enum TelegramOutcome { Ok, RetryAfter, Migrated, Permanent, Transient }
