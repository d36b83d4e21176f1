using Windows.UI;

namespace Privilix.App.Controls.Mission;

/// <summary>The HUD palette the Win2D layers draw with; App.xaml's Hud* resources use the same colours.</summary>
public static class Hud
{
    public static readonly Color Blue = Color.FromArgb(255, 0x3B, 0x82, 0xF6);
    public static readonly Color BlueLight = Color.FromArgb(255, 0x93, 0xC5, 0xFD);
    public static readonly Color Indigo = Color.FromArgb(255, 0x63, 0x66, 0xF1);
    public static readonly Color IndigoLight = Color.FromArgb(255, 0xA5, 0xB4, 0xFC);
    public static readonly Color Green = Color.FromArgb(255, 0x22, 0xC5, 0x5E);
    public static readonly Color GreenLight = Color.FromArgb(255, 0x86, 0xEF, 0xAC);
    public static readonly Color Red = Color.FromArgb(255, 0xEF, 0x44, 0x44);
    public static readonly Color RedLight = Color.FromArgb(255, 0xFC, 0xA5, 0xA5);
    public static readonly Color Slate = Color.FromArgb(255, 0x64, 0x74, 0x8B);
    public static readonly Color Ink = Color.FromArgb(255, 0x0F, 0x17, 0x2A);

    /// <summary>The colour at the given opacity (0–1, clamped), times its own alpha.</summary>
    public static Color A(Color color, double opacity) =>
        Color.FromArgb((byte)Math.Round(color.A * Math.Clamp(opacity, 0, 1)), color.R, color.G, color.B);
}
