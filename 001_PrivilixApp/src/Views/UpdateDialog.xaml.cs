/*
 * An update dialog whose code builds its display text and runs a looping ripple animation. The
 * constructor loads the brand image from the app's Assets folder when that file exists. Static
 * helpers turn the version, package text, phase and readiness into the facts line, the status line
 * and the bar brush. OnOpened builds and starts a storyboard kept in _ripple, and OnClosed stops
 * it, so the storyboard exists only once the dialog has opened.
 */
using Privilix.App.Helpers;
using Privilix.App.Services;
using Privilix.Licensing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Privilix.App.Views;

/// <summary>
/// A newer version is ready. Shows the download progress, the package facts
/// and the release notes; installing is enabled once the package is ready.
/// </summary>
public sealed partial class UpdateDialog : ContentDialog
{
    public PlatformService Platform { get; } = App.GetService<PlatformService>();

    /// <summary>
    /// ToString(3) keeps three parts, such as 2.4.1; a null version yields an empty string.
    /// </summary>
    public string CurrentVersion { get; } = Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? string.Empty;

    private Storyboard? _ripple;

    public UpdateDialog()
    {
        InitializeComponent();

        var path = System.IO.Path.Combine(AppContext.BaseDirectory, "Assets", "Privilix-256.png");
        // The image is optional; when the file is missing, BrandMark keeps whatever source the
        // markup gives it.
        if (File.Exists(path))
        {
            BrandMark.Source = new BitmapImage(new Uri(path));
        }
    }

    /// <summary>
    /// The small facts under the headline: where this PC stands, what the
    /// package is, when it was published.
    /// </summary>
    public static string FactsLine(string current, string package, string published)
    {
        // The first " · " segment is dropped and the rest counts as notes, so "Setup.msi · 42 MB ·
        // signed" yields "42 MB · signed".
        string[] parts = package.Split(" · ");
        string notes = parts.Length > 1 ? string.Join(" · ", parts.Skip(1)) : string.Empty;
        var shown = new List<string> { "You have " + current };
        if (notes.Length > 0)
        {
            shown.Add(notes);
        }
        // A dash counts as no date, like null or empty.
        if (!string.IsNullOrEmpty(published) && published != "—")
        {
            shown.Add("published " + published);
        }
        return string.Join(" · ", shown);
    }

    /// <summary>
    /// The status line under the headline: the update phase, with progress,
    /// speed and time left while downloading.
    /// </summary>
    public static string StatusLine(UpdatePhase phase, string percent, string speed, string eta) => phase switch
    {
        UpdatePhase.Queued => "Waiting to download",
        UpdatePhase.Downloading => speed == "—" ? $"Downloading · {percent}" : $"Downloading · {percent} · {speed} · {eta} left",
        UpdatePhase.Verifying => "Verifying the package and its signature…",
        UpdatePhase.Ready => "Downloaded and verified · ready to install",
        UpdatePhase.Installing => "Handing over to the installer…",
        UpdatePhase.Failed => "The download stopped. Open Updates to try again.",
        _ => "Checking…",
    };

    /// <summary>
    /// Readiness picks the "g" kind, otherwise "b".
    /// </summary>
    public static Brush BarBrush(bool ready) => Formatters.KindBrush(ready ? "g" : "b");

    private void OnOpened(ContentDialog sender, ContentDialogOpenedEventArgs args)
    {
        var seconds = TimeSpan.FromSeconds(2);
        var ease = new CubicEase { EasingMode = EasingMode.EaseOut };
        // The storyboard repeats forever, so it runs until OnClosed stops it.
        _ripple = new Storyboard { RepeatBehavior = RepeatBehavior.Forever };
        // Over the same two seconds, the ring grows from 0.8 to 1.25 scale and fades from 0.7 to
        // fully transparent.
        foreach (var (target, property, from, to) in new (DependencyObject, string, double, double)[]
        {
            (RippleScale, "ScaleX", 0.8, 1.25),
            (RippleScale, "ScaleY", 0.8, 1.25),
            (Ripple, "Opacity", 0.7, 0),
        })
        {
            // Animations marked as dependent run only when this flag is set.
            var animation = new DoubleAnimation { From = from, To = to, Duration = seconds, EasingFunction = ease, EnableDependentAnimation = true };
            Storyboard.SetTarget(animation, target);
            Storyboard.SetTargetProperty(animation, property);
            _ripple.Children.Add(animation);
        }
        _ripple.Begin();
    }

    /// <summary>
    /// _ripple is null if the dialog closes without having opened.
    /// </summary>
    private void OnClosed(ContentDialog sender, ContentDialogClosedEventArgs args) => _ripple?.Stop();
}
