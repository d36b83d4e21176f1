// STAND-IN for Win2D's Microsoft.Graphics.Canvas.Geometry (not served by NuGet here): the called
// members only; paths are recorded as nothing and draw nothing.
using System.Numerics;

namespace Microsoft.Graphics.Canvas.Geometry;

public enum CanvasCapStyle { Flat, Square, Round, Triangle }

public enum CanvasLineJoin { Miter, Bevel, Round, MiterOrBevel }

public enum CanvasFigureLoop { Open, Closed }

public sealed class CanvasStrokeStyle : IDisposable
{
    public CanvasCapStyle StartCap { get; set; }
    public CanvasCapStyle EndCap { get; set; }
    public CanvasCapStyle DashCap { get; set; }
    public CanvasLineJoin LineJoin { get; set; }
    public float[] CustomDashStyle { get; set; } = [];

    public void Dispose()
    {
    }
}

public sealed class CanvasPathBuilder : IDisposable
{
    public CanvasPathBuilder(ICanvasResourceCreator resourceCreator) => ArgumentNullException.ThrowIfNull(resourceCreator);

    public void BeginFigure(Vector2 startPoint) { }
    public void AddLine(Vector2 endPoint) { }
    public void AddArc(Vector2 centerPoint, float radiusX, float radiusY, float startAngle, float sweepAngle) { }
    public void EndFigure(CanvasFigureLoop figureLoop) { }

    public void Dispose()
    {
    }
}

public sealed class CanvasGeometry : IDisposable
{
    private CanvasGeometry()
    {
    }

    /// <summary>
    /// Returns an empty geometry that holds none of the builder's figures, while in Win2D the
    /// geometry carries the path that was built.
    /// </summary>
    public static CanvasGeometry CreatePath(CanvasPathBuilder pathBuilder) => new();

    public void Dispose()
    {
    }
}
