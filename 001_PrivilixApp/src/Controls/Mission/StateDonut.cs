using System.Globalization;
using System.Numerics;
using Windows.Foundation;
using Windows.UI;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Geometry;
using Microsoft.Graphics.Canvas.Text;

namespace Privilix.App.Controls.Mission;

/// <summary>
/// "Fleet at a glance" — running / saved / paused / off as the reactor's own wedges
/// around the total. The arc grows in once per count change and then holds.
/// </summary>
public sealed partial class StateDonut : Win2DHost
{
    // Green  = running, indigo = saved, blue = paused, slate = off (negative space).
    public static readonly Color RunningColor = Hud.Green;
    public static readonly Color SavedColor = Hud.Indigo;
    public static readonly Color PausedColor = Hud.Blue;
    public static readonly Color OffColor = Color.FromArgb(255, 203, 213, 225);

    private static readonly CanvasTextFormat Total = new()
    {
        FontFamily = "Segoe UI Variable Display, Segoe UI",
        FontSize = 30,
        FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
        HorizontalAlignment = CanvasHorizontalAlignment.Center,
        VerticalAlignment = CanvasVerticalAlignment.Center,
    };

    private static readonly CanvasTextFormat Caption = new()
    {
        FontFamily = "Segoe UI Variable Text, Segoe UI",
        FontSize = 10.5f,
        FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
        HorizontalAlignment = CanvasHorizontalAlignment.Center,
        VerticalAlignment = CanvasVerticalAlignment.Center,
    };

    private static readonly Color Ink = Color.FromArgb(255, 15, 23, 42);
    private static readonly Color Muted = Color.FromArgb(255, 100, 116, 139);

    private float _t;
    /// <summary>
    /// Order is running, saved, paused, off, matching the palette index.
    /// </summary>
    private int[] _counts = new int[4];
    private float _grow = 1f;   // reveal progress after the last change

    public StateDonut() : base(60) { }

    /// <summary>Hands over the four counts, running → saved → paused → off.</summary>
    public void SetCounts(int running, int saved, int paused, int off)
    {
        var next = new[] { running, saved, paused, off };
        // Unchanged counts do not restart the reveal, but a frame is still requested.
        if (!next.AsSpan().SequenceEqual(_counts))
        {
            _counts = next;
            _grow = 0f;   // re-reveal once per change, then hold
        }
        RequestFrame();
    }

    protected override void OnUpdate(float dt)
    {
        _t += dt;
        // A reveal takes 1.1 s from 0 to 1.
        _grow = Math.Min(1f, _grow + dt / 1.1f);
    }

    protected override void OnDraw(ICanvasResourceCreator creator, CanvasDrawingSession ds, Size size)
    {
        var w = (float)size.Width;
        var h = (float)size.Height;
        // The 10 px margin leaves room for the orbit marks at r + 6.
        var r = Math.Min(w, h) / 2f - 10;
        if (r < 20) return;

        var c = new Vector2(w / 2, h / 2);
        // This is a cubic ease-out: halfway through the reveal (0.5) the arc already shows 0.875.
        var grow = IsAnimating ? 1f - MathF.Pow(1f - _grow, 3) : 1f;

        // Orbiting marks: far qualitative background motion, not a responsive progress
        // meter.
        var halo = IsAnimating ? _t : 0f;
        for (var i = 0; i < 48; i++)
        {
            // Marks orbit at 0.15 rad/s, about 42 s per turn.
            var a = halo * 0.15f + i * MathF.PI * 2 / 48;
            var p = c + new Vector2(MathF.Cos(a), MathF.Sin(a)) * (r + 6);
            ds.FillCircle(p, i % 4 == 0 ? 1.6f : 1f, Hud.A(Muted, i % 4 == 0 ? 0.55 : 0.3));
        }

        var ring = r - 8;
        ds.DrawCircle(c, ring, Color.FromArgb(255, 241, 245, 249), 16);

        // With a zero total only the grey track and "0" are drawn.
        var total = _counts.Sum();
        if (total > 0)
        {
            Color[] palette = [RunningColor, SavedColor, PausedColor, OffColor];
            // Start at 12 o'clock, running first so the most-watched count leads clockwise.
            var start = -MathF.PI / 2;
            for (var i = 0; i < _counts.Length; i++)
            {
                // An empty state takes no angle at all.
                if (_counts[i] == 0) continue;
                // A hairline between neighbours keeps two greens distinguishable.
                var sweep = (float)_counts[i] / total * MathF.PI * 2 * grow
                    - (total > _counts[i] ? 0.035f : 0f);
                // The 0.035 rad gap is trimmed only when another state shares the ring, so a
                // single state closes the circle. A wedge too thin to draw is skipped, but start
                // still advances so later wedges keep their place.
                if (sweep <= 0.01f) { start += (float)_counts[i] / total * MathF.PI * 2 * grow; continue; }

                using var b = new CanvasPathBuilder(creator);
                b.BeginFigure(c + new Vector2(MathF.Cos(start), MathF.Sin(start)) * ring);
                b.AddArc(c, ring, ring, start, sweep);
                b.EndFigure(CanvasFigureLoop.Open);
                using var path = CanvasGeometry.CreatePath(b);
                ds.DrawGeometry(path, palette[i], 16);

                // Start advances by the untrimmed share, so each gap falls at the end of its
                // wedge.
                start += (float)_counts[i] / total * MathF.PI * 2 * grow;
            }
        }

        ds.DrawText(total.ToString(CultureInfo.CurrentCulture), c.X, c.Y - 7, Ink, Total);
        ds.DrawText("VMs", c.X, c.Y + 18, Muted, Caption);
    }
}
