using System.Numerics;
using Microsoft.Graphics.Canvas;
using Privilix.App.ViewModels;
using Windows.Foundation;

namespace Privilix.App.Controls.Mission;

/// <summary>
/// Throughput over time for a running operation: each phase as a band, the samples as a line
/// scaled to the highest one, retried samples marked in red. The time axis runs from zero to
/// the domain the caller hands over, so the trace never rescales on every sample.
/// </summary>
public sealed class TelemetryChart : Win2DHost
{
    private ThroughputSample[] _samples = [];
    private PhaseSpan[] _spans = [];
    private double _domainSeconds = 60;
    private bool _running;

    public TelemetryChart() : base(30) { }

    /// <summary>Hands over the samples and phase spans so far (oldest first) and the time domain.</summary>
    public void SetData(IEnumerable<ThroughputSample> samples, IEnumerable<PhaseSpan> spans, double domainSeconds, bool running)
    {
        _samples = samples.ToArray();
        _spans = spans.ToArray();
        _domainSeconds = domainSeconds > 0 ? domainSeconds : 60;
        _running = running;
        RequestFrame();
    }

    protected override void OnUpdate(float dt)
    {
    }

    protected override void OnDraw(ICanvasResourceCreator creator, CanvasDrawingSession ds, Size size)
    {
        var w = (float)size.Width;
        var h = (float)size.Height;
        if (w < 10 || h < 10) return;
        float X(double seconds) => (float)(Math.Clamp(seconds / _domainSeconds, 0, 1) * w);

        for (var i = 0; i < _spans.Length; i++)
        {
            var span = _spans[i];
            ds.FillRectangle(X(span.Start), 0, Math.Max(1, X(span.End) - X(span.Start)), h,
                Hud.A(i % 2 == 0 ? Hud.Indigo : Hud.Blue, 0.08));
        }

        ds.DrawLine(0, h - 1, w, h - 1, Hud.A(Hud.Slate, 0.5));
        if (_samples.Length == 0) return;

        var top = Math.Max(_samples.Max(s => s.Gbps), 1e-9);
        Vector2 P(ThroughputSample s) => new(X(s.Seconds), h - 2 - (float)(s.Gbps / top) * (h - 6));
        for (var i = 1; i < _samples.Length; i++)
            ds.DrawLine(P(_samples[i - 1]), P(_samples[i]), _running ? Hud.Blue : Hud.Green, 2);
        foreach (var retry in _samples.Where(s => s.Retry))
            ds.FillCircle(P(retry), 3, Hud.Red);
    }
}
