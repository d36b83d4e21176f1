namespace Privilix.Licensing;

/// <summary>Edition of a key.</summary>
public enum Edition
{
    /// <summary>
    /// Listed first, so an Edition left at its default value is Free.
    /// </summary>
    Free,
    Trial,
    Pro,
    Site,
    Advanced
}

/// <summary>Desktop UI motion intensity.</summary>
public enum MotionLevel
{
    Minimal,
    Professional,
    Showcase,
    // The names the app's controls use, on the three levels above.
    Off = Minimal,
    Standard = Professional,
    Pro = Professional,
    Full = Showcase,
    Expressive = Showcase
}

/// <summary>Desktop UI visual theme.</summary>
public enum VisualTheme
{
    Mission,
    Atlas
}
