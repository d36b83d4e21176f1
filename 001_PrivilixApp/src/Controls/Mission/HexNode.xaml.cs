/*
 * A hex cell that restyles and animates itself from its State. The Glyph, Title and TimeText
 * properties write straight into the named parts when they change, and Title is upper-cased on the
 * way. Each State change calls Apply with the old value. Apply recolors the cell from application
 * brushes and stops any running ping. It starts a looping ping only while Active, and plays a
 * one-shot burst only on a fresh move into Done while loaded.
 */
namespace Privilix.App.Controls.Mission;

using Privilix.App.ViewModels;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;

/// <summary>One stage on the mission track: a hex cell with an icon, a
/// micro-caption and a timestamp. In motion it pings; the instant it finishes
/// it bursts — a one-shot spring so nothing also rests animated.</summary>
public sealed partial class HexNode : Microsoft.UI.Xaml.Controls.UserControl
{
    /// <summary>
    /// The old value is passed so Apply can tell a real transition into Done from a state that was
    /// already Done.
    /// </summary>
    public static readonly DependencyProperty StateProperty =
        DependencyProperty.Register(nameof(State), typeof(StepState), typeof(HexNode),
            new PropertyMetadata(StepState.Pending, (d, e) => ((HexNode)d).Apply((StepState)e.OldValue)));

    public static readonly DependencyProperty GlyphProperty =
        DependencyProperty.Register(nameof(Glyph), typeof(string), typeof(HexNode),
            new PropertyMetadata(string.Empty, (d, e) => ((HexNode)d).Icon.Glyph = (string)e.NewValue));

    public static readonly DependencyProperty TitleProperty =
        DependencyProperty.Register(nameof(Title), typeof(string), typeof(HexNode),
            new PropertyMetadata(string.Empty, (d, e) => ((HexNode)d).Label.Text = ((string)e.NewValue).ToUpperInvariant()));

    public static readonly DependencyProperty TimeTextProperty =
        DependencyProperty.Register(nameof(TimeText), typeof(string), typeof(HexNode),
            new PropertyMetadata(string.Empty, (d, e) => ((HexNode)d).Time.Text = (string)e.NewValue));

    private Storyboard? _ping;

    public HexNode()
    {
        InitializeComponent();
        // Runs Apply with previous equal to the current state, so a node already Done when shown
        // gets its colors but no burst.
        Loaded += (_, _) => Apply(State);
        // Stops the endless ping once the control leaves the tree; the Loaded handler starts a new
        // one if it is still Active.
        Unloaded += (_, _) => _ping?.Stop();
    }

    public StepState State { get => (StepState)GetValue(StateProperty); set => SetValue(StateProperty, value); }
    public string Glyph { get => (string)GetValue(GlyphProperty); set => SetValue(GlyphProperty, value); }
    public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
    public string TimeText { get => (string)GetValue(TimeTextProperty); set => SetValue(TimeTextProperty, value); }

    private static Brush Res(string key) => (Brush)Application.Current.Resources[key];

    private void Apply(StepState previous)
    {
        // Pending, and any state not listed, falls to the default: a neutral line stroke on a
        // white fill with dim ink.
        var (stroke, fill, ink) = State switch
        {
            StepState.Active => (Res("HudBlueBrush"), Res("HudBlueSoftBrush"), Res("HudBlueBrush")),
            StepState.Done => (Res("HudGreenBrush"), Res("HudGreenSoftBrush"), Res("HudGreenBrush")),
            StepState.Failed => (Res("HudRedBrush"), Res("HudRedSoftBrush"), Res("HudRedBrush")),
            _ => (Res("HudLine2Brush"), (Brush)new SolidColorBrush(Microsoft.UI.Colors.White), Res("HudText3Brush"))
        };
        Hex.Stroke = stroke;
        Hex.Fill = fill;
        Icon.Foreground = ink;
        Label.Foreground = ink;
        Ping.Stroke = stroke;

        // The old ping is stopped and hidden first, so leaving Active leaves the ring invisible
        // rather than frozen mid-pulse.
        _ping?.Stop();
        Ping.Opacity = 0;
        if (State == StepState.Active)
        {
            // A fresh storyboard is built on each Apply while Active, and it replaces the
            // reference that Unloaded stops.
            _ping = new Storyboard { RepeatBehavior = RepeatBehavior.Forever };
            // Outward: the ring grows from 0.7 to 1.45 while its opacity falls 0.8→0.
            Add(_ping, Ping, "Opacity", 0.8, 0, 1.6);
            Add(_ping, PingScale, "ScaleX", 0.7, 1.45, 1.6);
            Add(_ping, PingScale, "ScaleY", 0.7, 1.45, 1.6);
            _ping.Begin();
        }

        // The finish burst — one-shot, strong spring, returns to rest.
        if (State == StepState.Done && previous != StepState.Done && IsLoaded)
        {
            // Scales from 1.35 down to 1 over 0.6 s. The ease-out BackEase with amplitude 0.6 dips
            // slightly past 1 before it settles at rest.
            var burst = new Storyboard();
            var ease = new BackEase { EasingMode = Microsoft.UI.Xaml.Media.Animation.EasingMode.EaseOut, Amplitude = 0.6 };
            Add(burst, BurstScale, "ScaleX", 1.35, 1, 0.6, ease);
            Add(burst, BurstScale, "ScaleY", 1.35, 1, 0.6, ease);
            burst.Begin();
        }
    }

    private static void Add(Storyboard sb, DependencyObject target, string property, double from, double to, double seconds,
        EasingFunctionBase? ease = null)
    {
        // With no easing given, a cubic ease-out is used, so each animation slows toward its To
        // value.
        var animation = new DoubleAnimation { From = from, To = to, Duration = TimeSpan.FromSeconds(seconds),
            EasingFunction = ease ?? new CubicEase { EasingMode = Microsoft.UI.Xaml.Media.Animation.EasingMode.EaseOut } };
        Storyboard.SetTarget(animation, target);
        Storyboard.SetTargetProperty(animation, property);
        sb.Children.Add(animation);
    }
}
