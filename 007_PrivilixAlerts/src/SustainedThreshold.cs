namespace Privilix.Alerts;

/// <summary>
/// "Error 210 five times in a minute, then nothing" earns an alert; "error 210 then fine" does not. A reading at or above
/// <paramref name="high"/> must be continuous for <paramref name="duration"/> before the alert fires; it re-arms only after a
/// reading falls back below <paramref name="rearm"/>. Pure and clock-driven.
/// </summary>
public sealed class SustainedThreshold
{
  private double high;
  private double rearm;
  private TimeSpan duration;

  public SustainedThreshold(double high, double rearm, TimeSpan duration)
  {
    this.high = high;
    this.rearm = rearm;
    this.duration = duration;
  }

  private DateTimeOffset? _aboveSince;
  private bool _fired;

  /// <summary>The steepest reading of the breach under way — what an alert about it should say, while the breach still stands (zero otherwise).</summary>
  public double Peak { get; private set; }

  /// <summary>Feed each reading; true exactly once when the condition has held long enough.</summary>
  public bool Observe(double value, DateTimeOffset now)
  {
    if (_fired)
    {
      // After firing, readings between rearm and high keep it latched; only a drop below rearm
      // starts a new breach.
      if (value < rearm)
      {
        _fired = false;
        _aboveSince = null;
        Peak = 0;
      }

      return false;
    }

    if (value >= high)
    {
      if (_aboveSince is null)
      {
        _aboveSince = now;
        Peak = value;
      }

      Peak = Math.Max(Peak, value);
      // With a zero duration, the first high reading fires at once.
      if (_aboveSince is DateTimeOffset since && now - since >= duration)
      {
        _fired = true;
        return true;
      }
    }
    else
    {
      // Any reading below high breaks continuity, so the breach timer restarts from the next high
      // reading.
      _aboveSince = null;
      Peak = 0;
    }

    return false;
  }
}
