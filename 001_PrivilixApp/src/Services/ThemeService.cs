using Privilix.Licensing;

namespace Privilix.App.Services;

/// <summary>The visual theme the presentation policy asks for: Mission (HUD) or Atlas.</summary>
public sealed class ThemeService
{
    private readonly PlatformService _platform;

    public ThemeService(PlatformService platform) => _platform = platform;

    public bool IsAtlas => _platform.Policy.Theme == VisualTheme.Atlas;
}
