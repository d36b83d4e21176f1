namespace Privilix.Licensing;

/// <summary>
/// The named capabilities licensing can gate. Lifecycle features name an <i>operation</i>, never a user interface panel (§3.1).
/// </summary>
/// <remarks>
/// The names are the identifiers that already exist in the entitlement catalogue, the agent API and the client, so that adding
/// licensing did not change what is gated. Keep them lowercase and stable: they are written into signed tokens.
/// </remarks>
public static class Features
{
    /// <summary>Listing Hyper-V virtual machines across the configured hosts: the product's reason to exist.</summary>
    public const string Inventory = "inventory";

    /// <summary>Starting, stopping and resetting virtual machines.</summary>
    public const string Power = "power";

    /// <summary>Dashboard and overview pages.</summary>
    public const string Dashboard = "dashboard";

    /// <summary>Storage locations and capacity/drive reporting.</summary>
    public const string Storage = "storage";

    /// <summary>Cloning a virtual machine (Stage I).</summary>
    public const string Clone = "clone";

    /// <summary>Secure deletion of a virtual machine (Stage I).</summary>
    public const string Delete = "delete";

    /// <summary>ZIP archive export before deletion (Stage I).</summary>
    public const string Archive = "archive";

    /// <summary>Export or copy virtual machine files to removable media (Stage I).</summary>
    public const string Usb = "usb";

    /// <summary>Restore from archive (Stage II).</summary>
    public const string Restore = "restore";

    /// <summary>Deep rename of a virtual machine (Stage II).</summary>
    public const string Rename = "rename";

    /// <summary>Create a new virtual machine (Stage II).</summary>
    public const string CreateVm = "create";

    /// <summary>Golden templates and bulk operations.</summary>
    public const string Templates = "templates";

    /// <summary>Replication of virtual machine files to another host (Phase 2).</summary>
    public const string Replica = "replica";

    /// <summary>Monitoring of virtual machines and hosts (Phase 2).</summary>
    public const string Monitor = "monitor";

    /// <summary>Scheduled operations and unattended jobs (Site).</summary>
    public const string Scheduler = "scheduler";

    /// <summary>Multi-host/remote management (Site).</summary>
    public const string RemoteHosts = "remote";

    /// <summary>Every feature the product defines, used to build a full Site token and for tests.</summary>
    /// <remarks>Site includes every operation family, so its set is the whole catalogue.</remarks>
    public static IReadOnlyList<string> All => SiteSet;

    // ---- Editions (ADR 021): each paid edition is the previous set plus what it adds, so the lists below are composed -----
    //      by containment and can never disagree about which features a batch belongs to (§3.1) -----------------------
    private static readonly string[] FreeSet = [Inventory, Power, Dashboard, Storage];
    /// <summary>
    /// Pro is built by spreading Free into it, and Site in turn spreads Pro. Each edition is
    /// therefore a strict superset of the one below, which RequiredEdition relies on when it checks
    /// the lower sets first.
    /// </summary>
    private static readonly string[] ProSet = [.. FreeSet, Clone, Delete, Archive, Usb, Restore, Rename, CreateVm, Templates];
    /// <summary>
    /// Site is the whole catalogue, so a feature added to no set is still reported by
    /// RequiredEdition as Site, but it is never granted by any edition.
    /// </summary>
    private static readonly string[] SiteSet = [.. ProSet, Replica, Monitor, Scheduler, RemoteHosts];

    /// <summary>The features an edition includes (ADR 021).</summary>
    public static IReadOnlyList<string> ForEdition(Edition edition) => edition switch
    {
        Edition.Pro or Edition.Advanced => ProSet,
        Edition.Site => SiteSet,
        _ => FreeSet
    };

    /// <summary>The plain-language name used in customer messages, so the wording is chosen in one place.</summary>
    public static string DisplayName(string feature) => feature switch
    {
        Clone => "Clone",
        Delete => "Secure delete",
        Archive => "Archive (ZIP)",
        Usb => "Copy to USB",
        Restore => "Restore",
        Rename => "Deep rename",
        CreateVm => "Create VM",
        Templates => "Templates & bulk",
        Replica => "Replica",
        Monitor => "Monitor",
        Scheduler => "Scheduled jobs",
        RemoteHosts => "Remote hosts",
        _ => feature
    };

    /// <summary>
    /// The lowest edition a feature belongs to (ADR 021), so a token can be constructed without naming every feature by hand.
    /// </summary>
    /// <remarks>
    /// The <i>token</i> stays a feature set — editions never reach the wire — but the <i>minter</i> still needs to know which
    /// batch a capability belongs to when it builds one for a plan.
    /// </remarks>
    public static Edition RequiredEdition(string feature) =>
        FreeSet.Contains(feature) ? Edition.Free
        : ProSet.Contains(feature) ? Edition.Pro
        : Edition.Site;
}
