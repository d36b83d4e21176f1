/*
 * Measures transfer volume: Total accumulates every Add, while BytesPerSecond averages the samples
 * from the last five seconds. Samples are pruned on both Add and read.
 */
namespace Privilix.Torrent;

/// <summary>Rolling-window transfer rate.</summary>
public sealed class RateMeter
{
    private const int Window = 5;

    private readonly object _gate = new();
    private readonly Queue<(long At, long Bytes)> _samples = [];
    private long _total;

    public long Total => Interlocked.Read(ref _total);

    public void Add(long bytes)
    {
        Interlocked.Add(ref _total, bytes);
        lock (_gate)
        {
            var now = Environment.TickCount64;
            _samples.Enqueue((now, bytes));
            Trim(now);
        }
    }

    public double BytesPerSecond
    {
        get
        {
            lock (_gate)
            {
                var now = Environment.TickCount64;
                Trim(now);
                // Always divides by the full window, so 10000 bytes seen in five seconds report
                // 2000 B/s even if they all arrived in the last second.
                return _samples.Count == 0 ? 0 : _samples.Sum(s => s.Bytes) / (double)Window;
            }
        }
    }

    private void Trim(long now)
    {
        while (_samples.Count > 0 && now - _samples.Peek().At > Window * 1000L) _samples.Dequeue();
    }
}
