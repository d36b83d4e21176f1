namespace Privilix.Licensing;

/// <summary>
/// Everything the client keeps between runs. It never holds a private key, a customer
/// secret or anything related to billing — only the signed capability token and the
/// bookkeeping needed to enforce the offline trial fairly.
/// </summary>
public sealed record LicenseRecord
{
    /// <summary>
    /// A null token means no license. Evaluate then decides between a local trial, the free edition
    /// and the checking state.
    /// </summary>
    public string? Token { get; set; }
    public string InstallId { get; set; } = string.Empty;

    /// <summary>Set the first time the local trial runs, so a restart can't restart the clock.</summary>
    public DateTimeOffset? LocalTrialStarted { get; set; }

    /// <summary>Highest observed time — used to notice a clock that was set backwards.</summary>
    public DateTimeOffset LastSeen { get; set; }
    /// <summary>
    /// This is the time of the last parsed server answer, or of a local decision. Both the
    /// heartbeat schedule and the device-drift grace period count from it.
    /// </summary>
    public DateTimeOffset? LastHeartbeat { get; set; }
    public string? LastHeartbeatError { get; set; }

    /// <summary>
    /// Only an Ok heartbeat with a token clears this flag.
    /// </summary>
    public bool ClockRollbackDetected { get; set; }

    public string Channel { get; set; } = "stable";

    /// <summary>Crash/telemetry opt-in. Off until the customer consents.</summary>
    public bool TelemetryOptIn { get; set; }
}
