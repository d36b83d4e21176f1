/*
 * Draws a circular progress gauge with Win2D from two dependency properties, Value and Mode. Their
 * change callbacks copy the new values into volatile fields and request a frame. OnUpdate eases
 * the displayed fill toward the target, spins the two outer rings and runs the completion shock
 * timer. OnDraw then paints halo, rings, ticks, arc and shock in a 400×400 coordinate space scaled
 * to the control. When IsAnimating is false, OnUpdate snaps the fill to its target and cancels any
 * shock, so the gauge rests in its final state.
 */
using System.Numerics;
using CommunityToolkit.Mvvm.ComponentModel;
using Windows.Foundation;
using Windows.UI;
using Microsoft.UI.Xaml;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Brushes;
using Microsoft.Graphics.Canvas.Geometry;

namespace Privilix.App.Controls.Mission;

/// <summary>Reactor wedge colour per task: blue = copy, indigo = verify, red = erase.</summary>
public sealed partial class ReactorGauge : Win2DHost
{
    /// <summary>
    /// Defaults to 0. The callback clamps values into 0..1 before storing them, so 1.4 draws as a
    /// full gauge and −0.2 as an empty one.
    /// </summary>
    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register(nameof(Value), typeof(double), typeof(ReactorGauge),
            new PropertyMetadata(0d, OnValueChanged));

    /// <summary>
    /// Besides choosing colours, a change into Complete from any other mode queues the green shock
    /// rings.
    /// </summary>
    public static readonly DependencyProperty ModeProperty =
        DependencyProperty.Register(nameof(Mode), typeof(GaugeMode), typeof(ReactorGauge),
            new PropertyMetadata(GaugeMode.Copy, OnModeChanged));

    private static readonly CanvasStrokeStyle Round = new()
    { StartCap = CanvasCapStyle.Round, EndCap = CanvasCapStyle.Round };
    private static readonly CanvasStrokeStyle DotDash = new()
    { CustomDashStyle = [1, 6], DashCap = CanvasCapStyle.Round };
    private static readonly CanvasStrokeStyle LongDash = new()
    { CustomDashStyle = [12, 7, 2, 7], DashCap = CanvasCapStyle.Round };

    /// <summary>
    /// These volatile fields are written by the property callbacks and read by OnUpdate and OnDraw.
    /// _shown is the eased fill that is actually drawn.
    /// </summary>
    private volatile float _target;
    private volatile int _mode;
    private float _shown;
    private float _rot1, _rot2;
    private float _t;
    private volatile bool _shockRequested;
    /// <summary>
    /// −1 means no shock is running. Otherwise it counts seconds since the shock started, and
    /// OnUpdate resets it to −1 after 2 s.
    /// </summary>
    private float _shock = -1f;

    public ReactorGauge() : base(60) { }

    public double Value
    {
        get => (double)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    public GaugeMode Mode
    {
        get => (GaugeMode)GetValue(ModeProperty);
        set => SetValue(ModeProperty, value);
    }

    /// <summary>No fill animation: contained elements <em>appear</em> in their state.</summary>
    public void Snap() => _shown = _target;

    private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var g = (ReactorGauge)d;
        g._target = (float)Math.Clamp((double)e.NewValue, 0, 1);
        g.RequestFrame();
    }

    private static void OnModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var g = (ReactorGauge)d;
        g._mode = (int)(GaugeMode)e.NewValue;
        if ((GaugeMode)e.NewValue == GaugeMode.Complete && (GaugeMode)e.OldValue != GaugeMode.Complete)
            g._shockRequested = true;
        g.RequestFrame();
    }

    protected override void OnUpdate(float dt)
    {
        if (!IsAnimating)
        {
            // Contained motion: at rest the core sits where it is — nothing glides.
            _shown = _target;
            _shockRequested = false;
            _shock = -1f;
            return;
        }

        _t += dt;
        // Exponential easing covers a fraction min(1, dt·5) of the remaining gap each tick. At dt
        // = 1/60 that is about 8.3% per frame, and any tick of 0.2 s or longer lands exactly on
        // the target.
        _shown += (_target - _shown) * Math.Min(1f, dt * 5f);
        var spin = Level >= ReactorIntelligence.HUD;
        _rot1 += spin ? dt * 0.35f : 0;
        _rot2 -= spin ? dt * 0.21f : 0;

        if (_shockRequested)
        {
            _shockRequested = false;
            _shock = spin ? 0 : -1f;   // below the top tier the shock is skipped entirely
        }
        if (_shock >= 0)
        {
            _shock += dt;
            if (_shock > 2f) _shock = -1f;
        }
    }

    protected override void OnDraw(
        ICanvasResourceCreator creator, CanvasDrawingSession ds, Size size)
    {
        var w = (float)size.Width;
        var h = (float)size.Height;
        var s = Math.Min(w, h);
        if (s < 10) return;

        // Maps the 400-unit viewBox onto the smaller side and centres it. For an 800×400 control,
        // s = 400, the scale is 1 and x is offset by 200.
        var m = Matrix3x2.CreateScale(s / 400f) * Matrix3x2.CreateTranslation((w - s) / 2f, (h - s) / 2f);
        var c = new Vector2(200, 200);   // viewBox centre

        // Only the second colour of the pair, the track colour, is used below.
        var (_, track) = (GaugeMode)_mode switch
        {
            GaugeMode.Verify => (Hud.IndigoLight, Hud.Indigo),
            GaugeMode.Complete => (Hud.GreenLight, Hud.Green),
            GaugeMode.Stopped or GaugeMode.Erase => (Hud.RedLight, Hud.Red),
            _ => (Hud.BlueLight, Hud.Blue),
        };

        var live = (Level >= ReactorIntelligence.HUD && IsAnimating);
        ds.Transform = m;

        // The breath: the halo swells a few percent.
        var breathe = live ? 1f + 0.06f * MathF.Sin(_t * 2.6f) : 1f;
        ds.FillCircle(c, 175 * breathe, Hud.A(track, live ? 0.07 : 0.035));

        // The rotation is applied before m, so each ring spins about the viewBox centre in viewBox
        // units.
        ds.Transform = Matrix3x2.CreateRotation(_rot1, c) * m;
        ds.DrawCircle(c, 190, Hud.A(Hud.Indigo, live ? 0.35 : 0.18), 1.6f, live ? DotDash : null);
        ds.Transform = Matrix3x2.CreateRotation(_rot2, c) * m;
        ds.DrawCircle(c, 178, Hud.A(Hud.Blue, live ? 0.28 : 0.12), live ? 3f : 1f, live ? LongDash : null);

        ds.Transform = m;
        ds.FillCircle(c, 124, Color.FromArgb(255, 255, 255, 255));
        ds.DrawCircle(c, 124, Hud.A(Hud.Indigo, 0.14), 1);
        ds.DrawCircle(c, 132, Hud.A(Hud.Indigo, 0.09), 14);

        // There are 90 ticks, 4° apart. A fill of 0.5 lights round(45) = 45 ticks. Every fifth
        // tick, every 20°, is longer and thicker.
        var lit = (int)Math.Round(_shown * 90);
        for (var i = 0; i < 90; i++)
        {
            // Subtracting π/2 puts tick 0 at 12 o'clock, and because y points down, ticks advance
            // clockwise.
            var a = i / 90f * MathF.PI * 2 - MathF.PI / 2;
            var d = new Vector2(MathF.Cos(a), MathF.Sin(a));
            var major = i % 5 == 0;
            // Copy and Erase switch to indigo halfway round: ticks 0–44 take the first colour and
            // ticks 45 and up take indigo.
            var color = i < lit
                ? (GaugeMode)_mode switch
                {
                    GaugeMode.Copy => i / 90f < 0.5f ? Hud.Blue : Hud.Indigo,
                    GaugeMode.Erase => i / 90f < 0.5f ? Hud.Red : Hud.Indigo,
                    _ => track,
                }
                : Hud.A(Hud.Indigo, 0.16);
            ds.DrawLine(c + d * 152, c + d * (major ? 167 : 161), color, major ? 3 : 2, Round);
        }

        if (_shown > 0.0015f)
        {
            // The sweep is capped just below 2π so that a fill of 1 still gives an arc whose end
            // point differs from its start.
            var sweep = Math.Min(_shown * MathF.PI * 2, MathF.PI * 2 - 0.0008f);
            var start = -MathF.PI / 2;
            using var b = new CanvasPathBuilder(creator);
            b.BeginFigure(c + new Vector2(MathF.Cos(start), MathF.Sin(start)) * 132);
            b.AddArc(c, 132, 132, start, sweep);
            b.EndFigure(CanvasFigureLoop.Open);
            using var arc = CanvasGeometry.CreatePath(b);

            var head = c + new Vector2(MathF.Cos(start + sweep), MathF.Sin(start + sweep)) * 132;
            using var brush = new CanvasSolidColorBrush(creator, track);

            // The glow is recorded into a command list and drawn blurred beneath the crisp stroke
            // that follows.
            if (live)
            {
                // Bloom goes through its own blur pass.
                using var list = new CanvasCommandList(creator);
                using (var glow = list.CreateDrawingSession())
                {
                    glow.DrawGeometry(arc, Hud.A(track, 0.55), 16, Round);
                    glow.FillCircle(head, 12, Hud.A(track, 0.8));
                }
                using var blur = new Microsoft.Graphics.Canvas.Effects.GaussianBlurEffect
                {
                    Source = list,
                    BlurAmount = 9,
                    BorderMode = Microsoft.Graphics.Canvas.Effects.EffectBorderMode.Soft,
                };
                ds.DrawImage(blur);
            }

            ds.DrawGeometry(arc, brush, 14, Round);
            ds.FillCircle(head, 7.5f, Microsoft.UI.Colors.White);
            ds.DrawCircle(head, 7.5f, track, 3);
        }

        if (_shock >= 0)
            // The shock ring decays from its own peak — keyed motion that lands at zero.
            for (var n = 0; n < 3; n++)
            {
                // Three rings start 0.18 s apart and each lives 1.2 s. Over that time the radius
                // grows from 130 to 340, alpha falls from 0.8 to 0 and width from 3.5 to 0.5. At
                // _shock = 0.6, ring 0 has er = 0.5 and a radius of 235.
                var lt = _shock - n * 0.18f;
                if (lt < 0 || lt > 1.2f) continue;
                var er = lt / 1.2f;
                ds.DrawCircle(c, 130 + er * 210, Hud.A(Hud.Green, (1 - er) * 0.8), 3 * (1 - er) + 0.5f);
            }

        // Restores the identity transform so later drawing on this session is not scaled or
        // offset.
        ds.Transform = Matrix3x2.Identity;
    }
}
