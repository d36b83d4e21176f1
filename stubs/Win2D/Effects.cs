// STAND-IN for Win2D's Microsoft.Graphics.Canvas.Effects (not served by NuGet here): the called
// members only; an effect is an image that draws nothing.
namespace Microsoft.Graphics.Canvas.Effects;

public enum EffectBorderMode { Soft, Hard }

public sealed class GaussianBlurEffect : ICanvasImage
{
    public ICanvasImage? Source { get; set; }
    public float BlurAmount { get; set; } = 3;
    public EffectBorderMode BorderMode { get; set; }

    public void Dispose()
    {
    }
}
