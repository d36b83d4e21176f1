namespace Privilix.Torrent;

/// <summary>Token bucket applied to bytes moving through one direction.</summary>
public sealed class RateLimiter
{
    private double _tokens;
    private long _limit;
    private readonly object _gate = new();
    private long _lastTicks = Environment.TickCount64;

    public RateLimiter(long bytesPerSecond = 0)
    {
        BytesPerSecond = bytesPerSecond;
    }

    /// <summary>0 or negative means unlimited.</summary>
    public long BytesPerSecond
    {
        get => Interlocked.Read(ref _limit);
        set
        {
            Interlocked.Exchange(ref _limit, Math.Max(0, value));
            // Lowering the limit also trims any stored burst to the new size.
            lock (_gate) _tokens = Math.Min(_tokens, value);
        }
    }

    public async ValueTask WaitAsync(int bytes, CancellationToken ct)
    {
        for (; ; )
        {
            var wait = Take(bytes);
            if (wait <= TimeSpan.Zero) return;
            await Task.Delay(wait, ct).ConfigureAwait(false);
        }
    }

    /// <summary>Consumes tokens; returns how long the caller must wait, or zero.</summary>
    internal TimeSpan Take(int bytes)
    {
        var limit = BytesPerSecond;
        if (limit <= 0) return TimeSpan.Zero;
        lock (_gate)
        {
            var now = Environment.TickCount64;
            var elapsed = (now - _lastTicks) / 1000.0;
            _lastTicks = now;
            // The bucket holds at most one second of traffic, or one request if that is larger.
            // Example: at 1000 B/s, 0.5 s idle adds 500 tokens, capped at 1000.
            _tokens = Math.Min(Math.Max(limit, bytes), _tokens + elapsed * limit);
            if (_tokens >= bytes)
            {
                // Nothing is consumed on a shortfall. WaitAsync simply calls again after the
                // delay.
                _tokens -= bytes;
                return TimeSpan.Zero;
            }
            var needed = bytes - _tokens;
            // The wait is at least 5 ms, to avoid spinning on tiny shortfalls.
            return TimeSpan.FromMilliseconds(Math.Max(5, needed / limit * 1000));
        }
    }
}
