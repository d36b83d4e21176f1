/*
 * Names each outcome a license check can report, from success and trial start to failures.
 */
using System.Text.Json.Serialization;

namespace Privilix.Licensing.Api;

public enum LicenseStatus
{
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
}
