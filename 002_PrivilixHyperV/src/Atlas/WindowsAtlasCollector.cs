/*
 * Gathers a hardware snapshot of the local machine. The VM list is fetched first from the Hyper-V
 * service. Then each dimension is read in turn on a thread-pool task through a local Read wrapper,
 * which turns a listed WMI, COM, access or platform exception into a logged warning, a gap entry
 * and a fallback value. The disk and Hyper-V readers share that one VM list, so a failed listing
 * leaves both with no VMs. The static readers share only the Query and First helpers, which run
 * WQL against root\cimv2 unless given another namespace.
 */
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using Privilix.Core.Abstractions;
using Privilix.Core.Models;
using Privilix.Core.SystemAtlas;
using Privilix.HyperV.Host;
using Privilix.HyperV.Wmi;
using Microsoft.Extensions.Logging;

namespace Privilix.HyperV.Atlas;

/// <summary>
/// Builds an <see cref="AtlasSnapshot"/> from the same Win32_* and Storage classes the host page reads,
/// plus the Hyper-V provider for the machines it runs. Each dimension is read on its own; one that
/// cannot be read (no rights, no class, not Windows) is named in the snapshot's gaps and the rest stand.
/// </summary>
public sealed class WindowsAtlasCollector(ILogger<WindowsAtlasCollector> logger, IHyperVService hyperV) : IAtlasCollector
{
    /// <summary>
    /// The token reaches the VM listing and Task.Run; the readers inside do not check it, so once
    /// they start the snapshot runs to the end.
    /// </summary>
    public async Task<AtlasSnapshot> CollectAsync(CancellationToken cancellationToken = default)
    {
        // The VM listing and every Read call add to this list, one name per failed dimension, in
        // reading order, for example ["Virtual machines", "Security"].
        var gaps = new List<string>();
        // Returns read()'s value, or the fallback when one of the filtered exception types
        // escapes. Any other exception type propagates and fails the whole collection.
        T Read<T>(string dimension, Func<T> read, T fallback)
        {
            try
            {
                return read();
            }
            catch (Exception ex) when (ex is ManagementException or COMException or UnauthorizedAccessException or PlatformNotSupportedException or InvalidOperationException or TypeInitializationException)
            {
                logger.LogWarning(ex, "System Atlas could not read {Dimension}", dimension);
                gaps.Add(dimension);
                return fallback;
            }
        }

        // Starts empty, so a failed listing still lets Disks and Hyper-V run, with no VM
        // placements and zero counts.
        IReadOnlyList<VirtualMachine> vms = [];
        try
        {
            vms = await hyperV.GetVirtualMachinesAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is ManagementException or COMException or UnauthorizedAccessException or PlatformNotSupportedException or InvalidOperationException)
        {
            logger.LogWarning(ex, "System Atlas could not list the virtual machines");
            gaps.Add("Virtual machines");
        }

        // The WMI and registry reads block, so they run on the thread pool; nothing after the
        // await needs the caller's context.
        return await Task.Run(() =>
        {
            var system = Read("Identity", ReadSystem, new AtlasSystem());
            // The initializer calls Read one dimension after another on this one task, so the gaps
            // list is never added to from two threads at once.
            var snapshot = new AtlasSnapshot
            {
                MachineName = Environment.MachineName,
                System = system,
                Cpu = Read("Processor", ReadCpu, new AtlasCpu()),
                Memory = Read("Memory", ReadMemory, new AtlasMemory()),
                Gpus = Read("Graphics", ReadGpus, []),
                Accelerators = Read("Accelerators", ReadAccelerators, []),
                Disks = Read("Disks", () => ReadDisks(vms), []),
                Network = Read("Network", ReadNetwork, []),
                Switches = Read("Virtual switches", ReadSwitches, []),
                Firmware = Read("Firmware", ReadFirmware, new AtlasFirmware()),
                Security = Read("Security", ReadSecurity, new AtlasSecurity()),
                HyperV = Read("Hyper-V", () => ReadHyperV(vms), new AtlasHyperV()),
            };
            // Gaps is attached after every Read in the initializer has run, so it carries every
            // failure of this call.
            return snapshot with { Gaps = gaps };
        }, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Copies the results into a list before the searcher and the result collection are disposed,
    /// so callers can enumerate them afterwards.
    /// </summary>
    private static List<ManagementBaseObject> Query(string wql, string scope = @"root\cimv2")
    {
        using var searcher = new ManagementObjectSearcher(new ManagementScope(scope), new ObjectQuery(wql));
        using var results = searcher.Get();
        return results.Cast<ManagementBaseObject>().ToList();
    }

    /// <summary>
    /// Returns null when the query yields no rows, which is why every caller null-checks the row
    /// before reading properties.
    /// </summary>
    private static ManagementBaseObject? First(string wql, string scope = @"root\cimv2") => Query(wql, scope).FirstOrDefault();

    private static AtlasSystem ReadSystem()
    {
        // Each class is queried once; a missing row leaves its fields as empty strings or null
        // dates.
        var cs = First("SELECT Manufacturer, Model, SystemFamily, SystemSKUNumber FROM Win32_ComputerSystem");
        var product = First("SELECT IdentifyingNumber, UUID FROM Win32_ComputerSystemProduct");
        var board = First("SELECT Manufacturer, Product FROM Win32_BaseBoard");
        var os = First("SELECT Caption, BuildNumber, OSArchitecture, InstallDate, LastBootUpTime FROM Win32_OperatingSystem");
        var model = cs?.GetString("Model") ?? string.Empty;
        // Opened read-only; a missing key gives null and the edition, display version and UBR
        // parts fall back to empty.
        using var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
        // OsBuild joins BuildNumber and UBR: 22631 and 3296 give "22631.3296", and a missing UBR
        // leaves "22631." trimmed to "22631". Architecture is the runtime's OS architecture in
        // upper case, with X64 renamed AMD64 and others such as ARM64 kept. IsVirtualMachine is
        // only a model-name test, true when the model contains "Virtual" or "VMware" in any case.
        return new AtlasSystem
        {
            Manufacturer = cs?.GetString("Manufacturer") ?? string.Empty,
            Model = model,
            Family = cs?.GetString("SystemFamily") ?? string.Empty,
            Sku = cs?.GetString("SystemSKUNumber") ?? string.Empty,
            SerialNumber = product?.GetString("IdentifyingNumber") ?? string.Empty,
            Uuid = product?.GetString("UUID") ?? string.Empty,
            BoardManufacturer = board?.GetString("Manufacturer") ?? string.Empty,
            BoardProduct = board?.GetString("Product") ?? string.Empty,
            OsName = os?.GetString("Caption") ?? string.Empty,
            OsEdition = key?.GetValue("EditionID") as string ?? string.Empty,
            OsDisplayVersion = key?.GetValue("DisplayVersion") as string ?? string.Empty,
            OsBuild = $"{os?.GetString("BuildNumber")}.{key?.GetValue("UBR")}".TrimEnd('.'),
            Architecture = RuntimeInformation.OSArchitecture.ToString().ToUpperInvariant() switch { "X64" => "AMD64", var a => a },
            InstalledAt = os?.GetDateTime("InstallDate"),
            LastBootAt = os?.GetDateTime("LastBootUpTime"),
            IsVirtualMachine = model.Contains("Virtual", StringComparison.OrdinalIgnoreCase) || model.Contains("VMware", StringComparison.OrdinalIgnoreCase),
        };
    }

    private static AtlasCpu ReadCpu()
    {
        // Sockets is the number of Win32_Processor rows, and cores and logical processors are
        // summed over all rows. Name, vendor, clock and cache sizes come from the first row only.
        // For example, two rows of 16 cores give 2 sockets and 32 cores.
        var cpus = Query("SELECT Name, Manufacturer, NumberOfCores, NumberOfLogicalProcessors, MaxClockSpeed, L2CacheSize, L3CacheSize, VirtualizationFirmwareEnabled, SecondLevelAddressTranslationExtensions FROM Win32_Processor");
        var first = cpus.FirstOrDefault();
        // HypervisorPresent feeds its own field and decides whether the two firmware flags below
        // are read or left null.
        var cs = First("SELECT HypervisorPresent FROM Win32_ComputerSystem");
        return new AtlasCpu
        {
            Name = first?.GetString("Name").Trim() ?? string.Empty,
            Manufacturer = first?.GetString("Manufacturer") ?? string.Empty,
            Sockets = cpus.Count,
            Cores = cpus.Sum(c => (int)c.GetUInt64("NumberOfCores")),
            LogicalProcessors = cpus.Sum(c => (int)c.GetUInt64("NumberOfLogicalProcessors")),
            MaxClockMhz = (int)(first?.GetUInt64("MaxClockSpeed") ?? 0),
            L2CacheKb = (int)(first?.GetUInt64("L2CacheSize") ?? 0),
            L3CacheKb = (int)(first?.GetUInt64("L3CacheSize") ?? 0),
            HypervisorPresent = cs?.GetBool("HypervisorPresent") == true,
            // With a hypervisor running, Windows reports the firmware flags as false, so they are unknown then.
            VirtualizationFirmwareEnabled = cs?.GetBool("HypervisorPresent") == true ? null : first?.GetBool("VirtualizationFirmwareEnabled"),
            Slat = cs?.GetBool("HypervisorPresent") == true ? null : first?.GetBool("SecondLevelAddressTranslationExtensions"),
        };
    }

    private static AtlasMemory ReadMemory()
    {
        // Both values are in kilobytes and are multiplied by 1024 below: 16,777,216 KB becomes
        // 17,179,869,184 bytes.
        var os = First("SELECT TotalVisibleMemorySize, FreePhysicalMemory FROM Win32_OperatingSystem");
        // With no array row, the maximum capacity and the slot count stay 0.
        var array = First("SELECT MaxCapacityEx, MemoryDevices FROM Win32_PhysicalMemoryArray");
        // Memory type codes the switch lists map to names, 0 maps to an empty string, and any
        // other code to "Type " plus the code, for example 99 gives "Type 99". Vendor, part and
        // serial text is trimmed.
        var modules = Query("SELECT DeviceLocator, BankLabel, Capacity, SMBIOSMemoryType, Speed, ConfiguredClockSpeed, Manufacturer, PartNumber, SerialNumber FROM Win32_PhysicalMemory")
            .Select(m => new AtlasMemoryModule
            {
                Locator = m.GetString("DeviceLocator"),
                Bank = m.GetString("BankLabel"),
                CapacityBytes = (long)m.GetUInt64("Capacity"),
                Type = m.GetUInt16("SMBIOSMemoryType") switch { 26 => "DDR4", 34 => "DDR5", 24 => "DDR3", 30 => "LPDDR4", 35 => "LPDDR5", 0 => string.Empty, var t => "Type " + t },
                SpeedMts = (int)m.GetUInt64("Speed"),
                ConfiguredSpeedMts = (int)m.GetUInt64("ConfiguredClockSpeed"),
                Manufacturer = m.GetString("Manufacturer").Trim(),
                PartNumber = m.GetString("PartNumber").Trim(),
                SerialNumber = m.GetString("SerialNumber").Trim(),
            }).ToList();
        // ChannelMode comes from the module count alone: no modules give an empty string, one
        // gives Single, two or more give Multi, whatever slots they occupy.
        return new AtlasMemory
        {
            TotalBytes = (long)(os?.GetUInt64("TotalVisibleMemorySize") ?? 0) * 1024,
            AvailableBytes = (long)(os?.GetUInt64("FreePhysicalMemory") ?? 0) * 1024,
            // MaxCapacityEx is in kilobytes.
            MaxCapacityBytes = (long)(array?.GetUInt64("MaxCapacityEx") ?? 0) * 1024,
            SlotCount = (int)(array?.GetUInt64("MemoryDevices") ?? 0),
            ChannelMode = modules.Count switch { 0 => string.Empty, 1 => "Single", _ => "Multi" },
            Modules = modules,
        };
    }

    /// <summary>
    /// Resolution is set only when the horizontal size is above 0, for example 2560 and 1440 give
    /// "2560×1440"; otherwise it stays empty.
    /// </summary>
    private static IReadOnlyList<AtlasGpu> ReadGpus() =>
        Query("SELECT Name, DriverVersion, AdapterRAM, CurrentHorizontalResolution, CurrentVerticalResolution FROM Win32_VideoController")
            .Select(g => new AtlasGpu
            {
                Name = g.GetString("Name"),
                DriverVersion = g.GetString("DriverVersion"),
                MemoryBytes = (long)g.GetUInt64("AdapterRAM"),
                Resolution = g.GetUInt64("CurrentHorizontalResolution") is var w and > 0 ? $"{w}×{g.GetUInt64("CurrentVerticalResolution")}" : string.Empty,
            }).ToList();

    /// <summary>
    /// Keeps present PnP devices whose name contains one of the listed markers; "NPU" is matched
    /// case-sensitively and the others in any case. Every match gets Kind "NPU".
    /// </summary>
    private static IReadOnlyList<AtlasAccelerator> ReadAccelerators() =>
        Query("SELECT Name, Manufacturer FROM Win32_PnPEntity WHERE Present = TRUE")
            .Where(o => o.GetString("Name") is var n && (n.Contains("AI Boost", StringComparison.OrdinalIgnoreCase) || n.Contains("NPU", StringComparison.Ordinal)
                || n.Contains("Neural", StringComparison.OrdinalIgnoreCase) || n.Contains("Hexagon", StringComparison.OrdinalIgnoreCase) || n.Contains("XDNA", StringComparison.OrdinalIgnoreCase)))
            .Select(o => new AtlasAccelerator { Name = o.GetString("Name"), Kind = "NPU", Manufacturer = o.GetString("Manufacturer") })
            .ToList();

    /// <summary>
    /// Joins three Storage-namespace queries by disk number. Partitions supply drive letters,
    /// physical disks supply media type and health, and each MSFT_Disk row becomes one AtlasDisk
    /// with its mounted volumes and the VM disks stored on them.
    /// </summary>
    private static IReadOnlyList<AtlasDisk> ReadDisks(IReadOnlyList<VirtualMachine> vms)
    {
        const string storage = @"root\Microsoft\Windows\Storage";
        var partitions = Query("SELECT DiskNumber, DriveLetter FROM MSFT_Partition", storage);
        // Physical disks are keyed by DeviceId, ignoring case, and looked up by the disk number as
        // text.
        var physical = Query("SELECT DeviceId, MediaType, HealthStatus FROM MSFT_PhysicalDisk", storage)
            .ToDictionary(p => p.GetString("DeviceId"), StringComparer.OrdinalIgnoreCase);
        var list = new List<AtlasDisk>();
        foreach (var d in Query("SELECT Number, FriendlyName, SerialNumber, Size, BusType, FirmwareVersion, PartitionStyle, IsBoot FROM MSFT_Disk", storage))
        {
            var number = (int)d.GetUInt64("Number");
            // Disk 0 looks up "0"; with no match p stays null, and media type and health fall back
            // to Unspecified and Unknown.
            physical.TryGetValue(number.ToString(System.Globalization.CultureInfo.InvariantCulture), out var p);
            // Only this disk's partitions with a drive letter ('\0' means none) are kept, and only
            // volumes reporting ready, so unmounted or empty drives add no volume. A VM disk
            // counts on a volume when its path starts with the volume root, for example
            // D:\VMs\a.vhdx on D:\. Each VM with at least one such disk gets a placement with that
            // count and their summed file size.
            var volumes = partitions.Where(x => (int)x.GetUInt64("DiskNumber") == number && x["DriveLetter"] is char c && c != '\0')
                .Select(x => new DriveInfo(((char)x["DriveLetter"]).ToString()))
                .Where(v => v.IsReady)
                .Select(v => new AtlasVolume
                {
                    Path = v.RootDirectory.FullName, Label = v.VolumeLabel, FileSystem = v.DriveFormat, SizeBytes = v.TotalSize, FreeBytes = v.AvailableFreeSpace,
                    Vms = vms.Select(vm => (vm.Name, Disks: vm.HardDrives.Where(h => h.Path.StartsWith(v.RootDirectory.FullName, StringComparison.OrdinalIgnoreCase)).ToList()))
                        .Where(x => x.Disks.Count > 0).Select(x => new AtlasVmPlacement(x.Name, x.Disks.Count, x.Disks.Sum(h => h.FileSizeBytes))).ToList(),
                }).ToList();
            // Codes outside each switch fall back to a default: Unspecified media, "Bus " plus the
            // code, Unknown health, and RAW partition style.
            list.Add(new AtlasDisk
            {
                Number = number,
                Model = d.GetString("FriendlyName"),
                SerialNumber = d.GetString("SerialNumber").Trim(),
                SizeBytes = (long)d.GetUInt64("Size"),
                MediaType = p?.GetUInt16("MediaType") switch { 3 => "HDD", 4 => "SSD", 5 => "SCM", _ => "Unspecified" },
                BusType = d.GetUInt16("BusType") switch { 7 => "USB", 8 => "RAID", 11 => "SATA", 17 => "NVMe", 10 => "SAS", 15 => "Virtual", var b => "Bus " + b },
                Health = p?.GetUInt16("HealthStatus") switch { 0 => "Healthy", 1 => "Warning", 2 => "Unhealthy", _ => "Unknown" },
                FirmwareVersion = d.GetString("FirmwareVersion"),
                PartitionStyle = d.GetUInt16("PartitionStyle") switch { 1 => "MBR", 2 => "GPT", _ => "RAW" },
                IsBoot = d.GetBool("IsBoot"),
                Volumes = volumes,
            });
        }
        return list;
    }

    /// <summary>
    /// Reads .NET's network interfaces rather than WMI and drops loopback and tunnel adapters. A
    /// negative speed is shown as 0. Kind is Virtual when the description names Hyper-V, Wi-Fi for
    /// wireless adapters, and Ethernet for any other type.
    /// </summary>
    private static IReadOnlyList<AtlasNetworkAdapter> ReadNetwork() =>
        NetworkInterface.GetAllNetworkInterfaces()
            .Where(n => n.NetworkInterfaceType is not (NetworkInterfaceType.Loopback or NetworkInterfaceType.Tunnel))
            .Select(n => new AtlasNetworkAdapter
            {
                Name = n.Name,
                Description = n.Description,
                MacAddress = n.GetPhysicalAddress().ToString(),
                SpeedBitsPerSecond = Math.Max(0, n.Speed),
                Kind = n.Description.Contains("Hyper-V", StringComparison.OrdinalIgnoreCase) ? "Virtual" : n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 ? "Wi-Fi" : "Ethernet",
                Status = n.OperationalStatus.ToString(),
                Addresses = n.GetIPProperties().UnicastAddresses.Select(a => a.Address.ToString()).ToList(),
            }).ToList();

    /// <summary>
    /// Names each virtual switch from the virtualization namespace, and every entry gets Type
    /// "Hyper-V".
    /// </summary>
    private static IReadOnlyList<AtlasSwitch> ReadSwitches() =>
        Query("SELECT ElementName FROM Msvm_VirtualEthernetSwitch", WmiHelpers.VirtualizationNamespace)
            .Select(s => new AtlasSwitch { Name = s.GetString("ElementName"), Type = "Hyper-V" }).ToList();

    private static AtlasFirmware ReadFirmware()
    {
        // The SMBIOS version joins major and minor, so 3 and 4 give "3.4"; with no BIOS row it
        // stays empty.
        var bios = First("SELECT Manufacturer, SMBIOSBIOSVersion, ReleaseDate, SMBIOSMajorVersion, SMBIOSMinorVersion FROM Win32_BIOS");
        // A PEFirmwareType of 2 gives UEFI, any other integer gives BIOS, and a missing or
        // non-integer value leaves the type empty.
        using var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control");
        return new AtlasFirmware
        {
            Type = key?.GetValue("PEFirmwareType") is int t ? t == 2 ? "UEFI" : "BIOS" : string.Empty,
            Vendor = bios?.GetString("Manufacturer") ?? string.Empty,
            Version = bios?.GetString("SMBIOSBIOSVersion") ?? string.Empty,
            ReleaseDate = bios?.GetDateTime("ReleaseDate"),
            SmbiosVersion = bios is null ? string.Empty : $"{bios.GetUInt16("SMBIOSMajorVersion")}.{bios.GetUInt16("SMBIOSMinorVersion")}",
        };
    }

    private static AtlasSecurity ReadSecurity()
    {
        // A UEFISecureBootEnabled value of 1 means on, any other integer means off, and a missing
        // key or value gives null.
        using var secureBoot = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\SecureBoot\State");
        // The TPM and Device Guard queries each have their own try block. A ManagementException
        // therefore leaves only that object null instead of making the whole Security dimension a
        // gap, while other exceptions still reach Read.
        ManagementBaseObject? tpm = null, guard = null;
        try { tpm = First("SELECT SpecVersion, IsEnabled_InitialValue FROM Win32_Tpm", @"root\cimv2\Security\MicrosoftTpm"); }
        catch (ManagementException) { }
        try { guard = First("SELECT * FROM Win32_DeviceGuard", @"root\Microsoft\Windows\DeviceGuard"); }
        catch (ManagementException) { }
        // Missing or non-uint[] values become empty arrays, so the Contains checks below read
        // false instead of failing.
        var running = guard?["SecurityServicesRunning"] as uint[] ?? [];
        var available = guard?["AvailableSecurityProperties"] as uint[] ?? [];
        // TpmVersion keeps the first comma-separated entry, so "2.0, 0, 1.59" gives "2.0". VBS
        // status 2 gives Running, 1 gives Enabled, and anything else gives Off. Without Device
        // Guard data, Vbs is empty and the three flags are null.
        return new AtlasSecurity
        {
            SecureBoot = secureBoot?.GetValue("UEFISecureBootEnabled") is int sb ? sb == 1 : null,
            TpmPresent = tpm is not null,
            TpmVersion = tpm?.GetString("SpecVersion").Split(',')[0].Trim() ?? string.Empty,
            Vbs = guard is null ? string.Empty : guard.GetUInt16("VirtualizationBasedSecurityStatus") switch { 2 => "Running", 1 => "Enabled", _ => "Off" },
            MemoryIntegrity = guard is null ? null : running.Contains(2u),
            CredentialGuard = guard is null ? null : running.Contains(1u),
            DmaProtection = guard is null ? null : available.Contains(5u),
        };
    }

    private static AtlasHyperV ReadHyperV(IReadOnlyList<VirtualMachine> vms)
    {
        // The probe decides whether the defaults query runs; without a reachable management
        // namespace both default paths stay empty.
        var probe = WindowsHostInfoService.ProbeCapabilities();
        string defaultVm = string.Empty, defaultVhd = string.Empty;
        if (probe.HyperVManagementNamespaceReachable)
        {
            var settings = First("SELECT DefaultExternalDataRoot, DefaultVirtualHardDiskPath FROM Msvm_VirtualSystemManagementServiceSettingData", WmiHelpers.VirtualizationNamespace);
            defaultVm = settings?.GetString("DefaultExternalDataRoot") ?? string.Empty;
            defaultVhd = settings?.GetString("DefaultVirtualHardDiskPath") ?? string.Empty;
        }
        // CanManage needs a reachable namespace plus either elevation or Hyper-V administrator
        // membership. The counts and assigned memory come from the VM list passed in, so a failed
        // listing shows 0 VMs.
        return new AtlasHyperV
        {
            RoleInstalled = probe.HyperVRoleInstalled,
            ManagementReachable = probe.HyperVManagementNamespaceReachable,
            CanManage = probe.HyperVManagementNamespaceReachable && (probe.IsElevated || probe.IsHyperVAdministrator),
            VmCount = vms.Count,
            RunningVmCount = vms.Count(v => v.State == VmState.Running),
            MemoryAssignedToVmsBytes = vms.Sum(v => v.MemoryAssignedBytes),
            DefaultVmPath = defaultVm,
            DefaultVhdPath = defaultVhd,
            Diagnostic = probe.Diagnostic ?? string.Empty,
        };
    }
}
