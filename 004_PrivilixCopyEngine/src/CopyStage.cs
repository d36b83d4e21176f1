namespace Privilix.CopyEngine;

/// <summary>Where a copy run is. Copy and Readback are the names the move service uses.</summary>
public enum CopyStage
{
    Copying,
    Verifying,
    Completed,
    Copy = Copying,
    Readback = Verifying,
}
