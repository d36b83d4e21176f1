using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.UI.Xaml;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Controls;
using Privilix.App.Helpers;
using Privilix.App.Services;
using Privilix.Licensing;
using Windows.Foundation;

namespace Privilix.App.Controls.Mission;

/// <summary>
/// Base of the Win2D layers: a canvas with a frame clock. While the motion level reaches
/// <see cref="RequiredLevel"/> the clock runs at the rate given to the constructor; below it the
/// layer redraws <see cref="StillFramesPerSecond"/> times a second (0: only on
/// <see cref="RequestFrame"/>), or is hidden when <see cref="HideWhenStill"/>.
/// </summary>
public abstract class Win2DHost : UserControl
{
    private readonly int _fps;
    private readonly CanvasControl _canvas = new();
    private readonly DispatcherQueueTimer _timer;
    private DateTimeOffset _last = DateTimeOffset.UtcNow;

    protected Win2DHost(int fps)
    {
        _fps = Math.Max(1, fps);
        _timer = DispatcherQueue.GetForCurrentThread().CreateTimer();
        _timer.Tick += (_, _) => Tick();
        _canvas.Draw += (sender, args) => OnDraw(sender, args.DrawingSession, sender.Size);
        Content = _canvas;
        IsHitTestVisible = false;
        Loaded += (_, _) =>
        {
            MotionService.LevelChanged += OnLevelChanged;
            Apply();
        };
        Unloaded += (_, _) =>
        {
            MotionService.LevelChanged -= OnLevelChanged;
            _timer.Stop();
            _canvas.RemoveFromVisualTree();
        };
    }

    /// <summary>Redraws a second while the layer is still; 0 redraws only on request.</summary>
    protected virtual double StillFramesPerSecond => 0;

    /// <summary>The motion level from which the layer animates.</summary>
    protected virtual MotionLevel RequiredLevel => MotionLevel.Professional;

    /// <summary>Whether the layer is hidden while still.</summary>
    protected virtual bool HideWhenStill => false;

    public MotionLevel Level => MotionService.Level;

    public bool IsAnimating => Level >= RequiredLevel;

    /// <summary>Draws one frame soon, also while still.</summary>
    public void RequestFrame() => _canvas.Invalidate();

    /// <summary>Advances the layer's state by <paramref name="dt"/> seconds.</summary>
    protected abstract void OnUpdate(float dt);

    protected abstract void OnDraw(ICanvasResourceCreator creator, CanvasDrawingSession ds, Size size);

    private void OnLevelChanged(object? sender, EventArgs e) => Apply();

    private void Apply()
    {
        var animating = IsAnimating;
        if (HideWhenStill)
            _canvas.Visibility = Formatters.VisibleIf(animating);
        var rate = animating ? _fps : StillFramesPerSecond;
        _timer.Stop();
        if (rate > 0)
        {
            _timer.Interval = TimeSpan.FromSeconds(1 / rate);
            _last = DateTimeOffset.UtcNow;
            _timer.Start();
        }
        RequestFrame();
    }

    private void Tick()
    {
        var now = DateTimeOffset.UtcNow;
        // A long stall (sleep, a busy UI thread) advances by at most a quarter second.
        var dt = (float)Math.Min((now - _last).TotalSeconds, 0.25);
        _last = now;
        OnUpdate(dt);
        _canvas.Invalidate();
    }
}
