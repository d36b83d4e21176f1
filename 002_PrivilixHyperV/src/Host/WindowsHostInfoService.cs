/*
 * Builds a one-time description of the Windows host and streams its load metrics on a timer. The
 * description covers the OS, processor, memory, Hyper-V version and default paths, volumes, GPUs,
 * NPUs and capability flags. GetHostInfoAsync runs Detect on a thread-pool thread and keeps the
 * result in _cached. Detect calls ProbeCapabilities first, and that call's namespace-reachable
 * flag decides whether the Hyper-V default paths are queried. WatchMetricsAsync opens its
 * performance counters once, reads them on every tick, and falls back to GC memory figures when
 * they cannot be opened. Most query failures are caught and leave empty strings, zeros or empty
 * lists in the result.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using Privilix.Core.Abstractions;
using Privilix.Core.Models;
using Privilix.HyperV.Wmi;
using Microsoft.Extensions.Logging;

namespace Privilix.HyperV.Host;

/// <summary>
/// Reads this machine's virtualization stack — Hyper-V, hardware acceleration, CPU/memory/disk/GPU/NPU —
/// straight from WMI, performance counters, the registry and the kernel, with no shell-outs, plus the
/// matching live gauges. Every value is sampled from the operating system as-is.
/// </summary>
public sealed partial class WindowsHostInfoService : IHostInfoService
{
    /// <summary>
    /// Compared by exact string equality against each group SID in the current process token.
    /// </summary>
    private const string HyperVAdministratorsSid = "S-1-5-32-578";

    /// <summary>
    /// Shared by both access-denied paths in ProbeCapabilities, the WMI AccessDenied status and
    /// UnauthorizedAccessException, so both show the same guidance.
    /// </summary>
    private const string AccessDeniedMessage =
        "Hyper-V is installed, but Windows denied this account access to it. Restart Privilix as " +
        "administrator, or add your account to the Hyper-V Administrators group and sign in again.";

    private readonly ILogger<WindowsHostInfoService> _logger;
    /// <summary>
    /// Set by the first Detect run and never refreshed, so later calls return the same object
    /// without probing again.
    /// </summary>
    private HostInfo? _cached;

    public WindowsHostInfoService(ILogger<WindowsHostInfoService> logger) => _logger = logger;

    /// <summary>
    /// The token only stops the work if it is cancelled before Task.Run starts it; Detect itself
    /// never checks it.
    /// </summary>
    public Task<HostInfo> GetHostInfoAsync(CancellationToken cancellationToken = default) =>
        Task.Run(() => _cached ??= Detect(), cancellationToken);

    /// <summary>Machine-static capabilities: OS, admin and Hyper-V management status, nested-virt conditions.</summary>
    public static HostCapabilities ProbeCapabilities()
    {
        // 1) Is the Hyper-V management stack reachable from this account?
        var namespaceReachable = false;
        string? diagnostic = null;
        try
        {
            // Connect throws here when the namespace is missing or access is refused, and the
            // catch clauses below turn each case into a diagnostic.
            var scope = WmiHelpers.CreateScope();
            scope.Connect();

            using var searcher = new ManagementObjectSearcher(scope, new ObjectQuery("SELECT Name FROM Msvm_VirtualSystemManagementService"));
            using var result = searcher.Get();
            // Reachable means at least one management service instance came back, not merely that
            // the namespace opened.
            namespaceReachable = result.Count > 0;
            if (!namespaceReachable)
            {
                diagnostic = "Hyper-V's management service did not respond. Check that the Hyper-V Virtual Machine Management service (vmms) is running.";
            }
        }
        catch (ManagementException ex) when (ex.ErrorCode == ManagementStatus.InvalidNamespace)
        {
            diagnostic = "The Hyper-V role is not installed on this machine (root\\virtualization\\v2 does not exist).";
        }
        catch (ManagementException ex) when (ex.ErrorCode == ManagementStatus.AccessDenied)
        {
            diagnostic = AccessDeniedMessage;
        }
        catch (ManagementException ex)
        {
            diagnostic = $"Hyper-V WMI namespace could not be reached: {ex.Message}";
        }
        catch (UnauthorizedAccessException)
        {
            diagnostic = AccessDeniedMessage;
        }
        catch (Exception ex) when (ex is COMException or InvalidOperationException)
        {
            diagnostic = $"Hyper-V WMI namespace probe failed: {ex.Message}";
        }

        // 2) Token membership. Hyper-V Administrators can drive the management stack without elevation.
        using var identity = WindowsIdentity.GetCurrent();
        var principal = new WindowsPrincipal(identity);
        var isElevated = principal.IsInRole(WindowsBuiltInRole.Administrator);
        // A null group list counts as not a member.
        var isMember = identity.Groups?.Any(g => g.Value == HyperVAdministratorsSid) ?? false;

        // 3) Presence of the role and its PowerShell module, independent of whether we could reach it.
        var roleInstalled = File.Exists(Path.Combine(Environment.SystemDirectory, "vmms.exe"));
        var psModulePresent = Directory.Exists(Path.Combine(Environment.SystemDirectory, "WindowsPowerShell", "v1.0", "Modules", "Hyper-V"));

        // 4) Virtualization state: running inside a virtual machine with firmware virtualization exposed
        // suggests that nested virtualization is available.
        var (onUnderlyingHostVm, firmwareVirtEnabled) = ProbeVirtualization();

        // Both flags are needed: a physical machine with firmware virtualization on gives false,
        // and a guest whose model is "Virtual Machine" with the firmware flag set gives true.
        var nested = onUnderlyingHostVm && firmwareVirtEnabled;

        return new HostCapabilities
        {
            HyperVRoleInstalled = roleInstalled,
            HyperVManagementNamespaceReachable = namespaceReachable,
            HyperVPowerShellModuleAvailable = psModulePresent,
            IsElevated = isElevated,
            IsHyperVAdministrator = isMember,
            IsVirtualMachine = onUnderlyingHostVm,
            VirtualizationFirmwareEnabled = firmwareVirtEnabled,
            NestedVirtualizationLikely = nested,
            Diagnostic = diagnostic,
        };
    }

    /// <summary>
    /// Emits this machine's live metrics every <paramref name="interval"/> — processor utilization,
    /// memory usage and pressure, physical-disk queue length and throughput — until the token is cancelled.
    /// Rates need two samples, so the first is taken on the first tick.
    /// </summary>
    public async IAsyncEnumerable<HostMetrics> WatchMetricsAsync(
        TimeSpan interval,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // Declared outside the try so the catch and the finally can dispose whatever was created
        // before a failure.
        PerformanceCounter? cpu = null;
        PerformanceCounter? freeMemory = null;
        PerformanceCounter? diskQueue = null;
        PerformanceCounter? diskRead = null;
        PerformanceCounter? diskWrite = null;

        try
        {
            cpu = new PerformanceCounter("Processor Information", "% Processor Utility", "_Total", readOnly: true);
            freeMemory = new PerformanceCounter("Memory", "Available Bytes", readOnly: true);
            diskQueue = new PerformanceCounter("PhysicalDisk", "Current Disk Queue Length", "_Total", readOnly: true);
            diskRead = new PerformanceCounter("PhysicalDisk", "Disk Read Bytes/sec", "_Total", readOnly: true);
            diskWrite = new PerformanceCounter("PhysicalDisk", "Disk Write Bytes/sec", "_Total", readOnly: true);
            // Without this first read, the delta-based counter would report 0 on the first tick.
            cpu.NextValue(); // prime the delta counter so the first reported value is real
        }
        catch (Exception ex) when (ex is InvalidOperationException or UnauthorizedAccessException or System.ComponentModel.Win32Exception)
        {
            // Counters can be disabled by policy or corrupt counter databases; memory usage still
            // has a managed fallback through the GC's memory information.
            _logger.LogWarning(ex, "Performance counters unavailable; host metrics will be approximate");
            // A null cpu is the switch for the fallback path below, so any failure while creating
            // or priming the counters nulls it. The other counters stay open until the finally.
            cpu?.Dispose();
            cpu = null;
        }

        // Read once; the total used on every tick does not change while the watch runs.
        var totalMemory = GetTotalMemoryBytes();
        // The first tick arrives one interval after start. A cancelled token makes
        // WaitForNextTickAsync throw, which ends the enumeration after the finally runs.
        using var timer = new PeriodicTimer(interval);
        try
        {
            while (await timer.WaitForNextTickAsync(cancellationToken).ConfigureAwait(false))
            {
                // Reset on each tick so a failed read reports zero instead of the previous sample.
                var cpuPercent = 0d;
                var queueLength = 0d;
                var available = 0L;
                var readRate = 0L;
                var writeRate = 0L;

                try
                {
                    if (cpu is not null)
                    {
                        // The clamp caps any reading outside 0–100 before it is reported.
                        cpuPercent = Math.Clamp(cpu.NextValue(), 0f, 100f);
                        // The null-forgiving reads hold because cpu is the first counter created,
                        // and any later failure nulls it, so a non-null cpu means all five opened.
                        available = (long)freeMemory!.NextValue();
                        queueLength = diskQueue!.NextValue();
                        readRate = (long)diskRead!.NextValue();
                        writeRate = (long)diskWrite!.NextValue();
                    }
                    else
                    {
                        // Fallback estimate: with 16 GiB total and a 200 MiB working set,
                        // available is 16 GiB minus 200 MiB, so used reports only this process's
                        // 200 MiB.
                        var gc = GC.GetGCMemoryInfo();
                        available = gc.TotalAvailableMemoryBytes - Environment.WorkingSet;
                    }
                }
                catch (InvalidOperationException)
                {
                    // Counter instances can vanish transiently (e.g. a disk going away or reinstancing);
                    // report zeros rather than faulting the watch.
                }

                // Max keeps used memory at zero or above when the available reading exceeds the
                // GC-based total. The timestamp is local time.
                yield return new HostMetrics(
                    DateTimeOffset.Now,
                    CpuUtilizationPercent: cpuPercent,
                    MemoryUsedBytes: Math.Max(0L, totalMemory - available),
                    MemoryTotalBytes: totalMemory,
                    DiskQueueLength: queueLength,
                    DiskReadBytesPerSecond: readRate,
                    DiskWriteBytesPerSecond: writeRate);
            }
        }
        finally
        {
            cpu?.Dispose();
            freeMemory?.Dispose();
            diskQueue?.Dispose();
            diskRead?.Dispose();
            diskWrite?.Dispose();
        }
    }

    private HostInfo Detect()
    {
        // Runs first because its namespace-reachable flag gates the default-path query below.
        var capabilities = ProbeCapabilities();
        var os = string.Empty;
        var osVersion = string.Empty;
        var processor = string.Empty;
        // The total comes from the GC figure, while the available figure below comes from WMI.
        var memory = GetTotalMemoryBytes();
        long availMemory = 0;
        var cores = Environment.ProcessorCount;

        try
        {
            // If several rows are returned, the last one's values are kept.
            using var osSearcher = new ManagementObjectSearcher("SELECT Caption, Version, FreePhysicalMemory FROM Win32_OperatingSystem");
            foreach (var o in osSearcher.Get())
            {
                // Removes the vendor prefix, so "Microsoft Windows 11 Pro" becomes "Windows 11
                // Pro".
                os = WmiHelpers.GetString(o, "Caption").Replace("Microsoft ", string.Empty, StringComparison.Ordinal);
                osVersion = WmiHelpers.GetString(o, "Version");
                // FreePhysicalMemory is in kilobytes, so 4,194,304 becomes 4,294,967,296 bytes.
                availMemory = (long)WmiHelpers.GetUInt64(o, "FreePhysicalMemory") * 1024L;
            }

            using var cpuSearcher = new ManagementObjectSearcher("SELECT Name FROM Win32_Processor");
            // Only the first processor's name is kept; an empty result gives an empty string.
            processor = cpuSearcher.Get().Cast<ManagementBaseObject>().Select(c => WmiHelpers.GetString(c, "Name").Trim()).FirstOrDefault() ?? string.Empty;
        }
        catch (ManagementException ex)
        {
            _logger.LogWarning(ex, "Win32_* queries failed");
        }

        // Hyper-V version: from the vmms.exe file version, which is what the toolstack is keyed to.
        var hvVersion = string.Empty;
        var vmms = Path.Combine(Environment.SystemDirectory, "vmms.exe");
        if (File.Exists(vmms))
        {
            // FileVersion can be null, which becomes an empty string.
            hvVersion = FileVersionInfo.GetVersionInfo(vmms).FileVersion ?? string.Empty;
        }

        // Default storage locations, when the management service reports them.
        string defaultVm = string.Empty, defaultVhd = string.Empty;
        if (capabilities.HyperVManagementNamespaceReachable)
        {
            try
            {
                // The searcher connects the unconnected scope itself when Get runs.
                using var s = new ManagementObjectSearcher(WmiHelpers.CreateScope(),
                    new ObjectQuery("SELECT DefaultExternalDataRoot, DefaultVirtualHardDiskPath FROM Msvm_VirtualSystemManagementServiceSettingData"));
                foreach (var o in s.Get())
                {
                    defaultVm = WmiHelpers.GetString(o, "DefaultExternalDataRoot");
                    defaultVhd = WmiHelpers.GetString(o, "DefaultVirtualHardDiskPath");
                }
            }
            catch (Exception ex) when (ex is ManagementException or UnauthorizedAccessException)
            {
                // Logged only at debug level; both paths then stay empty strings.
                _logger.LogDebug(ex, "Could not read Hyper-V default paths");
            }
        }

        // The volume, GPU and NPU detectors run while this object is built, and each catches its
        // own query failures.
        return new HostInfo
        {
            MachineName = Environment.MachineName,
            OsName = os,
            OsVersion = osVersion,
            ProcessorName = processor,
            LogicalProcessors = cores,
            TotalMemoryBytes = memory,
            AvailableMemoryBytes = availMemory,
            HyperVVersion = hvVersion,
            DefaultVirtualMachinePath = defaultVm,
            DefaultVirtualHardDiskPath = defaultVhd,
            Volumes = DetectVolumes(),
            Gpus = DetectGpus(),
            Npus = DetectNpus(),
            Capabilities = capabilities,
        };
    }

    private static (bool OnUnderlyingHostVm, bool FirmwareEnabled) ProbeVirtualization()
    {
        // Win32_ComputerSystem.Model names the virtual platform (Hyper-V, VirtualBox, VMware and others)
        // when this machine is itself a guest; it needs no special permissions to read.
        var onUnderlyingHostVm = false;
        var firmwareEnabled = false;
        try
        {
            using var cs = new ManagementObjectSearcher("SELECT HypervisorPresent, Model, Manufacturer FROM Win32_ComputerSystem");
            foreach (var o in cs.Get())
            {
                var model = WmiHelpers.GetString(o, "Model");
                var manufacturer = WmiHelpers.GetString(o, "Manufacturer");
                // Any one rule marks a guest: manufacturer "Microsoft Corporation" with model
                // "Virtual Machine" matches the first rule, while a model of "VMware Virtual
                // Platform" matches the third.
                onUnderlyingHostVm = model.Contains("Virtual Machine", StringComparison.OrdinalIgnoreCase)
                    || (manufacturer.Contains("Microsoft Corporation", StringComparison.OrdinalIgnoreCase) && model.Contains("Virtual", StringComparison.OrdinalIgnoreCase))
                    || model.Contains("VMware", StringComparison.OrdinalIgnoreCase)
                    || model.Contains("VirtualBox", StringComparison.OrdinalIgnoreCase);
            }

            using var cpu = new ManagementObjectSearcher("SELECT VirtualizationFirmwareEnabled FROM Win32_Processor");
            // True if any processor reports the firmware flag.
            firmwareEnabled = cpu.Get().Cast<ManagementBaseObject>().Any(c => WmiHelpers.GetBool(c, "VirtualizationFirmwareEnabled"));
        }
        catch (ManagementException)
        {
        }

        // Runs only when the model check found no guest, so it can turn false into true but never
        // the reverse.
        if (!onUnderlyingHostVm)
        {
            // Fallback: the synthetic video driver is a strong signal on Windows VMs that report otherwise.
            try
            {
                using var v = new ManagementObjectSearcher("SELECT Name FROM Win32_VideoController");
                onUnderlyingHostVm = v.Get().Cast<ManagementBaseObject>().Any(x => WmiHelpers.GetString(x, "Name").Contains("Hyper-V Video", StringComparison.OrdinalIgnoreCase));
            }
            catch (ManagementException)
            {
            }
        }

        return (onUnderlyingHostVm, firmwareEnabled);
    }

    /// <summary>
    /// Returns the GC's view of total memory, which reflects any memory limit applied to the
    /// process, or 0 when that call throws.
    /// </summary>
    private static long GetTotalMemoryBytes()
    {
        try
        {
            var gc = GC.GetGCMemoryInfo();
            return gc.TotalAvailableMemoryBytes;
        }
        catch (InvalidOperationException)
        {
            return 0;
        }
    }

    /// <summary>
    /// Returns every video controller, virtual or not; a WMI failure returns whatever was added
    /// before it.
    /// </summary>
    private static List<GpuInfo> DetectGpus()
    {
        var list = new List<GpuInfo>();
        try
        {
            using var searcher = new ManagementObjectSearcher("SELECT Name, AdapterRAM, DriverVersion FROM Win32_VideoController");
            foreach (var g in searcher.Get())
            {
                var name = WmiHelpers.GetString(g, "Name");
                list.Add(new GpuInfo
                {
                    Name = name,
                    DedicatedMemoryBytes = (long)WmiHelpers.GetUInt64(g, "AdapterRAM"),
                    DriverVersion = WmiHelpers.GetString(g, "DriverVersion"),
                    IsVirtualDisplayAdapter = name.Contains("Hyper-V", StringComparison.OrdinalIgnoreCase)
                        || name.Contains("Remote Display", StringComparison.OrdinalIgnoreCase)
                        || name.Contains("Basic Display", StringComparison.OrdinalIgnoreCase),
                });
            }
        }
        catch (ManagementException)
        {
        }

        return list;
    }

    private static List<NpuInfo> DetectNpus()
    {
        var list = new List<NpuInfo>();
        try
        {
            // Only devices currently present are scanned, and the filter is applied to each name
            // here in code.
            using var searcher = new ManagementObjectSearcher("SELECT Name, Manufacturer FROM Win32_PnPEntity WHERE Present = TRUE");
            foreach (var o in searcher.Get())
            {
                var name = WmiHelpers.GetString(o, "Name");
                // "NPU" is matched case-sensitively because "Input" contains "npu", which would
                // otherwise match input devices such as "HID Input Device".
                if (!(name.Contains("AI Boost", StringComparison.OrdinalIgnoreCase)
                      || name.Contains("NPU", StringComparison.Ordinal)
                      || name.Contains("Neural", StringComparison.OrdinalIgnoreCase)
                      || name.Contains("Hexagon", StringComparison.OrdinalIgnoreCase)
                      || name.Contains("XDNA", StringComparison.OrdinalIgnoreCase)
                      || name.Contains("IPU Device", StringComparison.OrdinalIgnoreCase)))
                {
                    continue;
                }

                // The provider depends on vendor substrings checked in order: "Intel Corporation"
                // gives OpenVINO, and an empty or unmatched vendor gives DirectML.
                var vendor = WmiHelpers.GetString(o, "Manufacturer");
                list.Add(new NpuInfo
                {
                    Name = name,
                    Vendor = vendor,
                    ExecutionProvider = vendor.Contains("Intel", StringComparison.OrdinalIgnoreCase) ? "OpenVINO"
                        : vendor.Contains("Qualcomm", StringComparison.OrdinalIgnoreCase) ? "QNN"
                        : vendor.Contains("AMD", StringComparison.OrdinalIgnoreCase) ? "Vitis AI"
                        : "DirectML",
                });
            }
        }
        catch (ManagementException)
        {
        }

        return list;
    }
}
