/*
 * Animates packets along two segments joining three anchors: source, core and destination.
 * Property-change callbacks copy Mode and Intensity into volatile fields, which the frame code
 * reads instead of calling GetValue. OnUpdate spawns packets at a rate scaled by intensity and
 * ages them. OnDraw draws both beams, then places each packet on a route chosen by the mode it was
 * spawned in. Nothing is drawn until SetAnchors has run once.
 */
using System.Numerics;
using Privilix.Licensing;
using Microsoft.Graphics.Canvas;
using Microsoft.UI.Xaml;
using Windows.Foundation;
using Windows.UI;

namespace Privilix.App.Controls.Mission;

/// <summary>
/// The exhibit's diagram, animated: packets flowing source→PRIVILIX core→drive for active
/// missions, and the abandoned part flowing back from the core to the source when a mission is
/// dropped. Modes: 0 = hidden (no CPU), 1 = forward, 2 = idle/armed, 3 = aborted.
/// </summary>
public sealed class DataStream : Win2DHost
{
    public static readonly DependencyProperty ModeProperty =
        DependencyProperty.Register(nameof(Mode), typeof(int), typeof(DataStream), new PropertyMetadata(0, (d, e) => ((DataStream)d)._mode = (int)e.NewValue));

    public int Mode
    {
        get => (int)GetValue(ModeProperty);
        set => SetValue(ModeProperty, value);
    }

    public static readonly DependencyProperty IntensityProperty =
        DependencyProperty.Register(nameof(Intensity), typeof(double), typeof(DataStream), new PropertyMetadata(1d, (d, e) => ((DataStream)d)._intensity = (float)(double)e.NewValue));

    /// <summary>Packet spawn-rate multiplier, capped at 2.</summary>
    public double Intensity
    {
        get => (double)GetValue(IntensityProperty);
        set => SetValue(IntensityProperty, value);
    }

    // Anchors set from the laid-out positions.
    private Vector2 _src, _core, _dst;
    private bool _hasAnchors;
    private volatile int _mode;
    private volatile float _intensity = 1f;
    /// <summary>
    /// Guards the three anchors and _hasAnchors so a draw never sees a partly updated set.
    /// </summary>
    private readonly object _anchorGate = new();

    private struct Packet
    {
        public float U;
        public float Speed;
        public float Offset;
        public float Size;
        /// <summary>
        /// The mode at spawn time, so existing packets keep their route after Mode changes.
        /// </summary>
        public int Kind;
    }

    private readonly List<Packet> _packets = new();
    private readonly Random _rng = new(3);
    private float _spawnCarry;

    public DataStream() : base(60) { }

    protected override MotionLevel RequiredLevel => MotionLevel.Full;

    protected override bool HideWhenStill => true;

    public void SetAnchors(Vector2 source, Vector2 core, Vector2 destination)
    {
        lock (_anchorGate)
        {
            _src = source;
            _core = core;
            _dst = destination;
            _hasAnchors = true;
        }
    }

    protected override void OnUpdate(float dt)
    {
        var mode = _mode;
        if (mode != 0)
        {
            // Spawns 70 packets per second times intensity, capped at 2, and carries the fraction
            // over. At 60 fps and intensity 1, each frame adds 1.17, so one packet spawns every
            // frame and a second every sixth frame. Mode 0 stops spawning but lets existing
            // packets finish.
            _spawnCarry += dt * 70f * Math.Min(_intensity, 2f);
            while (_spawnCarry >= 1f)
            {
                _spawnCarry -= 1f;
                _packets.Add(new Packet
                {
                    U = 0,
                    Speed = 0.55f + (float)_rng.NextDouble() * 0.45f,
                    Offset = ((float)_rng.NextDouble() - 0.5f) * 34f,
                    Kind = mode,
                    Size = 1.4f + (float)_rng.NextDouble() * 1.4f,
                });
            }
        }
        for (var i = _packets.Count - 1; i >= 0; i--)
        {
            var p = _packets[i];
            // U is progress along the whole route. A speed of 0.55–1.0 means a crossing takes 1 to
            // about 1.8 s.
            p.U += dt * p.Speed;
            if (p.U > 1f)
            {
                _packets.RemoveAt(i);
                continue;
            }
            _packets[i] = p;
        }
    }

    protected override void OnDraw(ICanvasResourceCreator creator, CanvasDrawingSession ds, Size size)
    {
        Vector2 src, core, dst;
        int mode;
        lock (_anchorGate)
        {
            if (!_hasAnchors)
            {
                return;
            }
            src = _src;
            core = _core;
            dst = _dst;
        }
        mode = _mode;
        var aborted = mode is 3 or 4;

        // Source→core is lit in modes 1, 3 and 4, and core→destination in modes 1, 2 and 3. Each
        // beam is indigo in its own indigo mode (4 and 2 respectively), red when aborted, and blue
        // otherwise.
        Beam(creator, ds, src, core, on: mode is 1 or 3 or 4, mode == 4 ? Hud.Indigo : (mode == 3 ? Hud.Red : Hud.Blue));
        Beam(creator, ds, core, dst, on: mode is 1 or 2 or 3, mode == 2 ? Hud.Indigo : (aborted ? Hud.Red : Hud.Blue));

        foreach (var p in _packets)
        {
            Vector2 point;
            switch (p.Kind)
            {
                // Routes by kind: 2 goes destination→core, 3 goes destination→core→source, 4 goes
                // source→core, and any other kind goes source→core→destination. Two-leg routes use
                // U below 0.5 for the first leg, doubled to 0..1.
                case 2: point = Along(dst, core, p.U, p.Offset); break;          // idle: device→core only
                case 3: point = p.U < 0.5f ? Along(dst, core, p.U * 2, p.Offset) : Along(core, src, (p.U - 0.5f) * 2, p.Offset); break;
                case 4: point = Along(src, core, p.U, p.Offset); break;
                default: point = p.U < 0.5f ? Along(src, core, p.U * 2, p.Offset) : Along(core, dst, (p.U - 0.5f) * 2, p.Offset); break;
            }
            // Fade is 0 at both route ends and 1 in the middle. A faint halo 2.6 times the radius
            // sits under each dot.
            var fade = MathF.Sin(Math.Min(p.U, 1f) * MathF.PI);
            var color = p.Kind switch { 2 or 4 => Hud.Indigo, 3 => Hud.Red, _ => Hud.Blue };
            ds.FillCircle(point, p.Size * 2.6f, Hud.A(color, 0.08 * fade));
            ds.FillCircle(point, p.Size, Hud.A(color, 0.75 * fade));
        }
    }

    private static Vector2 Along(Vector2 a, Vector2 b, float u, float offset)
    {
        var point = Vector2.Lerp(a, b, u);
        var dir = Vector2.Normalize(b - a);
        var normal = new Vector2(-dir.Y, dir.X);
        // Scaling the offset by sin(uπ) makes it zero at both anchors. Packets fan out up to ±17
        // px mid-leg and converge at the ends.
        return point + normal * MathF.Sin(u * MathF.PI) * offset;
    }

    private static void Beam(ICanvasResourceCreator creator, CanvasDrawingSession ds, Vector2 a, Vector2 b, bool on, Color color)
    {
        // Segments shorter than 2 px are skipped.
        if (Vector2.DistanceSquared(a, b) < 4f)
        {
            return;
        }
        // The gradient is transparent at both ends and peaks at the midpoint, with alpha 0.35 when
        // on and 0.08 when off.
        using var beam = new Microsoft.Graphics.Canvas.Brushes.CanvasLinearGradientBrush(
            creator,
            new[]
            {
                new Microsoft.Graphics.Canvas.Brushes.CanvasGradientStop { Position = 0, Color = Hud.A(color, 0) },
                new Microsoft.Graphics.Canvas.Brushes.CanvasGradientStop { Position = 0.5f, Color = Hud.A(color, on ? 0.35 : 0.08) },
                new Microsoft.Graphics.Canvas.Brushes.CanvasGradientStop { Position = 1, Color = Hud.A(color, 0) },
            })
        { StartPoint = a, EndPoint = b };
        ds.DrawLine(a, b, beam, 2f);
    }
}
