namespace Privilix.Licensing;

/// <summary>Where the licence state lives on this machine.</summary>
public interface ISecureStore
{
    /// <summary>Loads the stored licence state, if any.</summary>
    LicenseRecord? Load();

    /// <summary>
    /// Replaces whatever record was stored before.
    /// </summary>
    void Save(LicenseRecord record);
}

/// <summary>How an activation was obtained.</summary>
public enum LicenseStanding
{
    /// <summary>
    /// Default value, so an unset standing reads as Unknown.
    /// </summary>
    Unknown,

    Trial,
    Licensed,
    Grace,

    Free,

    // The names the app uses for the same standings.
    None = Unknown,
    Unlicensed = Unknown,
    Activated = Licensed,
    Offline = Grace,
    Locked = Free,
}

/// <summary>Where the update path stands.</summary>
public enum UpdatePhase
{
    Idle,
    Checking,
    UpToDate,
    Available,
    Downloading,
    Verifying,
    Ready,
    Installing,
    Failed,
    Queued = Available,
}
