/*
 * Draws a fixed 64-pixel stack of discs with one accent-stroked ring that a storyboard rotates
 * about its centre. Both dependency properties and motion-level changes lead into Apply, which
 * rebuilds the ring's gradient from Accent, dims the ring when idle, and starts or pauses the
 * spin. The control subscribes to the static MotionService.LevelChanged only between Loaded and
 * Unloaded, and it stops the storyboard on unload.
 */
using System;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Shapes;
using Windows.UI;
using Privilix.App.Services;
using Privilix.Licensing;

namespace Privilix.App.Controls.Mission;

/// <summary>
/// The Pro reactor core taken literally: a glowing disc with a thin ring orbiting
/// it, spun by the compositor — strictly Pro, animated only while the step runs.
/// </summary>
public sealed partial class Platter : UserControl
{
    /// <summary>
    /// The only layer that changes after construction: it carries the rotation and gets a new
    /// stroke brush on every Apply.
    /// </summary>
    private readonly Ellipse _ring;
    /// <summary>
    /// Shared by the ring's RenderTransform and the storyboard target, so animating Angle turns the
    /// ring.
    /// </summary>
    private readonly RotateTransform _rotate = new();
    private readonly Storyboard _spin;

    /// <summary>
    /// Any change re-runs Apply, so the opacity and the spin follow the flag at once.
    /// </summary>
    public static readonly DependencyProperty IsSpinningProperty = DependencyProperty.Register(
        nameof(IsSpinning), typeof(bool), typeof(Platter),
        new PropertyMetadata(false, (d, _) => ((Platter)d).Apply()));
    /// <summary>
    /// A change rebuilds the ring gradient from the new colour, keeping only its RGB.
    /// </summary>
    public static readonly DependencyProperty AccentProperty = DependencyProperty.Register(
        nameof(Accent), typeof(Color), typeof(Platter),
        new PropertyMetadata(Color.FromArgb(255, 37, 99, 235), (d, _) => ((Platter)d).Apply()));

    public bool IsSpinning { get => (bool)GetValue(IsSpinningProperty); set => SetValue(IsSpinningProperty, value); }
    public Color Accent { get => (Color)GetValue(AccentProperty); set => SetValue(AccentProperty, value); }

    public Platter()
    {
        // The 0.5,0.5 origin makes the rotation pivot on the ring's centre instead of its top-left
        // corner.
        _ring = new Ellipse { Width = 64, Height = 64, StrokeThickness = 9, RenderTransformOrigin = new(0.5, 0.5) };
        _spin = new Storyboard
        {
            Children =
            {
                new DoubleAnimation { From = 0, To = 360, Duration = TimeSpan.FromSeconds(1.1), EnableDependentAnimation = true },
            },
            RepeatBehavior = RepeatBehavior.Forever,
        };
        // Targets are set in code because the rotate transform has no XAML name to resolve.
        Storyboard.SetTarget(_spin.Children[0], _rotate);
        Storyboard.SetTargetProperty(_spin.Children[0], "Angle");

        _ring.RenderTransform = _rotate;

        // Children paint in list order, so the white 34-pixel disc covers the middle of the ring
        // and the small dot sits on top.
        Content = new Grid
        {
            Width = 64, Height = 64,
            Children =
            {
                new Ellipse { Width = 64, Height = 64, Fill = new SolidColorBrush(Color.FromArgb(255, 241, 243, 255)) },
                _ring,
                new Ellipse
                {
                    Width = 34, Height = 34,
                    Fill = new SolidColorBrush(Microsoft.UI.Colors.White),
                    Stroke = new SolidColorBrush(Color.FromArgb(48, 79, 70, 229)), StrokeThickness = 1,
                },
                new Ellipse { Width = 8, Height = 8, Fill = new SolidColorBrush(Color.FromArgb(90, 79, 70, 229)) },
            },
        };

        // Apply runs here as well because the properties or the motion level may have changed
        // before the control was loaded.
        Loaded += (_, _) =>
        {
            MotionService.LevelChanged += OnLevelChanged;
            Apply();
        };
        Unloaded += (_, _) =>
        {
            MotionService.LevelChanged -= OnLevelChanged;
            _spin.Stop();
        };
    }

    private void OnLevelChanged(object? sender, EventArgs e) => Apply();

    /// <summary>
    /// The gradient fades from alpha 230 to 25 and back up to 120 along the diagonal, so one side
    /// of the ring is brighter and the turning is visible.
    /// </summary>
    private void Apply()
    {
        var c = Accent;
        _ring.Stroke = new LinearGradientBrush
        {
            StartPoint = new(0, 0), EndPoint = new(1, 1),
            GradientStops =
            {
                new GradientStop { Color = Color.FromArgb(230, c.R, c.G, c.B), Offset = 0 },
                new GradientStop { Color = Color.FromArgb(25, c.R, c.G, c.B), Offset = 0.55 },
                new GradientStop { Color = Color.FromArgb(120, c.R, c.G, c.B), Offset = 1 },
            },
        };
        // An idle ring stays drawn but at 45 percent opacity.
        _ring.Opacity = IsSpinning ? 1 : 0.45;

        // Spin is Pro + spinning only — animations are Pro-exclusive and stop
        // when idle so the timer stays still while nothing runs.
        if (IsSpinning && MotionService.Level == MotionLevel.Pro) _spin.Begin();
        else _spin.Pause();
    }
}
