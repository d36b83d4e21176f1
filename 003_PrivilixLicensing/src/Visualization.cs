/*
 * Declares the allowed values for motion level (three) and visual theme (two).
 */
namespace Privilix.Licensing;

// Visualization profile.
public enum MotionLevel { Minimal, Professional, Showcase }
public enum VisualTheme { Mission, Atlas }
