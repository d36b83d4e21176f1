using Microsoft.UI.Dispatching;
using Privilix.Licensing;
using Windows.UI.ViewManagement;

namespace Privilix.App.Services;

/// <summary>
/// The motion level every animated control follows: the licence's presentation policy, lowered to
/// Minimal when Windows has animations switched off. Changes are raised on the UI thread.
/// </summary>
public static class MotionService
{
    private static LicenseManager? _license;

    public static MotionLevel Level { get; private set; } = ClientPolicy.Default.Motion;

    public static event EventHandler? LevelChanged;

    /// <summary>Follows the licence's policy from now on; called once at start.</summary>
    public static void Attach(LicenseManager license, DispatcherQueue dispatcher)
    {
        _license = license;
        license.PolicyChanged += (_, _) => dispatcher.TryEnqueue(Update);
        Update();
    }

    private static void Update()
    {
        var policy = _license?.Policy ?? ClientPolicy.Default;
        var level = policy.Effective(null, new UISettings().AnimationsEnabled);
        if (level == Level)
            return;
        Level = level;
        LevelChanged?.Invoke(null, EventArgs.Empty);
    }
}
