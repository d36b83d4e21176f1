// STAND-IN for Win2D (Microsoft.Graphics.Canvas), which NuGet does not serve here. A renderer is
// not rebuilt: this holds only the members Privilix.App calls, with the same names and shapes, and
// draws nothing. Resources are plain objects; drawing calls are accepted and dropped. Used by the
// off-Windows build; on Windows the app builds against the same stand-in (see Privilix.App.csproj).
using System.Numerics;
using Microsoft.Graphics.Canvas.Brushes;
using Microsoft.Graphics.Canvas.Geometry;
using Microsoft.Graphics.Canvas.Text;
using Windows.Foundation;
using Windows.UI;

namespace Microsoft.Graphics.Canvas;

/// <summary>Anything that can create drawing resources (a canvas control, a device).</summary>
public interface ICanvasResourceCreator
{
}

/// <summary>Something a drawing session can draw as an image.</summary>
public interface ICanvasImage : IDisposable
{
}

/// <summary>Recorded drawing commands, replayed with DrawImage.</summary>
public sealed class CanvasCommandList : ICanvasImage
{
    public CanvasCommandList(ICanvasResourceCreator resourceCreator) => ArgumentNullException.ThrowIfNull(resourceCreator);

    public CanvasDrawingSession CreateDrawingSession() => new();

    public void Dispose()
    {
    }
}

/// <summary>A layer opened by CreateLayer; drawing inside it is faded by its opacity.</summary>
public sealed class CanvasActiveLayer : IDisposable
{
    public void Dispose()
    {
    }
}

/// <summary>A drawing session. Every call is accepted and draws nothing.</summary>
public sealed class CanvasDrawingSession : IDisposable
{
    public Matrix3x2 Transform { get; set; } = Matrix3x2.Identity;

    public CanvasActiveLayer CreateLayer(float opacity, Rect clipRectangle) => new();

    public void DrawImage(ICanvasImage image) { }

    public void DrawLine(Vector2 point0, Vector2 point1, Color color, float strokeWidth = 1, CanvasStrokeStyle? strokeStyle = null) { }
    public void DrawLine(Vector2 point0, Vector2 point1, ICanvasBrush brush, float strokeWidth = 1, CanvasStrokeStyle? strokeStyle = null) { }
    public void DrawLine(float x0, float y0, float x1, float y1, Color color, float strokeWidth = 1, CanvasStrokeStyle? strokeStyle = null) { }

    public void DrawCircle(Vector2 center, float radius, Color color, float strokeWidth = 1, CanvasStrokeStyle? strokeStyle = null) { }

    public void FillCircle(Vector2 center, float radius, Color color) { }
    public void FillCircle(Vector2 center, float radius, ICanvasBrush brush) { }
    public void FillCircle(float x, float y, float radius, Color color) { }
    public void FillCircle(float x, float y, float radius, ICanvasBrush brush) { }

    public void DrawEllipse(Vector2 center, float radiusX, float radiusY, Color color, float strokeWidth = 1, CanvasStrokeStyle? strokeStyle = null) { }

    public void DrawRectangle(float x, float y, float w, float h, Color color, float strokeWidth = 1) { }
    public void FillRectangle(float x, float y, float w, float h, Color color) { }
    public void FillRectangle(float x, float y, float w, float h, ICanvasBrush brush) { }

    public void DrawRoundedRectangle(float x, float y, float w, float h, float radiusX, float radiusY, Color color, float strokeWidth = 1) { }

    public void DrawGeometry(CanvasGeometry geometry, Color color, float strokeWidth = 1, CanvasStrokeStyle? strokeStyle = null) { }
    public void DrawGeometry(CanvasGeometry geometry, ICanvasBrush brush, float strokeWidth = 1, CanvasStrokeStyle? strokeStyle = null) { }
    public void FillGeometry(CanvasGeometry geometry, Color color) { }

    public void DrawText(string text, float x, float y, Color color, CanvasTextFormat format) { }
    public void DrawText(string text, Rect layoutRectangle, Color color, CanvasTextFormat format) { }

    public void Dispose()
    {
    }
}
