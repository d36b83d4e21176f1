using System.Collections.Concurrent;
using System.Diagnostics;
using Privilix.Core;
using Privilix.Core.Usb;
using Privilix.Core.Utilities;

namespace Privilix.CopyEngine.Transfer;

/// <summary>
/// Turns the engine's byte counter into something a human can use: a throughput that doesn't
/// jump around and a sensible ETA. Instantaneous rate is dominated by whatever buffer happened
/// to flush last, so it's folded into an EMA sampled on its own clock.
/// </summary>
internal sealed class ProgressMeter
{
    private readonly ExponentialMovingAverage _ema = new(0.3);
    private readonly Stopwatch _sample = Stopwatch.StartNew();
    private long _processed;
    private long _lastSampled;

    public long Processed => Interlocked.Read(ref _processed);
    public double Rate { get; private set; }
    public double Instant { get; private set; }

    public void Add(long bytes) => Interlocked.Add(ref _processed, bytes);

    /// <summary>Counter jumped to an absolute value. Resets the sampling window so the rate
    /// doesn't spike across the jump.</summary>
    public void Set(long bytes)
    {
        Interlocked.Exchange(ref _processed, bytes);
        _lastSampled = bytes;
        _sample.Restart();
    }

    public void Tick()
    {
        // The rate is resampled at most every 500 ms. LoopAsync ticks every 100 ms, so four of
        // every five reports reuse the last Rate.
        if (_sample.Elapsed < TimeSpan.FromMilliseconds(500)) return;
        long current = Processed;
        // Clamped so a counter that moved backwards never gives a negative rate.
        Instant = Math.Max(0, (current - _lastSampled) / _sample.Elapsed.TotalSeconds);
        _lastSampled = current;
        _sample.Restart();
        Rate = _ema.Add(Instant);
    }

    /// <summary>
    /// Null until Rate exceeds 1 B/s, which avoids huge estimates. A negative remaining counts as
    /// zero.
    /// </summary>
    public TimeSpan? Eta(long remaining)
        => Rate > 1 ? TimeSpan.FromSeconds(Math.Max(0, remaining) / Rate) : null;

    public static async Task LoopAsync(ProgressMeter meter, Action report, CancellationToken ct)
    {
        using var timer = new PeriodicTimer(TimeSpan.FromMilliseconds(100));
        try
        {
            // Cancellation ends the loop by throwing, which is caught below.
            while (await timer.WaitForNextTickAsync(ct).ConfigureAwait(false))
            {
                meter.Tick();
                report();
            }
        }
        catch (OperationCanceledException) { /* the task's own result carries the cancellation */ }
    }
}
