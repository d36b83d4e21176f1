using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Privilix.Core.Utilities;

namespace Privilix.Core.SystemAtlas;

/// <summary>
/// One thing that changed between two Atlas snapshots: a driver updated, a memory module replaced,
/// a volume grown. The unit the "what changed since" view is built from.
/// </summary>
/// <remarks>
/// <para>
/// Field-level rather than document-level by design: "the firmware version changed" is useful;
/// "atlas-b property /Firmware changed" is not. An item present on only one side is an Added or
/// Removed change rather than ten Changed ones for each of its properties.
/// </para>
/// <para>
/// <c>Before</c>/<c>After</c> are display strings on both ends — the same string the report prints,
/// so "5.9T → 4T" is literally what went on the page. Changes are returned in the
/// <see cref="AtlasDiff.SectionOrder">section order</see> of the report, so the list reads in the
/// same order the report reads.
/// </para>
/// </remarks>
/// <param name="Kind">Added, Removed or Changed.</param>
/// <param name="Section">The Atlas section the item belongs to.</param>
/// <param name="Item">Which memory module, on which disk, under which NIC.</param>
/// <param name="Field">Which property of it, or empty for an added or removed item.</param>
/// <param name="Before">The previous value, or empty for an added item.</param>
/// <param name="After">The current value, or empty for a removed item.</param>
public sealed record AtlasChange(AtlasChangeKind Kind, string Section, string Item, string Field, string Before, string After)
{
    /// <summary>
    /// Field is empty only on item-level lines, so those read "added"/"removed". A field-level line
    /// prints the field name and its one value instead.
    /// </summary>
    public string Summary => Kind switch
    {
        AtlasChangeKind.Added => $"{Item}: {(Field.Length == 0 ? "added" : $"{Field} {After}")}",
        AtlasChangeKind.Removed => $"{Item}: {(Field.Length == 0 ? "removed" : $"{Field} was {Before}")}",
        _ => $"{Item} · {Field}: {Before} → {After}",
    };

    /// <summary>The summary; masked, a serial or MAC change names only its field.</summary>
    public string Shown(bool unmask) =>
        unmask || !(Field.Contains("Serial", StringComparison.Ordinal) || Field.Contains("MAC", StringComparison.Ordinal))
            ? Summary : $"{Item} · {Field} changed";
}

/// <summary>Compares two Atlas snapshots into the list of what changed between them.</summary>
public static class AtlasDiff
{
    /// <summary>
    /// The order changes are grouped into, top to bottom of the hardware Atlas.
    /// </summary>
    public static IReadOnlyList<string> SectionOrder { get; } =
    [
        "System", "Firmware", "Security", "Processor", "Memory",
        "Graphics", "Storage", "Network", "Hyper-V",
    ];

    /// <summary>What changed between two Atlas snapshots, in hardware Atlas order. Pure: no I/O, no WMI, no clock.</summary>
    public static IReadOnlyList<AtlasChange> Compare(AtlasSnapshot before, AtlasSnapshot after)
    {
        ArgumentNullException.ThrowIfNull(before);
        ArgumentNullException.ThrowIfNull(after);

        var was = Flatten(before);
        var now = Flatten(after);
        var changes = new List<AtlasChange>();

        // An item exists whenever Flatten wrote any key for it, even if every value is empty. So
        // an item with all-blank fields still counts as present.
        var wasItems = was.Keys.Select(k => (k.Section, k.Item)).Distinct().ToHashSet();
        var nowItems = now.Keys.Select(k => (k.Section, k.Item)).Distinct().ToHashSet();

        // An item present on only one side is one line: a swapped NIC, an added disk. Splitting every
        // property of those into its own line would bury the one thing that actually happened.
        foreach (var (section, item) in nowItems.Except(wasItems))
        {
            // The description is the item's first three non-empty, non-serial values. It can be
            // empty when every value is blank.
            changes.Add(new(AtlasChangeKind.Added, section, item, string.Empty, string.Empty, Describe(now, section, item)));
        }

        foreach (var (section, item) in wasItems.Except(nowItems))
        {
            changes.Add(new(AtlasChangeKind.Removed, section, item, string.Empty, Describe(was, section, item), string.Empty));
        }

        // Field by field, only for an item present in both.
        foreach (var ((section, item, field), value) in now)
        {
            // Wholly added items already got their single line above. Listing their fields too
            // would duplicate it.
            if (!wasItems.Contains((section, item)))
            {
                continue;
            }

            if (!was.TryGetValue((section, item, field), out var previous))
            {
                // A newly seen field that is blank is not worth a line. A value going from blank
                // to filled shows as Changed with an empty Before.
                if (value.Length > 0)
                {
                    changes.Add(new(AtlasChangeKind.Added, section, item, field, string.Empty, value));
                }
            }
            else if (!string.Equals(previous, value, StringComparison.Ordinal))
            {
                changes.Add(new(AtlasChangeKind.Changed, section, item, field, previous, value));
            }
        }

        // This mirrors the field pass above. It only covers items present on both sides whose
        // field disappeared, and skips blank values.
        foreach (var ((section, item, field), value) in was)
        {
            if (nowItems.Contains((section, item)) && !now.ContainsKey((section, item, field)) && value.Length > 0)
            {
                changes.Add(new(AtlasChangeKind.Removed, section, item, field, value, string.Empty));
            }
        }

        // The nine known sections get indices 0–8. Any other section falls back to 99, so it sorts
        // after all of them.
        var order = SectionOrder.Select((s, i) => (s, i)).ToDictionary(p => p.s, p => p.i);

        // Sections in atlas order, unknown ones last; then item before field, compared ordinally: a
        // disk's size, firmware and health stay together, which is how the page's table reads them.
        return
        [
            .. changes
                .OrderBy(c => order.GetValueOrDefault(c.Section, 99))
                .ThenBy(c => c.Item, StringComparer.Ordinal)
                .ThenBy(c => c.Field, StringComparer.Ordinal),
        ];
    }

    /// <summary>
    /// Every item on this Atlas, keyed by where the page lists it and which of its fields the
    /// comparison reads. Describes the items in sentences for the "Added"/"Removed" lines; the
    /// per-field lines come from the dictionary keys.
    /// </summary>
    public static Dictionary<(string Section, string Item, string Field), string> Flatten(AtlasSnapshot s)
    {
        ArgumentNullException.ThrowIfNull(s);
        var v = new Dictionary<(string, string, string), string>();

        var sys = s.System;
        Set("System", "Computer", "Manufacturer", sys.Manufacturer);
        Set("System", "Computer", "Model", sys.Model);
        Set("System", "Computer", "Serial number", sys.SerialNumber);
        Set("System", "Computer", "Motherboard", $"{sys.BoardManufacturer} {sys.BoardProduct}");
        Set("System", "Windows", "Edition", AtlasReadiness.Friendly(sys.OsEdition));
        Set("System", "Windows", "Version", sys.OsDisplayVersion);
        Set("System", "Windows", "Build", sys.OsBuild);

        Set("Firmware", "Firmware", "Type", s.Firmware.Type);
        Set("Firmware", "Firmware", "Vendor", s.Firmware.Vendor);
        Set("Firmware", "Firmware", "Version", s.Firmware.Version);
        Set("Firmware", "Firmware", "Release date", Date(s.Firmware.ReleaseDate));

        Set("Security", "Security", "Secure Boot", Friendly(s.Security.SecureBoot));
        Set("Security", "Security", "TPM", s.Security.TpmPresent == true ? $"TPM {s.Security.TpmVersion}" : Friendly(s.Security.TpmPresent));
        Set("Security", "Security", "Virtualization-based security", s.Security.Vbs);
        Set("Security", "Security", "Memory integrity", Friendly(s.Security.MemoryIntegrity));
        Set("Security", "Security", "IOMMU / DMA protection", Friendly(s.Security.DmaProtection));

        Set("Processor", "Processor", "Model", s.Cpu.Name);
        Set("Processor", "Processor", "Cores / threads", $"{s.Cpu.Cores} / {s.Cpu.LogicalProcessors}");
        // A running hypervisor is reported as Yes whatever the firmware flag says, since it could
        // not run without it.
        Set("Processor", "Processor", "Virtualization in firmware", s.Cpu.HypervisorPresent ? "Yes (hypervisor running)" : Friendly(s.Cpu.VirtualizationFirmwareEnabled));

        Set("Memory", "Memory", "Installed", Size(s.Memory.TotalBytes));
        Set("Memory", "Memory", "Channel mode", s.Memory.ChannelMode);
        foreach (var m in s.Memory.Modules)
        {
            // Locator falls back to Bank. If both are empty, every such module maps to "Slot " and
            // the last one written wins.
            var slot = string.IsNullOrEmpty(m.Locator) ? m.Bank : m.Locator;
            Set("Memory", $"Slot {slot}", "Capacity", Size(m.CapacityBytes));
            // The configured speed is preferred over the rated one. Zero for both gives an empty
            // value, not "0 MT/s".
            Set("Memory", $"Slot {slot}", "Speed", m.ConfiguredSpeedMts > 0 ? $"{m.ConfiguredSpeedMts} MT/s" : m.SpeedMts > 0 ? $"{m.SpeedMts} MT/s" : string.Empty);
            Set("Memory", $"Slot {slot}", "Module", $"{m.Manufacturer} {m.PartNumber}");
            Set("Memory", $"Slot {slot}", "Serial number", m.SerialNumber);
        }

        foreach (var g in s.Gpus)
        {
            Set("Graphics", g.Name, "Driver", g.DriverVersion);
            Set("Graphics", g.Name, "Memory", Size(g.MemoryBytes));
        }

        foreach (var a in s.Accelerators)
        {
            Set("Graphics", a.Name, "Kind", a.Kind);
        }

        foreach (var d in s.Disks)
        {
            // Keying by masked serial keeps a disk the same item even if its number changes.
            // Without a serial the disk number is the key, so renumbering reads as one disk
            // removed and another added.
            var item = string.IsNullOrEmpty(d.SerialNumber) ? $"{d.Model} (disk {d.Number})" : $"{d.Model} ({AtlasText.Mask(d.SerialNumber)})";
            Set("Storage", item, "Size", Size(d.SizeBytes));
            Set("Storage", item, "Type", $"{d.MediaType}, {d.BusType}");
            Set("Storage", item, "Health", d.Health);
            Set("Storage", item, "Firmware", d.FirmwareVersion);
            Set("Storage", item, "Partition style", d.PartitionStyle);
            foreach (var vol in d.Volumes)
            {
                var vitem = $"Volume {vol.Path}";
                // Recording the owning disk lets a volume that moves between disks show as a
                // Changed line under the same path.
                Set("Storage", vitem, "Disk", d.Model);
                Set("Storage", vitem, "File system", vol.FileSystem);
                Set("Storage", vitem, "Size", Size(vol.SizeBytes));
                Set("Storage", vitem, "Label", vol.Label);
                foreach (var vm in vol.Vms)
                {
                    // A VM is keyed by name alone. Two VMs with the same name on different volumes
                    // collapse to whichever was written last.
                    Set("Storage", $"VM {vm.Name}", "Stored on", $"{vol.Path} ({d.Model})");
                }
            }
        }

        foreach (var n in s.Network)
        {
            Set("Network", n.Name, "Adapter", n.Description);
            Set("Network", n.Name, "MAC address", n.MacAddress);
            Set("Network", n.Name, "Link speed", n.SpeedBitsPerSecond > 0 ? AtlasText.Speed(n.SpeedBitsPerSecond) : string.Empty);
        }

        foreach (var sw in s.Switches)
        {
            Set("Hyper-V", $"Switch {sw.Name}", "Type", sw.Type);
            Set("Hyper-V", $"Switch {sw.Name}", "Uplink", sw.Adapter);
        }

        Set("Hyper-V", "Hyper-V", "Installed", s.HyperV.RoleInstalled ? "Yes" : "No");
        // Invariant culture keeps the text stable across locales. A culture change between
        // snapshots would otherwise read as a change.
        Set("Hyper-V", "Hyper-V", "Virtual machines", s.HyperV.VmCount.ToString(CultureInfo.InvariantCulture));
        Set("Hyper-V", "Hyper-V", "Default VM disk folder", s.HyperV.DefaultVhdPath);
        return v;

        // Null becomes empty and values are trimmed, so a blank part in "{a} {b}" does not leave a
        // stray space. A repeated key overwrites the earlier value.
        void Set(string section, string item, string field, string? value) => v[(section, item, field)] = (value ?? string.Empty).Trim();
    }

    /// <summary>
    /// Serial fields are left out so the one-line description never prints a serial number.
    /// </summary>
    private static string Describe(Dictionary<(string Section, string Item, string Field), string> values, string section, string item) => string.Join(", ", values.Where(kv => kv.Key.Section == section && kv.Key.Item == item && kv.Value.Length > 0 && !kv.Key.Field.Contains("Serial", StringComparison.Ordinal)).Take(3).Select(kv => kv.Value));

    private static string Friendly(bool? v) => v is null ? "Unknown" : v.Value ? "Yes" : "No";
    /// <summary>
    /// Zero or negative sizes mean unknown and show blank rather than a formatted zero.
    /// </summary>
    private static string Size(long bytes) => bytes > 0 ? ByteFormatter.Format(bytes) : string.Empty;
    private static string Date(DateTimeOffset? on) => on?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? string.Empty;
}
