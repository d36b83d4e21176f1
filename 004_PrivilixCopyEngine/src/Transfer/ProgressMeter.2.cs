using System.Diagnostics;

using Privilix.Core.Utilities;

namespace Privilix.CopyEngine.Transfer;

/// <summary>Thread-safe transfer amount with a smoothed rate sampled by one background loop.</summary>
internal sealed class ProgressMeter
{
    private readonly ExponentialMovingAverage _ema = new(0.3);
    private readonly Stopwatch _sample = Stopwatch.StartNew();
    private long _processed;
    private long _lastSampled;

    public long Processed => Interlocked.Read(ref _processed);

    /// <summary>Smoothed bytes/second.</summary>
    public double Rate { get; private set; }

    /// <summary>Unsmoothed bytes/second from the last sample.</summary>
    public double Instant { get; private set; }

    public void Add(long bytes) => Interlocked.Add(ref _processed, bytes);

    public void Set(long bytes)
    {
        Interlocked.Exchange(ref _processed, bytes);
        // Set rebaselines the sample so the next Tick measures only bytes moved after this point;
        // without it a jump or rewind of the total would show as one huge or negative speed.
        _lastSampled = bytes;
        _sample.Restart();
    }

    /// <summary>Updates the rate if at least half a second has passed since the last update.</summary>
    public void Tick()
    {
        if (_sample.Elapsed < TimeSpan.FromMilliseconds(500)) return;

        var now = Processed;
        // A lower total than the last sample would give a negative speed, so it is clamped to
        // zero. For example, 6 MB over 0.5 s gives 12 MB/s.
        Instant = Math.Max(0, (now - _lastSampled) / _sample.Elapsed.TotalSeconds);
        _lastSampled = now;
        _sample.Restart();

        Rate = _ema.Add(Instant);
    }

    /// <summary>
    /// Below 1 byte/second no estimate is given, which also avoids dividing by zero before the
    /// first sample.
    /// </summary>
    public TimeSpan? Eta(long remaining) =>
        Rate > 1 ? TimeSpan.FromSeconds(Math.Max(0, remaining) / Rate) : null;

    /// <summary>Ticks the meter and reports every 100 ms until cancelled.</summary>
    public static async Task LoopAsync(ProgressMeter meter, Action report, CancellationToken ct)
    {
        using var timer = new PeriodicTimer(TimeSpan.FromMilliseconds(100));
        try
        {
            // Cancellation ends the wait by throwing, which is swallowed below, so the loop stops
            // quietly.
            while (await timer.WaitForNextTickAsync(ct).ConfigureAwait(false))
            {
                meter.Tick();
                report();
            }
        }
        catch (OperationCanceledException)
        {
        }
    }
}
