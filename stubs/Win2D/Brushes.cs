// STAND-IN for Win2D's Microsoft.Graphics.Canvas.Brushes (not served by NuGet here): the called
// members only; brushes hold their settings and paint nothing.
using System.Numerics;
using Windows.UI;

namespace Microsoft.Graphics.Canvas.Brushes;

public interface ICanvasBrush : IDisposable
{
}

public struct CanvasGradientStop
{
    public float Position;
    public Color Color;
}

public sealed class CanvasSolidColorBrush : ICanvasBrush
{
    public CanvasSolidColorBrush(ICanvasResourceCreator resourceCreator, Color color) => Color = color;

    public Color Color { get; set; }

    public void Dispose()
    {
    }
}

public sealed class CanvasLinearGradientBrush : ICanvasBrush
{
    public CanvasLinearGradientBrush(ICanvasResourceCreator resourceCreator, Color startColor, Color endColor)
        => Stops = [new CanvasGradientStop { Position = 0, Color = startColor }, new CanvasGradientStop { Position = 1, Color = endColor }];

    public CanvasLinearGradientBrush(ICanvasResourceCreator resourceCreator, CanvasGradientStop[] gradientStops) => Stops = gradientStops;

    public CanvasGradientStop[] Stops { get; }
    public Vector2 StartPoint { get; set; }
    public Vector2 EndPoint { get; set; }

    public void Dispose()
    {
    }
}

public sealed class CanvasRadialGradientBrush : ICanvasBrush
{
    public CanvasRadialGradientBrush(ICanvasResourceCreator resourceCreator, Color startColor, Color endColor)
        => Stops = [new CanvasGradientStop { Position = 0, Color = startColor }, new CanvasGradientStop { Position = 1, Color = endColor }];

    public CanvasRadialGradientBrush(ICanvasResourceCreator resourceCreator, CanvasGradientStop[] gradientStops) => Stops = gradientStops;

    public CanvasGradientStop[] Stops { get; }
    public Vector2 Center { get; set; }
    public float RadiusX { get; set; }
    public float RadiusY { get; set; }

    public void Dispose()
    {
    }
}
