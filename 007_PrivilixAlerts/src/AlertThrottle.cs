using System.Collections.Generic;
using System.Linq;

namespace Privilix.Alerts;

/// <summary>
/// Folds a flurry of repeats into one alert per window — a device erroring 40 times reads as one card with "×39 more". It sits
/// in front of the outbox: it says yes or no, and the caller enqueues.
/// </summary>
public sealed class AlertThrottle
{
  private readonly Dictionary<string, Window> _windows = new(StringComparer.Ordinal);
  private readonly object _gate = new();

  /// <summary>
  /// True to let the alert through; false when one for <paramref name="key"/> already went out inside its window (which then
  /// suppresses this one and remembers it). The first alert of a window opens it, so a single occurrence arrives at once.
  /// </summary>
  public bool Admit(string key, Alert alert, TimeSpan window, DateTimeOffset now)
  {
    ArgumentNullException.ThrowIfNull(alert);
    // A zero or negative window disables folding: every alert passes and nothing is remembered.
    if (window <= TimeSpan.Zero)
    {
      return true;
    }

    lock (_gate)
    {
      // Inside an open window the alert is counted and kept as the latest, so the summary shows
      // the newest details.
      if (_windows.TryGetValue(key, out Window fold) && now < fold.Start + fold.Length)
      {
        _windows[key] = fold with { Suppressed = fold.Suppressed + 1, Last = alert };
        return false;
      }

      // A new or expired window restarts at now with no suppressions; an expired window not yet
      // flushed loses its count here.
      _windows[key] = new Window(now, window, 0, alert);
      return true;
    }
  }

  /// <summary>Folds whose window has closed — an alert with "× N more" appended, when the key kept firing after the first release.</summary>
  public IReadOnlyList<Alert> Flush(DateTimeOffset now)
  {
    List<Alert> folded = [];
    lock (_gate)
    {
      // The matching entries are copied with ToList first, because removing from the dictionary
      // while enumerating it would throw.
      foreach ((string key, Window window) in _windows.Where(w => now >= w.Value.Start + w.Value.Length).ToList())
      {
        _windows.Remove(key);
        // A window with no repeats was already delivered by Admit, so it just closes.
        if (window.Suppressed <= 0)
        {
          continue;
        }

        folded.Add(window.Last with
        {
          Id = Guid.NewGuid(),
          Title = $"{window.Last.Title} · ×{window.Suppressed} more",
          Facts = [.. window.Last.Facts, new AlertFact("Repeated", $"{window.Suppressed} more time{(window.Suppressed == 1 ? string.Empty : "s")} in the last {Describe(window.Length)}; this is the latest", false)],
          At = window.Last.At,
        });
      }
    }

    return folded;
  }

  /// <summary>The earliest moment a fold can close — the caller can wake the flusher then. Null with no folds open.</summary>
  public DateTimeOffset? NextFlush()
  {
    lock (_gate)
    {
      return _windows.Count == 0 ? null : _windows.Values.Min(w => w.Start + w.Length);
    }
  }

  /// <summary>How a window reads in a folded alert's fact: "10 min", "2 h" — a 10-minute fold must not say "10 s".</summary>
  internal static string Describe(TimeSpan span)
  {
    // Whole hours read as hours; 90 minutes is not whole, so it reads "90 min", and 45 seconds
    // reads "45 s".
    if (span.TotalHours >= 1d && span.TotalHours == Math.Floor(span.TotalHours))
    {
      return $"{span.TotalHours:0} h";
    }

    return span.TotalMinutes >= 1d ? $"{span.TotalMinutes:0} min" : $"{span.TotalSeconds:0} s";
  }

  private sealed record Window(DateTimeOffset Start, TimeSpan Length, int Suppressed, Alert Last);
}
