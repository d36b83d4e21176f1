/*
 * Builds one HTML page describing a machine snapshot, and later reads that snapshot back out of
 * such a page. Render can mask identifiers through Masked, then writes styled sections for people
 * to read. It ends the page with a footer holding a SHA-256 digest of the shown snapshot's JSON
 * and a script element holding that JSON. Verify finds those two pieces by their exact markup,
 * hashes the extracted JSON the same way Seal does and compares the two digests. Render and Verify
 * repeat the same marker strings word for word, so changing the footer or script markup in one
 * needs the same change in the other.
 */
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Privilix.Core.Utilities;

namespace Privilix.Core.SystemAtlas;

/// <summary>
/// Turns a snapshot into one self-contained HTML report and reads it back. The
/// file holds the snapshot inside a script element and its SHA-256 in the footer,
/// next to a body written for people rather than for the importer. Hand-editing
/// the snapshot changes the digest and <see cref="Verify"/> refuses it.
/// </summary>
public static class AtlasReport
{
    /// <summary>Serial numbers and UUIDs are person-adjacent, so they are masked unless asked.</summary>
    public static AtlasSnapshot Masked(AtlasSnapshot s)
    {
        ArgumentNullException.ThrowIfNull(s);
        // The with-expressions and the Select/ToList calls build new objects and lists, so the
        // caller's snapshot keeps its full values. Network entries also get an empty address list,
        // which drops IP addresses entirely rather than masking them.
        return s with
        {
            System = s.System with
            {
                SerialNumber = AtlasText.Mask(s.System.SerialNumber),
                Uuid = AtlasText.Mask(s.System.Uuid),
            },
            Memory = s.Memory with
            {
                Modules = s.Memory.Modules.Select(m => m with { SerialNumber = AtlasText.Mask(m.SerialNumber) }).ToList(),
            },
            Disks = s.Disks.Select(d => d with { SerialNumber = AtlasText.Mask(d.SerialNumber) }).ToList(),
            Network = s.Network.Select(n => n with { MacAddress = AtlasText.Mask(n.MacAddress), Addresses = [] }).ToList(),
        };
    }

    /// <summary>SHA-256 of the whole snapshot document.</summary>
    public static string Seal(AtlasSnapshot s)
        => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(s))))
            .ToLowerInvariant();

    /// <summary>
    /// Writes the complete page into one StringBuilder in a fixed order: header, readiness verdict,
    /// changes, machine, processor and memory, graphics, storage, network, Hyper-V, gaps, footer,
    /// and finally the embedded snapshot.
    /// </summary>
    public static string Render(
        AtlasSnapshot snapshot,
        IReadOnlyList<AtlasChange>? changes = null,
        DateTimeOffset? comparedTo = null,
        bool unmask = false)
    {
        ArgumentNullException.ThrowIfNull(snapshot);
        // Everything shown on the page, the embedded JSON and the seal all come from this copy, so
        // with unmask false no full serial number, UUID or MAC reaches the file.
        var shown = unmask ? snapshot : Masked(snapshot);
        // The readiness score is computed from the unmasked snapshot, so masking never changes
        // which checks pass.
        var score = AtlasReadiness.Evaluate(snapshot);
        // The seal is computed from the same snapshot object as this JSON, which lets Verify
        // recompute it from the embedded text and get a match.
        var json = JsonSerializer.Serialize(shown);
        var seal = Seal(shown);

        var b = new StringBuilder();
        b.Append("<!doctype html><html lang=\"en\"><head><meta charset=\"utf-8\"><meta name=\"viewport\" content=\"width=device-width,initial-scale=1\">");
        b.Append($"<title>System Atlas · {Html(shown.MachineName)}</title><style>");
        b.Append(":root{--ink:#0f172a;--ink2:#475569;--line:#e2e8f0;--panel:#f7f8fe;--indigo:#4f46e5;--green:#16a34a;--maroon:#8a1538;--amber:#b45309}");
        b.Append("*{box-sizing:border-box}body{margin:0;background:#fff;color:var(--ink);font:14px/1.5 'Segoe UI',system-ui,sans-serif}");
        b.Append("main{max-width:1100px;margin:0 auto;padding:32px 20px 48px}h1{font-size:28px;margin:0}h2{font-size:17px;margin:28px 0 10px}");
        b.Append(".sub{color:var(--ink2);margin:4px 0 0}.grid{display:grid;grid-template-columns:repeat(auto-fit,minmax(300px,1fr));gap:14px}");
        b.Append(".card{border:1px solid var(--line);border-radius:14px;padding:14px 16px;background:#fff}table{width:100%;border-collapse:collapse}");
        b.Append("th,td{text-align:left;padding:6px 8px;border-bottom:1px solid var(--line);vertical-align:top;font-size:13.5px}th{color:var(--ink2);font-weight:500;width:42%}");
        b.Append("tr:last-child th,tr:last-child td{border-bottom:0}.score{font-size:44px;font-weight:700;color:var(--indigo)}.chip{display:inline-block;padding:1px 9px;border-radius:999px;font-size:12px;font-weight:600}");
        b.Append(".Pass{background:#e7f6ec;color:#166534}.Warn{background:#fef3c7;color:var(--amber)}.Fail{background:#f6e7ec;color:var(--maroon)}.Info,.Unknown{background:#eef0fd;color:#3730a3}");
        b.Append(".fix{color:var(--ink2);font-size:12.5px;margin-top:2px}.disk{border:1px solid var(--line);border-radius:14px;padding:12px 14px;margin-bottom:10px}");
        b.Append(".bar{height:8px;border-radius:4px;background:#e2e8f0;overflow:hidden;margin:6px 0}.bar i{display:block;height:100%;background:var(--indigo)}");
        b.Append(".vm{display:inline-block;margin:2px 6px 0 0;padding:2px 8px;border-radius:8px;background:#eef0fd;color:#3730a3;font-size:12px}");
        b.Append(".slots{display:flex;gap:8px;flex-wrap:wrap}.slot{border:1px solid var(--line);border-radius:10px;padding:8px 10px;min-width:150px}.slot b{display:block}");
        b.Append(".add{color:var(--green)}.rem{color:var(--maroon)}.mono{font-family:Consolas,'Cascadia Mono',monospace;font-size:12px;word-break:break-all}");
        b.Append("footer{margin-top:32px;color:var(--ink2);font-size:12px;border-top:1px solid var(--line);padding-top:12px}");
        b.Append("@media print{main{padding:0}.card,.disk{break-inside:avoid}}</style></head><body><main>");

        b.Append($"<h1>{Html(shown.MachineName)}</h1><p class=\"sub\">" +
                 $"{Html((shown.System.Manufacturer + " " + shown.System.Model).Trim())} · {Html(AtlasReadiness.Friendly(shown.System.OsEdition))} {Html(shown.System.OsDisplayVersion)} (build {Html(shown.System.OsBuild)}) · " +
                 $"snapshot {shown.TakenAt.ToLocalTime().ToString("yyyy-MM-dd HH:mm zzz", CultureInfo.InvariantCulture)}" +
                 (string.IsNullOrEmpty(shown.Label) ? string.Empty : " · " + Html(shown.Label!)) + "</p>");

        // --- verdict -----------------------------------------------------
        b.Append("<h2>Hyper-V readiness</h2><div class=\"card\"><div style=\"display:flex;gap:18px;align-items:center;margin-bottom:8px\">" +
                 $"<div class=\"score\">{score.Score}</div><div><b>{Html(score.Verdict)}</b>" +
                 "<div class=\"sub\">Score out of 100 over the checks that apply.</div></div></div><table>");
        foreach (var c in score.Checks)
        {
            // Each check's status name is used both as its label and as its CSS class, which the
            // Pass, Warn, Fail, Info and Unknown style rules pick up. A fix line is added only
            // when there is fix text and the check did not pass.
            b.Append($"<tr><th>{Html(c.Title)}</th><td><span class=\"chip {c.Status}\">{c.Status}</span> {Html(c.Detail)}" +
                     (string.IsNullOrEmpty(c.Fix) || c.Status == ReadinessStatus.Pass
                         ? string.Empty : $"<div class=\"fix\">Fix: {Html(c.Fix!)}</div>") + "</td></tr>");
        }
        b.Append("</table></div>");

        // A null list leaves out the whole changes section. An empty list still shows the section,
        // with a message saying nothing changed.
        if (changes is not null)
        {
            // Without a comparison time, the heading reads "Changes since the earlier snapshot".
            b.Append($"<h2>Changes since {Html(comparedTo?.ToLocalTime().ToString("yyyy-MM-dd HH:mm",
                CultureInfo.InvariantCulture) ?? "the earlier snapshot")}</h2><div class=\"card\">");
            if (changes.Count == 0)
            {
                b.Append("<p>No hardware, firmware or configuration changes.</p>");
            }
            else
            {
                b.Append("<table>");
                foreach (var c in changes)
                {
                    // Added and removed entries get the green and maroon classes. Any other kind
                    // gets an empty class and the default text colour.
                    var cls = c.Kind == AtlasChangeKind.Added ? "add" : c.Kind == AtlasChangeKind.Removed ? "rem" : string.Empty;
                    b.Append($"<tr><th>{Html(c.Section)}</th><td class=\"{cls}\">{Html(c.Shown(unmask))}</td></tr>");
                }
                b.Append("</table>");
            }
            b.Append("</div>");
        }

        // --- machine -----------------------------------------------------
        b.Append("<h2>Machine</h2><div class=\"grid\"><div class=\"card\"><table>");
        // Row writes one table row; an empty, whitespace-only or null value shows as a dash.
        Row("Manufacturer", shown.System.Manufacturer);
        Row("Model", shown.System.Model);
        // Trim removes the joining space when one of the two parts is empty, so "Acme " becomes
        // "Acme", and two empty parts become a dash in Row.
        Row("Family / SKU", (shown.System.Family + " " + shown.System.Sku).Trim());
        Row("Serial number", shown.System.SerialNumber);
        Row("UUID", shown.System.Uuid);
        Row("Motherboard", (shown.System.BoardManufacturer + " " + shown.System.BoardProduct).Trim());
        Row("Virtual machine", shown.System.IsVirtualMachine ? "Yes (this Windows runs inside a VM)" : "No");
        b.Append("</table></div><div class=\"card\"><table>");
        Row("Windows", (AtlasReadiness.Friendly(shown.System.OsEdition) + " " + shown.System.OsDisplayVersion).Trim());
        Row("Build", shown.System.OsBuild);
        Row("Architecture", shown.System.Architecture);
        Row("Installed", shown.System.InstalledAt?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
        Row("Firmware", $"{shown.Firmware.Type} · {shown.Firmware.Vendor} {shown.Firmware.Version}");
        Row("Firmware date", shown.Firmware.ReleaseDate?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
        Row("SMBIOS", shown.Firmware.SmbiosVersion);
        b.Append("</table></div><div class=\"card\"><table>");
        Row("Secure Boot", YesNo(shown.Security.SecureBoot));
        // A true TPM flag shows the version, while false or null fall back to YesNo and show "No"
        // or "Unknown".
        Row("TPM", shown.Security.TpmPresent == true ? ("Present, version " + shown.Security.TpmVersion) : YesNo(shown.Security.TpmPresent));
        Row("Virtualization-based security", shown.Security.Vbs);
        Row("Memory integrity", YesNo(shown.Security.MemoryIntegrity));
        Row("Credential Guard", YesNo(shown.Security.CredentialGuard));
        Row("IOMMU / DMA protection", YesNo(shown.Security.DmaProtection));
        b.Append("</table></div></div>");

        // --- cpu & memory ------------------------------------------------
        b.Append("<h2>Processor and memory</h2><div class=\"grid\"><div class=\"card\"><table>");
        Row("Processor", shown.Cpu.Name);
        Row("Cores / threads", $"{shown.Cpu.Cores} / {shown.Cpu.LogicalProcessors}" + (shown.Cpu.Sockets > 1 ? $" on {shown.Cpu.Sockets} sockets" : string.Empty));
        // The clock is stored in MHz and shown in GHz with two decimals, for example 3600 gives
        // "3.60 GHz". Zero or less shows a dash.
        Row("Max clock", shown.Cpu.MaxClockMhz > 0 ? $"{shown.Cpu.MaxClockMhz / 1000.0:0.00} GHz" : null);
        // Cache sizes are stored in KB and shown in MB, for example 1536 gives "1.5" and 12288
        // gives "12".
        Row("Cache", $"L2 {shown.Cpu.L2CacheKb / 1024.0:0.#} MB · L3 {shown.Cpu.L3CacheKb / 1024.0:0.#} MB");
        // While a hypervisor is running, these two rows report that fact instead of the separate
        // firmware and SLAT flags.
        Row("Virtualization", shown.Cpu.HypervisorPresent ? "Hypervisor running" : YesNo(shown.Cpu.VirtualizationFirmwareEnabled));
        Row("SLAT", shown.Cpu.HypervisorPresent ? "Yes (required by the running hypervisor)" : YesNo(shown.Cpu.Slat));
        b.Append("</table></div><div class=\"card\"><table>");
        Row("Installed", Size(shown.Memory.TotalBytes));
        // Without a known slot count only the number of modules is shown, for example "2" instead
        // of "2 of 4".
        Row("Slots used", shown.Memory.SlotCount > 0 ? $"{shown.Memory.Modules.Count} of {shown.Memory.SlotCount}" : shown.Memory.Modules.Count.ToString(CultureInfo.InvariantCulture));
        // When the snapshot has no channel mode of its own, one is derived from the module list.
        Row("Channel mode", string.IsNullOrEmpty(shown.Memory.ChannelMode) ? AtlasText.ChannelMode(shown.Memory.Modules) : shown.Memory.ChannelMode);
        // The maximum row only appears when it exceeds installed memory; otherwise Row shows a
        // dash.
        Row("Maximum supported", shown.Memory.MaxCapacityBytes > shown.Memory.TotalBytes ? Size(shown.Memory.MaxCapacityBytes) : null);
        b.Append("</table><div class=\"slots\" style=\"margin-top:8px\">");
        foreach (var m in shown.Memory.Modules)
        {
            // Each slot is labelled by its locator, or by its bank when the locator is empty. It
            // shows the configured speed when that is positive and the rated speed otherwise.
            b.Append($"<div class=\"slot\"><b>{Html(string.IsNullOrEmpty(m.Locator) ? m.Bank : m.Locator)}</b>" +
                     $"{Html(Size(m.CapacityBytes))} {Html(m.Type)} · {(m.ConfiguredSpeedMts > 0 ? m.ConfiguredSpeedMts : m.SpeedMts)} MT/s<div class=\"fix\">" +
                     $"{Html((m.Manufacturer + " " + m.PartNumber).Trim())}</div></div>");
        }
        b.Append("</div></div></div>");

        // The graphics section is written only when there is at least one GPU or accelerator.
        if (shown.Gpus.Count + shown.Accelerators.Count > 0)
        {
            b.Append("<h2>Graphics and AI accelerators</h2><div class=\"card\"><table>");
            foreach (var g in shown.Gpus)
            {
                Row(g.Name, Size(g.MemoryBytes) + " · driver " + g.DriverVersion + (string.IsNullOrEmpty(g.Resolution) ? string.Empty : " · " + g.Resolution));
            }
            foreach (var a in shown.Accelerators)
            {
                Row(a.Name, a.Kind + " · " + a.Manufacturer);
            }
            b.Append("</table></div>");
        }

        // --- storage -----------------------------------------------------
        b.Append("<h2>Storage topology</h2>");
        foreach (var d in shown.Disks)
        {
            // The health chip maps "Healthy" to Pass, "Unknown" to Info, and every other value,
            // null included, to Fail.
            b.Append($"<div class=\"disk\"><b>Disk {d.Number} · {Html(d.Model)}</b> <span class=\"chip " +
                     $"{(d.Health == "Healthy" ? "Pass" : d.Health == "Unknown" ? "Info" : "Fail")}\">{Html(d.Health)}</span>" +
                     $"<div class=\"sub\">{Html(Size(d.SizeBytes))} · {Html(d.MediaType)} · {Html(d.BusType)} · {Html(d.PartitionStyle)}{(d.IsBoot ? " · boot" : string.Empty)} · firmware {Html(d.FirmwareVersion)} · serial <span class=\"mono\">{Html(d.SerialNumber)}</span></div>");
            foreach (var v in d.Volumes)
            {
                // The bar width is the used share of the volume, for example 500 GB with 125 GB
                // free gives 75 and "width:75%". A zero-size volume gives 0 and avoids dividing by
                // zero.
                var used = v.SizeBytes > 0 ? 100.0 * (v.SizeBytes - v.FreeBytes) / v.SizeBytes : 0.0;
                b.Append($"<div style=\"margin-top:8px\"><b>{Html(v.Path)}</b> {Html(v.Label)} · {Html(v.FileSystem)} · {Html(Size(v.FreeBytes))} free of {Html(Size(v.SizeBytes))}" +
                         $"<div class=\"bar\"><i style=\"width:{used.ToString("0", CultureInfo.InvariantCulture)}%\"></i></div>");
                foreach (var vm in v.Vms)
                {
                    // The plural ending is dropped only for exactly one disk.
                    b.Append($"<span class=\"vm\">{Html(vm.Name)} · {vm.DiskCount} disk{(vm.DiskCount == 1 ? string.Empty : "s")} · {Html(Size(vm.FileBytes))}</span>");
                }
                b.Append("</div>");
            }
            b.Append("</div>");
        }

        // --- network & hyper-v -------------------------------------------
        b.Append("<h2>Network</h2><div class=\"card\"><table>");
        foreach (var n in shown.Network)
        {
            Row(n.Name, $"{n.Description} · {n.Kind} · {n.Status} · {AtlasText.Speed(n.SpeedBitsPerSecond)} · MAC {n.MacAddress}");
        }
        foreach (var s in shown.Switches)
        {
            Row("Virtual switch " + s.Name, s.Type + (string.IsNullOrEmpty(s.Adapter) ? string.Empty : " · " + s.Adapter));
        }
        b.Append("</table></div>");

        b.Append("<h2>Hyper-V</h2><div class=\"card\"><table>");
        Row("Installed", shown.HyperV.RoleInstalled ? "Yes" : "No");
        // Size shows a dash when no memory is assigned to VMs.
        Row("Virtual machines", $"{shown.HyperV.VmCount} ({shown.HyperV.RunningVmCount} running, {Size(shown.HyperV.MemoryAssignedToVmsBytes)} assigned)");
        Row("Default VM folder", shown.HyperV.DefaultVmPath);
        Row("Default VM disk folder", shown.HyperV.DefaultVhdPath);
        b.Append("</table></div>");

        // The gaps list is written only when the snapshot recorded something it could not read.
        if (shown.Gaps.Count > 0)
        {
            b.Append("<h2>Not read</h2><div class=\"card\"><ul>");
            foreach (var g in shown.Gaps)
                b.Append($"<li>{Html(g)}</li>");
            b.Append("</ul></div>");
        }

        // The footer states which masking mode was used, since the embedded JSON follows the same
        // mode.
        b.Append($"<footer>Made by BelviRa System Atlas. " +
                 $"{(unmask ? "Serial numbers, UUID and MAC addresses are shown in full." : "Serial numbers, UUID and MAC addresses are masked; IP addresses are left out.")} ");
        b.Append($"Seal (SHA-256 of the embedded snapshot): <span class=\"mono\">{seal}</span></footer>");
        // Replacing every "</" with "<\/" keeps the JSON from closing the script element early.
        // Verify reverses this before hashing, so the digest still matches.
        b.Append($"<script type=\"application/json\" id=\"atlas-snapshot\">{json.Replace("</", "<\\/", StringComparison.Ordinal)}</script>");
        b.Append("</main></body></html>");
        return b.ToString();

        // Zero or negative byte counts show as a dash rather than "0 B".
        static string Size(long bytes)
            => bytes <= 0 ? "—" : ByteFormatter.Format(bytes, 1);

        // A null flag means the value could not be read and shows as "Unknown".
        static string YesNo(bool? value)
            => value.HasValue ? (value.Value ? "Yes" : "No") : "Unknown";

        // Row is a local function that writes straight into b, so the order of Row calls is the
        // order of rows on the page.
        void Row(string label, string? value)
            => b.Append(CultureInfo.InvariantCulture, $"<tr><th>{Html(label)}</th><td>{Html(string.IsNullOrWhiteSpace(value) ? "—" : value)}</td></tr>");
    }

    /// <summary>
    /// Reads the snapshot back out and says whether it still matches its digest.
    /// A modified file is reported, not accepted.
    /// </summary>
    public static (AtlasSnapshot? Snapshot, bool Authentic) Verify(string html)
    {
        ArgumentNullException.ThrowIfNull(html);
        // Both markers must match Render's output character for character; a missing one returns
        // no snapshot and false.
        var start = html.IndexOf("<script type=\"application/json\" id=\"atlas-snapshot\">", StringComparison.Ordinal);
        var sealAt = html.IndexOf("Seal (SHA-256 of the embedded snapshot): <span class=\"mono\">", StringComparison.Ordinal);
        if (start < 0 || sealAt < 0)
        {
            return (null, false);
        }

        // Moves start past the opening tag so the payload begins at the first JSON character.
        start += "<script type=\"application/json\" id=\"atlas-snapshot\">".Length;
        // The first "</script>" after the start ends the payload. Render's escaping means the JSON
        // itself cannot contain that sequence.
        var end = html.IndexOf("</script>", start, StringComparison.Ordinal);
        if (end < 0)
        {
            return (null, false);
        }

        // Undoes Render's "<\/" escaping so the text is byte for byte the JSON that Seal hashed.
        var payload = html[start..end].Replace("<\\/", "</", StringComparison.Ordinal);
        // Looks for the end of the span's opening tag after the seal marker; adding 2 skips the
        // quote and bracket so the index lands on the first digest character.
        var sealValueAt = html.IndexOf("\">", sealAt + 40, StringComparison.Ordinal) + 2;
        var sealEnd = html.IndexOf("</span>", sealValueAt, StringComparison.Ordinal);
        if (sealEnd < 0)
        {
            return (null, false);
        }

        // The stored digest is compared as written. Render writes it in lowercase hex, and the
        // recomputed value is lowercased the same way.
        var seal = html[sealValueAt..sealEnd];
        var actual = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(payload))).ToLowerInvariant();
        try
        {
            var snapshot = JsonSerializer.Deserialize<AtlasSnapshot>(payload);
            // A payload that parses is returned even when the digests differ, so the caller gets
            // the contents with Authentic false rather than nothing.
            return (snapshot, string.Equals(actual, seal, StringComparison.Ordinal));
        }
        catch (JsonException)
        {
            // JSON that does not parse gives no snapshot and false, the same result as missing
            // markers.
            return (null, false);
        }
    }

    /// <summary>
    /// Null becomes an empty string before encoding, so absent fields render as nothing rather than
    /// throwing.
    /// </summary>
    internal static string Html(string? text) => WebUtility.HtmlEncode(text ?? string.Empty);
}
