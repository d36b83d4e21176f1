// STAND-IN for Win2D's Microsoft.Graphics.Canvas.Text (not served by NuGet here): the called
// members only; a text format holds its settings.
using Windows.UI.Text;

namespace Microsoft.Graphics.Canvas.Text;

public enum CanvasHorizontalAlignment { Left, Right, Center, Justified }

public enum CanvasVerticalAlignment { Top, Bottom, Center }

public enum CanvasWordWrapping { Wrap, NoWrap, EmergencyBreak, WholeWord, Character }

public sealed class CanvasTextFormat : IDisposable
{
    public string FontFamily { get; set; } = "Segoe UI";
    public float FontSize { get; set; } = 20;
    public FontWeight FontWeight { get; set; }
    public CanvasHorizontalAlignment HorizontalAlignment { get; set; }
    public CanvasVerticalAlignment VerticalAlignment { get; set; }
    public CanvasWordWrapping WordWrapping { get; set; }

    public void Dispose()
    {
    }
}
