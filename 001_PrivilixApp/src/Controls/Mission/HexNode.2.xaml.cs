/*
 * Renders one pipeline step as a hexagon with an icon, an upper-cased title and a time line, all
 * styled by its State. Any State change calls Apply with the old value. Loaded calls Apply again
 * with the current State as both values, so the visuals are set even if State was assigned before
 * loading. Apply takes its brushes from application resources, runs the looping ping only for
 * Active, and plays a one-off scale burst only on a real move into Done while loaded. Unloaded
 * stops the ping.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Windows.UI;
using Privilix.App.ViewModels;

namespace Privilix.App.Controls.Mission;

/// <summary>The pipeline hex — mock 07's .hx: shell, ping ring
/// and a burst when the step completes (the mock's animepop).</summary>
public sealed partial class HexNode : UserControl
{
    /// <summary>
    /// Passing the old value lets Apply tell a live transition from a repeat: Active to Done
    /// bursts, but Done to Done does not.
    /// </summary>
    public static readonly DependencyProperty StateProperty = DependencyProperty.Register(
        nameof(State), typeof(StepState), typeof(HexNode),
        new PropertyMetadata(StepState.Pending, (d, e) => ((HexNode)d).Apply((StepState)e.OldValue)));

    public static readonly DependencyProperty GlyphProperty = DependencyProperty.Register(
        nameof(Glyph), typeof(string), typeof(HexNode),
        new PropertyMetadata(string.Empty, (d, e) => ((HexNode)d).Icon.Glyph = (string)e.NewValue));

    public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
        nameof(Title), typeof(string), typeof(HexNode),
        new PropertyMetadata(string.Empty, (d, e) => ((HexNode)d).Label.Text = ((string)e.NewValue).ToUpperInvariant()));

    public static readonly DependencyProperty TimeTextProperty = DependencyProperty.Register(
        nameof(TimeText), typeof(string), typeof(HexNode),
        new PropertyMetadata(string.Empty, (d, e) => ((HexNode)d).Time.Text = (string)e.NewValue));

    private Storyboard? _ping;

    public HexNode()
    {
        InitializeComponent();
        Loaded += (_, _) => Apply(State);
        // The repeating ping must die with the node — otherwise it keeps animating
        // the tree after the owner view is replaced.
        Unloaded += (_, _) => _ping?.Stop();
    }

    public StepState State
    {
        get => (StepState)GetValue(StateProperty);
        set => SetValue(StateProperty, value);
    }

    public string Glyph
    {
        get => (string)GetValue(GlyphProperty);
        set => SetValue(GlyphProperty, value);
    }

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public string TimeText
    {
        get => (string)GetValue(TimeTextProperty);
        set => SetValue(TimeTextProperty, value);
    }

    private static Brush Res(string key) => (Brush)Application.Current.Resources[key];

    private void Apply(StepState previous)
    {
        // Any state other than Active, Done or Failed, including Pending, gets the line stroke, a
        // white fill and the muted text brush; the icon and label share the glyph brush.
        var (stroke, fill, glyph) = State switch
        {
            StepState.Active => (Res("HudBlueBrush"), Res("HudBlueSoftBrush"), Res("HudBlueBrush")),
            StepState.Done => (Res("HudGreenBrush"), Res("HudGreenSoftBrush"), Res("HudGreenBrush")),
            StepState.Failed => (Res("HudRedBrush"), Res("HudRedSoftBrush"), Res("HudRedBrush")),
            _ => (Res("HudLine2Brush"), (Brush)new SolidColorBrush(Colors.White), Res("HudText3Brush")),
        };

        Hex.Stroke = stroke;
        Hex.Fill = fill;
        Icon.Foreground = glyph;
        Label.Foreground = glyph;

        Ping.Stroke = stroke;
        // Stopping first means repeated Apply calls, such as a State change followed by Loaded,
        // never leave two pings running. Every non-Active state ends with the ring hidden at
        // opacity 0.
        _ping?.Stop();
        Ping.Opacity = 0;
        if (State == StepState.Active)
        {
            // Each 1.6 s cycle fades the ring from 0.8 to 0 while it grows from 0.7 to 1.45 scale,
            // then starts again.
            _ping = new Storyboard { RepeatBehavior = RepeatBehavior.Forever };
            Add(_ping, Ping, "Opacity", 0.8, 0, 1.6);
            Add(_ping, PingScale, "ScaleX", 0.7, 1.45, 1.6);
            Add(_ping, PingScale, "ScaleY", 0.7, 1.45, 1.6);
            _ping.Begin();
        }

        // The burst reads as a state *change*, so it only fires on a live transition
        // — a node rebuilt already-Done (tab switch, reload) just shows its static mark.
        if (State == StepState.Done && previous != StepState.Done && IsLoaded)
        {
            // The hex starts at 1.35 scale and settles to 1 over 0.6 s; the back ease overshoots
            // past 1 before it rests.
            var burst = new Storyboard();
            var ease = new BackEase { EasingMode = EasingMode.EaseOut, Amplitude = 0.6 };
            Add(burst, BurstScale, "ScaleX", 1.35, 1, 0.6, ease);
            Add(burst, BurstScale, "ScaleY", 1.35, 1, 0.6, ease);
            burst.Begin();
        }
    }

    /// <summary>
    /// Builds one DoubleAnimation from the start value to the end value over the given seconds,
    /// defaulting to a cubic ease-out. It binds the animation to the target's property by name and
    /// appends it to the storyboard, which the caller then starts.
    /// </summary>
    private static void Add(Storyboard sb, DependencyObject target, string property, double from, double to, double seconds, EasingFunctionBase? ease = null)
    {
        var animation = new DoubleAnimation
        {
            From = from,
            To = to,
            Duration = TimeSpan.FromSeconds(seconds),
            EasingFunction = ease ?? new CubicEase { EasingMode = EasingMode.EaseOut },
        };
        Storyboard.SetTarget(animation, target);
        Storyboard.SetTargetProperty(animation, property);
        sb.Children.Add(animation);
    }
}
