namespace Privilix.Licensing;

/// <summary>The payload of a signed licence token: what this device may do, and until when.</summary>
public sealed record LicenseClaims
{
    /// <summary>The Device ID the token was issued to (<see cref="DeviceFingerprint.DeviceId"/>).</summary>
    public string DeviceId { get; init; } = string.Empty;

    public Edition Edition { get; init; }

    /// <summary>The granted feature names (<see cref="Features"/>).</summary>
    public IReadOnlyList<string> Features { get; init; } = [];

    public bool IsTrial { get; init; }

    /// <summary>End of the licence term or trial; null for a perpetual licence.</summary>
    public DateTimeOffset? UntilUtc { get; init; }

    /// <summary>End of this token's own validity, after which the grace period runs.</summary>
    public DateTimeOffset ExpiresAtUtc { get; init; }

    /// <summary>The last group of the key, for display.</summary>
    public string? KeyHint { get; init; }
}
