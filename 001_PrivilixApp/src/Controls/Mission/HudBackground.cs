/*
 * Paints the page backdrop with Win2D: two fixed radial glows, a cached grid of hexagon lines and,
 * only while IsAnimating is true, 70 drifting motes. OnUpdate advances a clock and moves each mote
 * up according to its depth. OnDraw replays the grid and wraps mote heights into the visible area.
 * The grid and the mote set are rebuilt together whenever the drawn size changes. The control
 * collapses itself at construction when the Atlas theme is active.
 */
using System.Numerics;
using Privilix.App.Services;
using Privilix.Licensing;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Brushes;
using Microsoft.UI.Xaml;

namespace Privilix.App.Controls.Mission;

/// <summary>The page ambience: two soft radial glows + a 46px hex grid,
/// fixed. In Standard a sparse drift of motes floats up; under Reduce Motion the
/// host stops its frame clock entirely.</summary>
public sealed class HudBackground : Win2DHost
{
    private const float HexSize = 46f;

    /// <summary>
    /// A fixed seed makes mote placement follow the same random sequence on every run.
    /// </summary>
    private readonly Random _rng = new(7);
    private CanvasCommandList? _grid;
    private Windows.Foundation.Size _gridSize;
    /// <summary>
    /// X and Y hold the position; Z is a depth from 0.3 to 1.0 that sets rise speed, radius, color
    /// and alpha.
    /// </summary>
    private Vector3[] _motes = [];
    private float _t;

    public HudBackground() : base(30)
    {
        // Atlas keeps the light background; this layer only serves HUD.
        if (App.GetService<ThemeService>().IsAtlas)
        {
            Visibility = Visibility.Collapsed;
        }
    }

    protected override MotionLevel RequiredLevel => MotionLevel.Standard;

    protected override void OnUpdate(float dt)
    {
        _t += dt;
        // A mote rises Z*14 px per second; for example, Z = 0.5 at dt = 1/30 moves about 0.23 px
        // per update.
        for (var i = 0; i < _motes.Length; i++)
        {
            var m = _motes[i];
            m.Y -= m.Z * 14 * dt;                // rise speed scales with depth
            if (m.Y < -4) m.Y += 2000;           // recycled below; Draw wraps to the real height
            _motes[i] = m;
        }
    }

    protected override void OnDraw(ICanvasResourceCreator creator, CanvasDrawingSession ds, Windows.Foundation.Size size)
    {
        var w = (float)size.Width;
        var h = (float)size.Height;
        // Zero-size passes are skipped, so no grid is built for a control that has not been
        // measured.
        if (w < 1 || h < 1)
        {
            return;
        }

        if (_grid is null || _gridSize != size)
        {
            _grid?.Dispose();
            _grid = BuildGrid(creator, w, h);
            _gridSize = size;
            // Heights are seeded across at least 2000 px, matching the recycle jump in OnUpdate,
            // so the modulo wrap in the draw loop spreads the motes over the screen.
            _motes = Enumerable.Range(0, 70).Select(_ =>
                new Vector3((float)_rng.NextDouble() * w,
                            (float)_rng.NextDouble() * Math.Max(h, 2000),
                            0.3f + (float)_rng.NextDouble() * 0.7f)).ToArray();
        }

        // Fixed glow planes.
        using (var a = new CanvasRadialGradientBrush(creator, Hud.A(Hud.Indigo, 0.07), Hud.A(Hud.Indigo, 0)))
        {
            a.Center = new Vector2(w * 0.15f, -h * 0.05f);
            a.RadiusX = w * 0.55f;
            a.RadiusY = h * 0.6f;
            ds.FillRectangle(0, 0, w, h, a);
        }

        using (var b = new CanvasRadialGradientBrush(creator, Hud.A(Hud.Blue, 0.06), Hud.A(Hud.Blue, 0)))
        {
            b.Center = new Vector2(w * 1.05f, h * 1.05f);
            b.RadiusX = w * 0.5f;
            b.RadiusY = h * 0.6f;
            ds.FillRectangle(0, 0, w, h, b);
        }

        ds.DrawImage(_grid);

        // The glows and grid stay drawn when animation stops; only the motes are dropped.
        if (!IsAnimating)
        {
            return;
        }

        foreach (var m in _motes)
        {
            // For example, with h = 800 and Y = 1850, the mote draws at y = 250.
            var y = m.Y % Math.Max(h, 1);
            // Twinkle runs from 0 to 1, and its phase comes from X so motes pulse out of step.
            // Alpha is 0.10 + 0.18*Z*twinkle, which peaks at 0.28 when Z = 1.
            var twinkle = 0.5f + 0.5f * MathF.Sin(_t * 1.7f + m.X);
            ds.FillCircle(m.X, y, 1.2f + m.Z * 1.3f,
                          Hud.A(m.Z > 0.65f ? Hud.Blue : Hud.Indigo, 0.10 + 0.18 * m.Z * twinkle));
        }
    }

    /// <summary>
    /// Cells are flat-topped with radius 23: rows sit 39.8 px apart, columns 69 px apart, and odd
    /// rows shift by 34.5 px. Both loops run one HexSize past each edge so border cells are not cut
    /// short. Each cell is drawn as six 1 px segments starting at the 0° vertex.
    /// </summary>
    private static CanvasCommandList BuildGrid(ICanvasResourceCreator creator, float w, float h)
    {
        // The cells are recorded into a CommandList — replayed free every frame.
        var list = new CanvasCommandList(creator);
        using var ds = list.CreateDrawingSession();
        var stroke = Hud.A(Hud.Indigo, 0.055);
        var radius = HexSize / 2;          // flat-top cell radius
        var dy = radius * 1.732f;          // row spacing
        var row = 0;
        for (var cy = 0f; cy < h + HexSize; cy += dy, row++)
        {
            var offset = (row % 2) * HexSize * 0.75f;
            for (var cx = 0f; cx < w + HexSize; cx += radius * 3)
            {
                var c = new Vector2(cx + offset, cy);
                var prev = c + new Vector2(radius, 0);
                for (var i = 1; i <= 6; i++)
                {
                    var a = MathF.PI / 3 * i;
                    var pt = c + new Vector2(MathF.Cos(a), MathF.Sin(a)) * radius;
                    ds.DrawLine(prev, pt, stroke, 1);
                    prev = pt;
                }
            }
        }

        return list;
    }
}
