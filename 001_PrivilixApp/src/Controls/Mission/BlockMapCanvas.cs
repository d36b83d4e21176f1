using System;
using Privilix.Core.Usb;
using Microsoft.Graphics.Canvas;
using Windows.UI;

namespace Privilix.App.Controls.Mission;

/// <summary>
/// Visual twin of the wiper's world: ~1K blocks shown as a grid that fills in state colours as the
/// proof accrues, with a frontier marker at the end of the work. To the watching user this is the
/// clone's own work happening — which is exactly the trust it earns.
/// </summary>
public sealed class BlockMapCanvas : Win2DHost
{
    private static readonly Color Pending = Color.FromArgb(255, 226, 232, 240);
    private static readonly Color Amber = Color.FromArgb(255, 217, 119, 6);
    private static readonly Color AmberLight = Color.FromArgb(255, 251, 191, 36);
    /// <summary>
    /// Read once into a local in each update and draw pass, so a SetMap call mid-pass cannot mix
    /// two maps.
    /// </summary>
    private volatile BlockMap? _map;
    private float _t;
    private bool _waveRequested;
    private int _seenVersion = -1;
    private int _frontier = -1;
    private float _wave = -1;

    public BlockMapCanvas() : base(30) { }
    protected override double StillFramesPerSecond => 2;

    public void SetMap(BlockMap map)
    {
        _map = map;
        // Clearing the seen version forces the next update to rescan, even if the new map reports
        // the same version as the old one.
        _seenVersion = -1;
        _frontier = -1;
        _wave = -1;
    }

    /// <summary>The succeed event: a light sweeps the verified blocks once.</summary>
    public void Celebrate() => _waveRequested = true;

    protected override void OnUpdate(float dt)
    {
        _t += dt;
        if (_waveRequested)
        {
            _waveRequested = false;
            _wave = IsAnimating ? 0 : -1; // still frames get the completed picture without the sweep
        }
        if (_wave >= 0)
        {
            // The sweep advances 0.9 per second and ends past 1.6, so it lasts about 1.8 seconds.
            _wave += dt * 0.9f;
            if (_wave > 1.6f) _wave = -1;
        }
        var map = _map;
        if (map is null) return;
        var version = map.Version;
        if (version != _seenVersion)
        {
            _seenVersion = version;
            var states = map.States;
            var frontier = -1;
            // Scan from the end: the frontier is the last non-pending cell, or -1 while every cell
            // is still pending.
            for (var i = states.Length - 1; i >= 0; i--)
                if (states[i] != CellState.Pending) { frontier = i; break; }
            _frontier = frontier;
        }
    }

    protected override void OnDraw(ICanvasResourceCreator creator, CanvasDrawingSession ds, Windows.Foundation.Size size)
    {
        float w = (float)size.Width, h = (float)size.Height;
        if (w < 20 || h < 20) return;
        var map = _map;
        var total = map?.Cells ?? 1024;
        // Near-square grid that fills the card.
        var cols = Math.Max(1, (int)Math.Ceiling(Math.Sqrt(total * (double)w / h)));
        var rows = Math.Max(1, (int)Math.Ceiling((double)total / cols));
        var cell = MathF.Min(w / cols, h / rows);
        var cell0 = cell >= 6 ? 1.2f : cell >= 3 ? 0.8f : 0.3f; // gutter thins as cells shrink
        var ox = (w - cols * cell) / 2;
        var oy = (h - rows * cell) / 2;
        var states = map?.States;
        // Breath runs 0.1 to 1.0, so read cells pulse between about half and full alpha; still
        // frames fix it at 1.
        var breath = IsAnimating ? (0.55f + 0.45f * MathF.Sin(_t * 6)) : 1f;
        for (var i = 0; i < total; i++)
        {
            var x = ox + (i % cols) * cell;
            var y = oy + (i / cols) * cell;
            var state = states is null ? CellState.Pending : states[i];
            var color = state switch
            {
                CellState.Read => Hud.A(Hud.BlueLight, 0.45 + 0.55 * breath),
                CellState.Wrote => Hud.A(Hud.Green, 0.55),
                CellState.Verified => AmberLight,
                CellState.Error => Hud.Red,
                CellState.RepairedRead => Hud.Blue,
                CellState.RepairedWrote => Hud.Green,
                CellState.RepairedVerified => Hud.A(Hud.Indigo, 0.35),
                _ => Pending,
            };
            ds.FillRectangle(x + cell0 / 2, y + cell0 / 2, cell - cell0, cell - cell0, color);
        }
        // The frontier: the live edge of the work — the clone's cursor made visible.
        var frontierIndex = _frontier;
        if (states is not null && frontierIndex >= 0 && frontierIndex < total)
        {
            var fc = frontierIndex % cols;
            var fr = frontierIndex / cols;
            var fx = ox + fc * cell + cell / 2;
            var fy = oy + fr * cell + cell / 2;
            var state = states[frontierIndex];
            var amber = state == CellState.Error ? Hud.Red
                : state == CellState.Read || state == CellState.RepairedRead ? Hud.Blue
                : Hud.Indigo;
            ds.FillCircle(fx, fy, cell * 3, Hud.A(amber, 0.16));
            ds.DrawRectangle(fx - cell / 2, fy - cell / 2, cell, cell, Colors(amber), Math.Max(1, cell * 0.12f));
        }
        // The wave: a semi-transparent diagonal beam sweeping the completed grid.
        if (_wave >= 0)
        {
            var progress = (w + h) * _wave - h * 0.3f;
            // Full strength until the sweep reaches 0.2, fading to zero at 1.2; the rest of the
            // run draws nothing visible.
            var strength = (float)Math.Clamp(1.2 - _wave, 0, 1) * 0.55f;
            ds.Transform = System.Numerics.Matrix3x2.CreateSkew(0, -0.35f, new System.Numerics.Vector2(0, h));
            ds.FillRectangle(progress - 140, -h, 140, h * 3, Hud.A(Hud.GreenLight, strength * 0.45));
            // Reset the transform, or whatever is drawn next would be skewed too.
            ds.Transform = System.Numerics.Matrix3x2.Identity;
        }
        // The boundary of what the clone holds: a quiet indigo frame around the whole map.
        ds.DrawRoundedRectangle(ox - 4, oy - 4, cols * cell + 8, rows * cell + 8, 8, 8, Hud.A(Hud.Indigo, 0.18), 1);
    }

    private static Color Colors(Color c) => c;
}
