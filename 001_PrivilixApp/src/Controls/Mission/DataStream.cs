/*
 * Draws a pipe from a source point through a core point to a destination point, as two line legs
 * with small glowing packets drifting along them. Mode chooses which legs are lit, their colours
 * and which way packets travel. Intensity changes only how often packets spawn. Nothing draws
 * until SetAnchors has supplied the three points, which a lock guards. Property callbacks copy
 * Mode and Intensity into volatile fields for OnUpdate and OnDraw. OnUpdate moves each packet from
 * 0 to 1, and OnDraw maps that value onto a point on the route.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using Privilix.Licensing;
using Microsoft.UI.Xaml;
using Microsoft.Graphics.Canvas;
using Windows.UI;

namespace Privilix.App.Controls.Mission;

/// <summary>
/// The pipe from source through core to destination. Mode 0 leaves both legs dormant; any other
/// mode lights its legs and sends packets along them.
/// </summary>
public sealed class DataStream : Win2DHost
{
    /// <summary>
    /// The callback copies each new value into _mode, so the update and draw loops read a plain
    /// field instead of calling GetValue.
    /// </summary>
    public static readonly DependencyProperty ModeProperty =
        DependencyProperty.Register(nameof(Mode), typeof(int), typeof(DataStream),
            new PropertyMetadata(0, (d, e) => ((DataStream)d)._mode = (int)e.NewValue));

    public int Mode { get => (int)GetValue(ModeProperty); set => SetValue(ModeProperty, value); }

    public static readonly DependencyProperty IntensityProperty =
        DependencyProperty.Register(nameof(Intensity), typeof(double), typeof(DataStream),
            new PropertyMetadata(1.0, (d, e) => ((DataStream)d)._intensity = (float)(double)e.NewValue));

    /// <summary>Idle 1.0. Scales spawn rate only, capped at twice the base — the beam
    /// stays readable at any value.</summary>
    public double Intensity { get => (double)GetValue(IntensityProperty); set => SetValue(IntensityProperty, value); }
    /// <summary>
    /// Starts at 1 to match the property default of 1.0.
    /// </summary>
    private volatile float _intensity = 1;

    private Vector2 _src, _core, _dst;
    private bool _hasAnchors;
    private volatile int _mode;
    private readonly List<Packet> _packets = new();
    private float _spawnCarry;
    /// <summary>
    /// The fixed seed 3 gives the same sequence of packet speeds, offsets and sizes on every run.
    /// </summary>
    private readonly Random _rng = new(3);
    private readonly object _anchorGate = new();

    public DataStream() : base(60) { }
    protected override MotionLevel RequiredLevel => MotionLevel.Full;
    protected override bool HideWhenStill => true;

    public void SetAnchors(Vector2 source, Vector2 core, Vector2 destination)
    {
        // All three points change under one lock, so OnDraw never mixes old and new anchors.
        lock (_anchorGate) { _src = source; _core = core; _dst = destination; _hasAnchors = true; }
    }

    protected override void OnUpdate(float dt)
    {
        var mode = _mode;
        if (mode != 0)
        {
            // Fractional spawn carry. At Intensity 1 the rate is 70 packets per second, and the
            // cap allows at most 140. At 60 fps each frame adds about 1.17, so one packet spawns
            // and the rest carries over.
            _spawnCarry += dt * 70 * Math.Min(_intensity, 2);
            while (_spawnCarry >= 1)
            {
                _spawnCarry -= 1;
                // Kind stores the mode at spawn time, so packets already in flight keep their
                // route when Mode changes.
                _packets.Add(new Packet
                {
                    U = 0,
                    Speed = 0.55f + (float)_rng.NextDouble() * 0.45f,
                    Offset = (float)(_rng.NextDouble() - 0.5) * 34,
                    Kind = mode,
                    Size = 1.4f + (float)_rng.NextDouble() * 1.4f,
                });
            }
        }
        for (var i = _packets.Count - 1; i >= 0; i--)
        {
            var p = _packets[i];
            p.U += dt * p.Speed;
            // A packet past 1 has finished its route. Any other packet is written back because
            // Packet is a struct.
            if (p.U > 1) _packets.RemoveAt(i); else _packets[i] = p;
        }
    }

    struct Packet
    {
        public float U, Speed, Offset, Size;
        public int Kind;
    }

    protected override void OnDraw(ICanvasResourceCreator creator, CanvasDrawingSession ds, global::Windows.Foundation.Size size)
    {
        Vector2 a, b, c;
        lock (_anchorGate)
        {
            if (!_hasAnchors) return;
            a = _src; b = _core; c = _dst;
        }
        var mode = _mode;
        // Mode 1 lights both legs in blue. Mode 2 lights only core to destination, in indigo. Mode
        // 3 lights both legs in red. Mode 4 lights source to core in indigo, and its dark second
        // leg is red.
        var noPath = mode is 3 or 4;
        Beam(creator, ds, a, b, mode is 1 or 3 or 4, mode == 4 ? Hud.Indigo : noPath ? Hud.Red : Hud.Blue);
        Beam(creator, ds, b, c, mode is 1 or 2 or 3,
            mode == 2 ? Hud.Indigo : noPath ? Hud.Red : Hud.Blue);
        foreach (var pk in _packets)
        {
            Vector2 p;
            switch (pk.Kind)
            {
                // Kind 2 runs from destination to core, and kind 4 from source to core. Kind 3
                // runs destination to core to source, and any other kind runs source to core to
                // destination, each half at double rate.
                case 2: p = Along(c, b, pk.U, pk.Offset); break;
                case 3: p = pk.U < 0.5f ? Along(c, b, pk.U * 2, pk.Offset) : Along(b, a, (pk.U - 0.5f) * 2, pk.Offset); break;
                case 4: p = Along(a, b, pk.U, pk.Offset); break;
                default: p = pk.U < 0.5f ? Along(a, b, pk.U * 2, pk.Offset) : Along(b, c, (pk.U - 0.5f) * 2, pk.Offset); break;
            }
            // Fade in/out at the ends, so packets read as entering and leaving.
            var a01 = MathF.Sin(Math.Min(pk.U, 1) * MathF.PI);
            var col = pk.Kind is 2 or 4 ? Hud.Indigo
                : pk.Kind is 3 ? Hud.Red : Hud.Blue;
            // A faint halo at 2.6 times the radius sits under a brighter dot, both scaled by the
            // end fade.
            ds.FillCircle(p, pk.Size * 2.6f, Hud.A(col, 0.08 * a01));
            ds.FillCircle(p, pk.Size, Hud.A(col, 0.75 * a01));
        }
    }

    /// <summary>
    /// Finds the point at fraction u along a to b and pushes it sideways by offset times sin(uπ).
    /// Packets bow out by up to ±17 at mid-leg and rejoin the line at both ends.
    /// </summary>
    private static Vector2 Along(Vector2 a, Vector2 b, float u, float offset)
    {
        var mid = Vector2.Lerp(a, b, u);
        var tangent = Vector2.Normalize(b - a);
        var normal = new Vector2(-tangent.Y, tangent.X);
        return mid + normal * MathF.Sin(u * MathF.PI) * offset;
    }

    private static void Beam(ICanvasResourceCreator creator, CanvasDrawingSession ds, Vector2 a, Vector2 b, bool on, Color color)
    {
        // Legs under 2 pixels long (distance squared below 4) are not drawn.
        if (Vector2.DistanceSquared(a, b) < 4) return;
        // A lit leg uses alpha 0.28 and a dormant leg 0.08.
        ds.DrawLine(a, b, Hud.A(color, on ? 0.28 : 0.08), 2f);
    }
}
