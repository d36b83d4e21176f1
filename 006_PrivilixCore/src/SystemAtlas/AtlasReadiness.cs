/*
 * Builds the Hyper-V readiness report from one AtlasSnapshot. Evaluate runs twelve private checks
 * in a fixed order, and each reads only snapshot fields and returns a ReadinessCheck with an id, a
 * title, a status, a message and sometimes a remedy. The Pass, Warn and Fail results are turned
 * into a 0–100 score, which is capped when any check fails, and a one-line summary is added.
 * Locate and Friendly are public helpers: VmStorage uses Locate and Edition uses Friendly. No
 * state is shared between calls, so the result depends only on the snapshot passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privilix.Core.Utilities;

namespace Privilix.Core.SystemAtlas;

/// <summary>
/// The actionable heart of XeroGent's System tab: the verdict on whether this computer
/// can run Hyper-V, and what to fix if it cannot. Pure logic over an atlas snapshot, so
/// it has no API calls of its own.
/// </summary>
public static class AtlasReadiness
{
    /// <summary>
    /// The memory kept back for Windows itself when estimating what a VM may take.
    /// </summary>
    public const long HostReserveBytes = 2 * 1024L * 1024 * 1024;

    /// <summary>
    /// Binary gigabyte (1,073,741,824 bytes), used for the 4 GB memory and 50 GB storage thresholds
    /// below.
    /// </summary>
    private const long Gb = 1024L * 1024 * 1024;

    public static ReadinessReport Evaluate(AtlasSnapshot s)
    {
        // A null snapshot throws here, before any check reads it.
        ArgumentNullException.ThrowIfNull(s);

        // This order is the order the report lists its rows in. Adding a check means adding it
        // here, or it is neither shown nor scored.
        List<ReadinessCheck> checks =
        [
            Edition(s),
            Extensions(s),
            Slat(s),
            Role(s),
            Management(s),
            MemoryForVms(s),
            Nested(s),
            VmStorage(s),
            SecureBoot(s),
            Tpm(s),
            Vbs(s),
            Iommu(s),
        ];

        // Info rows are conditional context ("nested virtualization" only means
        // something when this machine is itself a VM) and must not dilute the score.
        List<ReadinessCheck> scored = checks.Where(c => c.Status is
            ReadinessStatus.Pass or ReadinessStatus.Warn or ReadinessStatus.Fail).ToList();
        // Pass earns 2 points, Warn 1 and Fail 0. Unknown rows are left out as well as Info rows.
        // For example, 8 scored rows with 5 Pass, 2 Warn and 1 Fail give 12 points, so the score
        // is round(100·12/16) = 75, which the failure then caps to 59.
        int points = scored.Sum(c => c.Status == ReadinessStatus.Pass ? 2 : c.Status == ReadinessStatus.Warn ? 1 : 0);
        // With no scored rows the score is 0, which also avoids dividing by zero. Math.Round
        // rounds halves to even by default, so 5 points over 4 rows (62.5) becomes 62.
        int score = scored.Count == 0 ? 0 : (int)Math.Round(100.0 * points / (2 * scored.Count));

        // One real blocker must never read as a near pass on a friendly gauge.
        int failed = checks.Count(c => c.Status == ReadinessStatus.Fail);
        // Only scored rows can be Fail, so this count equals the number of failing scored rows.
        if (failed > 0)
        {
            // Caps the score at 59 and never raises it: a score of 40 with a failure stays 40.
            score = Math.Min(score, 59);
        }

        // Warnings are named in the summary only when nothing failed. With any failure the summary
        // counts blockers alone.
        int warnings = checks.Count(c => c.Status == ReadinessStatus.Warn);
        // Plural suffix example: 1 failure gives "1 blocker to fix" and 3 give "3 blockers to
        // fix".
        string summary = failed > 0
            ? $"Not ready for Hyper-V: {failed} blocker{(failed == 1 ? string.Empty : "s")} to fix"
            : warnings > 0
                ? $"Ready for Hyper-V, with {warnings} thing{(warnings == 1 ? string.Empty : "s")} worth improving"
                : "Fully ready for Hyper-V";

        // The report keeps every check, Info and Unknown rows included. Only the score ignores
        // them.
        return new ReadinessReport(checks, score, summary);
    }

    /// <summary>
    /// Null or empty edition text gives Unknown. Otherwise the result is decided by text matching
    /// on the raw CIM edition name, not on the friendly name.
    /// </summary>
    private static ReadinessCheck Edition(AtlasSnapshot s)
    {
        string edition = s.System.OsEdition;
        if (string.IsNullOrEmpty(edition))
        {
            return new ReadinessCheck("edition", "Windows edition",
                ReadinessStatus.Unknown, "The Windows edition could not be read.");
        }

        // The consumer Home SKUs carry the "Core" prefix or say "Home": no Hyper-V.
        bool hyperVCapable = !(edition.StartsWith("Core", StringComparison.OrdinalIgnoreCase)
                               || edition.Contains("Home", StringComparison.OrdinalIgnoreCase));

        // Friendly is used only for the message. Unrecognised editions are shown as the raw text.
        string pretty = Friendly(edition);
        // "CoreSingleLanguage" fails through the "Core" prefix, while "Professional" passes
        // because it matches neither test.
        return hyperVCapable
            ? new ReadinessCheck("edition", "Windows edition",
                ReadinessStatus.Pass, $"{pretty} includes Hyper-V.")
            : new ReadinessCheck("edition", "Windows edition",
                ReadinessStatus.Fail, $"{pretty} cannot run Hyper-V.",
                "Upgrade to Windows Pro, Enterprise or Education (Settings › System › Activation).");
    }

    /// <summary>
    /// The label is AMD-V only when the manufacturer text contains "AMD". Any other vendor gets the
    /// Intel VT-x label.
    /// </summary>
    private static ReadinessCheck Extensions(AtlasSnapshot s)
    {
        string vendor = s.Cpu.Manufacturer.Contains("AMD", StringComparison.OrdinalIgnoreCase)
            ? "AMD-V (SVM)" : "Intel VT-x";

        // A running hypervisor passes before the firmware flag is consulted, so a missing or false
        // flag cannot fail this check in that case.
        if (s.Cpu.HypervisorPresent)
        {
            return new ReadinessCheck("vtx", "CPU virtualization",
                ReadinessStatus.Pass, $"{vendor} is on: a hypervisor is already running.");
        }

        // The firmware flag is a nullable bool: true passes, false fails with a firmware remedy,
        // and null (not reported) gives Unknown.
        return s.Cpu.VirtualizationFirmwareEnabled switch
        {
            true => new ReadinessCheck("vtx", "CPU virtualization",
                ReadinessStatus.Pass, $"{vendor} is switched on in the firmware."),
            false => new ReadinessCheck("vtx", "CPU virtualization",
                ReadinessStatus.Fail, $"{vendor} is switched off in the firmware.",
                $"Restart into the UEFI/BIOS setup and turn on {vendor} " +
                "(often under Advanced › CPU Configuration)."),
            _ => new ReadinessCheck("vtx", "CPU virtualization",
                ReadinessStatus.Unknown, "The processor did not report its virtualization state."),
        };
    }

    /// <summary>
    /// Follows the same order as Extensions: a running hypervisor first, then the reported flag.
    /// </summary>
    private static ReadinessCheck Slat(AtlasSnapshot s)
    {
        // A running hypervisor settles the question: Hyper-V does not start without SLAT.
        if (s.Cpu.HypervisorPresent)
        {
            return new ReadinessCheck("slat", "Second Level Address Translation",
                ReadinessStatus.Pass, "Present: Hyper-V requires it and is running.");
        }

        // Null SLAT support gives Unknown, which is left out of the score rather than counted as a
        // failure.
        return s.Cpu.Slat switch
        {
            true => new ReadinessCheck("slat", "Second Level Address Translation",
                ReadinessStatus.Pass, "Present (Intel EPT / AMD RVI)."),
            false => new ReadinessCheck("slat", "Second Level Address Translation",
                ReadinessStatus.Fail, "Not supported by this processor; Hyper-V cannot run here.",
                "Hyper-V needs a CPU with SLAT (any Intel Core i-series or AMD Ryzen and newer)."),
            _ => new ReadinessCheck("slat", "Second Level Address Translation",
                ReadinessStatus.Unknown, "The processor did not report SLAT support."),
        };
    }

    /// <summary>
    /// There are three outcomes. Installed and running passes, not installed fails, and installed
    /// but not running only warns.
    /// </summary>
    private static ReadinessCheck Role(AtlasSnapshot s)
    {
        // Both conditions are required. A running hypervisor without the role still reaches the
        // Fail branch below.
        if (s.HyperV.RoleInstalled && s.Cpu.HypervisorPresent)
        {
            return new ReadinessCheck("role", "Hyper-V installed and running",
                ReadinessStatus.Pass, "The Hyper-V role is installed and the hypervisor is running.");
        }

        // Reached when the role is missing, whether or not a hypervisor is running.
        if (!s.HyperV.RoleInstalled)
        {
            return new ReadinessCheck("role", "Hyper-V installed and running",
                ReadinessStatus.Fail, "The Hyper-V role is not installed.",
                "Run as administrator: DISM /Online /Enable-Feature /All /FeatureName:Microsoft-Hyper-V, then restart.");
        }

        // Installed but the hypervisor is off: a BCD setting or pending restart, fixable.
        return new ReadinessCheck("role", "Hyper-V installed and running",
            ReadinessStatus.Warn, "Hyper-V is installed but the hypervisor is not running.",
            "Restart Windows. If it still does not start, run as administrator: bcdedit /set hypervisorlaunchtype auto");
    }

    /// <summary>
    /// Depends on Role: until the role is installed this row is Info and does not affect the score.
    /// </summary>
    private static ReadinessCheck Management(AtlasSnapshot s)
    {
        if (!s.HyperV.RoleInstalled)
        {
            return new ReadinessCheck("vmms", "Hyper-V management access",
                ReadinessStatus.Info, "Applies once Hyper-V is installed.");
        }

        // Pass needs the management service to answer and the account to have management rights.
        if (s.HyperV.ManagementReachable && s.HyperV.CanManage)
        {
            return new ReadinessCheck("vmms", "Hyper-V management access",
                ReadinessStatus.Pass, "XeroGent can manage VMs on this host.");
        }

        // An unreachable service is tested before rights. The snapshot's Diagnostic text replaces
        // the generic message when it has any.
        if (!s.HyperV.ManagementReachable)
        {
            return new ReadinessCheck("vmms", "Hyper-V management access",
                ReadinessStatus.Warn,
                string.IsNullOrEmpty(s.HyperV.Diagnostic)
                    ? "The Hyper-V management service did not answer."
                    : s.HyperV.Diagnostic,
                "Check that the Hyper-V Virtual Machine Management service (vmms) is running.");
        }

        // Reached only when the service answers but CanManage is false.
        return new ReadinessCheck("vmms", "Hyper-V management access",
            ReadinessStatus.Warn, "VMs can be viewed but not changed with this account.",
            "Add your account to the Hyper-V Administrators group, then sign out and in again.");
    }

    /// <summary>
    /// Judges currently available memory, not installed memory, so the result changes with the
    /// host's load at snapshot time.
    /// </summary>
    private static ReadinessCheck MemoryForVms(AtlasSnapshot s)
    {
        // A zero or negative total means the memory read failed, so the row is Unknown rather than
        // Fail.
        if (s.Memory.TotalBytes <= 0)
        {
            return new ReadinessCheck("memory", "Memory for VMs",
                ReadinessStatus.Unknown, "Installed memory could not be read.");
        }

        // Subtracts the host reserve and clamps at zero. With 5 GB available, maxVm is 3 GB; with
        // 1 GB available it is 0, not negative.
        long maxVm = Math.Max(0, s.Memory.AvailableBytes - HostReserveBytes);
        // The same detail text is used for the Pass, Warn and Fail outcomes.
        string detail =
            $"{ByteFormatter.Format(maxVm, 1)} free for VMs now, of " +
            $"{ByteFormatter.Format(s.Memory.TotalBytes, 0)} installed " +
            $"({ByteFormatter.Format(HostReserveBytes, 0)} kept for Windows).";

        // Below 4 GB free a VM is cramped; below 2 GB a Windows guest cannot run well.
        if (maxVm < 4 * Gb)
        {
            // The reserve constant doubles as the minimum for a guest. A maxVm of 3 GB warns, 1.5
            // GB fails, and 6 GB passes below.
            return maxVm < HostReserveBytes
                ? new ReadinessCheck("memory", "Memory for VMs",
                    ReadinessStatus.Fail, detail,
                    "Free memory or add RAM: a Windows VM needs at least 2 GB.")
                : new ReadinessCheck("memory", "Memory for VMs",
                    ReadinessStatus.Warn, detail,
                    "Enough for one small VM. Use Dynamic Memory, or close apps or VMs to free more.");
        }

        // Reached when maxVm is 4 GB or more.
        return new ReadinessCheck("memory", "Memory for VMs",
            ReadinessStatus.Pass, detail);
    }

    /// <summary>
    /// Scored only when this machine is itself a VM. On a physical host it returns Info.
    /// </summary>
    private static ReadinessCheck Nested(AtlasSnapshot s)
    {
        // Inside a VM, the same CPU signals used by Extensions decide whether virtualization
        // reaches this guest.
        if (s.System.IsVirtualMachine)
        {
            // A null firmware flag counts as false here, so with no hypervisor running an
            // unreported flag fails this check.
            bool outward = s.Cpu.HypervisorPresent || s.Cpu.VirtualizationFirmwareEnabled == true;
            // The Fail remedy puts s.MachineName into the Set-VMProcessor command as the VM name.
            return outward
                ? new ReadinessCheck("nested", "Nested virtualization",
                    ReadinessStatus.Pass,
                    "This machine is itself a VM, and its host passes virtualization through, " +
                    "so VMs can run inside it.")
                : new ReadinessCheck("nested", "Nested virtualization",
                    ReadinessStatus.Fail,
                    "This machine is itself a VM without virtualization passed through.",
                    "On the outer host, with this VM off: Set-VMProcessor -VMName \"" +
                    $"{s.MachineName}\" -ExposeVirtualizationExtensions $true");
        }

        // Chooses between the AMD and Intel wording of the same Info message.
        bool amd = s.Cpu.Manufacturer.Contains("AMD", StringComparison.OrdinalIgnoreCase);
        // Info status keeps this row out of the score, though it still carries a per-VM remedy.
        return new ReadinessCheck("nested", "Nested virtualization", ReadinessStatus.Info,
            amd
                ? "VMs here can run Hyper-V themselves on Windows 11 / Server 2022 or newer (AMD), switched on per VM."
                : "VMs here can run Hyper-V themselves (Intel VT-x with EPT), switched on per VM.",
            "Per VM, while it is off: Set-VMProcessor -VMName <name> -ExposeVirtualizationExtensions $true");
    }

    /// <summary>
    /// Checks the volume that will hold new VM disks. The outcome depends on both the disk's media
    /// type and the volume's free space.
    /// </summary>
    private static ReadinessCheck VmStorage(AtlasSnapshot s)
    {
        // The VHD folder is preferred, and the VM folder is used when the VHD path is null or
        // empty.
        string path = !string.IsNullOrEmpty(s.HyperV.DefaultVhdPath)
            ? s.HyperV.DefaultVhdPath
            : s.HyperV.DefaultVmPath;

        (AtlasDisk? disk, AtlasVolume? volume) = Locate(s, path);
        // Locate gives nulls for a blank path or for a path that no known volume prefixes. Both
        // cases give Unknown.
        if (disk is null || volume is null)
        {
            return new ReadinessCheck("storage", "Storage for VM disks",
                ReadinessStatus.Unknown, "The default VM disk folder could not be matched to a disk.");
        }

        // Built before the status is decided, so every non-Unknown outcome shows the same detail.
        string detail = $"{volume.Path} on {disk.Model} ({disk.MediaType}, {disk.BusType}), " +
                        $"{ByteFormatter.Format(volume.FreeBytes, 0)} free.";

        // Only a media type of "HDD", in any letter case, counts as spinning. Every other value is
        // treated like an SSD.
        bool spinning = string.Equals(disk.MediaType, "HDD", StringComparison.OrdinalIgnoreCase);
        // The threshold is 50 binary gigabytes of free space on the matched volume.
        bool low = volume.FreeBytes < 50 * Gb;

        // Spinning is tested first, so a nearly full HDD gets the HDD remedy and not the low-space
        // one.
        if (spinning)
        {
            return new ReadinessCheck("storage", "Storage for VM disks",
                ReadinessStatus.Warn, detail,
                "VMs on a spinning disk boot and update slowly. " +
                "Move the default VM folder to an SSD (Hyper-V Settings).");
        }

        // A non-spinning volume passes only with at least 50 GB free.
        return low
            ? new ReadinessCheck("storage", "Storage for VM disks",
                ReadinessStatus.Warn, detail,
                "Under 50 GB free: a Windows VM needs 30–60 GB. Free space or choose a larger volume.")
            : new ReadinessCheck("storage", "Storage for VM disks",
                ReadinessStatus.Pass, detail);
    }

    /// <summary>
    /// Secure Boot off only warns, because it does not block Hyper-V. A null value gives Unknown.
    /// </summary>
    private static ReadinessCheck SecureBoot(AtlasSnapshot s)
    {
        // In the false case the message tests Firmware.Type for the exact text "UEFI". Any other
        // value, including different letter case, gets the legacy-BIOS message.
        return s.Security.SecureBoot switch
        {
            true => new ReadinessCheck("secureboot", "Secure Boot",
                ReadinessStatus.Pass, "On: the boot chain is verified."),
            false => new ReadinessCheck("secureboot", "Secure Boot",
                ReadinessStatus.Warn,
                s.Firmware.Type == "UEFI"
                    ? "Off. VMs still run, but the host boots unverified."
                    : "Not available: the machine boots in legacy BIOS mode.",
                "Turn on Secure Boot in the UEFI setup (legacy BIOS mode must be converted to UEFI first)."),
            _ => new ReadinessCheck("secureboot", "Secure Boot",
                ReadinessStatus.Unknown, "Could not be read."),
        };
    }

    /// <summary>
    /// Only an exact "2.0" version string passes, and any other reported version warns. A missing
    /// TPM warns, and null gives Unknown.
    /// </summary>
    private static ReadinessCheck Tpm(AtlasSnapshot s)
    {
        // The Pass branch gets an empty remedy string, so callers cannot tell a Pass row from a
        // Warn row by whether the remedy is non-null.
        return s.Security.TpmPresent switch
        {
            true => new ReadinessCheck("tpm", "TPM",
                s.Security.TpmVersion == "2.0" ? ReadinessStatus.Pass : ReadinessStatus.Warn,
                $"TPM {s.Security.TpmVersion} present.",
                s.Security.TpmVersion == "2.0"
                    ? string.Empty
                    : "Windows 11 and BitLocker work best with TPM 2.0; " +
                      "many machines can switch to firmware TPM 2.0 in the UEFI setup."),
            false => new ReadinessCheck("tpm", "TPM",
                ReadinessStatus.Warn, "No TPM found. VMs can still have a virtual TPM; " +
                                      "the host cannot use BitLocker with TPM.",
                "Turn on the firmware TPM (Intel PTT / AMD fTPM) in the UEFI setup."),
            _ => new ReadinessCheck("tpm", "TPM",
                ReadinessStatus.Unknown, "Could not be read."),
        };
    }

    /// <summary>
    /// Matches the state string: "Running" passes, an empty string is Unknown, and every other
    /// state is Info and shown as reported.
    /// </summary>
    private static ReadinessCheck Vbs(AtlasSnapshot s)
    {
        // Only MemoryIntegrity == true adds the memory-integrity wording. False and null both give
        // plain "Running.".
        return s.Security.Vbs switch
        {
            "Running" => new ReadinessCheck("vbs", "Virtualization-based security",
                ReadinessStatus.Pass,
                s.Security.MemoryIntegrity == true
                    ? "Running, with memory integrity on." : "Running."),
            "" => new ReadinessCheck("vbs", "Virtualization-based security",
                ReadinessStatus.Unknown, "Could not be read."),
            var state => new ReadinessCheck("vbs", "Virtualization-based security",
                ReadinessStatus.Info, $"{state}. Optional: it hardens Windows using the same hypervisor.",
                "Windows Security › Device security › Core isolation › Memory integrity."),
        };
    }

    /// <summary>
    /// Every branch returns Info, so this row never changes the score or the summary counts. Only
    /// the false case carries a remedy.
    /// </summary>
    private static ReadinessCheck Iommu(AtlasSnapshot s)
    {
        // DmaProtection is a nullable bool, and the null case reports Unknown in its message while
        // keeping Info status.
        return s.Security.DmaProtection switch
        {
            true => new ReadinessCheck("iommu", "IOMMU (device pass-through)",
                ReadinessStatus.Info,
                "Available: a GPU or NVMe drive can be assigned straight to a VM (Discrete Device Assignment)."),
            false => new ReadinessCheck("iommu", "IOMMU (device pass-through)",
                ReadinessStatus.Info, "Not available. Only needed to pass a physical device straight to a VM.",
                "Turn on Intel VT-d / AMD-Vi (IOMMU) in the UEFI setup."),
            _ => new ReadinessCheck("iommu", "IOMMU (device pass-through)",
                ReadinessStatus.Info, "Unknown. Only needed to pass a physical device straight to a VM."),
        };
    }

    /// <summary>Maps a path to the disk and volume it sits on, longest drive prefix winning.</summary>
    public static (AtlasDisk? Disk, AtlasVolume? Volume) Locate(AtlasSnapshot s, string path)
    {
        // Public entry point, so it checks its snapshot argument itself as well as being called
        // from VmStorage.
        ArgumentNullException.ThrowIfNull(s);
        // A null, empty or whitespace path returns no match without scanning any disks.
        if (string.IsNullOrWhiteSpace(path)) return (null, null);

        (AtlasDisk? disk, AtlasVolume? volume) best = (null, null);
        // Starts at −1 so the first matching volume of any length is taken.
        int longest = -1;
        // Scans every volume on every disk, so one candidate set covers drive letters and deeper
        // mount paths alike.
        foreach (AtlasDisk disk in s.Disks)
        {
            foreach (AtlasVolume volume in disk.Volumes)
            {
                // The match is a case-insensitive prefix test. For "D:\VMs\a.vhdx" with volumes
                // "D:\" and "D:\VMs\", the longer "D:\VMs\" (length 7) replaces "D:\" (length 3).
                if (volume.Path.Length > longest
                    && path.StartsWith(volume.Path, StringComparison.OrdinalIgnoreCase))
                {
                    // Because the test uses a strict greater-than, a later volume with the same
                    // path length never replaces an earlier match.
                    best = (disk, volume);
                    // Records the winner's length so only longer matching prefixes can replace it.
                    longest = volume.Path.Length;
                }
            }
        }

        // Returns (null, null) when no volume path prefixes the given path.
        return best;
    }

    /// <summary>CIM OperatingSystemSKU text rendered the way Windows itself names editions.</summary>
    public static string Friendly(string edition) => edition switch
    {
        "Core" or "CoreSingleLanguage" or "CoreCountrySpecific" => "Windows Home",
        "Professional" => "Windows Pro",
        "ProfessionalWorkstation" => "Windows Pro for Workstations",
        "Enterprise" => "Windows Enterprise",
        "Education" => "Windows Education",
        "ServerStandard" => "Windows Server Standard",
        "ServerDatacenter" => "Windows Server Datacenter",
        _ => edition,
    };
}
