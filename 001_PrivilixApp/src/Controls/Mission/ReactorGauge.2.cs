/*
 * Renders a circular progress gauge with Win2D, laying out all geometry in a 400-unit square that
 * is scaled and centred into the control. Property callbacks copy Value and Mode into volatile
 * fields and request a frame. OnUpdate eases the shown value toward the target and advances the
 * ring rotations, the pulse clock and the completion shockwave timer. OnDraw reads those fields to
 * paint a glow, two dashed orbit rings, a plate, a 90-tick dial, the progress arc with its head,
 * and the shockwave rings. When the host is not animating, the state snaps to the target and any
 * shockwave is cancelled.
 */
using System;
using System.Numerics;
using Windows.UI;
using Privilix.Licensing;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Brushes;
using Microsoft.Graphics.Canvas.Effects;
using Microsoft.Graphics.Canvas.Geometry;
using Windows.Foundation;
using Microsoft.UI.Xaml;

namespace Privilix.App.Controls.Mission;

/// <summary>
/// The mission reactor, prototyped: depth rings orbit a gradient ring, a glowing
/// head rides the progress and a 90-segment dial wraps it — the Pro/Max version
/// of the disc. Strictly Pro, strictly this status color: blue loading, red for
/// deletion, indigo while verifying, green on completion.
/// </summary>
public sealed partial class ReactorGauge : Win2DHost
{
    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
        nameof(Value), typeof(double), typeof(ReactorGauge),
        new PropertyMetadata(0d, OnValueChanged));
    public static readonly DependencyProperty ModeProperty = DependencyProperty.Register(
        nameof(Mode), typeof(GaugeMode), typeof(ReactorGauge),
        new PropertyMetadata(GaugeMode.Copy, OnModeChanged));

    public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
    public GaugeMode Mode { get => (GaugeMode)GetValue(ModeProperty); set => SetValue(ModeProperty, value); }

    public ReactorGauge() : base(60) { }

    /// <summary>Jump straight to the value — for restoring a mission's progress.</summary>
    public void Snap() => _shown = _target;

    /// <summary>
    /// Written by the property callbacks and read by the update and draw path, so it is volatile.
    /// </summary>
    private volatile float _target;
    /// <summary>
    /// Holds the GaugeMode as an int, which is cast back on each read.
    /// </summary>
    private volatile int _mode;
    /// <summary>
    /// _shown is the eased value that is drawn, _rot1 and _rot2 are ring angles in radians, and _t
    /// is the elapsed seconds that drive the pulse.
    /// </summary>
    private float _shown, _rot1, _rot2, _t;
    private volatile bool _shockRequested;
    /// <summary>
    /// A value of -1 means no shockwave; otherwise it counts the seconds since the shockwave began.
    /// </summary>
    private float _shock = -1;

    private static readonly CanvasStrokeStyle Round = new()
    { StartCap = CanvasCapStyle.Round, EndCap = CanvasCapStyle.Round };
    private static readonly CanvasStrokeStyle DotDash = new()
    { CustomDashStyle = [1, 6], DashCap = CanvasCapStyle.Round };
    private static readonly CanvasStrokeStyle LongDash = new()
    { CustomDashStyle = [12, 7, 2, 7], DashCap = CanvasCapStyle.Round };

    private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var g = (ReactorGauge)d;
        // Out-of-range input is clamped, so 1.3 draws as full and -0.2 draws as empty.
        g._target = (float)Math.Clamp((double)e.NewValue, 0, 1);
        g.RequestFrame();
    }

    private static void OnModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var g = (ReactorGauge)d;
        g._mode = (int)(GaugeMode)e.NewValue;
        // Only a transition into Complete fires the shockwave, so setting Complete again does not
        // replay it.
        if ((GaugeMode)e.NewValue == GaugeMode.Complete && (GaugeMode)e.OldValue != GaugeMode.Complete)
            g._shockRequested = true;        // Processed by the motion level on the next tick
        g.RequestFrame();
    }

    protected override void OnUpdate(float dt)
    {
        if (!IsAnimating)                    // Idle — snap and sleep
        {
            _shown = _target;
            _shockRequested = false;
            _shock = -1;
            return;
        }
        _t += dt;
        // This eases exponentially. At dt 0.0167 the factor is about 0.083, so each frame closes
        // roughly 8 percent of the gap, and any dt of 0.2 or more lands straight on the target.
        _shown += (_target - _shown) * Math.Min(1, dt * 5);

        // Below Pro the rings keep their current angles instead of turning.
        var pro = Level >= MotionLevel.Pro;
        _rot1 += pro ? dt * 0.35f : 0;       // The outer ring orbits in the positive direction
        _rot2 -= pro ? dt * 0.21f : 0;

        // The request is always consumed, but a shockwave only starts at Pro. It then lives for 2
        // seconds, which covers the last ring ending at 0.36 + 1.2 = 1.56 seconds.
        if (_shockRequested) { _shockRequested = false; _shock = pro ? 0 : -1; }
        if (_shock >= 0)
        {
            _shock += dt;
            if (_shock > 2) _shock = -1;
        }
    }

    protected override void OnDraw(ICanvasResourceCreator creator, CanvasDrawingSession ds, Size size)
    {
        float w = (float)size.Width, h = (float)size.Height;
        // s is the shorter side. For example, an 800x600 control gives a scale of 1.5 and an
        // offset of (100, 0).
        float s = Math.Min(w, h);            // 400x400 setup scaled up
        if (s < 10) return;
        var setup = Matrix3x2.CreateScale(s / 400f) * Matrix3x2.CreateTranslation((w - s) / 2, (h - s) / 2);
        var c = new Vector2(200, 200);

        // Copy and any unlisted mode fall through to blue. Stopped shares red with Erase.
        var (accent, accentGlow) = (GaugeMode)_mode switch
        {
            GaugeMode.Verify => (Hud.IndigoLight, Hud.Indigo),
            GaugeMode.Complete => (Hud.GreenLight, Hud.Green),
            GaugeMode.Stopped or GaugeMode.Erase => (Hud.RedLight, Hud.Red),
            _ => (Hud.BlueLight, Hud.Blue),
        };
        var active = Level >= MotionLevel.Pro && IsAnimating;

        ds.Transform = setup;
        // The glow radius swings by ±6 percent, with a period of about 2.4 seconds.
        var pulse = active ? 1 + 0.06f * MathF.Sin(_t * 2.6f) : 1;
        using var glow = new CanvasRadialGradientBrush(creator, Hud.A(accentGlow, active ? 0.16 : 0.08), Hud.A(accentGlow, 0))
        { Center = c, RadiusX = 175 * pulse, RadiusY = 175 * pulse };
        ds.FillCircle(c, 175 * pulse, glow);

        // The rotation about the layout centre is applied before setup, so the rings spin in
        // 400-unit space and are then scaled.
        ds.Transform = Matrix3x2.CreateRotation(_rot1, c) * setup;   // Depth ring 1 — orbits
        ds.DrawCircle(c, 190, Hud.A(Hud.Indigo, active ? 0.35 : 0.18), 1.6f, active ? DotDash : null);
        ds.Transform = Matrix3x2.CreateRotation(_rot2, c) * setup;   // Depth ring 2 — counter orbit
        ds.DrawCircle(c, 178, Hud.A(Hud.Blue, active ? 0.28 : 0.12), active ? 3 : 1, active ? LongDash : null);

        ds.Transform = setup;
        // The gradient centre sits 30 units above the plate centre, and Colors holds the inner
        // colour out to 75 percent.
        using var plateBrush = new CanvasRadialGradientBrush(creator, Colors(Color.FromArgb(255, 255, 255, 255), Color.FromArgb(255, 238, 240, 255)))
        { Center = c - new Vector2(0, 30), RadiusX = 150, RadiusY = 150 };
        ds.FillCircle(c, 124, plateBrush);
        ds.DrawCircle(c, 124, Hud.A(Hud.Indigo, 0.14), 1);
        ds.DrawCircle(c, 132, Hud.A(Hud.Indigo, 0.09), 14);

        // For example, a _shown of 0.5 lights 45 of the 90 ticks.
        var lit = (int)Math.Round(_shown * 90);      // 90 segments
        for (var i = 0; i < 90; i++)
        {
            // Subtracting π/2 puts tick 0 at 12 o'clock, and because y grows downward, rising
            // angles run clockwise.
            var ang = (float)i / 90 * MathF.PI * 2 - MathF.PI / 2;
            var dir = new Vector2(MathF.Cos(ang), MathF.Sin(ang));
            // Every fifth tick, 18 in all, is longer and thicker.
            var major = i % 5 == 0;
            // Copy and Erase split the lit ticks at the halfway point into two colours. Other
            // modes use the glow colour, and unlit ticks are faint indigo.
            var col = i < lit ? ((float)i / 90) switch
            {
                _ when (GaugeMode)_mode == GaugeMode.Copy => (float)i / 90 < 0.5f ? Hud.Blue : Hud.Indigo,
                _ when (GaugeMode)_mode == GaugeMode.Erase => (float)i / 90 < 0.5f ? Hud.Red : Hud.Indigo,
                _ => accentGlow,
            } : Hud.A(Hud.Indigo, 0.16);
            ds.DrawLine(c + dir * 152, c + dir * (major ? 167 : 161), col, major ? 3 : 2, Round);
        }

        if (_shown > 0.0015f)                // Progress arc clockwise from 12 o'clock
        {
            // The sweep is capped just short of a full turn, so the arc's start and end points
            // never coincide at 100 percent.
            var sweep = Math.Min(_shown * MathF.PI * 2, MathF.PI * 2 - 0.0008f);
            var start = -MathF.PI / 2;
            using var geo = new CanvasPathBuilder(creator);
            geo.BeginFigure(c + new Vector2(MathF.Cos(start), MathF.Sin(start)) * 132);
            geo.AddArc(c, 132, 132, start, sweep);
            geo.EndFigure(CanvasFigureLoop.Open);
            using var arc = CanvasGeometry.CreatePath(geo);
            using var arcBrush = new CanvasLinearGradientBrush(creator, accent, accentGlow)
            { StartPoint = new(70, 70), EndPoint = new(330, 330) };
            var head = c + new Vector2(MathF.Cos(start + sweep), MathF.Sin(start + sweep)) * 132;

            // Only when active, a thicker arc and head are drawn into a command list, blurred, and
            // painted beneath the crisp arc as a glow.
            if (active)
                using (var blur = new CanvasCommandList(creator))
                {
                    using (var ls = blur.CreateDrawingSession())
                    {
                        ls.DrawGeometry(arc, Hud.A(accentGlow, 0.55f), 16, Round);
                        ls.FillCircle(head, 12, Hud.A(accentGlow, 0.8f));
                    }
                    using var blurred = new GaussianBlurEffect
                    { Source = blur, BlurAmount = 9, BorderMode = EffectBorderMode.Soft };
                    ds.DrawImage(blurred);
                }

            // The crisp arc and the white head are drawn after the blur, so they sit on top of it.
            ds.DrawGeometry(arc, arcBrush, 14, Round);
            ds.FillCircle(head, 7.5f, Microsoft.UI.Colors.White);
            ds.DrawCircle(head, 7.5f, accentGlow, 3);
        }

        // Three rings start 0.18 seconds apart and grow from radius 130 to 340 over 1.2 seconds
        // while fading. For example, at _shock 0.5 the first ring has u ≈ 0.42 and a radius of
        // about 217.
        if (_shock >= 0)                     // Shockwave rings on completion
            for (var k = 0; k < 3; k++)
            {
                var t = _shock - k * 0.18f;
                if (t < 0 || t > 1.2f) continue;
                var u = t / 1.2f;
                ds.DrawCircle(c, 130 + u * 210, Hud.A(Hud.Green, (1 - u) * 0.8), 3 * (1 - u) + 0.5f);
            }

        // Resetting the transform keeps the layout scale from carrying over in the drawing
        // session.
        ds.Transform = Matrix3x2.Identity;
    }

    /// <summary>
    /// The inner colour is held until 75 percent of the radius and only then blends to the outer
    /// colour.
    /// </summary>
    private static CanvasGradientStop[] Colors(Color inner, Color outer) =>
    [
        new CanvasGradientStop { Position = 0, Color = inner },
        new CanvasGradientStop { Position = 0.75f, Color = inner },
        new CanvasGradientStop { Position = 1, Color = outer },
    ];
}
