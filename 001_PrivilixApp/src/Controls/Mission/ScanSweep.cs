/*
 * Shows a clipped 26-pixel strip of faint bars with a gradient beam that a storyboard slides from
 * just off its left edge to its right edge. Changes to IsActive, the size or the motion level all
 * call Apply. Apply resets the clip to the current width, stops any running sweep, and builds a
 * new storyboard sized to ActualWidth only when the control is active at Pro level. The static
 * LevelChanged subscription lasts from Loaded to Unloaded.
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
using Windows.Foundation;

namespace Privilix.App.Controls.Mission;

/// <summary>
/// A beam of light travelling across the chunk map while verifying — the Pro
/// version of the check. Strictly Pro, compositor-animated, and gone when idle.
/// </summary>
public sealed partial class ScanSweep : UserControl
{
    public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(
        nameof(IsActive), typeof(bool), typeof(ScanSweep),
        new PropertyMetadata(false, (d, _) => ((ScanSweep)d).Apply()));

    public bool IsActive { get => (bool)GetValue(IsActiveProperty); set => SetValue(IsActiveProperty, value); }

    private readonly Grid _root = new() { Height = 26, CornerRadius = new(8) };
    private readonly Rectangle _beam = new() { Width = 70, HorizontalAlignment = HorizontalAlignment.Left };
    private readonly TranslateTransform _move = new();
    /// <summary>
    /// Rebuilt on each Apply because its end point depends on the current width, and null until the
    /// first sweep.
    /// </summary>
    private Storyboard? _sweep;

    public ScanSweep()
    {
        _root.Background = new SolidColorBrush(Color.FromArgb(20, 79, 70, 229));

        var bars = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4, Height = 26 };
        // The 120 bars of 6 pixels with 4-pixel spacing span about 1196 pixels. The Canvas does
        // not squeeze them to the control width, and the clip hides the overflow.
        for (var i = 0; i < 120; i++)
            bars.Children.Add(new Rectangle { Width = 6, Fill = new SolidColorBrush(Color.FromArgb(28, 79, 70, 229)) });
        _root.Children.Add(new Canvas { Children = { bars } });

        _beam.Fill = new LinearGradientBrush
        {
            StartPoint = new(0, 0.5), EndPoint = new(1, 0.5),
            GradientStops =
            {
                new GradientStop { Color = Color.FromArgb(0, 79, 70, 229), Offset = 0 },
                new GradientStop { Color = Color.FromArgb(200, 79, 70, 229), Offset = 0.5 },
                new GradientStop { Color = Color.FromArgb(0, 79, 70, 229), Offset = 1 },
            },
        };
        _beam.RenderTransform = _move;
        _root.Children.Add(_beam);

        Content = _root;

        SizeChanged += (_, _) => Apply();
        Loaded += (_, _) => MotionService.LevelChanged += OnLevelChanged;
        Unloaded += (_, _) =>
        {
            MotionService.LevelChanged -= OnLevelChanged;
            _sweep?.Stop();
        };
    }

    private void OnLevelChanged(object? sender, EventArgs e) => Apply();

    private void Apply()
    {
        // Clipping to the current width hides the bars and beam past the right edge, and negative
        // widths become 0.
        _root.Clip = new RectangleGeometry
        {
            Rect = new Rect(0, 0, Math.Max(0, ActualWidth), 26),
        };

        // The old sweep is stopped first so a rebuild never leaves two storyboards driving the
        // same transform.
        _sweep?.Stop();
        _root.Opacity = IsActive ? 1 : 0.35;

        var animate = IsActive && MotionService.Level == MotionLevel.Pro;
        _beam.Visibility = animate ? Visibility.Visible : Visibility.Collapsed;
        // With a width of 0 there is no track to sweep, so no storyboard is built.
        if (!animate || ActualWidth <= 0) return;

        // Starting at -70, the beam's own width, lets it enter from fully off the left edge, and
        // ending at ActualWidth lets it leave fully past the right edge, once every 1.1 seconds.
        _sweep = new Storyboard
        {
            Children =
            {
                new DoubleAnimation { From = -70, To = ActualWidth, Duration = TimeSpan.FromSeconds(1.1) },
            },
            RepeatBehavior = RepeatBehavior.Forever,
        };
        Storyboard.SetTarget(_sweep.Children[0], _move);
        Storyboard.SetTargetProperty(_sweep.Children[0], "X");
        _sweep.Begin();
    }
}
