using System.Numerics;
using Windows.Foundation;
using Windows.UI;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Geometry;
using Microsoft.Graphics.Canvas.Text;

namespace Privilix.App.Controls.Mission;

/// <summary>
/// Rolling 2-minute fleet trace — CPU, memory, disk and network as one strip,
/// each normalised to its own scale and tinted in the accent it renders with
/// elsewhere. Nothing is smoothed: the sample cadence is what it is, so a spike
/// is a spike. The newest sample glides in rather than popping into place.
/// </summary>
public sealed partial class LiveTelemetry : Win2DHost
{
    /// <summary>
    /// The window holds 120 samples, drawn as 119 equal gaps across the plot.
    /// </summary>
    private const int Window = 120;

    public static readonly Color CpuColor = Hud.BlueLight;
    public static readonly Color MemoryColor = Hud.IndigoLight;
    public static readonly Color DiskColor = Hud.GreenLight;
    public static readonly Color NetworkColor = Color.FromArgb(255, 224, 69, 123);

    private static readonly Color Grid = Color.FromArgb(255, 30, 41, 59);
    private static readonly Color Axis = Color.FromArgb(255, 100, 116, 139);

    private static readonly CanvasTextFormat AxisText = new()
    {
        FontFamily = "Cascadia Mono, Consolas",
        FontSize = 10,
    };

    private static readonly CanvasStrokeStyle RoundJoin = new()
    { LineJoin = CanvasLineJoin.Round, StartCap = CanvasCapStyle.Round, EndCap = CanvasCapStyle.Round };

    private double[] _cpu = [], _memory = [], _disk = [], _network = [];
    private double _sinceSample;
    private float _t;

    public LiveTelemetry() : base(60) { }

    /// <summary>Hands over the four series. Order is oldest → newest.</summary>
    public void SetSeries(
        IEnumerable<double> cpu, IEnumerable<double> memory,
        IEnumerable<double> disk, IEnumerable<double> network)
    {
        // Only the newest 120 of each series are kept. A shorter series stays right-aligned, so it
        // starts partway across the plot.
        _cpu = cpu.TakeLast(Window).ToArray();
        _memory = memory.TakeLast(Window).ToArray();
        _disk = disk.TakeLast(Window).ToArray();
        _network = network.TakeLast(Window).ToArray();
        // Resetting the clock puts the newest sample back at the right edge. Over the next second
        // the trace drifts one step left. With one sample a second, that drift matches the
        // one-slot shift the next sample causes, so the trace scrolls without a jump.
        _sinceSample = 0;
        RequestFrame();
    }

    // A trace does not need to finish moving — one redraw a second is enough to
    // show it breathing while keeping the fleet page idle on battery.
    protected override double StillFramesPerSecond => 1;

    protected override void OnUpdate(float dt)
    {
        _t += dt;
        _sinceSample += dt;
    }

    protected override void OnDraw(ICanvasResourceCreator creator, CanvasDrawingSession ds, Size size)
    {
        var w = (float)size.Width;
        var h = (float)size.Height;
        // Below this size the margins and axis labels would not fit, so nothing is drawn.
        if (w < 60 || h < 40) return;

        const float left = 34, top = 8, right = 10, bottom = 20;
        var plot = new Rect(left, top, w - left - right, h - top - bottom);
        // For a 595 px plot the step is 595 / 119 = 5 px. The glide moves everything by at most
        // one step.
        var step = (float)plot.Width / (Window - 1);

        // The new sample slides in over ~1 s instead of teleporting.
        var glide = IsAnimating ? (float)Math.Clamp(_sinceSample, 0, 1) * step : 0;

        // Horizontal gridlines at 0/25/50/75/100 — the scale, not decoration.
        for (var i = 0; i <= 4; i++)
        {
            var y = (float)(plot.Top + plot.Height * i / 4);
            ds.DrawLine((float)plot.Left, y, (float)plot.Right, y, Grid, 1);
            // Width 3 right-aligns the labels ("100", " 75", "  0") inside the 34 px left margin.
            // The -7 roughly centres the 10 pt text on its line.
            ds.DrawText($"{100 - i * 25,3}", 2, y - 7, Axis, AxisText);
        }

        // Time anchors: the recording runs off the left edge, so "now" and the
        // span behind it need to be readable at rest.
        for (var s = 0; s <= Window; s += 15)
        {
            // Ticks fall every 15 samples and drift with the glide so they move with the trace.
            // The first one left of the plot ends the loop.
            var x = (float)plot.Right - s * step - glide;
            if (x < plot.Left) break;
            ds.DrawLine(x, (float)plot.Top, x, (float)plot.Bottom, Hud.A(Grid, 0.7), 1);
            if (s > 0 && s % 30 == 0)
                ds.DrawText(s == 120 ? "2 min" : s == 60 ? "1 min" : $"{s} s",
                    x - 12, (float)plot.Bottom + 4, Axis, AxisText);
        }
        ds.DrawText("now", (float)plot.Right - 20, (float)plot.Bottom + 4, Axis, AxisText);

        // Clipping to the plot hides points pushed past the left edge and halos crossing the
        // border. Draw order puts network at the bottom and CPU on top.
        using (ds.CreateLayer(1f, plot))
        {
            // Bytes are absolute, so they get a peak that decays with their own data
            // rather than assuming some backbone.
            Series(creator, ds, plot, step, glide, _network, PeakOf(_network), NetworkColor, false);
            Series(creator, ds, plot, step, glide, _disk, PeakOf(_disk), DiskColor, false);
            // Memory and CPU are percentages on a fixed 0–100 scale, and only they are filled.
            Series(creator, ds, plot, step, glide, _memory, 100, MemoryColor, true);
            Series(creator, ds, plot, step, glide, _cpu, 100, CpuColor, true);
        }
    }

    /// <summary>
    /// The peak never drops below 1 &lt;&lt; 20 (1,048,576), so near-idle traffic stays low and an
    /// empty series never divides by zero. 15% headroom turns a 10,000,000 peak into 11,500,000.
    /// </summary>
    private static double PeakOf(double[] values) =>
        Math.Max(1 << 20, values.DefaultIfEmpty(0).Max() * 1.15);

    private void Series(
        ICanvasResourceCreator creator, CanvasDrawingSession ds, Rect plot,
        float step, float glide, double[] values, double max, Color color, bool fill)
    {
        if (values.Length < 2) return;   // one point is not a trend

        var pts = new Vector2[values.Length];
        for (var i = 0; i < values.Length; i++)
        {
            // Right-aligned: the newest sample sits at the right edge.
            var fromNow = values.Length - 1 - i;
            var x = (float)plot.Right - fromNow * step - glide;
            // Values outside 0..max are pinned to the bottom or top edge.
            var y = (float)(plot.Bottom - plot.Height * Math.Clamp(values[i] / max, 0, 1));
            pts[i] = new Vector2(x, y);
        }

        if (fill)
        {
            using var area = new CanvasPathBuilder(creator);
            area.BeginFigure(new Vector2(pts[0].X, (float)plot.Bottom));
            foreach (var p in pts) area.AddLine(p);
            area.AddLine(new Vector2(pts[^1].X, (float)plot.Bottom));
            area.EndFigure(CanvasFigureLoop.Closed);
            using var fillPath = CanvasGeometry.CreatePath(area);
            ds.FillGeometry(fillPath, Hud.A(color, 0.12));
        }

        using (var line = new CanvasPathBuilder(creator))
        {
            line.BeginFigure(pts[0]);
            for (var i = 1; i < pts.Length; i++) line.AddLine(pts[i]);
            line.EndFigure(CanvasFigureLoop.Open);
            using var stroke = CanvasGeometry.CreatePath(line);
            ds.DrawGeometry(stroke, color, 2f, RoundJoin);
        }

        // A slow pulse on the head marks the series as live.
        var head = pts[^1];
        // Pulse runs 0..1 (period about 1.6 s), so the halo radius swings between 6 and 9. At rest
        // it holds at 7.5.
        var pulse = IsAnimating ? 0.5f + 0.5f * MathF.Sin(_t * 4) : 0.5f;
        ds.FillCircle(head, 6 + pulse * 3, Hud.A(color, 0.18));
        ds.FillCircle(head, 3.2f, color);
    }
}
