using System.Diagnostics;
using Privilix.Core.Usb;

namespace Privilix.CopyEngine.Usb;

/// <summary>
/// Throttles progress reports and computes throughput and an ETA over a sliding
/// window so a slow-but-steady device reports 30 MB/s rather than the burst rate
/// of its write cache.
/// </summary>
internal sealed class Pacer
{
    /// <summary>
    /// Every report goes through this sink, and Advance is not locked, so it expects calls from one
    /// thread only.
    /// </summary>
    private readonly IProgress<UsbToolProgress> _report;
    private readonly UsbEngineOptions _options;
    private readonly Stopwatch _clock = Stopwatch.StartNew();
    private readonly Queue<(double Time, long Done)> _window = new();
    private long _total;
    private double _lastReport = -1;

    public Pacer(IProgress<UsbToolProgress> progress, UsbEngineOptions options, long total)
    {
        _report = progress;
        _options = options;
        _total = total;
    }

    /// <summary>Bytes completed in the current phase.</summary>
    public long Done { get; private set; }

    /// <summary>Recent throughput in bytes per second.</summary>
    public double BytesPerSecond { get; private set; }

    /// <summary>Adds bytes and reports progress, rate-limited to the configured interval.</summary>
    public void Advance(long bytes, UsbToolStage stage, string message, int pass = 0, int passCount = 0, bool force = false)
    {
        Done += bytes;
        var now = _clock.Elapsed.TotalSeconds;

        _window.Enqueue((now, Done));
        // Keep the most recent three seconds; at least two samples for a rate.
        while (_window.Count > 2 && now - _window.Peek().Time > 3)
            _window.Dequeue();

        // The window is never empty here, because the sample for this call was enqueued just
        // above.
        var (firstTime, firstDone) = _window.Peek();
        var span = now - firstTime;
        // Under 50 ms of history the rate falls back to total bytes over total elapsed time, so a
        // single tiny interval cannot produce a huge spike.
        BytesPerSecond = span > 0.05 ? (Done - firstDone) / span : Done / Math.Max(now, 0.001);

        // A forced call skips the throttle, which lets final Done reports through even right after
        // another report.
        if (!force && now - _lastReport < _options.ProgressInterval.TotalSeconds)
            return;
        _lastReport = now;

        // A zero or negative total reports 0 rather than dividing by zero, and the clamp keeps an
        // overrun at 1.
        var fraction = _total <= 0 ? 0 : Math.Clamp(Done / (double)_total, 0, 1);
        // No ETA below 1 B/s or once Done reaches the total, which avoids dividing by a near-zero
        // rate.
        TimeSpan? eta = BytesPerSecond > 1 && _total > Done
            ? TimeSpan.FromSeconds((_total - Done) / BytesPerSecond)
            : null;
        _report.Report(new UsbToolProgress(stage, fraction, Done, _total, BytesPerSecond, message, pass, passCount, eta));
    }

    /// <summary>Reports a stage change without moving any bytes.</summary>
    public void Say(UsbToolStage stage, string message, double fraction)
        => _report.Report(new UsbToolProgress(stage, fraction, Done, _total, BytesPerSecond, message, 0, 0, null));
}
