/*
 * Holds the fixed alert event catalog as two read-only lists: Host for what the host app reports
 * (21 entries) and Platform for what the license server reports (13 entries). Each entry pairs a
 * dotted key with one of the group constants, a title, a description and a severity. Some entries
 * also set EnabledByDefault: false or a Cooldown. Find searches whichever list the caller passes.
 * A key that appears only in the other list, or the Test key that neither list contains, therefore
 * comes back as null.
 */
namespace Privilix.Alerts;

/// <summary>
/// The events the platform knows about.
/// </summary>
/// <remarks>Key is part of the API contract; rename one only together with the panel and the settings.</remarks>
public static class AlertCatalog
{
    /// <summary>Event categories: the panel groups the events by this, keep the texts stable.</summary>
    public const string Jobs = "Jobs";
    /// <summary>Group: machines, starts, stops.</summary>
    public const string Machines = "Virtual machines";
    /// <summary>Group: the Windows host running Hyper-V with XeroGent.</summary>
    public const string HostCategory = "Host";
    /// <summary>Group: trial and license state.</summary>
    public const string LicenseCategory = "License & updates";
    /// <summary>Group: who signs up, activates and deactivates.</summary>
    public const string Customers = "Customers";
    /// <summary>Group: misuse against the license server.</summary>
    public const string Abuse = "Piracy & abuse";
    /// <summary>Group: admin panel and platform security.</summary>
    public const string Security = "Admin & security";
    /// <summary>Group: the license server itself.</summary>
    public const string PlatformCategory = "Platform";

    /// <summary>The test alert sent by "Test" in the settings.</summary>
    public const string Test = "alerts.test";

    /// <summary>Looks one event up by key.</summary>
    public static AlertEventDefinition? Find(IReadOnlyList<AlertEventDefinition> catalog, string key)
    {
        // Only the list is checked, so a null catalog throws ArgumentNullException before the
        // loop. A null key does not throw; it simply matches no entry whose key is set.
        ArgumentNullException.ThrowIfNull(catalog);

        // This is a plain linear scan in declaration order with no index or cache, which is cheap
        // for lists of this size. A new entry becomes findable as soon as it is added to the list,
        // with nothing else to update.
        foreach (var item in catalog)
        {
            // Ordinal comparison is case-sensitive and ignores culture, so the key must match
            // exactly as written in the catalog. For example, "Job.Completed" or "job.completed "
            // does not find "job.completed". Keys should therefore be passed through unchanged,
            // never normalised for display.
            if (string.Equals(item.Key, key, StringComparison.Ordinal))
            {
                // The first match in list order is returned. If a key were ever listed twice in
                // the same list, the later entry would never be found, so keys should stay unique
                // within each list.
                return item;
            }
        }

        // Null means the key is not in the list that was passed, not that the event is unknown
        // everywhere. For example, Find(Host, "license.activated") returns null, while
        // Find(Platform, "license.activated") returns the Customers entry. Find(Host, Test) and
        // Find(Platform, Test) both return null, so callers that send the test alert must not rely
        // on a catalog lookup for it.
        return null;
    }

    /// <summary>What the host app can report: its jobs, its VMs, its state, its Pro status.</summary>
    public static IReadOnlyList<AlertEventDefinition> Host { get; } =
    [
        new("job.completed", Jobs, "Job completed", "A clone, secure delete, archive, USB copy or restore finished successfully.", AlertSeverity.Success),
        new("job.failed", Jobs, "Job failed", "A job stopped with an error. The message includes the error text.", AlertSeverity.Critical),
        new("job.aborted", Jobs, "Job aborted", "Someone aborted a running job.", AlertSeverity.Warning),
        new("job.started", Jobs, "Job started", "A job was started. Off by default: you usually started it yourself.", AlertSeverity.Info, EnabledByDefault: false),
        new("usb.disconnected", Jobs, "USB drive disconnected", "The drive of a running USB copy went away; the copy waits for it to come back.", AlertSeverity.Warning),
        new("usb.reconnected", Jobs, "USB copy resumed", "The drive came back and the USB copy continued.", AlertSeverity.Info),
        new("torrent.complete", Jobs, "Torrent complete", "A torrent finished downloading, every piece verified, and is seeding.", AlertSeverity.Success),
        new("vm.stopped", Machines, "VM stopped outside XeroGent", "A running VM turned off, saved or paused without a request from XeroGent (guest shutdown, crash, another tool).", AlertSeverity.Warning, Cooldown: TimeSpan.FromMinutes(2)),
        new("vm.health", Machines, "VM health critical", "Hyper-V reports a major or critical failure for a VM.", AlertSeverity.Critical, Cooldown: TimeSpan.FromHours(1)),
        new("vm.created", Machines, "VM created", "A new VM appeared on the host.", AlertSeverity.Info, EnabledByDefault: false),
        new("vm.removed", Machines, "VM removed", "A VM disappeared from the host.", AlertSeverity.Info, EnabledByDefault: false),
        new("hyperv.connection", HostCategory, "Hyper-V connection lost", "XeroGent cannot read the VM inventory from Hyper-V.", AlertSeverity.Critical, Cooldown: TimeSpan.FromMinutes(30)),
        new("storage.low", HostCategory, "Low disk space", "A volume that holds VMs is below 10 % or 20 GB free (critical below 3 % or 5 GB).", AlertSeverity.Warning, Cooldown: TimeSpan.FromHours(6)),
        new("host.cpu", HostCategory, "Host CPU overloaded", "Host CPU at or above 90 % for 5 minutes.", AlertSeverity.Warning, Cooldown: TimeSpan.FromHours(1)),
        new("host.memory", HostCategory, "Host memory exhausted", "Host memory at or above 92 % for 5 minutes.", AlertSeverity.Warning, Cooldown: TimeSpan.FromHours(1)),
        new("app.crash", HostCategory, "Unexpected error in XeroGent", "The app hit an unhandled error. If it closed, the alert is sent at the next start.", AlertSeverity.Critical, Cooldown: TimeSpan.FromMinutes(10)),
        new("license.trial", LicenseCategory, "Trial ending", "The trial ends in 3 days, then in 1 day.", AlertSeverity.Warning),
        new("license.grace", LicenseCategory, "License offline", "The license server has not been reached for a while; the host runs on its offline grace period.", AlertSeverity.Warning),
        new("license.locked", LicenseCategory, "Pro features locked", "The trial or license ended, or the license was revoked.", AlertSeverity.Critical),
        new("update.ready", LicenseCategory, "Update ready", "A new version was downloaded and verified and can be installed.", AlertSeverity.Info),
        new("update.failed", LicenseCategory, "Update failed", "The last update could not be installed.", AlertSeverity.Critical)
    ];

    /// <summary>What the license server itself can report about hosts and abuse.</summary>
    public static IReadOnlyList<AlertEventDefinition> Platform { get; } =
    [
        new("trial.started", Customers, "New trial", "A host started its free trial.", AlertSeverity.Info),
        new("license.activated", Customers, "License activated", "A license key was activated on a new host.", AlertSeverity.Success),
        new("license.deactivated", Customers, "Host deactivated", "A host gave its seat back.", AlertSeverity.Info),
        new("license.seats", Customers, "Seat limit reached", "Someone tried to activate a key that has no free seats (upsell or sharing).", AlertSeverity.Warning),
        new("license.invalid", Abuse, "Invalid key tried", "An activation used an unknown, revoked or suspended key.", AlertSeverity.Warning, Cooldown: TimeSpan.FromMinutes(15)),
        new("license.clone", Abuse, "Cloned install detected", "Two hosts are using the same installation at the same time.", AlertSeverity.Critical, Cooldown: TimeSpan.FromHours(1)),
        new("license.hardware", Abuse, "Hardware changed too much", "A licensed host no longer matches its fingerprint.", AlertSeverity.Warning, Cooldown: TimeSpan.FromHours(1)),
        new("admin.login", Security, "Admin signed in", "Someone signed in to the admin panel.", AlertSeverity.Info),
        new("admin.login_failed", Security, "Failed admin sign-in", "A wrong admin password was entered.", AlertSeverity.Warning, Cooldown: TimeSpan.FromMinutes(15)),
        new("admin.security", Security, "Admin security change", "The admin password was set or changed.", AlertSeverity.Warning),
        new("admin.change", Security, "Admin change", "Licenses, releases, trials or settings were changed in the admin panel.", AlertSeverity.Info),
        new("platform.started", PlatformCategory, "Platform started", "The platform (re)started, e.g. after a deployment.", AlertSeverity.Info),
        new("platform.digest", PlatformCategory, "Daily summary", "Trials, activations and sign-ins of the last 24 hours, trials and licenses about to end, undelivered alerts.", AlertSeverity.Info)
    ];
}
