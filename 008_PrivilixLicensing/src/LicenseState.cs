namespace Privilix.Licensing;

/// <summary>Immutable snapshot of the licence, as the app shows and gates by it.</summary>
public sealed record LicenseState(
    LicenseStanding Standing,
    Edition Edition,
    IReadOnlyList<string> Features,
    string Headline,
    string Detail,
    int? DaysLeft,
    string KeyHint,
    string DeviceId,
    string InstallId,
    DateTimeOffset? LastHeartbeat,
    string? LastError,
    bool TrialMode = false)
{
    /// <summary>True when the entitlement includes the named feature.</summary>
    public bool Has(string feature) => Features.Contains(feature, StringComparer.Ordinal);

    public bool IsTrial => Standing == LicenseStanding.Trial;

    /// <summary>A licence key holds this seat, confirmed or within its grace period.</summary>
    public bool IsLicensed => Standing is LicenseStanding.Licensed or LicenseStanding.Grace;
}
