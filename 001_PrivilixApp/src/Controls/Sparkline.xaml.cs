using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Privilix.App.Helpers;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using Windows.Foundation;
using Windows.UI;

namespace Privilix.App.Controls;

/// <summary>Inline usage history, self-drawing on any observable run of doubles.</summary>
public sealed partial class Sparkline : UserControl
{
    /// <summary>
    /// Setting a new Values re-subscribes to it when it raises change notifications; a plain array
    /// or list draws once and never redraws on its own.
    /// </summary>
    public static readonly DependencyProperty ValuesProperty =
        DependencyProperty.Register(nameof(Values), typeof(IEnumerable<double>), typeof(Sparkline),
            new PropertyMetadata(null, OnValuesChanged));

    public static readonly DependencyProperty StrokeProperty =
        DependencyProperty.Register(nameof(Stroke), typeof(Brush), typeof(Sparkline),
            new PropertyMetadata(null, OnStyleChanged));

    /// <summary>
    /// Zero or negative means auto-scale to the series' own peak; any positive value fixes the top
    /// of the axis.
    /// </summary>
    public static readonly DependencyProperty MaximumProperty =
        DependencyProperty.Register(nameof(Maximum), typeof(double), typeof(Sparkline),
            new PropertyMetadata(0d, OnStyleChanged));

    /// <summary>Fixed x-axis length: so a young line still starts at the left
    /// edge rather than stretching across a half-empty card, then grows rightward toward "now".</summary>
    public static readonly DependencyProperty CapacityProperty =
        DependencyProperty.Register(nameof(Capacity), typeof(int), typeof(Sparkline),
            new PropertyMetadata(90, OnStyleChanged));

    /// <summary>
    /// At most one collection is subscribed at a time; Observe always unhooks the previous one
    /// before hooking the next.
    /// </summary>
    private INotifyCollectionChanged _observed;

    public Sparkline()
    {
        InitializeComponent();
        // Default tone, only when none was set.
        Stroke ??= (Brush)Application.Current.Resources["AgtInfoBrush"];
        // Loaded re-subscribes because Unloaded dropped the subscription, so a control that is
        // unloaded and reloaded picks its feed back up.
        Loaded += (_, _) =>
        {
            Observe(Values as INotifyCollectionChanged);
            Redraw();
        };
        Unloaded += (_, _) => Observe(null);   // unsubscribe so the ongoing feed doesn't pin us alive
    }

    public IEnumerable<double> Values
    {
        get => (IEnumerable<double>)GetValue(ValuesProperty);
        set => SetValue(ValuesProperty, value);
    }

    public Brush Stroke
    {
        get => (Brush)GetValue(StrokeProperty);
        set => SetValue(StrokeProperty, value);
    }

    public double Maximum
    {
        get => (double)GetValue(MaximumProperty);
        set => SetValue(MaximumProperty, value);
    }

    public int Capacity
    {
        get => (int)GetValue(CapacityProperty);
        set => SetValue(CapacityProperty, value);
    }

    private static void OnValuesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var self = (Sparkline)d;
        self.Observe(e.NewValue as INotifyCollectionChanged);
        self.Redraw();
    }

    private static void OnStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
        ((Sparkline)d).Redraw();

    /// <summary>Re-draws whenever the series mutates.</summary>
    private void Observe(INotifyCollectionChanged collection)
    {
        if (_observed != null)
            _observed.CollectionChanged -= OnCollectionChanged;
        _observed = collection;
        if (_observed != null)
            _observed.CollectionChanged += OnCollectionChanged;
    }

    private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Redraw();

    private void OnSizeChanged(object sender, SizeChangedEventArgs e) => Redraw();

    private void Redraw()
    {
        var w = ActualWidth;
        var h = ActualHeight;
        // Snapshot the series once so the scale, the line and the area all see the same values
        // even if the collection changes mid-draw.
        var values = Values?.ToArray() ?? Array.Empty<double>();

        // A line needs two points, and zero size happens before layout; clear everything so no
        // stale drawing lingers.
        if (w <= 0 || h <= 0 || values.Length < 2)
        {
            Line.Points.Clear();
            Area.Data = null;
            Dot.Visibility = Visibility.Collapsed;
            return;
        }

        // A positive Maximum fixes the axis; otherwise the series scales to its own peak plus headroom,
        // with a tiny floor so an all-zero series doesn't divide by zero.
        var cap = Maximum > 0 ? Maximum : Math.Max(values.Max() * 1.15, 1e-9);
        // The x-axis is a fixed Capacity-wide span, pinned left: index i sits at its true fraction of it,
        // so a young series only fills its own leading slice and grows rightward toward "now" at the
        // right edge rather than stretching a short series to fill a half-empty card. Falls back to the
        // buffer's own span if the series outlives the declared capacity, so nothing clips.
        var span = Math.Max(Capacity - 1, values.Length - 1);
        const double inset = 4;   // keep a pin off the very top/bottom edge

        var points = new PointCollection();
        for (int i = 0; i < values.Length; i++)
        {
            // With the default Capacity 90, span is 89, so 10 values reach only 9/89 of the width
            // and the last point sits near the left.
            var x = (double)i / span * w;
            // Inverted: Y grows downward, so the fuller value sits higher.
            var fraction = Math.Clamp(values[i] / cap, 0, 1);
            // Example: h=40, fraction 0.5 gives y = 40-4-0.5*32 = 20; fraction 0 gives 36 and
            // fraction 1 gives 4.
            var y = h - inset - fraction * (h - inset * 2);
            points.Add(new Point(x, y));
        }
        Line.Points = points;

        // The area is the same silhouette dropped to the baseline; the gradient thins it out so the
        // number, not the chart, stays the thing you read.
        var figure = new PathFigure { StartPoint = new Point(points[0].X, h), IsClosed = true };
        foreach (var p in points)
            figure.Segments.Add(new LineSegment { Point = p });
        // Drop from the last point to the baseline so the closed figure returns along the bottom
        // to its start.
        figure.Segments.Add(new LineSegment { Point = new Point(points[^1].X, h) });
        Area.Data = new PathGeometry { Figures = { figure } };

        // Only a solid brush yields a colour for the fade; any other brush type falls back to a
        // fixed blue.
        var tone = (Stroke as SolidColorBrush)?.Color ?? Microsoft.UI.Colors.DeepSkyBlue;
        Area.Fill = new LinearGradientBrush
        {
            StartPoint = new Point(0, 0),
            EndPoint = new Point(0, 1),
            GradientStops =
            {
                new GradientStop
                {
                    // Top stop at about 35% opacity (byte 89), fading to fully clear at the
                    // baseline.
                    Color = Color.FromArgb((byte)(0.35 * 255), tone.R, tone.G, tone.B),
                    Offset = 0,
                },
                new GradientStop
                {
                    Color = Color.FromArgb(0, tone.R, tone.G, tone.B),
                    Offset = 1,
                },
            },
        };

        var last = points[^1];
        // Offset by half the 7-pixel dot so its centre lands on the newest point.
        Dot.Margin = new Thickness(last.X - 3.5, last.Y - 3.5, 0, 0);
        Dot.Visibility = Visibility.Visible;
    }
}
