/*
 * Shows a VM state as a tinted pill whose colors come from the Formatters brushes for that state.
 * Transitional states swap the dot and halo for an active spinner. Only Running builds a repeating
 * storyboard that fades and scales the halo. Apply runs on load and on every State change, and it
 * stops any earlier storyboard first, so at most one pulse runs at a time.
 */
using Privilix.App.Helpers;
using Privilix.Core.Models;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;

namespace Privilix.App.Controls;

/// <summary>
/// The VM state as a reading the whole UI can share: a tinted pill with a dot (a spinner while the VM
/// is between steady states) and, for a running VM, a slowly beating halo.
/// </summary>
public sealed partial class StatePill : UserControl
{
    /// <summary>
    /// The default is Off, and the change callback fires only when the value actually changes, so
    /// the Loaded handler also calls Apply to paint the initial state.
    /// </summary>
    public static readonly DependencyProperty StateProperty =
        DependencyProperty.Register(nameof(State), typeof(VmState), typeof(StatePill),
            new PropertyMetadata(VmState.Off, OnStateChanged));

    /// <summary>
    /// Kept so that Apply and Unloaded can stop the current pulse; it stays null for any state
    /// other than Running.
    /// </summary>
    private Storyboard _pulse;

    public StatePill()
    {
        InitializeComponent();
        Loaded += (_, _) => Apply();
        // The storyboard targets our shapes; an unloaded VM row shouldn't keep animating.
        Unloaded += (_, _) => _pulse?.Stop();
    }

    public VmState State
    {
        get => (VmState)GetValue(StateProperty);
        set => SetValue(StateProperty, value);
    }

    private static void OnStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
        ((StatePill)d).Apply();

    private void Apply()
    {
        var state = State;
        var accent = Formatters.StateBrush(state);

        Pill.Background = Formatters.StateSoftBrush(state);
        Text.Text = state.ToDisplayString();
        Text.Foreground = accent;
        Dot.Fill = accent;
        Halo.Fill = accent;
        Spinner.Foreground = accent;

        // Stopping before rebuilding matters, because otherwise a storyboard from an earlier
        // Running state would keep animating the same Halo alongside the new one.
        _pulse?.Stop();
        _pulse = null;

        if (state.IsTransitional())
        {
            Dot.Visibility = Visibility.Collapsed;
            Halo.Visibility = Visibility.Collapsed;
            Spinner.Visibility = Visibility.Visible;
            Spinner.IsActive = true;
            return;
        }

        Spinner.IsActive = false;
        Spinner.Visibility = Visibility.Collapsed;
        Dot.Visibility = Visibility.Visible;
        Halo.Visibility = Visibility.Visible;
        // The halo starts hidden, so steady states other than Running show only the dot; the fade
        // animation lifts it from 0.55 while running.
        Halo.Opacity = 0;

        // Only a running VM earns the beat: a calm signal that the reading is current.
        if (state != VmState.Running)
            return;

        // Centering at (5,5) makes the halo scale about that point rather than its top-left
        // corner, so it grows outward around the dot.
        Halo.RenderTransform = new ScaleTransform { CenterX = 5, CenterY = 5 };

        var fade = new DoubleAnimation
        {
            From = 0.55,
            To = 0,
            Duration = new Duration(System.TimeSpan.FromSeconds(1.6)),
            RepeatBehavior = RepeatBehavior.Forever,
        };
        // Scale animations on a ScaleTransform are dependent animations, and without this flag
        // WinUI does not run them.
        var grow = new DoubleAnimation
        {
            From = 0.7,
            To = 2.0,
            Duration = new Duration(System.TimeSpan.FromSeconds(1.6)),
            RepeatBehavior = RepeatBehavior.Forever,
            EnableDependentAnimation = true,
        };
        var growY = new DoubleAnimation
        {
            From = 0.7,
            To = 2.0,
            Duration = new Duration(System.TimeSpan.FromSeconds(1.6)),
            RepeatBehavior = RepeatBehavior.Forever,
            EnableDependentAnimation = true,
        };

        Storyboard.SetTarget(fade, Halo);
        Storyboard.SetTargetProperty(fade, "Opacity");
        Storyboard.SetTarget(grow, Halo);
        // This property path reaches through RenderTransform, so the ScaleTransform assigned above
        // must be in place before Begin is called.
        Storyboard.SetTargetProperty(grow, "(UIElement.RenderTransform).(ScaleTransform.ScaleX)");
        Storyboard.SetTarget(growY, Halo);
        Storyboard.SetTargetProperty(growY, "(UIElement.RenderTransform).(ScaleTransform.ScaleY)");

        _pulse = new Storyboard();
        _pulse.Children.Add(fade);
        _pulse.Children.Add(grow);
        _pulse.Children.Add(growY);
        _pulse.Begin();
    }
}
