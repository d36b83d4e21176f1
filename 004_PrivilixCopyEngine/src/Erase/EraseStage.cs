namespace Privilix.CopyEngine.Erase;

/// <summary>Where an erase run is.</summary>
public enum EraseStage
{
    Overwriting,
    Verifying,
    Scrubbing,
    Deleting,
    Completed,
}
