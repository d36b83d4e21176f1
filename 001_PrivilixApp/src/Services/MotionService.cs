using Microsoft.UI.Dispatching;
using Privilix.Licensing;
using Windows.UI.ViewManagement;

namespace Privilix.App.Services;

/// <summary>
/// The motion level every animated control follows: the presentation policy (licence or update check), lowered to
/// Minimal when Windows has animations switched off. Changes are raised on the UI thread.
/// </summary>
public static class MotionService
{
    private static PlatformService? _platform;

    public static MotionLevel Level { get; private set; } = ClientPolicy.Default.Motion;

    public static event EventHandler? LevelChanged;

    /// <summary>Follows the licence's policy from now on; called once at start.</summary>
    public static void Attach(PlatformService platform, DispatcherQueue dispatcher)
    {
        _platform = platform;
        platform.License.PolicyChanged += (_, _) => dispatcher.TryEnqueue(Update);
        platform.Updates.PolicyChanged += (_, _) => dispatcher.TryEnqueue(Update);
        Update();
    }

    private static void Update()
    {
        var policy = _platform?.Policy ?? ClientPolicy.Default;
        var level = policy.Effective(null, new UISettings().AnimationsEnabled);
        if (level == Level)
            return;
        Level = level;
        LevelChanged?.Invoke(null, EventArgs.Empty);
    }
}
