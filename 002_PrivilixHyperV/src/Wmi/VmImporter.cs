/*
 * Drives Hyper-V's WMI provider through the steps of copying a VM. It exports the configuration
 * without disks or runtime state and imports it as a planned system with a new identifier. It then
 * renames that system, re-points its disks and optionally resets its MACs, and finally realizes
 * it, or destroys the planned system when the copy is abandoned. Every method call hands its
 * output to WaitForJob, which polls any started job until it ends and turns failure codes into
 * InvalidOperationException. QueryAll, QueryFirst and ManagementService are shared with
 * StorageMigration, and separate helpers grant the VM account access to its disks, compact a disk
 * and read a disk's format type.
 */
using System.Globalization;
using System.IO;
using System.Management;
using System.Security.AccessControl;
using System.Security.Principal;

using System.Xml;
using System.Xml.Linq;
using Microsoft.Extensions.Logging;

namespace Privilix.HyperV.Wmi;

/// <summary>
/// Thin wrappers over the Hyper-V WMI objects needed for a planned-VM import.
/// </summary>
internal sealed class VmImporter
{
    /// <summary>
    /// ConfigurePlanned re-points only the storage allocations that carry this subtype.
    /// </summary>
    private const string VhdSubType = "Microsoft:Hyper-V:Virtual Hard Disk";
    private readonly ManagementScope _scope;
    private readonly ILogger _logger;

    public VmImporter(ManagementScope scope, ILogger logger)
    {
        _scope = scope;
        _logger = logger;
    }

    /// <summary>
    /// Asks the host's own service to write the VM's configuration file and snapshots.
    /// <para>
    /// Runtime state and disks stay behind (<c>CopyVmRuntimeInformation = false</c>, <c>CopyVmStorage = false</c>),
    /// and the files go straight into the export directory.
    /// </para>
    /// </summary>
    public void ExportConfiguration(Guid vmId, string exportDirectory, CancellationToken ct)
    {
        using var computerSystem = QueryFirst(
                                       "SELECT * FROM Msvm_ComputerSystem WHERE Name = '" +
                                       vmId.ToString().ToUpperInvariant() +
                                       "'")
                                   ?? throw new InvalidOperationException($"Virtual machine {vmId} was not found.");

        // The export settings are fetched as an associator of the VM, so they start from the
        // host's values before the flags below override them.
        using var exportSettings = QueryFirst(
                                       $"ASSOCIATORS OF {{{computerSystem.Path.RelativePath}}} " +
                                       "WHERE ResultClass = Msvm_VirtualSystemExportSettingData")
                                   ?? throw new InvalidOperationException(
                                       "Hyper-V did not provide export settings for this virtual machine.");

        // Configuration and snapshot configuration only.
        exportSettings["CopySnapshotConfiguration"] = (byte)0;
        exportSettings["CopyVmRuntimeInformation"] = false;
        exportSettings["CopyVmStorage"] = false;
        exportSettings["CreateVmExportSubdirectory"] = false;

        using var management = ManagementService();
        using var parameters = management.GetMethodParameters("ExportSystemDefinition");
        parameters["ComputerSystem"] = computerSystem.Path.Path;
        parameters["ExportDirectory"] = exportDirectory;
        // The settings are passed as embedded text, not as a reference to the WMI object.
        parameters["ExportSettingData"] = exportSettings.GetText(TextFormat.CimDtd20);
        using var result = management.InvokeMethod("ExportSystemDefinition", parameters, null);
        WaitForJob(result, "Export configuration", ct);
    }

    /// <summary>
    /// Imports the exported configuration file as a planned system.
    /// </summary>
    public string ImportPlanned(string vmcx, string snapshotFolder)
    {
        // Created before the import; CreateDirectory does nothing when the folder already exists.
        Directory.CreateDirectory(snapshotFolder);
        using var management = ManagementService();
        using var parameters = management.GetMethodParameters("ImportSystemDefinition");

        parameters["SystemDefinitionFile"] = vmcx;
        parameters["SnapshotFolder"] = snapshotFolder;

        // This import is always a copy, so the identifier is always regenerated.
        parameters["GenerateNewSystemIdentifier"] = true;
        using var result = management.InvokeMethod("ImportSystemDefinition", parameters, null);
        // The import cannot be cancelled. WaitForJob returns the job path, or null when the method
        // finished without starting a job.
        var job = WaitForJob(result, "Import configuration", CancellationToken.None);

        // When the method returns no reference to the planned system, look for it through the job that produced it.
        var plannedPath = result?["ImportedSystem"] as string;
        // This lookup works only when a job was started; with no job and no ImportedSystem, the
        // method throws below.
        if (string.IsNullOrEmpty(plannedPath) && job is not null)
        {
            // The planned system is found as an associator of the import job.
            using var producingJob = new ManagementObject(_scope, new ManagementPath(job), null);
            using var plannedSystem = QueryFirst(
                $"ASSOCIATORS OF {{{producingJob.Path.RelativePath}}} WHERE ResultClass = Msvm_PlannedComputerSystem");
            plannedPath = plannedSystem?.Path.Path;
        }

        return !string.IsNullOrEmpty(plannedPath)
            ? plannedPath
            : throw new InvalidOperationException("Hyper-V imported the configuration but did not return the planned virtual machine.");
    }

    /// <summary>
    /// Names the planned VM, re-points its disks at the copied files and, if asked, resets its adapters' MAC addresses.
    /// Returns the new VM's GUID.
    /// </summary>
    public Guid ConfigurePlanned(
        string plannedPath,
        string newName,
        bool regenerateMacs,
        string target,
        Func<string, string> resolveDisk,
        List<string> warnings,
        Action<string> say)
    {
        using var planned = new ManagementObject(_scope, new ManagementPath(plannedPath), null);
        planned.Get();
        // A Name that does not parse as a GUID yields Guid.Empty, which GrantVmAccess treats as
        // nothing to do.
        var newGuid = Guid.TryParse(planned["Name"]?.ToString(), out var parsed) ? parsed : Guid.Empty;

        // Among the planned system's settings data, the first whose VirtualSystemType ends in
        // ":Planned" is used.
        using var settings = QueryAll(
                                 $"ASSOCIATORS OF {{{planned.Path.RelativePath}}} " +
                                 "WHERE ResultClass = Msvm_VirtualSystemSettingData")
                             .OfType<ManagementObject>()
                             .FirstOrDefault(s => s.GetString("VirtualSystemType")
                                 .EndsWith(":Planned", StringComparison.OrdinalIgnoreCase))
                             ?? throw new InvalidOperationException("The planned virtual machine has no settings.");

        settings["ElementName"] = newName;
        foreach (var prop in new[] { "ConfigurationDataRoot", "SnapshotDataRoot", "SwapFileDataRoot" })
        {
            // A root is set only if the settings object exposes that property, because assigning
            // an unknown WMI property throws.
            if (settings.Properties.Cast<PropertyData>().Any(p => p.Name == prop))
            {
                settings[prop] = target;
            }
        }

        using (var management = ManagementService())
        {
            using var parameters = management.GetMethodParameters("ModifySystemSettings");
            // The new name and the data roots are sent together in one ModifySystemSettings call.
            parameters["SystemSettings"] = settings.GetText(TextFormat.CimDtd20);
            using var result = management.InvokeMethod("ModifySystemSettings", parameters, null);
            WaitForJob(result, "Rename planned VM", CancellationToken.None);
        }

        say($"Named the VM '{newName}' with its files in {target}.");

        // The disk allocations are read from the same settings object after the rename and kept
        // until the attach call has finished.
        var affectedSettings = QueryAll(
                                       $"ASSOCIATORS OF {{{settings.Path.RelativePath}}} " +
                                       "WHERE ResultClass = Msvm_StorageAllocationSettingData")
                                   .OfType<ManagementObject>()
                                   .Where(s => s.GetString("ResourceSubType") == VhdSubType)
                                   .ToList();
        var attachments = new List<string>();
        foreach (var storageAllocation in affectedSettings)
        {
            var plannedHostResource = storageAllocation.GetStringArray("HostResource").FirstOrDefault() ?? string.Empty;
            // resolveDisk maps the planned disk path to its copied file. A null answer throws
            // before any disk attachment is changed, because attachments are sent only after this
            // loop completes.
            var sourcePath = resolveDisk(plannedHostResource) ??
                             throw new InvalidOperationException(
                                 $"Safety stop: the VM's disk '{plannedHostResource}' has no copied counterpart, " +
                                 "so it would share another VM's disk. Nothing was registered.");

            storageAllocation["HostResource"] = new[] { sourcePath };
            attachments.Add(storageAllocation.GetText(TextFormat.CimDtd20));
        }

        // No call is made when the planned VM has no VHD allocations.
        if (attachments.Count > 0)
        {
            using var management = ManagementService();
            using var parameters = management.GetMethodParameters("ModifyResourceSettings");
            parameters["ResourceSettings"] = attachments.ToArray();
            using var result = management.InvokeMethod("ModifyResourceSettings", parameters, null);
            WaitForJob(result, "Attach disks", CancellationToken.None);
            say($"Attached {attachments.Count} disk(s).");
        }

        foreach (var storageAllocation in affectedSettings)
        {
            storageAllocation.Dispose();
        }

        if (regenerateMacs)
        {
            // Synthetic and emulated adapters are both covered, and each adapter is updated in its
            // own call.
            foreach (var wmiClass in new[] { "Msvm_SyntheticEthernetPortSettingData", "Msvm_EmulatedEthernetPortSettingData" })
            {
                foreach (var nic in QueryAll(
                                             $"ASSOCIATORS OF {{{settings.Path.RelativePath}}} " +
                                             $"WHERE ResultClass = {wmiClass}").OfType<ManagementObject>())
                {
                    using (nic)
                    {
                        try
                        {
                            // Clearing the static flag and zeroing the address lets Hyper-V assign
                            // a new dynamic MAC.
                            nic["StaticMacAddress"] = false;
                            nic["Address"] = "000000000000";
                            using var management = ManagementService();
                            using var parameters = management.GetMethodParameters("ModifyResourceSettings");
                            parameters["ResourceSettings"] = new[] { nic.GetText(TextFormat.CimDtd20) };
                            using var result = management.InvokeMethod("ModifyResourceSettings", parameters, null);
                            WaitForJob(result, "Reset MAC address", CancellationToken.None);
                            say($"Network adapter '{nic.GetString("ElementName")}' will get a new dynamic MAC address.");
                        }
                        catch (Exception ex) when (ex is ManagementException or InvalidOperationException)
                        {
                            // A failed adapter only adds a warning; the remaining adapters are
                            // still processed and the GUID is still returned.
                            warnings.Add($"Could not reset the MAC address of '{nic.GetString("ElementName")}': {ex.Message}. " +
                                         "Check it before running both VMs on the same network.");
                        }
                    }
                }
            }
        }

        // Guid.Empty when the planned system's Name was not a GUID.
        return newGuid;
    }

    /// <summary>
    /// Turns the planned system into a registered VM and waits for the job without cancellation.
    /// </summary>
    public void Realize(string plannedPath)
    {
        using var management = ManagementService();
        using var parameters = management.GetMethodParameters("RealizePlannedSystem");
        parameters["PlannedSystem"] = plannedPath;
        using var result = management.InvokeMethod("RealizePlannedSystem", parameters, null);
        WaitForJob(result, "Register virtual machine", CancellationToken.None);
    }

    /// <summary>
    /// Destroys a planned VM that was not realised. Best-effort: if WMI refuses, the failure is only logged.
    /// </summary>
    public void TryDestroyPlanned(string plannedPath)
    {
        // Only WMI and job failures are swallowed; any other exception still propagates.
        try
        {
            using var management = ManagementService();
            using var parameters = management.GetMethodParameters("DestroySystem");
            parameters["AffectedSystem"] = plannedPath;
            using var result = management.InvokeMethod("DestroySystem", parameters, null);
            WaitForJob(result, "Remove planned VM", CancellationToken.None);
        }
        catch (Exception ex) when (ex is ManagementException or InvalidOperationException)
        {
            _logger.LogWarning(ex, "Could not remove planned VM {Path}", plannedPath);
        }
    }

    /// <summary>
    /// Grants the VM's own account read and write access to its disks.
    /// <para>
    /// Granting is additive — the disk stays usable wherever it had been working.
    /// </para>
    /// </summary>
    public void GrantVmAccess(Guid vmId, IEnumerable<string> disks, List<string> warnings, Action<string> say)
    {
        // With Guid.Empty no VM account can be named, so nothing is granted and no warning is
        // added.
        if (vmId == Guid.Empty)
        {
            return;
        }

        try
        {
            // Fails early when the virtual machine account cannot be resolved.
            var account = new NTAccount("NT VIRTUAL MACHINE", vmId.ToString().ToUpperInvariant());
            // Translate throws IdentityNotMappedException when the account cannot be resolved,
            // before any file is touched.
            account.Translate(typeof(SecurityIdentifier));

            // Each file's ACL is read, extended with one allow rule and written back. A failure on
            // one disk ends the loop, and the disks before it keep their new rule.
            foreach (var disk in disks)
            {
                var file = new FileInfo(disk);
                var access = file.GetAccessControl();
                access.AddAccessRule(new FileSystemAccessRule(
                                         account, FileSystemRights.Read | FileSystemRights.Write | FileSystemRights.Synchronize, AccessControlType.Allow));
                file.SetAccessControl(access);
            }

            say("Granted the VM's virtual machine account access to its disks.");
        }
        catch (Exception ex) when (ex is IdentityNotMappedException or UnauthorizedAccessException or IOException
                                       or SystemException)
        {
            // Every caught failure becomes the same general warning; the details go only to the
            // log.
            _logger.LogWarning(ex, "Could not set disk permissions for {Vm}", vmId);
            warnings.Add(
                "Could not confirm disk permissions. If the VM fails to start with 'access denied', " +
                "re-attach its disk in Hyper-V Manager.");
        }
    }

    /// <summary>
    /// Compacts a dynamically expanding VHDX through Hyper-V.
    /// </summary>
    public void CompactDisk(string path, IProgress<int>? progress, CancellationToken ct)
    {
        using var service = QueryFirst("SELECT * FROM Msvm_ImageManagementService")
                            ?? throw new InvalidOperationException("Msvm_ImageManagementService is not available.");

        // Mode 0: full compaction.
        using var parameters = service.GetMethodParameters("CompactVirtualHardDisk");
        parameters["Path"] = path;
        parameters["Mode"] = (ushort)0;
        using var result = service.InvokeMethod("CompactVirtualHardDisk", parameters, null);
        // While the job runs, progress reports follow the job's PercentComplete.
        WaitForJob(result, "Compact virtual disk", ct, progress);
    }

    /// <summary>
    /// Returns a virtual hard disk's format type, or 0 when it cannot be read: 2 is a fixed disk, 3 a
    /// dynamically expanding one, 4 a differencing one.
    /// </summary>
    public int DiskType(string path)
    {
        try
        {
            // Every failure path returns 0 instead of throwing, so callers get the same answer for
            // an unreadable disk and an unknown type.
            using var service = QueryFirst("SELECT * FROM Msvm_ImageManagementService");
            if (service is null)
            {
                return 0;
            }

            using var parameters = service.GetMethodParameters("GetVirtualHardDiskSettingData");
            parameters["Path"] = path;
            using var result = service.InvokeMethod("GetVirtualHardDiskSettingData", parameters, null);
            WaitForJob(result, "Read virtual disk settings", CancellationToken.None);
            // The setting data is CIM DTD 2.0 XML text. For example, PROPERTY NAME="Type" with
            // VALUE 3 yields 3.
            var settingData = result?["SettingData"] as string;
            if (string.IsNullOrEmpty(settingData))
            {
                return 0;
            }

            var type = XDocument.Parse(settingData).Descendants("PROPERTY")
                .FirstOrDefault(p => (string?)p.Attribute("NAME") == "Type")?
                .Element("VALUE")?.Value;
            // A missing Type property or non-numeric text gives 0.
            return int.TryParse(type, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : 0;
        }
        catch (Exception ex) when (ex is ManagementException or InvalidOperationException or XmlException)
        {
            _logger.LogDebug(ex, "Could not read the type of {Path}", path);
            return 0;
        }
    }

    /// <summary>
    /// Returns the full path without trailing backslashes, so "C:\VMs\" becomes "C:\VMs" and a
    /// drive root "C:\" becomes "C:". Input that GetFullPath rejects is returned unchanged.
    /// </summary>
    public static string Normalize(string path)
    {
        try
        {
            return Path.GetFullPath(path).TrimEnd('\\');
        }
        catch (Exception ex) when (ex is ArgumentException or NotSupportedException or PathTooLongException)
        {
            return path;
        }
    }

    // -------------------------------------------------------------------------------------------------
    // WMI plumbing
    // -------------------------------------------------------------------------------------------------

    public List<ManagementBaseObject> QueryAll(string wql)
    {
        using var searcher = new ManagementObjectSearcher(_scope, new ObjectQuery(wql));
        using var results = searcher.Get();
        // The results are copied into a list before the searcher and collection are disposed; the
        // returned objects belong to the caller.
        return results.Cast<ManagementBaseObject>().ToList();
    }

    /// <summary>
    /// Results that are not ManagementObject are skipped, and the rest of the list is not disposed
    /// here.
    /// </summary>
    public ManagementObject? QueryFirst(string wql) => QueryAll(wql).OfType<ManagementObject>().FirstOrDefault();

    /// <summary>
    /// Queried afresh on every call; each caller disposes its own instance.
    /// </summary>
    public ManagementObject ManagementService() =>
        QueryFirst("SELECT * FROM Msvm_VirtualSystemManagementService")
        ?? throw new InvalidOperationException("Msvm_VirtualSystemManagementService is not available.");

    /// <summary>
    /// Waits for an asynchronous Hyper-V job to finish, returning the job's path when one was created
    /// (null for methods that complete synchronously). Cancellation is only logged: a started job is always
    /// waited for, so the operation is never abandoned midway.
    /// </summary>
    public string? WaitForJob(ManagementBaseObject? result, string operation, CancellationToken ct, IProgress<int>? progress = null)
    {
        if (result is null)
        {
            throw new InvalidOperationException($"{operation}: Hyper-V returned no result.");
        }

        // ReturnValue is converted to uint whatever numeric type WMI delivers it as.
        var rv = Convert.ToUInt32(result["ReturnValue"], CultureInfo.InvariantCulture);
        // 0: done at once; 4096: a job was started.
        if (rv == 0)
        {
            progress?.Report(100);
            return null;
        }

        // Any other code becomes an error. For example, 32773 produces "<operation> failed:
        // invalid parameter (Hyper-V code 32773).", the text StorageMigration checks for.
        if (rv != 4096)
        {
            throw new InvalidOperationException($"{operation} failed: {DescribeReturnValue(rv)} (Hyper-V code {rv}).");
        }

        var jobRef = result["Job"]?.ToString() ?? throw new InvalidOperationException(
            $"{operation}: Hyper-V started a job but returned no reference to it.");

        using var job = new ManagementObject(_scope, new ManagementPath(jobRef), null);
        while (true)
        {
            // Get refreshes the job's properties from the provider on each pass.
            job.Get();
            progress?.Report(job.GetUInt16("PercentComplete"));
            var state = job.GetUInt16("JobState");

            // Any state other than completed or the three failure states keeps the loop polling.
            if (state == MsvmConcreteJob.Completed)
            {
                progress?.Report(100);
                return jobRef;
            }

            if (state is MsvmConcreteJob.Terminated or MsvmConcreteJob.Killed or MsvmConcreteJob.Exception)
            {
                var detail = job.GetString("ErrorDescription");
                throw new InvalidOperationException(
                    $"{operation} failed: {(string.IsNullOrWhiteSpace(detail) ? "no details from Hyper-V" : detail)} (error {job.GetUInt16("ErrorCode")}).");
            }

            // Cancellation never leaves the loop; it is logged again on every pass until the job
            // ends.
            if (ct.IsCancellationRequested)
            {
                _logger.LogInformation("{Operation}: cancellation requested; waiting for the Hyper-V job to finish first", operation);
            }

            // Polls every 200 ms with no upper limit on the total wait.
            Thread.Sleep(200);
        }
    }

    /// <summary>
    /// Maps return codes 32768–32779 to short text; any other code reads "unexpected result".
    /// </summary>
    private static string DescribeReturnValue(uint rv) => rv switch
    {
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
