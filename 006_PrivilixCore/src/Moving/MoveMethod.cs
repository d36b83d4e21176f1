namespace Privilix.Core.Moving;

/// <summary>How the files move. None is zero, so a request that chose nothing cannot run.</summary>
public enum MoveMethod
{
    None,
    /// <summary>Copy, verify, re-register, then remove the old files.</summary>
    Verified,
    /// <summary>Hyper-V's own storage migration.</summary>
    Live,
    // Other spellings callers use for the two methods.
    Copy = Verified,
    Transfer = Verified,
    HyperV = Live,
    LiveMigration = Live,
}
