using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using Microsoft.Win32;

namespace Privilix.Licensing;

/// <summary>
/// Identifiers of the actual machine. Nothing user-chosen: the
/// MachineGuid, system UUID, BIOS/board serial, CPU id, system disk serial
/// and NIC MAC are things you don't set yourself. Each is hashed; a piece
/// that is the well-known placeholder UUID is dropped rather than sent,
/// because every machine reporting it would share the same value.
/// </summary>
public sealed class WindowsFingerprint : IFingerprintProvider
{
    /// <summary>
    /// Collected once per instance: the WMI and registry queries are slow and their values do not
    /// change while running.
    /// </summary>
    private DeviceFingerprint? _cached;

    public DeviceFingerprint Collect()
    {
        if (_cached is not null)
        {
            return _cached;
        }
        var parts = new Dictionary<string, string>
        {
            ["machine"] = DeviceFingerprint.Hash(Try(MachineGuid)),
            ["system"] = DeviceFingerprint.Hash(Try(() => Wmi("SELECT UUID FROM Win32_ComputerSystemProduct", "UUID"))),
            ["bios"] = DeviceFingerprint.Hash(Try(() => Wmi("SELECT SerialNumber FROM Win32_BIOS", "SerialNumber")
                                                        + "|" + Wmi("SELECT SerialNumber FROM Win32_BaseBoard", "SerialNumber"))),
            ["cpu"] = DeviceFingerprint.Hash(Try(() => Wmi("SELECT ProcessorId, Name FROM Win32_Processor", "ProcessorId")
                                                     + "|" + Wmi("SELECT ProcessorId, Name FROM Win32_Processor", "Name"))),
            ["disk"] = DeviceFingerprint.Hash(Try(SystemDiskSerial)),
            ["mac"] = DeviceFingerprint.Hash(Try(PhysicalMac)),
        };
        // The placeholder identifier hashes to the same value on every machine
        // that reports it: blank those out rather than ship a shared value.
        foreach (var key in parts.Keys.ToList())
        {
            if (parts[key] == PlaceholderHash)
            {
                parts[key] = string.Empty;
            }
        }
        return _cached = new DeviceFingerprint { Parts = parts };
    }

    private static string MachineGuid()
    {
        // The 64-bit registry view is opened explicitly so a 32-bit process reads the same
        // MachineGuid, not a redirected key.
        using var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)
            .OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
        return key?.GetValue("MachineGuid")?.ToString() ?? string.Empty;
    }

    private static string SystemDiskSerial()
    {
        // The volume Windows lives on, mapped volume -> partition -> disk.
        var drive = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.Windows))?.TrimEnd('\\') ?? "C:";
        using var partitions = new ManagementObjectSearcher(
            $"ASSOCIATORS OF {{Win32_LogicalDisk.DeviceID='{drive}'}} WHERE AssocClass = Win32_LogicalDiskToPartition");
        foreach (ManagementObject partition in partitions.Get())
        {
            using (partition)
            {
                using var disks = new ManagementObjectSearcher(
                    $"ASSOCIATORS OF {{Win32_DiskPartition.DeviceID='{partition["DeviceID"]}'}} WHERE AssocClass = Win32_DiskDriveToDiskPartition");
                foreach (ManagementObject disk in disks.Get())
                {
                    using (disk)
                    {
                        var serial = disk["SerialNumber"]?.ToString()?.Trim();
                        // The first disk with a non-blank serial wins; a disk reporting none is
                        // skipped instead of giving an empty piece.
                        if (!string.IsNullOrEmpty(serial))
                        {
                            return serial;
                        }
                    }
                }
            }
        }
        return string.Empty;
    }

    private static readonly string[] VirtualAdapterWords =
        { "hyper-v", "virtual", "vethernet", "vmware", "virtualbox", "loopback", "bluetooth",
          "tap-", "tunnel", "wintun", "wireguard", "npcap", "wan miniport" };

    // The hash of the placeholder UUID that boards without a real one report:
    // shared by every such machine, so it must not count as an identifier.
    private static readonly string PlaceholderHash = DeviceFingerprint.Hash("03000200-0400-0500-0006-000700080009");

    /// <summary>The preferred network card: Ethernet or Wi-Fi, not virtual.
    /// Virtual adapters (vEthernet/Hyper-V, VMware, VirtualBox, loopback) are
    /// excluded by name; among what's left the LOWEST MAC wins (deterministic
    /// across boots).</summary>
    private static string PhysicalMac() =>
        // Virtual adapters are matched by NAME: many report Ethernet/hardware
        // (Hyper-V, VMware host-only), so a type test alone lets one in.
        NetworkInterface.GetAllNetworkInterfaces()
            .Where(n => n.NetworkInterfaceType is NetworkInterfaceType.Ethernet or NetworkInterfaceType.Wireless80211 or NetworkInterfaceType.GigabitEthernet)
            .Where(n => !VirtualAdapterWords.Any(w => n.Description.Contains(w, StringComparison.OrdinalIgnoreCase)
                || n.Name.Contains(w, StringComparison.OrdinalIgnoreCase)))
            .Select(n => n.GetPhysicalAddress().ToString())
            .Where(m => m.Length == 12 && m != "000000000000")
            .OrderBy(m => m, StringComparer.Ordinal)
            .FirstOrDefault() ?? string.Empty;

    /// <summary>
    /// Returns the first non-blank value of the property across results; empty when none has one.
    /// </summary>
    private static string Wmi(string query, string property)
    {
        using var searcher = new ManagementObjectSearcher(query);
        foreach (ManagementBaseObject item in searcher.Get())
        {
            using (item)
            {
                var value = item[property]?.ToString()?.Trim();
                if (!string.IsNullOrEmpty(value))
                {
                    return value;
                }
            }
        }
        return string.Empty;
    }

    // Missing pieces read as empty.
    private static string Try(Func<string> read)
    {
        try
        {
            return read();
        }
        catch (Exception ex) when (ex is ManagementException or System.Runtime.InteropServices.COMException
            or UnauthorizedAccessException or IOException or NetworkInformationException or InvalidOperationException)
        {
            return string.Empty;
        }
    }
}
