using System.Text.Json.Serialization;

namespace Privilix.Licensing.Api;

/// <summary>Result code for dispatching client logic.</summary>
public enum LicenseStatus
{
    /// <summary>
    /// Ok is the default value, so a response whose Status is never set reads as success.
    /// </summary>
    Ok,
    TrialStarted,
    TrialAlreadyUsed,
    InvalidKey,
    NoSeatsLeft,
    Suspended,
    Revoked,
    Expired,
    DeviceMismatch,
    ClonedHost,
    NotFound,
    Error,
    TrialUsed,
    ServerUnreachable,
    SeatLimit,
    Blocked,
    InvalidToken
}

/// <summary>What a request tells the server about the host it comes from.</summary>
public sealed record HostInfo(string MachineName, string AppVersion, string OsVersion);

/// <summary>Trial start request.</summary>
public sealed record TrialStartRequest(
    DeviceFingerprint Fingerprint,
    string InstallId,
    HostInfo? Host);

/// <summary>Activation request.</summary>
public sealed record ActivateRequest(
    string Key,
    DeviceFingerprint Fingerprint,
    string InstallId,
    HostInfo? Host);

/// <summary>Heartbeat request.</summary>
public sealed record HeartbeatRequest(
    string Token,
    DeviceFingerprint Fingerprint,
    string InstallId,
    string RuntimeNonce,
    HostInfo? Host);

/// <summary>Deactivation request.</summary>
public sealed record DeactivateRequest(string Token, string InstallId);

/// <summary>Offline activation request.</summary>
public sealed record OfflineRequest(
    string Key,
    DeviceFingerprint Fingerprint,
    string InstallId,
    HostInfo? Host,
    long CreatedAt);

/// <summary>Response to activate, heartbeat, trial, and offline requests.</summary>
public sealed record LicenseResponse
{
    /// <summary>
    /// Status travels as the member name rather than its number, so renaming a member changes the
    /// wire format while reordering members does not.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter<LicenseStatus>))]
    public LicenseStatus Status { get; init; }
    public string? Message { get; init; }
    public string? Token { get; init; }
    public string? LatestVersion { get; init; }

    /// <summary>Signed policy JSON, carried verbatim.</summary>
    public string? Policy { get; init; }

    /// <summary>
    /// Only Status and Message are set; Token, LatestVersion and Policy stay null on every failure
    /// built here.
    /// </summary>
    public static LicenseResponse Fail(LicenseStatus status, string message) =>
        new() { Status = status, Message = message };
}

/// <summary>Update-check response.</summary>
public sealed record UpdateCheckResponse(
    bool Available,
    string? Manifest,
    string? Message,
    string? Policy = null);
