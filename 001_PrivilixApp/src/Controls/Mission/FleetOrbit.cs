namespace Privilix.App.Controls.Mission;

using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Geometry;
using Microsoft.Graphics.Canvas.Text;
using System.Numerics;
using Windows.Foundation;
using Windows.UI;

/// <summary>The Hyper-V host as a solar system: the host is the sun —
/// its ring the host CPU — and every guest is a body on the ring of its
/// power state, running machines as planets sized by memory with their CPU
/// as a ring. Comets stream from the sun to the running planets, faster and
/// denser as their CPU climbs.</summary>
public sealed class FleetOrbit : Win2DHost
{
    // HUD palette.
    private static readonly Color Ring = Color.FromArgb(255, 51, 65, 85);
    private static readonly Color Text = Color.FromArgb(255, 226, 232, 240);
    private static readonly Color TextDim = Color.FromArgb(255, 148, 163, 184);

    private static readonly CanvasTextFormat CoreValue = new()
    {
        FontFamily = "Segoe UI Variable Display, Segoe UI",
        FontSize = 22,
        FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
        HorizontalAlignment = CanvasHorizontalAlignment.Center,
        VerticalAlignment = CanvasVerticalAlignment.Center
    };
    private static readonly CanvasTextFormat CoreLabel = new()
    {
        FontFamily = "Segoe UI Variable Text, Segoe UI",
        FontSize = 9.5f,
        FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
        HorizontalAlignment = CanvasHorizontalAlignment.Center,
        VerticalAlignment = CanvasVerticalAlignment.Center
    };
    private static readonly CanvasTextFormat NodeLabel = new()
    {
        FontFamily = "Segoe UI Variable Text, Segoe UI",
        FontSize = 11.5f,
        FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
        WordWrapping = CanvasWordWrapping.NoWrap
    };
    private static readonly CanvasTextFormat NodeSub = new()
    {
        FontFamily = "Cascadia Mono, Consolas",
        FontSize = 10,
        WordWrapping = CanvasWordWrapping.NoWrap
    };
    /// <summary>Right-aligned blocks for the bodies that sit on the
    /// left half of the orbit.</summary>
    private static readonly CanvasTextFormat NodeLabelLeft = new()
    {
        FontFamily = "Segoe UI Variable Text, Segoe UI",
        FontSize = 11.5f,
        FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
        WordWrapping = CanvasWordWrapping.NoWrap,
        HorizontalAlignment = CanvasHorizontalAlignment.Right
    };
    private static readonly CanvasTextFormat NodeSubLeft = new()
    {
        FontFamily = "Cascadia Mono, Consolas",
        FontSize = 10,
        WordWrapping = CanvasWordWrapping.NoWrap,
        HorizontalAlignment = CanvasHorizontalAlignment.Right
    };
    private static readonly CanvasTextFormat Empty = new()
    {
        FontFamily = "Segoe UI Variable Text, Segoe UI",
        FontSize = 13,
        HorizontalAlignment = CanvasHorizontalAlignment.Center
    };
    private static readonly CanvasStrokeStyle Dashed = new()
    {
        CustomDashStyle = [2, 6],
        StartCap = CanvasCapStyle.Round,
        EndCap = CanvasCapStyle.Round
    };
    private static readonly CanvasStrokeStyle RoundCap = new()
    {
        StartCap = CanvasCapStyle.Round,
        EndCap = CanvasCapStyle.Round
    };

    private FleetNode[] _nodes = [];
    private double _hostCpu;
    private float _t;

    public FleetOrbit() : base(fps: 60) { }

    public void SetFleet(IEnumerable<FleetNode> nodes, double hostCpuPercent)
    {
        // A snapshot is taken, so Place's position indices always line up with _nodes for the
        // whole frame.
        _nodes = [.. nodes];
        _hostCpu = hostCpuPercent;
        RequestFrame();
    }

    /// <summary>Still frame rate: the planets drift slowly, which is nice but
    /// not worth a 60 Hz render loop on its own.</summary>
    protected override double StillFramesPerSecond => 1;

    protected override void OnUpdate(float dt) => _t += dt;

    protected override void OnDraw(ICanvasResourceCreator creator, CanvasDrawingSession ds, Size size)
    {
        var w = (float)size.Width;
        var h = (float)size.Height;
        // Below 40 px in either direction nothing is drawn, not even the empty-state message.
        if (w < 40 || h < 40) return;

        // Display time: animated, or frozen at t=0 when not animating —
        // either way the still frame carries the glanceable information
        // (arc length = CPU, ring = power state).
        var t = IsAnimating ? _t : 0f;
        var c = new Vector2(w * 0.5f, h * 0.5f);
        // Ellipse radii are capped at 32 % of the width, which leaves room for the 150 px labels
        // at the sides. For 800×400 the result is X = min(256, 440) = 256 and Y = 176.
        var max = new Vector2(Math.Min(w * 0.32f, h * 1.1f), h * 0.44f);
        // One ring per power state, innermost first: running, saved, off.
        var rings = new[] { max * 0.50f, max * 0.76f, max };

        // ——— The orbital lanes: dashed ellipses with beads that turn
        // slowly, alternate rings in opposite directions.
        for (var k = 0; k < rings.Length; k++)
        {
            ds.DrawEllipse(c, rings[k].X, rings[k].Y, Hud.A(Ring, 0.9), 1f, Dashed);
            // There are 36, 48 and 60 slots per ring, and every third gets a bead: 12, 16 and 20
            // beads.
            var count = 36 + k * 12;
            var spin = t * (k % 2 == 0 ? 0.05f : -0.035f);
            for (var i = 0; i < count; i += 3)
            {
                var a = spin + i * MathF.Tau / count;
                ds.FillCircle(OnRing(c, rings[k], a), 1.3f,
                    Hud.A(Ring, 1.0));
            }
        }

        // ——— A fading trail sweeping from the sun to the outer ring.
        var trailAngle = t * 0.55f;
        for (var i = 0; i < 14; i++)
        {
            var a = trailAngle - i * 0.045f;
            // 14 lines, 0.045 rad apart, trail behind the sweep, with alpha falling from 0.22
            // towards 0.
            ds.DrawLine(c, OnRing(c, rings[2], a), Hud.A(Hud.IndigoLight, 0.22 * (1 - i / 14.0)), 2f);
        }

        // ——— Spokes and comets first, so the sun and the planets draw
        // over them.
        var pos = Place(c, rings, t);
        // A floor of 1 keeps the radius division finite. DefaultIfEmpty stops Max from throwing
        // when no machine is running.
        var maxMem = Math.Max(1L, _nodes.Where(n => n.Kind == 0).Select(n => n.MemoryBytes).DefaultIfEmpty(1).Max());
        for (var i = 0; i < _nodes.Length; i++)
        {
            var node = _nodes[i];
            if (node.Kind != 0) continue;
            var p = pos[i];
            ds.DrawLine(c, p, Hud.A(Hud.Green, 0.22), 1.2f);

            // Comets from the sun to busy planets — faster and denser with CPU.
            var cpu = Math.Clamp(node.CpuPercent, 0, 100);
            // One head at idle, plus one per 25 % of CPU: 0 % gives 1 head, 60 % gives 1 +
            // round(2.4) = 3, and 100 % gives 5.
            var heads = 1 + (int)Math.Round(cpu / 25);
            // Spoke traversals per second: 0.35 at 0 % CPU, rising to 1.25 at 100 %.
            var speed = 0.35f + (float)(node.CpuPercent / 100) * 0.9f;
            for (var k = 0; k < heads; k++)
            {
                // C# % keeps the sign of the dividend, so the second "+ 1f) % 1f" folds a negative
                // phase back into [0, 1). k / heads spaces the heads evenly along the spoke, and i
                // * 0.17 staggers the planets against each other.
                var u = ((t * speed + (float)k / heads + i * 0.17f) % 1f + 1f) % 1f;
                var cp = Vector2.Lerp(c, p, u);
                ds.FillCircle(cp, 2.2f, Hud.A(Hud.GreenLight, 0.85 * (1 - u * 0.5)));
            }
        }

        // ——— The host as the sun: a breathing corona, the CPU ring, the core.
        var pulse = (t % 2.4f) / 2.4f;
        ds.DrawCircle(c, 30 + pulse * 34, Hud.A(Hud.IndigoLight, 0.5 * (1 - pulse)), 2f);
        ds.FillCircle(c, 38, Hud.A(Hud.Indigo, 0.22));
        ds.FillCircle(c, 30, Hud.Indigo);
        ds.DrawCircle(c, 30, Hud.A(Hud.IndigoLight, 0.9), 1.5f);
        // The host's own CPU, around its body.
        var hostSweep = (float)(Math.Clamp(_hostCpu, 0, 100) / 100 * MathF.Tau);
        // Near-zero sweeps are skipped rather than building a degenerate arc.
        if (hostSweep > 0.01f)
            using (var arc = Arc(creator, c, radius: 38, start: -MathF.PI / 2, sweep: hostSweep))
                ds.DrawGeometry(arc, Hud.BlueLight, 3f, RoundCap);
        ds.DrawText($"{_hostCpu:0}%", c.X, c.Y - 4, Microsoft.UI.Colors.White, CoreValue);
        ds.DrawText("HOST CPU", c.X, c.Y + 15, Hud.A(Text, 0.85), CoreLabel);

        // ——— The planets themselves, in front of the lanes.
        for (var i = 0; i < _nodes.Length; i++)
        {
            var node = _nodes[i];
            var p = pos[i];

            switch (node.Kind)
            {
                case 0: // a running machine → a living planet
                {
                    // The square root makes the area, not the radius, follow memory. A machine
                    // with a quarter of the largest memory gets 7 + 9 * 0.5 = 11.5 px, and the
                    // largest gets 16 px.
                    var radius = 7f + (float)(9 * Math.Sqrt(node.MemoryBytes / (double)maxMem));
                    // Its aura breathes, each planet out of step with the next.
                    var breathe = 0.5f + 0.5f * MathF.Sin(t * 2.2f + i);
                    ds.FillCircle(p, radius + 7 + breathe * 3, Hud.A(Hud.Green, 0.12 + 0.08 * breathe));
                    ds.FillCircle(p, radius, Hud.Green);
                    ds.DrawCircle(p, radius, Hud.A(Hud.GreenLight, 0.9), 1.5f);
                    // Its CPU, as a ring around the planet.
                    var sweep = (float)(Math.Clamp(node.CpuPercent, 0, 100) / 100 * MathF.Tau);
                    if (sweep > 0.01f)
                        using (var arc = Arc(creator, p, radius: radius + 4, start: -MathF.PI / 2, sweep: sweep))
                            ds.DrawGeometry(arc, Hud.GreenLight, 2.2f, RoundCap);
                    Label(ds, p, c, radius, node.Name, $"{node.CpuPercent:0}% · {Core.Utilities.ByteFormatter.Format(node.MemoryBytes, 0)}", Text);
                    break;
                }
                case 1: // a saved machine → a body with a halo, not yet awake
                    ds.FillCircle(p, 6, Hud.A(Hud.IndigoLight, 0.25));
                    ds.FillCircle(p, 4.5f, Hud.IndigoLight);
                    Label(ds, p, c, 5, node.Name, "saved", TextDim);
                    break;
                default: // other off machines → small, dim
                    ds.FillCircle(p, 4, Hud.A(TextDim, 0.65));
                    // Off machines are named only while the whole fleet is 14 or fewer, so a
                    // crowded outer ring stays readable.
                    if (_nodes.Length <= 14)
                        Label(ds, p, c, 4, node.Name, null, Hud.A(TextDim, 0.8));
                    break;
            }
        }

        // The message sits just below the inner ring, clear of the sun's text.
        if (_nodes.Length == 0)
            ds.DrawText("No virtual machines on this host yet", c.X, c.Y + rings[0].Y + 18, TextDim, Empty);

    }

    private static Vector2 OnRing(Vector2 c, Vector2 radii, float angle)
        => c + new Vector2(MathF.Cos(angle) * radii.X, MathF.Sin(angle) * radii.Y);

    /// <summary>Positions on the ring of each node's kind: the nodes of a
    /// kind are spread evenly around their ring and drift with time.</summary>
    private Vector2[] Place(Vector2 c, Vector2[] rings, float t)
    {
        var pos = new Vector2[_nodes.Length];
        // Each drift direction alternates per ring; the rings run at different
        // speeds so planets keep weaving past one another.
        float[] drift = [0.12f, -0.06f, 0.025f];
        for (var kind = 0; kind < 3; kind++)
        {
            var group = Enumerable.Range(0, _nodes.Length).Where(i => _nodes[i].Kind == kind).ToList();
            for (var k = 0; k < group.Count; k++)
            {
                // Bodies are spread evenly over their ring, starting at the top (-π/2). The kind *
                // 0.6 offset keeps the first bodies of different rings from lining up.
                var angle = t * drift[kind] + k * MathF.Tau / Math.Max(1, group.Count) + kind * 0.6f - MathF.PI / 2;
                pos[group[k]] = OnRing(c, rings[kind], angle);
            }
        }
        return pos;
    }

    private static void Label(CanvasDrawingSession ds, Vector2 p, Vector2 c, float radius, string name, string? sub, Color color)
    {
        // Keep long names from colliding: trim, and put the label on the
        // side facing away from the sun.
        var trimmed = name.Length > 16 ? name[..15] + "…" : name;
        var outward = p.X >= c.X;
        // On the left half, the 150 px box ends 7 px short of the body, and the right-aligned
        // formats push the text against the body.
        var x = outward ? p.X + radius + 7 : p.X - radius - 7 - 150;
        var nf = outward ? NodeLabel : NodeLabelLeft;
        var sf = outward ? NodeSub : NodeSubLeft;
        ds.DrawText(trimmed, new Rect(x, p.Y - 10, 150, 16), color, nf);
        if (sub is not null) ds.DrawText(sub, new Rect(x, p.Y + 4, 150, 14), TextDim, sf);
    }

    /// <summary>An arc stroke from <paramref name="start"/> sweeping
    /// <paramref name="sweep"/> radians around <paramref name="center"/>.</summary>
    private static CanvasGeometry Arc(ICanvasResourceCreator creator, Vector2 center, float radius, float start, float sweep)
    {
        using var path = new CanvasPathBuilder(creator);
        // The figure starts exactly at the arc's start point, so AddArc has no gap to bridge with
        // a straight segment.
        path.BeginFigure(center + new Vector2(MathF.Cos(start), MathF.Sin(start)) * radius);
        path.AddArc(center, radius, radius, start, sweep);
        path.EndFigure(CanvasFigureLoop.Open);
        // Ownership passes to the caller, which disposes the geometry after drawing it.
        return CanvasGeometry.CreatePath(path);
    }
}
