using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Privilix.App.Helpers;
using Windows.Foundation;

namespace Privilix.App.Controls;

/// <summary>
/// A ring that fills clockwise from twelve o'clock with <see cref="Value"/> (0..1). Its middle
/// shows <see cref="ValueText"/>, or the value as a percentage when that is empty and
/// <see cref="ShowPercent"/> is on, with <see cref="Label"/> under it.
/// </summary>
public sealed partial class RingGauge : UserControl
{
    public static readonly DependencyProperty ValueProperty = Register(nameof(Value), typeof(double), 0d);
    public static readonly DependencyProperty ThicknessProperty = Register(nameof(Thickness), typeof(double), 8d);
    public static readonly DependencyProperty StrokeProperty = Register(nameof(Stroke), typeof(Brush), null);
    public static readonly DependencyProperty LabelProperty = Register(nameof(Label), typeof(string), string.Empty);
    public static readonly DependencyProperty ValueTextProperty = Register(nameof(ValueText), typeof(string), string.Empty);
    public static readonly DependencyProperty ShowPercentProperty = Register(nameof(ShowPercent), typeof(bool), true);

    public RingGauge()
    {
        InitializeComponent();
        SizeChanged += (_, _) => Update();
        Loaded += (_, _) => Update();
    }

    public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
    public double Thickness { get => (double)GetValue(ThicknessProperty); set => SetValue(ThicknessProperty, value); }
    public Brush? Stroke { get => (Brush?)GetValue(StrokeProperty); set => SetValue(StrokeProperty, value); }
    public string Label { get => (string)GetValue(LabelProperty); set => SetValue(LabelProperty, value); }
    public string ValueText { get => (string)GetValue(ValueTextProperty); set => SetValue(ValueTextProperty, value); }
    public bool ShowPercent { get => (bool)GetValue(ShowPercentProperty); set => SetValue(ShowPercentProperty, value); }

    private double Diameter => Math.Max(0, Math.Min(ActualWidth, ActualHeight));

    /// <summary>Centres the square track in a control that is wider or taller than it.</summary>
    public Microsoft.UI.Xaml.Thickness TrackMargin => new((ActualWidth - Diameter) / 2, (ActualHeight - Diameter) / 2,
        (ActualWidth - Diameter) / 2, (ActualHeight - Diameter) / 2);

    public double ValueFontSize => Math.Max(10, Diameter * 0.22);

    public Visibility LabelVisibility => Formatters.VisibleIfNotEmpty(Label);

    private static DependencyProperty Register(string name, Type type, object? initial) =>
        DependencyProperty.Register(name, type, typeof(RingGauge), new PropertyMetadata(initial, (d, _) => ((RingGauge)d).Update()));

    private void Update()
    {
        if (Track is null) return;
        Track.Margin = TrackMargin;
        Track.StrokeThickness = Thickness;
        Arc.StrokeThickness = Thickness;
        if (Stroke is not null) Arc.Stroke = Stroke;
        ValueLabel.FontSize = ValueFontSize;
        ValueLabel.Text = !string.IsNullOrEmpty(ValueText) ? ValueText : ShowPercent ? Formatters.Percent(Math.Clamp(Value, 0, 1)) : string.Empty;
        LabelText.Text = Label;
        LabelText.Visibility = LabelVisibility;
        Arc.Data = ArcGeometry();
    }

    /// <summary>The filled part of the ring, on the centre line of the track; none at zero.</summary>
    private Geometry? ArcGeometry()
    {
        var fraction = Math.Clamp(Value, 0, 1);
        var radius = (Diameter - Thickness) / 2;
        if (fraction <= 0 || radius <= 0) return null;
        // A closed circle cannot be one arc segment, so a full ring stops just short of the start.
        var angle = Math.Min(fraction, 0.9999) * 2 * Math.PI;
        var centre = new Point(ActualWidth / 2, ActualHeight / 2);
        var start = new Point(centre.X, centre.Y - radius);
        var end = new Point(centre.X + radius * Math.Sin(angle), centre.Y - radius * Math.Cos(angle));
        var figure = new PathFigure { StartPoint = start, IsClosed = false, IsFilled = false };
        figure.Segments.Add(new ArcSegment
        {
            Point = end,
            Size = new Size(radius, radius),
            SweepDirection = SweepDirection.Clockwise,
            IsLargeArc = angle > Math.PI,
        });
        var geometry = new PathGeometry();
        geometry.Figures.Add(figure);
        return geometry;
    }
}
