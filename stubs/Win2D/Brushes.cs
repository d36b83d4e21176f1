// STAND-IN for Win2D's Microsoft.Graphics.Canvas.Brushes (not served by NuGet here): the called
// members only; brushes keep the properties the app sets and paint nothing.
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

public sealed class CanvasLinearGradientBrush : ICanvasBrush
{
    /// <summary>
    /// Both constructors drop the colors and gradient stops they are given, while Win2D builds a
    /// brush that paints them.
    /// </summary>
    public CanvasLinearGradientBrush(ICanvasResourceCreator resourceCreator, Color startColor, Color endColor)
    {
    }

    public CanvasLinearGradientBrush(ICanvasResourceCreator resourceCreator, CanvasGradientStop[] gradientStops)
    {
    }

    public Vector2 StartPoint { get; set; }
    public Vector2 EndPoint { get; set; }

    public void Dispose()
    {
    }
}

public sealed class CanvasRadialGradientBrush : ICanvasBrush
{
    public CanvasRadialGradientBrush(ICanvasResourceCreator resourceCreator, Color startColor, Color endColor)
    {
    }

    public CanvasRadialGradientBrush(ICanvasResourceCreator resourceCreator, CanvasGradientStop[] gradientStops)
    {
    }

    public Vector2 Center { get; set; }
    public float RadiusX { get; set; }
    public float RadiusY { get; set; }

    public void Dispose()
    {
    }
}
