/*
 * Immutable records holding a machine's firmware, platform security and Hyper-V facts, plus
 * readiness checks collected into a report with a score and verdict. Records are built with
 * init-only setters, so each value is fixed once the object is created.
 */
namespace Privilix.Core.SystemAtlas;

public sealed record AtlasFirmware
{
    /// <summary>
    /// String properties default to an empty string, so an unset value reads as empty rather than
    /// null.
    /// </summary>
    public string Type { get; init; } = string.Empty;

    public string Vendor { get; init; } = string.Empty;

    public string Version { get; init; } = string.Empty;

    public DateTimeOffset? ReleaseDate { get; init; }

    public string SmbiosVersion { get; init; } = string.Empty;
}

public sealed record AtlasSecurity
{
    /// <summary>
    /// Each nullable flag has a third state, null, apart from true and false.
    /// </summary>
    public bool? SecureBoot { get; init; }

    public bool? TpmPresent { get; init; }

    public string TpmVersion { get; init; } = string.Empty;

    public string Vbs { get; init; } = string.Empty;

    public bool? MemoryIntegrity { get; init; }

    public bool? CredentialGuard { get; init; }

    public bool? DmaProtection { get; init; }
}

public sealed record AtlasHyperV
{
    public bool RoleInstalled { get; init; }

    public bool ManagementReachable { get; init; }

    public bool CanManage { get; init; }

    public int VmCount { get; init; }

    public int RunningVmCount { get; init; }

    public long MemoryAssignedToVmsBytes { get; init; }

    public string DefaultVmPath { get; init; } = string.Empty;

    public string DefaultVhdPath { get; init; } = string.Empty;

    public string Diagnostic { get; init; } = string.Empty;
}

/// <summary>
/// Fix may be omitted and then defaults to an empty string.
/// </summary>
public sealed record ReadinessCheck(string Id, string Title, ReadinessStatus Status, string Detail, string Fix = "");

public sealed record ReadinessReport(IReadOnlyList<ReadinessCheck> Checks, int Score, string Verdict);
