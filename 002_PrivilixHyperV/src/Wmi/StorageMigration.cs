/*
 * Re-targets a VM's virtual-hard-disk attachments in one of two ways: it rewrites their host paths
 * in place through the management service, or it hands new configuration, snapshot, paging and
 * disk locations to the migration service as one storage-only move. Both ways use DiskSettings,
 * which reads the VM's realized settings and walks their storage allocations. It returns each
 * matching VHD attachment re-serialized as CIM DTD 2.0 text carrying its new path. Every
 * invocation result goes through VmImporter.WaitForJob, which throws on failure, so a method that
 * returns normally has seen its Hyper-V job complete.
 */
using System.Management;
using Privilix.Core.Renaming;
using Microsoft.Extensions.Logging;

namespace Privilix.HyperV.Wmi;

/// <summary>
/// The two ways of putting a VM's storage where we need it: re-pointing its disk attachments, or having Hyper-V move its files.
/// </summary>
internal sealed class StorageMigration
{
    /// <summary>
    /// Supplies the WQL queries, the management service and job waiting used by every method here.
    /// </summary>
    private readonly VmImporter _wmi;
    /// <summary>
    /// Used only to create the migration setting-data instance in MoveStorage.
    /// </summary>
    private readonly ManagementScope _scope;
    private readonly ILogger _logger;

    /// <summary>
    /// Storage allocations with any other ResourceSubType are skipped by DiskSettings.
    /// </summary>
    private const string VhdSubType = "Microsoft:Hyper-V:Virtual Hard Disk";
    /// <summary>
    /// Restricts the settings-data queries to the VM's realized settings, so other settings data of
    /// the same VM is never matched.
    /// </summary>
    private const string RealizedSystem = "Microsoft:Hyper-V:System:Realized";

    public StorageMigration(VmImporter wmi, ManagementScope scope, ILogger logger)
    {
        _wmi = wmi;
        _scope = scope;
        _logger = logger;
    }

    /// <summary>
    /// Points existing disk attachments at new paths without moving any data.
    /// </summary>
    public void RepointDisks(Guid vmId, IReadOnlyDictionary<string, string> map, CancellationToken ct)
    {
        // Counts must be equal, so both cases throw before anything is changed: a missing match (1
        // of 2) and one path attached twice (3 of 2).
        var settings = DiskSettings(vmId, map);
        if (settings.Count != map.Count)
        {
            throw new InvalidOperationException($"Found {settings.Count} of {map.Count} disk attachments to update.");
        }

        using var management = _wmi.ManagementService();
        using var parameters = management.GetMethodParameters("ModifyResourceSettings");
        // All re-pointed attachments go in one call, so they are changed by a single job.
        parameters["ResourceSettings"] = settings.ToArray();
        using var result = management.InvokeMethod("ModifyResourceSettings", parameters, null);
        // Throws if Hyper-V rejects the call or the job fails; a cancellation request is only
        // logged, and the job is still waited for.
        _wmi.WaitForJob(result, "Re-attach the disks", ct);
    }

    /// <summary>
    /// Moves a VM's storage through Hyper-V's storage migration.
    /// <para>
    /// The host moves the configuration, snapshots, paging file and the given disks in one job and reports progress.
    /// </para>
    /// </summary>
    public void MoveStorage(
        Guid vmId,
        string configRoot,
        string snapshotRoot,
        string pagingRoot,
        IReadOnlyDictionary<string, string> disks,
        IProgress<int>? progress,
        CancellationToken ct)
    {
        // Upper-case GUID text is used in both queries below that match the VM by its identifier.
        var vmIdText = vmId.ToString().ToUpperInvariant();
        using var computerSystem = _wmi.QueryFirst("SELECT * FROM Msvm_ComputerSystem WHERE Name = '" + vmIdText + "'")
                                   ?? throw new InvalidOperationException("The VM was not found.");

        // The realized settings are edited on this local object and sent as the new system
        // settings; nothing reaches Hyper-V until the migration call.
        var query = $"SELECT * FROM Msvm_VirtualSystemSettingData WHERE VirtualSystemType = '{RealizedSystem}' " +
                    $"AND VirtualSystemIdentifier = '{vmIdText}'";
        using var settings = _wmi.QueryFirst(query) ?? throw new InvalidOperationException("The VM's settings were not found.");

        // Where everything should live once the move is done.
        settings["ConfigurationDataRoot"] = configRoot;
        settings["SnapshotDataRoot"] = snapshotRoot;
        settings["SwapFileDataRoot"] = pagingRoot;

        // A null or empty disk map moves only the configuration, snapshots and paging file. A
        // non-empty map must match at least one attachment, but unlike RepointDisks a partial
        // match is accepted.
        var resident = disks is { Count: > 0 } ? DiskSettings(vmId, disks) : [];
        if (disks is { Count: > 0 } && resident.Count == 0)
        {
            throw new InvalidOperationException("None of the VM's disk attachments matched the disks to move.");
        }

        using var service = _wmi.QueryFirst("SELECT * FROM Msvm_VirtualSystemMigrationService")
                            ?? throw new InvalidOperationException(
                                "Hyper-V storage migration (Msvm_VirtualSystemMigrationService) is not available on this host.");
        // A new setting-data instance is created rather than queried, and MigrationType is the
        // only property set on it.
        using var settingClass = new ManagementClass(_scope, new ManagementPath("Msvm_VirtualSystemMigrationSettingData"), null);
        using var migrationSettings = settingClass.CreateInstance()!;

        // Storage only: the VM itself stays on this host.
        migrationSettings["MigrationType"] = (ushort)32769;

        // Which spelling of the destination host the host accepts is not known in advance, so each is tried in turn.
        Exception? lastRejection = null;
        // Tried in order: this machine's name, then "localhost", then null for no destination.
        foreach (var destination in new string?[] { Environment.MachineName, "localhost", null })
        {
            using var request = service.GetMethodParameters("MigrateVirtualSystemToHost");
            request["ComputerSystem"] = computerSystem.Path.Path;
            request["DestinationHost"] = destination;
            // Embedded instances are passed as CIM DTD 2.0 text, the same form DiskSettings
            // returns.
            request["MigrationSettingData"] = migrationSettings.GetText(TextFormat.CimDtd20);
            request["NewSystemSettingData"] = settings.GetText(TextFormat.CimDtd20);
            if (resident.Count > 0)
            {
                request["NewResourceSettingData"] = resident.ToArray();
            }

            try
            {
                // Each attempt builds a new request but reuses the same settings text and resident
                // attachments.
                using var result = service.InvokeMethod("MigrateVirtualSystemToHost", request, null);
                _wmi.WaitForJob(result, "Move the VM's storage", ct, progress);
                return;
            }
            catch (InvalidOperationException ex) when (ex.Message.Contains("Invalid parameter", StringComparison.OrdinalIgnoreCase) ||
                                                       ex.Message.Contains("32773", StringComparison.Ordinal))
            {
                // Only rejections whose message carries the invalid-parameter text or code are
                // treated as a wrong host spelling, and every other failure propagates at once.
                // For example, ReturnValue 32773 makes WaitForJob throw "Move the VM's storage
                // failed: invalid parameter (Hyper-V code 32773).", which matches.
                _logger.LogInformation(
                    ex,
                    "Storage migration rejected destination host {Destination}; trying the next form",
                    destination ?? "(none)");
                lastRejection = ex;
            }
        }

        // Once every form has been rejected, the rejection from the last form tried is thrown.
        throw lastRejection ?? new InvalidOperationException("Hyper-V refused the storage migration.");
    }

    /// <summary>
    /// Current disk attachments re-described with new paths.
    /// </summary>
    /// <param name="vmId">The VM to find.</param>
    /// <param name="map">Old path → new path.</param>
    private List<string> DiskSettings(Guid vmId, IReadOnlyDictionary<string, string> map)
    {
        // Keys are cleaned and compared case-insensitively, so an attachment matches whatever its
        // path casing, provided Clean yields the same text for both. Two keys that clean to the
        // same text make ToDictionary throw.
        var lookup = map.ToDictionary(p => RenamePlanner.Clean(p.Key), p => p.Value, StringComparer.OrdinalIgnoreCase);

        var query = $"SELECT * FROM Msvm_VirtualSystemSettingData WHERE VirtualSystemType = '{RealizedSystem}' " +
                    $"AND VirtualSystemIdentifier = '{vmId.ToString().ToUpperInvariant()}'";
        using var settings = _wmi.QueryFirst(query) ?? throw new InvalidOperationException("The VM's settings were not found.");

        var affected = new List<string>();

        // Each allocation associated with the realized settings is disposed after it is examined,
        // whether or not it matches.
        foreach (var storage in _wmi.QueryAll(
                     $"ASSOCIATORS OF {{{settings.Path.RelativePath}}} WHERE ResultClass = Msvm_StorageAllocationSettingData")
                     .OfType<ManagementObject>())
        {
            using (storage)
            {
                if (storage.GetString("ResourceSubType") != VhdSubType)
                {
                    continue;
                }

                // Only the first HostResource entry of an attachment is compared against the map.
                var current = RenamePlanner.Clean(storage.GetStringArray("HostResource").FirstOrDefault());
                if (!lookup.TryGetValue(current, out var replacement))
                {
                    continue;
                }
                // Only the local copy changes here; callers send the serialized text to Hyper-V.
                storage["HostResource"] = new[] { replacement };
                affected.Add(storage.GetText(TextFormat.CimDtd20));
            }
        }

        // May be empty or shorter than the map; each caller decides whether that is an error.
        return affected;
    }
}
