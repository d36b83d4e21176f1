using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Shapes;
using Privilix.App.Services;
using Privilix.Licensing;

namespace Privilix.App.Controls.Mission;

/// <summary>
/// A status LED: a small lit dot with a translucent halo. The halo brush is the
/// same Fill at 0.18, so the light-component color comes from one place (the
/// status color).
///
/// <para>The blink is quick at <c>Standard</c>, slow and shallow at <c>Basic</c>;
/// at <c>Off</c> the dot is static (state is still shown).</para>
/// </summary>
public sealed class Led : UserControl
{
    public static readonly DependencyProperty IsOnProperty = DependencyProperty.Register(
        nameof(IsOn), typeof(bool), typeof(Led),
        new PropertyMetadata(false, (d, _) => ((Led)d).Apply()));

    public static readonly DependencyProperty ColorProperty = DependencyProperty.Register(
        nameof(Color), typeof(Brush), typeof(Led),
        new PropertyMetadata(null, (d, _) => ((Led)d).Apply()));

    private readonly Ellipse _halo;
    private readonly Ellipse _dot;
    private readonly Storyboard _blink;

    private readonly DoubleAnimation _blinkAnimation;

    public Led()
    {
        _halo = new Ellipse { Width = 18, Height = 18, Opacity = 0 };
        _dot = new Ellipse { Width = 10, Height = 10 };

        // AutoReverse plus Forever makes one blink a dim and a brighten, 360 ms at Standard.
        _blink = new Storyboard { RepeatBehavior = RepeatBehavior.Forever, AutoReverse = true };
        _blinkAnimation = new DoubleAnimation { From = 1, To = 0.25, Duration = TimeSpan.FromMilliseconds(180) };
        Storyboard.SetTarget(_blinkAnimation, _dot);
        Storyboard.SetTargetProperty(_blinkAnimation, nameof(Ellipse.Opacity));
        _blink.Children.Add(_blinkAnimation);

        var grid = new Grid { Width = 18, Height = 18 };
        grid.Children.Add(_halo);
        grid.Children.Add(_dot);
        Content = grid;

        // Subscribing on Loaded, not in the constructor, keeps the static event from holding
        // unloaded LEDs alive.
        Loaded += (_, _) => { MotionService.LevelChanged += OnLevelChanged; Apply(); };
        Unloaded += (_, _) => { MotionService.LevelChanged -= OnLevelChanged; _blink.Stop(); };
    }

    // A named handler, so Unloaded can unsubscribe the same delegate.
    private void OnLevelChanged(object? sender, EventArgs e) => Apply();

    public bool IsOn
    {
        get => (bool)GetValue(IsOnProperty);
        set => SetValue(IsOnProperty, value);
    }

    public Brush? Color
    {
        get => (Brush?)GetValue(ColorProperty);
        set => SetValue(ColorProperty, value);
    }

    private void Apply()
    {
        // With no Color set, the lit state falls back to DodgerBlue.
        var color = Color ?? new SolidColorBrush(Colors.DodgerBlue);
        // The off dot uses a fixed light grey, not the status color; only the halo keeps it.
        _dot.Fill = IsOn ? color : new SolidColorBrush(Windows.UI.Color.FromArgb(255, 203, 213, 225));
        _halo.Fill = color;
        _halo.Opacity = IsOn ? 0.18 : 0;

        var level = MotionService.Level;
        if (IsOn && level > MotionLevel.Off)
        {
            // Stop before changing Duration and To so the new timing takes effect on restart.
            _blink.Stop();
            _blinkAnimation.Duration = TimeSpan.FromMilliseconds(level == MotionLevel.Standard ? 180 : 900);
            // Basic dims only to 0.55 over 900 ms, a slower and shallower pulse.
            _blinkAnimation.To = level == MotionLevel.Standard ? 0.25 : 0.55;
            _blink.Begin();
        }
        else
        {
            _blink.Stop();
            // Stopping can leave the dot at a mid-blink opacity, so it is reset to fully lit.
            _dot.Opacity = 1;
        }
    }
}
