// STAND-IN for Win2D's Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl (not served by NuGet
// here): a XAML element that raises Draw with a drawing session that draws nothing.
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.Foundation;

namespace Microsoft.Graphics.Canvas.UI.Xaml;

public sealed class CanvasDrawEventArgs : EventArgs
{
    public CanvasDrawEventArgs(CanvasDrawingSession drawingSession) => DrawingSession = drawingSession;

    public CanvasDrawingSession DrawingSession { get; }
}

public sealed class CanvasControl : UserControl, ICanvasResourceCreator
{
    public event TypedEventHandler<CanvasControl, CanvasDrawEventArgs>? Draw;

    public Size Size => new(ActualWidth, ActualHeight);

    /// <summary>Asks for a redraw: Draw is raised once with a new session.</summary>
    public void Invalidate()
    {
        using var session = new CanvasDrawingSession();
        Draw?.Invoke(this, new CanvasDrawEventArgs(session));
    }

    public void RemoveFromVisualTree()
    {
        Draw = null;
    }
}
