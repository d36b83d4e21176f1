/*
 * Copies a Hyper-V virtual machine as a separate new machine by driving the WMI management
 * service. ExportConfiguration writes a definition without disks, ImportPlanned brings it back as
 * a planned system with a fresh identifier, and ConfigurePlanned renames it, moves its files,
 * points its disks at copies and can reset MAC addresses. Realize then registers it, and
 * TryDestroyPlanned discards the planned system when a later step fails. GrantVmAccess,
 * CompactDisk and DiskType work on the disk files themselves. Every service call goes through
 * WaitForJob, which turns an immediate return code or a polled asynchronous job into either
 * success or an InvalidOperationException.
 */
using System.Collections;
using System.Globalization;
using System.Management;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Xml.Linq;
using Microsoft.Extensions.Logging;

namespace Privilix.HyperV.Wmi;

/// <summary>
/// Imports a virtual machine under a new identity, so the original keeps running next to its copy.
/// </summary>
/// <remarks>
/// The methods of one instance run strictly sequentially, waiting for every job.
/// </remarks>
internal sealed class VmImporter {
    /// <summary>
    /// ConfigurePlanned rewires only storage allocations whose ResourceSubType equals this exact
    /// text, so other storage entries keep their paths.
    /// </summary>
    private const string VhdSubType = "Microsoft:Hyper-V:Virtual Hard Disk";

    /// <summary>
    /// Every query, object binding and job lookup in the class uses this scope, so all of them
    /// address the same host and namespace.
    /// </summary>
    private readonly ManagementScope _scope;
    private readonly ILogger _logger;

    public VmImporter(ManagementScope scope, ILogger logger) {
        _scope = scope;
        _logger = logger;
    }

    /// <summary>
    /// Exports a configuration only (no disks), as a standalone virtual system definition.
    /// </summary>
    public void ExportConfiguration(Guid vmId, string exportDirectory, CancellationToken ct) {
        // The VM's Name property holds its GUID, compared here in upper-case string form; no match
        // throws before anything is exported.
        using var system = QueryFirst("SELECT * FROM Msvm_ComputerSystem WHERE Name = '"
            + vmId.ToString().ToUpperInvariant() + "'")
            ?? throw new InvalidOperationException($"Virtual machine {vmId} was not found.");

        // Hyper-V supplies an export settings object associated with the VM; it is edited locally
        // and passed back as text, never saved on its own.
        using var settings = QueryFirst(
            "ASSOCIATORS OF {" + system.Path.RelativePath + "} WHERE ResultClass = Msvm_VirtualSystemExportSettingData")
            ?? throw new InvalidOperationException("Hyper-V did not provide export settings for this virtual machine.");

        // These settings keep the export to the configuration: no VM storage or runtime
        // information is copied, and no per-VM subdirectory is created, so the definition lands
        // directly in exportDirectory.
        settings["CopySnapshotConfiguration"] = (byte)0;
        settings["CopyVmRuntimeInformation"] = false;
        settings["CopyVmStorage"] = false;
        settings["CreateVmExportSubdirectory"] = false;

        using var service = ManagementService();
        using var parameters = service.GetMethodParameters("ExportSystemDefinition");
        parameters["ComputerSystem"] = system.Path.Path;
        parameters["ExportDirectory"] = exportDirectory;
        // The method takes the settings as CIM DTD 2.0 text, so the edited values reach Hyper-V
        // only through this serialization.
        parameters["ExportSettingData"] = settings.GetText(TextFormat.CimDtd20);

        using var result = service.InvokeMethod("ExportSystemDefinition", parameters, null);
        // Passing ct only lets WaitForJob log a cancellation request; a started export still runs
        // to the end.
        WaitForJob(result, "Export configuration", ct);
    }

    /// <summary>
    /// Imports a planned clone of the VM from an exported definition. Nothing is registered
    /// until <see cref="Realize"/>. The import generates a new identifier.
    /// </summary>
    /// <returns>The planned virtual system's path.</returns>
    public string ImportPlanned(string vmcx, string snapshotFolder) {
        // CreateDirectory also succeeds when the folder already exists.
        Directory.CreateDirectory(snapshotFolder);

        using var service = ManagementService();
        using var parameters = service.GetMethodParameters("ImportSystemDefinition");
        parameters["SystemDefinitionFile"] = vmcx;
        parameters["SnapshotFolder"] = snapshotFolder;
        // A new identifier makes the import a distinct machine instead of a second registration of
        // the running source VM.
        parameters["GenerateNewSystemIdentifier"] = true;

        using var result = service.InvokeMethod("ImportSystemDefinition", parameters, null);
        // The returned job path is null when the import finished synchronously without a job.
        var job = WaitForJob(result, "Import configuration", CancellationToken.None);

        // The result normally returns the planned VM directly; fall back to asking the job.
        var planned = result?["ImportedSystem"] as string;
        // The fallback needs a job to query; a synchronous result without ImportedSystem falls
        // straight through to the exception below.
        if (string.IsNullOrEmpty(planned) && job != null) {
            // The finished job is rebound by its path so its associated Msvm_PlannedComputerSystem
            // can be looked up.
            using var finishedJob = new ManagementObject(_scope, new ManagementPath(job), null);
            using var found = QueryFirst("ASSOCIATORS OF {" + finishedJob.Path.RelativePath
                + "} WHERE ResultClass = Msvm_PlannedComputerSystem");
            planned = found?.Path.Path;
        }
        // If neither route yields a path the import counts as failed, so callers only ever receive
        // a non-empty path.
        return !string.IsNullOrEmpty(planned)
            ? planned
            : throw new InvalidOperationException("Hyper-V imported the configuration but did not return the planned virtual machine.");
    }

    /// <summary>
    /// Gives the planned VM its final name and redirects its files into the target folder,
    /// then points every virtual hard disk at its copy in one call, and optionally resets
    /// the network adapters to dynamic MAC addresses.
    /// </summary>
    public Guid ConfigurePlanned(string plannedPath, string newName, bool regenerateMacs,
        string target, Func<string, string> resolveDisk, List<string> warnings, Action<string> say)
    {
        using var planned = new ManagementObject(_scope, new ManagementPath(plannedPath), null);
        // Get loads the planned system's properties so that Name can be read.
        planned.Get();
        // The planned system's Name is parsed as its GUID; an unparsable value gives Guid.Empty,
        // which makes GrantVmAccess skip its work.
        var instanceId = Guid.TryParse(planned["Name"]?.ToString(), out var id) ? id : Guid.Empty;

        // Of the planned system's setting data objects, only the one whose VirtualSystemType ends
        // with ":Planned" (any case) is edited.
        using var settings = QueryAll("ASSOCIATORS OF {" + planned.Path.RelativePath
                + "} WHERE ResultClass = Msvm_VirtualSystemSettingData")
            .OfType<ManagementObject>()
            .FirstOrDefault(s => WmiHelpers.GetString(s, "VirtualSystemType").EndsWith(":Planned", StringComparison.OrdinalIgnoreCase))
            ?? throw new InvalidOperationException("The planned virtual machine has no settings.");

        settings["ElementName"] = newName;
        // Each root is set only when the settings class exposes that property, because assigning
        // an unknown property name throws.
        foreach (var prop in new[] { "ConfigurationDataRoot", "SnapshotDataRoot", "SwapFileDataRoot" }) {
            if (settings.Properties.Cast<PropertyData>().Any(p => p.Name == prop))
                settings[prop] = target;
        }

        // The rename and all root redirects travel in one ModifySystemSettings call, finished
        // before the disks are queried.
        using (var service = ManagementService()) {
            using var parameters = service.GetMethodParameters("ModifySystemSettings");
            parameters["SystemSettings"] = settings.GetText(TextFormat.CimDtd20);
            using var result = service.InvokeMethod("ModifySystemSettings", parameters, null);
            WaitForJob(result, "Rename planned VM", CancellationToken.None);
        }
        say($"Named the VM '{newName}' with its files in {target}.");

        // The disk allocations are read from the same settings object that was just modified.
        var storage = QueryAll("ASSOCIATORS OF {" + settings.Path.RelativePath
                + "} WHERE ResultClass = Msvm_StorageAllocationSettingData")
            .OfType<ManagementObject>()
            .Where(s => WmiHelpers.GetString(s, "ResourceSubType") == VhdSubType)
            .ToList();

        var diskSettings = new List<string>();
        foreach (var disk in storage) {
            // Only the first HostResource entry is taken as the source path; an empty or missing
            // array passes an empty string to resolveDisk.
            var source = disk.GetStringArray("HostResource").FirstOrDefault() ?? string.Empty;
            // A null from resolveDisk throws before ModifyResourceSettings runs, so none of the
            // planned VM's disks has been changed yet and Realize has not been called.
            var destination = resolveDisk(source)
                ?? throw new InvalidOperationException(
                    $"Safety stop: the VM's disk '{source}' has no copied counterpart, so it would share another VM's disk. Nothing was registered.");

            // The whole HostResource array is replaced by a single entry holding the copy's path.
            disk["HostResource"] = new[] { destination };
            diskSettings.Add(disk.GetText(TextFormat.CimDtd20));
        }
        // All disks are changed in one ModifyResourceSettings call; with no virtual hard disk
        // allocations the call is skipped.
        if (diskSettings.Count > 0) {
            using var service = ManagementService();
            using var parameters = service.GetMethodParameters("ModifyResourceSettings");
            parameters["ResourceSettings"] = diskSettings.ToArray();
            using var result = service.InvokeMethod("ModifyResourceSettings", parameters, null);
            WaitForJob(result, "Attach disks", CancellationToken.None);
            say($"Attached {diskSettings.Count} disk(s).");
        }
        // The storage objects are disposed only after their settings texts have been sent.
        foreach (var disk in storage)
            disk.Dispose();

        // A clone that runs apart must not answer traffic for two machines at once.
        if (regenerateMacs) {
            // A static port keeps its MAC after a clone, doubling it on the network. Emulated
            // (legacy) adapters get the same treatment.
            foreach (var resultClass in new[] { "Msvm_SyntheticEthernetPortSettingData", "Msvm_EmulatedEthernetPortSettingData" }) {
                // Both adapter classes are queried separately; a failure on one adapter becomes a
                // warning and the loop moves on to the next.
                foreach (var port in QueryAll("ASSOCIATORS OF {" + settings.Path.RelativePath
                        + "} WHERE ResultClass = " + resultClass).OfType<ManagementObject>())
                {
                    // Taking ownership of port disposes each adapter at the end of its iteration,
                    // including after a caught failure.
                    using var adapter = port;
                    try {
                        adapter["StaticMacAddress"] = false;
                        // The static flag and the address are cleared in the same settings text,
                        // and each adapter gets its own call so one failure does not block the
                        // others.
                        adapter["Address"] = "000000000000";
                        using var service = ManagementService();
                        using var parameters = service.GetMethodParameters("ModifyResourceSettings");
                        parameters["ResourceSettings"] = new[] { adapter.GetText(TextFormat.CimDtd20) };
                        using var result = service.InvokeMethod("ModifyResourceSettings", parameters, null);
                        WaitForJob(result, "Reset MAC address", CancellationToken.None);
                        say($"Network adapter '{adapter.GetString("ElementName")}' will get a new dynamic MAC address.");
                    } catch (Exception ex) when (ex is ManagementException or InvalidOperationException) {
                        // Reported as a warning instead of an exception, so the clone can still be
                        // registered.
                        warnings.Add($"Could not reset the MAC address of '{adapter.GetString("ElementName")}': {ex.Message}. Check it before running both VMs on the same network.");
                    }
                }
            }
        }
        // Guid.Empty when the planned system's Name was not a GUID.
        return instanceId;
    }

    /// <summary>
    /// Registers the planned system as a virtual machine; renaming and disk redirection in
    /// ConfigurePlanned must happen before this, since they edit the planned system this call turns
    /// into a real one.
    /// </summary>
    public void Realize(string plannedPath) {
        using var service = ManagementService();
        using var parameters = service.GetMethodParameters("RealizePlannedSystem");
        parameters["PlannedSystem"] = plannedPath;
        using var result = service.InvokeMethod("RealizePlannedSystem", parameters, null);
        WaitForJob(result, "Register virtual machine", CancellationToken.None);
    }

    /// <summary>Removes a planned configuration after a failure. Never throws: the primary error matters more.</summary>
    public void TryDestroyPlanned(string plannedPath) {
        // Both a missing management service and a failed job surface as InvalidOperationException,
        // which the filter below turns into a logged warning.
        try {
            using var service = ManagementService();
            using var parameters = service.GetMethodParameters("DestroySystem");
            parameters["AffectedSystem"] = plannedPath;
            using var result = service.InvokeMethod("DestroySystem", parameters, null);
            WaitForJob(result, "Remove planned VM", CancellationToken.None);
        } catch (Exception ex) when (ex is ManagementException or InvalidOperationException) {
            _logger.LogWarning(ex, "Could not remove planned VM {Path}", plannedPath);
        }
    }

    /// <summary>
    /// Grants the VM's own identity access to its disks, so its first start does not fail
    /// with "access denied".
    /// </summary>
    public void GrantVmAccess(Guid vmId, IEnumerable<string> disks, List<string> warnings, Action<string> say) {
        // Without a GUID no account name can be formed, so nothing changes and no warning is
        // added.
        if (vmId == Guid.Empty)
            return;
        try {
            // The per-VM account is named by the VM's GUID in upper case.
            var account = new NTAccount("NT VIRTUAL MACHINE", vmId.ToString().ToUpperInvariant());
            // The result is discarded; Translate throws IdentityNotMappedException when the
            // account does not exist, which ends the method before any ACL is touched.
            account.Translate(typeof(SecurityIdentifier));

            // The rule is added to each disk's existing ACL; a failure partway leaves earlier
            // disks changed and produces a single warning.
            foreach (var disk in disks) {
                var info = new FileInfo(disk);
                var access = info.GetAccessControl();
                // Grants reading and writing data, appending, reading and writing attributes and
                // extended attributes, reading permissions and synchronize; no delete or
                // permission-changing rights are included.
                access.AddAccessRule(new FileSystemAccessRule(account,
                    FileSystemRights.ReadData | FileSystemRights.CreateFiles
                    | FileSystemRights.AppendData | FileSystemRights.ReadExtendedAttributes
                    | FileSystemRights.WriteExtendedAttributes | FileSystemRights.ReadAttributes
                    | FileSystemRights.WriteAttributes | FileSystemRights.ReadPermissions
                    | FileSystemRights.Synchronize,
                    AccessControlType.Allow));
                info.SetAccessControl(access);
            }
            say("Granted the VM's virtual machine account access to its disks.");
        } catch (Exception ex) when (ex is IdentityNotMappedException or UnauthorizedAccessException or IOException or SystemException) {
            // The full exception goes only to the log; the caller gets one generic hint.
            _logger.LogWarning(ex, "Could not set disk permissions for {Vm}", vmId);
            warnings.Add("Could not confirm disk permissions. If the VM fails to start with 'access denied', re-attach its disk in Hyper-V Manager.");
        }
    }

    /// <summary>Compacts an offline virtual disk, returning the space zeroed blocks occupy.</summary>
    public void CompactDisk(string path, IProgress<int> progress, CancellationToken ct) {
        // Compaction uses the image management service, not the virtual system management service
        // used elsewhere.
        using var service = QueryFirst("SELECT * FROM Msvm_ImageManagementService")
            ?? throw new InvalidOperationException("Msvm_ImageManagementService is not available.");

        using var parameters = service.GetMethodParameters("CompactVirtualHardDisk");
        parameters["Path"] = path;
        parameters["Mode"] = (ushort)0;

        using var result = service.InvokeMethod("CompactVirtualHardDisk", parameters, null);
        // Passing progress lets WaitForJob forward PercentComplete during compaction; ct only logs
        // a request and does not stop the job.
        WaitForJob(result, "Compact virtual disk", ct, progress);
    }

    /// <summary>
    /// The disk type Hyper-V reports for a virtual disk; 0 when it cannot be read.
    /// </summary>
    public int DiskType(string path) {
        try {
            // A missing service, empty SettingData, an absent Type property or an unparsable value
            // all return 0, the same as a failed call.
            using var service = QueryFirst("SELECT * FROM Msvm_ImageManagementService");
            if (service is null) return 0;
            using var parameters = service.GetMethodParameters("GetVirtualHardDiskSettingData");
            parameters["Path"] = path;
            using var result = service.InvokeMethod("GetVirtualHardDiskSettingData", parameters, null);
            WaitForJob(result, "Read virtual disk settings", CancellationToken.None);
            var xml = result?["SettingData"] as string;
            if (string.IsNullOrEmpty(xml)) return 0;
            // SettingData is CIM XML; the VALUE of the PROPERTY whose NAME is "Type" is parsed as
            // an invariant-culture integer.
            var doc = System.Xml.Linq.XDocument.Parse(xml);
            return int.TryParse(doc.Descendants("PROPERTY")
                    .FirstOrDefault(p => (string?)p.Attribute("NAME") == "Type")
                    ?.Element("VALUE")?.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var type)
                ? type : 0;
        } catch (Exception e) when (e is ManagementException or InvalidOperationException or System.Xml.XmlException) {
            _logger.LogDebug(e, "Could not read the type of {Path}", path);
            return 0;
        }
    }

    /// <summary>Normalizes a path for comparison, without rejecting non-existent paths.</summary>
    public static string Normalize(string path) {
        try {
            // GetFullPath does not touch the disk, so non-existent paths normalize too; trimming
            // makes "C:\VMs\" and "C:\VMs" equal, and turns "C:\" into "C:".
            return Path.GetFullPath(path).TrimEnd('\\');
        } catch (Exception e) when (e is ArgumentException or NotSupportedException or PathTooLongException) {
            // Paths with invalid characters cannot be normalized; compare them verbatim.
            return path;
        }
    }

    /// <summary>
    /// The results are copied into a list before searcher and collection are disposed, so callers
    /// can enumerate them afterwards and must dispose them themselves.
    /// </summary>
    public List<ManagementBaseObject> QueryAll(string wql) {
        using var searcher = new ManagementObjectSearcher(_scope, new ObjectQuery(wql));
        using var collection = searcher.Get();
        return collection.Cast<ManagementBaseObject>().ToList();
    }

    /// <summary>
    /// Results that are not ManagementObject are skipped; null means the query found none.
    /// </summary>
    public ManagementObject? QueryFirst(string wql) => QueryAll(wql).OfType<ManagementObject>().FirstOrDefault();

    /// <summary>
    /// Looked up anew on every call; throwing instead of returning null lets call sites use the
    /// result directly.
    /// </summary>
    public ManagementObject ManagementService() =>
        QueryFirst("SELECT * FROM Msvm_VirtualSystemManagementService")
        ?? throw new InvalidOperationException("Msvm_VirtualSystemManagementService is not available.");

    /// <summary>
    /// Waits for a WMI job, reporting its progress.
    /// </summary>
    /// <returns>The job's path when a job was started, otherwise <see langword="null"/>.</returns>
    public string? WaitForJob(ManagementBaseObject? result, string operation, CancellationToken ct,
        IProgress<int>? progress = null) {
        // A null result is turned into an exception naming the operation.
        if (result is null)
            throw new InvalidOperationException(operation + ": Hyper-V returned no result.");

        // For example, 0 reports 100 and returns null, 4096 goes on to poll the job, and 32769
        // throws "Compact virtual disk failed: access denied (Hyper-V code 32769)."
        var code = Convert.ToUInt32(result["ReturnValue"], CultureInfo.InvariantCulture);
        if (code == 0) {
            progress?.Report(100);
            return null;
        }
        // 4096: the method started an asynchronous job.
        if (code != 4096)
            throw new InvalidOperationException($"{operation} failed: {DescribeReturnValue(code)} (Hyper-V code {code}).");

        var jobPath = result["Job"]?.ToString()
            ?? throw new InvalidOperationException(operation + ": Hyper-V started a job but returned no reference to it.");

        // The loop has no time limit: it ends only when the job reaches a completed or failed
        // state.
        using var job = new ManagementObject(_scope, new ManagementPath(jobPath), null);
        while (true) {
            job.Get();
            // A missing or unreadable PercentComplete is reported as 0.
            progress?.Report(WmiHelpers.GetUInt16(job, "PercentComplete"));
            var state = WmiHelpers.GetUInt16(job, "JobState");

            // 7 = completed; 8 = terminated, 9 = killed, 10 = exception.
            if (state == 7) {
                progress?.Report(100);
                return jobPath;
            }
            // Any failed state throws with the job's ErrorDescription, or a placeholder when it is
            // blank, plus its ErrorCode.
            if (state is 8 or 9 or 10) {
                var description = WmiHelpers.GetString(job, "ErrorDescription");
                throw new InvalidOperationException(
                    $"{operation} failed: {(string.IsNullOrWhiteSpace(description) ? "no details from Hyper-V" : description)} (error {WmiHelpers.GetUInt16(job, "ErrorCode")}).");
            }

            // A started Hyper-V job is finished rather than abandoned.
            if (ct.IsCancellationRequested)
                _logger.LogInformation("{Operation}: cancellation requested; waiting for the Hyper-V job to finish first", operation);

            // Blocks the calling thread between polls.
            Thread.Sleep(200);
        }
    }

    /// <summary>Descriptions of the common Hyper-V return codes.</summary>
    private static string DescribeReturnValue(uint rv) => rv switch {
        32768 => "failed",
        32769 => "access denied",
        32770 => "not supported",
        32771 => "status unknown",
        32772 => "timeout",
        32773 => "invalid parameter",
        32774 => "system is in use",
        32775 => "invalid state for this operation",
        32776 => "incorrect data type",
        32777 => "system is not available",
        32778 => "out of memory",
        32779 => "file not found",
        _ => "unexpected result",
    };
}
