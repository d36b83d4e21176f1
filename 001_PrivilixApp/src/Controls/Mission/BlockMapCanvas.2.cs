/*
 * Draws a grid of sector cells from a BlockMap, coloured by CellState, with a glow on the last
 * non-pending cell and an optional green sweep. SetMap swaps the map and clears all derived state.
 * OnUpdate advances time, runs the sweep, and rescans for the frontier only when the map's Version
 * changes. OnDraw reads those fields to lay out and paint the grid. Celebrate only raises a flag,
 * which the next OnUpdate consumes.
 */
using System.Numerics;
using Privilix.Core.Usb;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Brushes;
using Windows.Foundation;
using Windows.UI;

namespace Privilix.App.Controls.Mission;

/// <summary>
/// Live block map: every sector rendered immediately. The frontier pulses while cells are written.
/// A green wash sweeps only when <see cref="Celebrate"/> is requested (once per job completion).
/// </summary>
public sealed class BlockMapCanvas : Win2DHost
{
    /// <summary>
    /// Each update and draw copies this into a local once, so a SetMap in between cannot mix two
    /// maps within one frame.
    /// </summary>
    private volatile BlockMap? _map;
    private float _t;
    private bool _waveRequested;
    /// <summary>
    /// -1 forces a frontier scan on the first update after SetMap.
    /// </summary>
    private int _seenVersion = -1;
    private int _frontier = -1;
    /// <summary>
    /// Sweep progress, where negative means no sweep. It rises from 0 to 1.6 at 0.9 per second, so
    /// a sweep lasts about 1.8 s.
    /// </summary>
    private float _wave = -1f;

    private static readonly Color Pending = Color.FromArgb(255, 226, 232, 240);   // slate-200
    private static readonly Color Amber = Color.FromArgb(255, 217, 119, 6);       // amber-600
    private static readonly Color AmberLight = Color.FromArgb(255, 251, 191, 36); // amber-400

    public BlockMapCanvas() : base(30) { }

    protected override double StillFramesPerSecond => 2;

    public void SetMap(BlockMap map)
    {
        _map = map;
        _seenVersion = -1;
        _frontier = -1;
        _wave = -1f;
    }

    public void Celebrate()
    {
        _waveRequested = true;
    }

    protected override void OnUpdate(float dt)
    {
        _t += dt;
        if (_waveRequested)
        {
            _waveRequested = false;
            // A request that arrives while not animating is discarded, not deferred.
            _wave = IsAnimating ? 0f : -1f; // celebration only while animating
        }
        if (_wave >= 0f)
        {
            _wave += dt * 0.9f;
            if (_wave > 1.6f) _wave = -1f;
        }
        var map = _map;
        if (map is null)
        {
            return;
        }
        var version = map.Version;
        if (version != _seenVersion)
        {
            _seenVersion = version;
            var states = map.States;
            var frontier = -1;
            // Scans backwards for the highest non-Pending index. For example, Ok, Ok, Working,
            // Pending gives 2, and an all-Pending map gives -1.
            for (var i = states.Length - 1; i >= 0; i--)
            {
                if (states[i] != CellState.Pending)
                {
                    frontier = i;
                    break;
                }
            }
            _frontier = frontier;
        }
    }

    protected override void OnDraw(ICanvasResourceCreator creator, CanvasDrawingSession ds, Size size)
    {
        var w = (float)size.Width;
        var h = (float)size.Height;
        if (w < 20 || h < 20)
        {
            return;
        }
        var map = _map;
        // With no map, a 1024-cell all-Pending placeholder grid is drawn.
        var cells = map?.Cells ?? 1024;
        var states = map?.States;

        // Square cells laid out to fit the area; the last row may be partial.
        var cols = Math.Max(1, (int)Math.Ceiling(Math.Sqrt(cells * (double)w / h)));
        // For 1024 cells in 400×200, the code above gives cols = ceil(sqrt(2048)) = 46. Then rows
        // = ceil(1024/46) = 23 and cellSize = min(8.70, 8.70), so the grid fills the width and is
        // centred.
        var rows = Math.Max(1, (int)Math.Ceiling(cells / (double)cols));
        var cellSize = MathF.Min(w / cols, h / rows);
        var gap = cellSize >= 6 ? 1.2f : cellSize >= 3 ? 0.8f : 0.3f;
        var originX = (w - cols * cellSize) / 2f;
        var originY = (h - rows * cellSize) / 2f;

        // Swings between 0.1 and 1 about once per second. When not animating it stays at 1, so
        // Working cells draw fully bright.
        var pulse = IsAnimating ? 0.55f + 0.45f * MathF.Sin(_t * 6f) : 1f;
        for (var index = 0; index < cells; index++)
        {
            var x = originX + (index % cols) * cellSize;
            var y = originY + (index / cols) * cellSize;
            var state = states?[index] ?? CellState.Pending;
            var color = state switch
            {
                CellState.Working => Hud.A(Hud.BlueLight, 0.45 + 0.55 * pulse),
                CellState.Ok => Hud.A(Hud.Green, 0.55),
                CellState.Slow => AmberLight,
                CellState.Bad => Hud.Red,
                CellState.Verified => Hud.Blue,
                CellState.Written => Hud.Green,
                CellState.Trimmed => Hud.A(Hud.Indigo, 0.35),
                _ => Pending,
            };
            ds.FillRectangle(x + gap / 2, y + gap / 2, cellSize - gap, cellSize - gap, color);
        }

        // The bounds check keeps the frontier inside the drawn cells.
        if (states is not null && _frontier >= 0 && _frontier < cells)
        {
            var x = originX + (_frontier % cols) * cellSize + cellSize / 2;
            var y = originY + (_frontier / cols) * cellSize + cellSize / 2;
            var lit = states[_frontier] == CellState.Bad
                ? Hud.Red
                : states[_frontier] is CellState.Working or CellState.Verified ? Hud.Blue : Hud.Indigo;
            // The glow radius is five cells and fades to transparent. The outline stroke is never
            // thinner than 1 px.
            using var glow = new CanvasRadialGradientBrush(creator, Hud.A(lit, 0.45), Hud.A(lit, 0)) { Center = new Vector2(x, y), RadiusX = cellSize * 5, RadiusY = cellSize * 5 };
            ds.FillCircle(x, y, cellSize * 5, glow);
            ds.DrawRectangle(x - cellSize / 2, y - cellSize / 2, cellSize, cellSize, lit, MathF.Max(1, cellSize * 0.12f));
        }

        if (_wave >= 0)
        {
            var diagonal = w + h;
            var sweepX = diagonal * _wave - h * 0.3f;
            // Strength holds at 0.55 until the wave reaches 0.2, then falls to 0 at 1.2. The last
            // 0.4 of the sweep is therefore invisible.
            var strength = (float)Math.Clamp(1.2 - _wave, 0, 1) * 0.55f;
            using var brush = new CanvasLinearGradientBrush(
                creator,
                Hud.A(Hud.GreenLight, 0),
                Hud.A(Hud.GreenLight, strength))
            { StartPoint = new Vector2(sweepX - 140, 0), EndPoint = new Vector2(sweepX, 0) };
            // The skew pivots on the bottom-left corner. The band is 3h tall starting at -h, so it
            // still covers the grid after skewing. The transform is reset so the border is drawn
            // unskewed.
            ds.Transform = Matrix3x2.CreateSkew(0, -0.35f, new Vector2(0, h));
            ds.FillRectangle(sweepX - 140, -h, 140, h * 3, brush);
            ds.Transform = Matrix3x2.Identity;
        }

        // The border sits 4 px outside the grid.
        ds.DrawRoundedRectangle(originX - 4, originY - 4, cols * cellSize + 8, rows * cellSize + 8, 8, 8, Hud.A(Hud.Indigo, 0.18), 1);
    }
}
