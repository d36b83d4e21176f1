namespace Privilix.Core.SystemAtlas;

/// <summary>
/// Machine identity. The <see cref="Uuid"/> and <see cref="SerialNumber"/> are the join keys
/// every later system uses to tell this machine apart from a look-alike.
/// </summary>
public sealed record AtlasSystem
{
    /// <summary>
    /// Manufacturer, Model, Family and Sku describe the kind of machine, not the unit. Two
    /// look-alikes share them, which is why SerialNumber and Uuid are the join keys. Empty means
    /// not recorded.
    /// </summary>
    public string Manufacturer { get; init; } = string.Empty;
    public string Model { get; init; } = string.Empty;
    public string Family { get; init; } = string.Empty;
    public string Sku { get; init; } = string.Empty;

    /// <summary>Vendor service tag / asset number; the stable hardware identity.</summary>
    public string SerialNumber { get; init; } = string.Empty;

    /// <summary>SMBIOS system UUID (<c>Win32_ComputerSystemProduct.UUID</c>).</summary>
    public string Uuid { get; init; } = string.Empty;

    /// <summary>Motherboard maker, from Win32_BaseBoard.</summary>
    public string BoardManufacturer { get; init; } = string.Empty;
    public string BoardProduct { get; init; } = string.Empty;

    /// <summary>
    /// The OS fields describe the installed system and change after a reinstall. Unlike the
    /// hardware fields above, they cannot identify the machine.
    /// </summary>
    public string OsName { get; init; } = string.Empty;
    public string OsEdition { get; init; } = string.Empty;

    /// <summary>Feature release display version, e.g. "24H2" (replaces the deprecated ReleaseId).</summary>
    public string OsDisplayVersion { get; init; } = string.Empty;

    /// <summary>Full NT build string, e.g. "26100.1696".</summary>
    public string OsBuild { get; init; } = string.Empty;

    /// <summary>Processor architecture Windows reports ("AMD64", "ARM64", …).</summary>
    public string Architecture { get; init; } = string.Empty;

    /// <summary>DateInstalled, converted from the local CIM string.</summary>
    public DateTimeOffset? InstalledAt { get; init; }

    /// <summary>LastBootUpTime, converted from the local CIM string.</summary>
    public DateTimeOffset? LastBootAt { get; init; }

    /// <summary>True under a hypervisor.</summary>
    public bool IsVirtualMachine { get; init; }
}
