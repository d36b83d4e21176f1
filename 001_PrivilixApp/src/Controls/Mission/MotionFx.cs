using Privilix.App.Services;
using Microsoft.UI.Xaml.Media.Animation;

namespace Privilix.App.Controls.Mission;

/// <summary>Plays a storyboard honouring the Reduce-Motion ladder: at Off
/// the animation is completed at once, so the state it expresses is reached without
/// animating.</summary>
public static class MotionFx
{
    public static void Play(Storyboard storyboard)
    {
        ArgumentNullException.ThrowIfNull(storyboard);
        // Begin runs first so SkipToFill has a started storyboard to jump to its end values.
        storyboard.Begin();
        if (MotionService.Level == Licensing.MotionLevel.Off)
        {
            storyboard.SkipToFill();
        }
    }

    /// <summary>Whether loops (pings, marching lines) should run at all.</summary>
    public static bool LoopsAllowed => MotionService.Level == Licensing.MotionLevel.Standard;
}
