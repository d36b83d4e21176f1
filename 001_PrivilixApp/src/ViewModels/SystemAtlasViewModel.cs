/*
 * Reads this machine through the collector, keeps each read as a snapshot on disk through
 * AtlasStore, and turns the current read into the observable rows the screen binds to.
 * RefreshAsync and TakeSnapshotAsync both collect, reload the snapshot list and then call Render,
 * which rebuilds every section and ends by redrawing the diff between the selected Baseline and
 * Current. IsBusy keeps those two loaders from overlapping. Changing Baseline redraws only the
 * diff, while toggling ShowSerials redraws everything because serials appear in several sections.
 * The export methods write the same read as HTML or JSON, masking serials unless they are shown.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using Privilix.App.Services;
using Privilix.Core.SystemAtlas;
using Privilix.Core.Utilities;
using Privilix.HyperV.Atlas;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;
using Microsoft.UI.Dispatching;

namespace Privilix.App.ViewModels;

// The System Atlas screen: fact groups for one machine, a readiness score, the
// build-to-build diff and the serials toggle. Snapshots are kept so the screen
// can always say what changed.
public sealed partial class SystemAtlasViewModel : ObservableObject
{
    private readonly IAtlasCollector _collector;
    private readonly AtlasStore _store;
    private readonly DispatcherQueue _dispatcher;
    private readonly ILogger<SystemAtlasViewModel> _logger;
    /// <summary>
    /// Set before the first await, so a second EnsureLoadedAsync made while the first load is still
    /// running returns at once; it is never reset, so only RefreshAsync reads the machine again.
    /// </summary>
    private bool _loaded;

    public ObservableCollection<AtlasCheckRow> Checks { get; } = [];
    public ObservableCollection<FactRow> Overview { get; } = [];
    public ObservableCollection<FactRow> Security { get; } = [];
    public ObservableCollection<FactRow> Processor { get; } = [];
    public ObservableCollection<AtlasSlotRow> Slots { get; } = [];
    public ObservableCollection<FactRow> Graphics { get; } = [];
    public ObservableCollection<AtlasDiskRow> Disks { get; } = [];
    public ObservableCollection<FactRow> Network { get; } = [];
    public ObservableCollection<AtlasSnapshotRow> Snapshots { get; } = [];
    public ObservableCollection<AtlasChangeRow> Changes { get; } = [];
    public ObservableCollection<string> Gaps { get; } = [];

    /// <summary>
    /// Guards RefreshAsync and TakeSnapshotAsync against running at the same time, and also raises
    /// IsIdle for controls that bind to the opposite value.
    /// </summary>
    [ObservableProperty][NotifyPropertyChangedFor(nameof(IsIdle))] public partial bool IsBusy { get; private set; }

    public bool IsIdle => !IsBusy;

    [ObservableProperty] public partial string StatusText { get; private set; } = "Reading this machine…";
    [ObservableProperty] public partial AtlasSnapshot? Current { get; private set; }
    [ObservableProperty] public partial string Title { get; private set; } = Environment.MachineName;
    [ObservableProperty] public partial string Subtitle { get; private set; } = string.Empty;
    [ObservableProperty] public partial double Score { get; private set; }                 // 0..1 for the ring
    [ObservableProperty] public partial string ScoreText { get; private set; } = "—";
    [ObservableProperty] public partial string Verdict { get; private set; } = string.Empty;
    /// <summary>
    /// A one-letter kind code from the same set the rows use; it stays "m" until the first Render
    /// chooses one.
    /// </summary>
    [ObservableProperty] public partial string VerdictKind { get; private set; } = "m";
    [ObservableProperty] public partial string MemorySummary { get; private set; } = string.Empty;
    [ObservableProperty] public partial string ChangesSummary { get; private set; } = "Take a snapshot to compare against later.";
    [ObservableProperty] public partial AtlasSnapshotRow? Baseline { get; set; }
    [ObservableProperty] public partial bool ShowSerials { get; set; }
    [ObservableProperty] public partial string SnapshotLabel { get; set; } = string.Empty;

    /// <summary>
    /// Computed, so changes to Gaps do not raise it; Render raises it by hand after it replaces
    /// Gaps.
    /// </summary>
    public bool HasGaps => Gaps.Count > 0;

    public SystemAtlasViewModel(IAtlasCollector collector, PlatformService platform,
        DispatcherQueue dispatcher, ILogger<SystemAtlasViewModel> logger)
    {
        ArgumentNullException.ThrowIfNull(platform);
        _collector = collector;
        _dispatcher = dispatcher;
        _logger = logger;
        // Demo mode and a real run keep their snapshots in separate folders, so each run lists
        // only its own history.
        _store = new AtlasStore(platform.IsDemo
            ? Path.Combine(Path.GetTempPath(), "privilix-demo-atlas")
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Privilix", "atlas"));
    }

    // Where exported reports land.
    public static string ReportFolder => UsbLabViewModel.ReportFolder;

    // The screen loads once, the first time it is shown.
    public async Task EnsureLoadedAsync()
    {
        if (_loaded) return;
        _loaded = true;
        await RefreshAsync();
    }

    public async Task RefreshAsync()
    {
        // A call made while busy is dropped, not queued, so a refresh asked for during a snapshot
        // save does nothing.
        if (IsBusy) return;
        IsBusy = true;
        StatusText = "Reading hardware, firmware, storage and Hyper-V…";
        var watch = System.Diagnostics.Stopwatch.StartNew();
        try
        {
            // Current is replaced before the store is read, so if listing fails the screen keeps
            // the new read but the snapshot list and diff are not redrawn.
            Current = await _collector.CollectAsync();
            var previous = await Task.Run(_store.List);
            if (previous.Count == 0)
            {
                // The baseline the next reader has to compare against is this very read:
                // store it as the first snapshot so "what changed" always has an answer.
                var seed = Current with { Label = "First look" };
                _store.Save(seed);
                // The list is read again so the seed row carries the path the store gave it, and
                // that path is what DeleteSnapshot and the baseline match use.
                previous = await Task.Run(_store.List);
            }
            // The snapshot list must be loaded before Render, because Render ends in
            // RenderChanges, which needs Baseline to be set.
            LoadSnapshots(previous);
            Render();
            StatusText = $"Read in {watch.Elapsed.TotalSeconds:0.0} s · {DateTime.Now:HH:mm}";
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            _logger.LogError(ex, "System Atlas collection failed");
            StatusText = $"Could not read the machine: {ex.Message}";
        }
        finally { IsBusy = false; }
    }

    // Read the machine again and save that read so a later one has something to be compared against.
    public async Task TakeSnapshotAsync()
    {
        // Needs one successful read first, so a snapshot cannot be taken before the first refresh
        // has worked.
        if (Current is null || IsBusy) return;
        IsBusy = true;
        try
        {
            // A fresh read is saved, not the one already shown, so the snapshot matches the
            // machine at the moment of saving.
            var snapshot = await _collector.CollectAsync();
            Current = snapshot;
            // A blank label is stored as null, and LoadSnapshots then titles that row with its
            // local time.
            string? label = string.IsNullOrWhiteSpace(SnapshotLabel) ? null : SnapshotLabel.Trim();
            var path = await Task.Run(() => _store.Save(snapshot with { Label = label }));
            // Cleared only after a successful save, so if the save fails the typed label stays in
            // the box for another try.
            SnapshotLabel = string.Empty;
            LoadSnapshots(await Task.Run(_store.List));
            Render();
            StatusText = $"Snapshot saved{(label is null ? string.Empty : $" as \"{label}\"")}.";
            _logger.LogInformation("System Atlas snapshot saved to {Path}", path);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or System.Management.ManagementException)
        {
            StatusText = $"Snapshot not saved: {ex.Message}";
        }
        finally { IsBusy = false; }
    }

    public void DeleteSnapshot(AtlasSnapshotRow row)
    {
        ArgumentNullException.ThrowIfNull(row);
        // Runs on the calling thread. If the deleted row was the baseline, LoadSnapshots then
        // falls back to the first listed snapshot.
        AtlasStore.Delete(row.Path);
        LoadSnapshots(_store.List());
        RenderChanges();
    }

    // The HTML inventory, written beside the diagnostic report history.
    public string ExportReport()
    {
        // Throws here, unlike ExportAsync, which returns false when nothing has been read.
        if (Current is null) throw new InvalidOperationException("Nothing has been read yet.");
        // A diff goes into the report only when a baseline is selected; otherwise the report gets
        // null changes and no baseline time.
        var changes = Baseline is null ? null : AtlasDiff.Compare(Baseline.Snapshot, Current);
        var html = AtlasReport.Render(Current, changes, Baseline?.Snapshot.TakenAt, ShowSerials);
        Directory.CreateDirectory(ReportFolder);
        // The name goes down to the second, so two exports within the same second share a path,
        // and WriteAllText replaces the earlier file.
        var path = Path.Combine(ReportFolder, $"SystemAtlas-{Current.MachineName}-{DateTime.Now:yyyyMMdd-HHmmss}.html");
        File.WriteAllText(path, html);
        StatusText = $"Report saved: {Path.GetFileName(path)}{(ShowSerials ? " (serials shown in full)" : " (serials masked)")}.";
        return path;
    }

    /// <summary>
    /// Writes the current read to <paramref name="path"/>: the HTML report, or the snapshot as
    /// JSON. Serials are masked unless shown. False when nothing has been read yet or the file
    /// could not be written.
    /// </summary>
    public async Task<bool> ExportAsync(string path, AtlasExportFormat format)
    {
        // Current, Baseline and ShowSerials are read once on the calling thread, so the background
        // write uses one consistent set even if the user changes them meanwhile.
        var current = Current;
        if (current is null) return false;
        var baseline = Baseline?.Snapshot;
        var serials = ShowSerials;
        try
        {
            // HTML applies the serials flag inside AtlasReport.Render, while JSON serializes
            // either the raw snapshot or AtlasReport.Masked, using the store's own serializer
            // options.
            await Task.Run(() => File.WriteAllText(path, format == AtlasExportFormat.Html
                ? AtlasReport.Render(current, baseline is null ? null : AtlasDiff.Compare(baseline, current), baseline?.TakenAt, serials)
                : System.Text.Json.JsonSerializer.Serialize(serials ? current : AtlasReport.Masked(current), AtlasStore.Json)));
            StatusText = $"Exported: {Path.GetFileName(path)}{(serials ? " (serials shown in full)" : " (serials masked)")}.";
            return true;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Only file and access errors become false, and StatusText is left as it was; other
            // exceptions reach the caller.
            _logger.LogError(ex, "System Atlas export to {Path} failed", path);
            return false;
        }
    }

    private void LoadSnapshots(IReadOnlyList<(string Path, AtlasSnapshot Snapshot)> list)
    {
        // The rows are rebuilt as new objects, so the selected baseline is found again by its
        // path, not by reference.
        var keep = Baseline?.Path;
        Snapshots.Clear();
        foreach (var item in list)
        {
            var (path, snap) = item;
            var when = snap.TakenAt.ToLocalTime();
            // The title is the label, or else the local time in "d MMM yyyy, HH:mm" form; the
            // second line adds installed memory and the disk count, for example "1 disk" or "3
            // disks".
            Snapshots.Add(new AtlasSnapshotRow(path,
                string.IsNullOrEmpty(snap.Label) ? when.ToString("d MMM yyyy, HH:mm") : snap.Label,
                $"{when:d MMM yyyy, HH:mm} · {ByteFormatter.Format(snap.Memory.TotalBytes, 0)} · {snap.Disks.Count} disk{(snap.Disks.Count == 1 ? string.Empty : "s")}",
                snap));
        }
        // Compare against what was kept selected, otherwise against the first snapshot in the list.
        Baseline = Snapshots.FirstOrDefault(r => r.Path == keep) ?? Snapshots.FirstOrDefault();
    }

    /// <summary>
    /// Reads ShowSerials when a row is built, which is why toggling it re-runs the whole Render.
    /// </summary>
    private string Sensitive(string value) => ShowSerials ? value : AtlasText.Mask(value);
    /// <summary>
    /// Callers also pass null here, and like blank or whitespace text it is shown as an em dash.
    /// </summary>
    private static FactRow F(string label, string value, string kind = "m")
        => new(label, string.IsNullOrWhiteSpace(value) ? "—" : value, kind);
    private static string YesNo(bool? v) => v is null ? "Unknown" : v.Value ? "Yes" : "No";
    /// <summary>
    /// Unknown gives "m", true gives "g" and false gives "a"; YesNo gives the matching text.
    /// </summary>
    private static string KindOf(bool? good) => good is null ? "m" : good.Value ? "g" : "a";

    // ---------------------------------------------------------------- rendering

    private void Render()
    {
        var s = Current;
        if (s is null) return;

        Title = s.MachineName;
        // Trim removes the space left when one half of a pair is blank, and any part that ends up
        // empty is left out of the " · " join, so a missing model never leaves a stray separator.
        Subtitle = string.Join(" · ", new[] {
            $"{s.System.Manufacturer} {s.System.Model}".Trim(),
            $"{AtlasReadiness.Friendly(s.System.OsEdition)} {s.System.OsDisplayVersion}".Trim(),
            s.Cpu.Name,
            ByteFormatter.Format(s.Memory.TotalBytes, 0)
        }.Where(x => x.Length > 0));

        var report = AtlasReadiness.Evaluate(s);
        // The report score runs from 0 to 100 and the ring takes 0 to 1, so 85 becomes 0.85, while
        // ScoreText shows "85" in the user's culture.
        Score = report.Score / 100d;
        ScoreText = report.Score.ToString(CultureInfo.CurrentCulture);
        Verdict = report.Verdict;
        // Any Fail check makes the verdict red, even when Warn checks are present too.
        VerdictKind = report.Checks.Any(c => c.Status == ReadinessStatus.Fail) ? "r"
                    : report.Checks.Any(c => c.Status == ReadinessStatus.Warn) ? "a" : "g";

        // A passing check shows no fix text, and each row gets a colour code, an icon glyph and
        // its status name in upper case, such as "WARN".
        Replace(Checks, report.Checks.Select(c => new AtlasCheckRow(
            c.Title, c.Detail,
            c.Status == ReadinessStatus.Pass ? string.Empty : c.Fix,
            c.Status switch { ReadinessStatus.Pass => "g", ReadinessStatus.Warn => "a", ReadinessStatus.Fail => "r", ReadinessStatus.Info => "b", _ => "m" },
            c.Status switch { ReadinessStatus.Pass => "\uE73E", ReadinessStatus.Warn => "\uE7BA", ReadinessStatus.Fail => "\uE711", ReadinessStatus.Info => "\uE946", _ => "\uE9CE" },
            c.Status.ToString().ToUpperInvariant())));

        // Null when the boot time is unknown, and the "Up for" row then shows an em dash.
        var uptime = s.System.LastBootAt is { } boot ? DateTimeOffset.Now - boot : (TimeSpan?)null;
        // For example, 1.5 days of uptime shows as "1 d 12 h", and 5 hours 20 minutes shows as "5
        // h 20 min".
        Replace(Overview, [
            F("Windows", $"{AtlasReadiness.Friendly(s.System.OsEdition)} {s.System.OsDisplayVersion}".Trim()),
            F("Build", $"{s.System.OsBuild} · {s.System.Architecture}"),
            F("Installed", s.System.InstalledAt?.ToLocalTime().ToString("d MMM yyyy")),
            F("Up for", uptime is null ? null : uptime.Value.TotalDays >= 1 ? $"{(int)uptime.Value.TotalDays} d {uptime.Value.Hours} h" : $"{uptime.Value.Hours} h {uptime.Value.Minutes} min"),
            F("Model", $"{s.System.Manufacturer} {s.System.Model}".Trim()),
            F("Serial number", Sensitive(s.System.SerialNumber)),
            F("Motherboard", $"{s.System.BoardManufacturer} {s.System.BoardProduct}".Trim()),
            F("Firmware", $"{s.Firmware.Type} · {s.Firmware.Vendor} {s.Firmware.Version}" + (s.Firmware.ReleaseDate is { } d ? $" ({d:yyyy-MM-dd})" : string.Empty)),
            F("Runs inside a VM", s.System.IsVirtualMachine ? "Yes: nested scenario" : "No", s.System.IsVirtualMachine ? "b" : "m"),
            F("Hyper-V", s.HyperV.RoleInstalled ? $"Installed · {s.HyperV.VmCount} VMs, {s.HyperV.RunningVmCount} running" : "Not installed", s.HyperV.RoleInstalled ? "g" : "a")
        ]);

        Replace(Security, [
            F("Secure Boot", YesNo(s.Security.SecureBoot), KindOf(s.Security.SecureBoot)),
            F("TPM", s.Security.TpmPresent == true ? $"Version {s.Security.TpmVersion}" : YesNo(s.Security.TpmPresent), KindOf(s.Security.TpmPresent)),
            F("Virtualization-based security", s.Security.Vbs, s.Security.Vbs == "Running" ? "g" : "m"),
            F("Memory integrity", YesNo(s.Security.MemoryIntegrity), s.Security.MemoryIntegrity == true ? "g" : "m"),
            F("Credential Guard", YesNo(s.Security.CredentialGuard), s.Security.CredentialGuard == true ? "g" : "m"),
            F("IOMMU / DMA protection", YesNo(s.Security.DmaProtection), s.Security.DmaProtection == true ? "g" : "m")
        ]);

        // The cache row appears only when L3 is known; 2048 KB of L2 and 32768 KB of L3 show as
        // "L2 2 MB · L3 32 MB", and 3600 MHz shows as "3.60 GHz".
        Replace(Processor, [
            F("Model", s.Cpu.Name),
            F("Cores / threads", $"{s.Cpu.Cores} / {s.Cpu.LogicalProcessors}" + (s.Cpu.Sockets > 1 ? $" · {s.Cpu.Sockets} sockets" : string.Empty)),
            F("Max clock", s.Cpu.MaxClockMhz > 0 ? $"{s.Cpu.MaxClockMhz / 1000.0:0.00} GHz" : null),
            F("Cache", s.Cpu.L3CacheKb > 0 ? $"L2 {s.Cpu.L2CacheKb / 1024.0:0.#} MB · L3 {s.Cpu.L3CacheKb / 1024.0:0.#} MB" : null),
            F("Virtualization", s.Cpu.HypervisorPresent ? "On · hypervisor running" : YesNo(s.Cpu.VirtualizationFirmwareEnabled),
               !s.Cpu.HypervisorPresent && s.Cpu.VirtualizationFirmwareEnabled != true ? "r" : "g"),
            F("SLAT", s.Cpu.HypervisorPresent ? "Yes" : YesNo(s.Cpu.Slat),
               !s.Cpu.HypervisorPresent && s.Cpu.Slat != true ? "r" : "g")
        ]);

        var slots = s.Memory.Modules.Select(m =>
        {
            // Falls back to the bank name when the module reports no locator.
            var title = string.IsNullOrEmpty(m.Locator) ? m.Bank : m.Locator;
            var size = ByteFormatter.Format(m.CapacityBytes, 0);
            var detail = string.Join(" · ", new[] {
                m.Type,
                (m.ConfiguredSpeedMts > 0 ? m.ConfiguredSpeedMts : m.SpeedMts) is var mt && mt > 0 ? $"{mt} MT/s" : string.Empty,
                $"{m.Manufacturer} {m.PartNumber}".Trim(),
                ShowSerials ? m.SerialNumber : string.Empty
            }.Where(x => x.Length > 0));
            return new AtlasSlotRow(title, size, detail, true);
        }).ToList();
        // Empty rows are added after the installed modules, up to SlotCount, so 2 modules in 4
        // slots add "Slot 3" and "Slot 4"; if there are as many modules as slots, or more, none
        // are added.
        for (var i = slots.Count; i < s.Memory.SlotCount; i++)
            slots.Add(new AtlasSlotRow($"Slot {i + 1}", "Empty", "Free for an upgrade", false));
        Replace(Slots, slots);

        // Uses the channel mode from the read when it is present, otherwise works it out from the
        // modules.
        var channel = string.IsNullOrEmpty(s.Memory.ChannelMode) ? AtlasText.ChannelMode(s.Memory.Modules) : s.Memory.ChannelMode;
        // The slot count part appears only when SlotCount is known, and "up to" only when the
        // board's maximum is larger than what is installed.
        MemorySummary = string.Join(" · ", new[] {
            $"{ByteFormatter.Format(s.Memory.TotalBytes, 0)} installed",
            $"{ByteFormatter.Format(s.Memory.AvailableBytes, 1)} free now",
            channel,
            s.Memory.SlotCount > 0 ? $"{s.Memory.Modules.Count} of {s.Memory.SlotCount} slots used" : string.Empty,
            s.Memory.MaxCapacityBytes > s.Memory.TotalBytes ? $"up to {ByteFormatter.Format(s.Memory.MaxCapacityBytes, 0)}" : string.Empty
        }.Where(x => x.Length > 0));

        // Display adapters come first, then accelerators; the placeholder row is added only when
        // both lists are empty.
        Replace(Graphics, s.Gpus.Select(g => F(g.Name, string.Join(" · ", new[] {
            g.MemoryBytes > 0 ? ByteFormatter.Format(g.MemoryBytes, 0) : string.Empty,
            $"driver {g.DriverVersion}", g.Resolution }.Where(x => x.Length > 0)), "b"))
            .Concat(s.Accelerators.Select(n => F(n.Name, $"{n.Kind} · {n.Manufacturer}", "g")))
            .DefaultIfEmpty<FactRow>(F("Graphics", "No display adapter reported")));

        Replace(Disks, s.Disks.Select(d =>
        {
            var title = $"Disk {d.Number} · {d.Model}";
            var meta = string.Join(" · ", new[] {
                ByteFormatter.Format(d.SizeBytes, 0),
                d.MediaType, d.BusType, d.PartitionStyle,
                d.IsBoot ? "boot" : string.Empty,
                d.FirmwareVersion.Length > 0 ? $"firmware {d.FirmwareVersion}" : string.Empty,
                d.SerialNumber.Length > 0 ? $"serial {Sensitive(d.SerialNumber)}" : string.Empty
            }.Where(x => x.Length > 0 && x != "Unspecified"));
            var health = d.Health;
            // Any health text other than these three gets the neutral "m" kind.
            var healthKind = d.Health switch { "Healthy" => "g", "Warning" => "a", "Unhealthy" => "r", _ => "m" };
            var glyph = d.BusType == "USB" ? "\uE88E" : d.MediaType == "HDD" ? "\uEDA2" : "\uE7F1";

            var children = new List<AtlasVolumeRow>();
            children.AddRange(d.Volumes.Select(v =>
            {
                // Volumes whose path starts with the \\?\ prefix are shown by their label, or as
                // "Hidden volume", with a note that they have no drive letter.
                var path = v.Path.StartsWith(@"\\?\", StringComparison.Ordinal)
                    ? (v.Label.Length > 0 ? v.Label : "Hidden volume") + " (no drive letter)" : v.Path;
                var detail = string.Join(" · ", new[] { v.Label, v.FileSystem,
                    $"{ByteFormatter.Format(v.FreeBytes, 1)} free of {ByteFormatter.Format(v.SizeBytes, 1)}" }.Where(x => x.Length > 0));
                // This is the used fraction: a 100 GB volume with 25 GB free gives 0.75. Zero size
                // gives 0, which avoids dividing by zero, and the clamp keeps odd figures inside 0
                // to 1.
                var fill = v.SizeBytes > 0 ? Math.Clamp(1d - (double)v.FreeBytes / v.SizeBytes, 0, 1) : 0;
                // The VMs whose virtual disks live on this volume, shown right in place.
                var inside = new List<string>();
                inside.AddRange(v.Vms.Select(vmp => $"{vmp.Name} · {vmp.DiskCount} disk{(vmp.DiskCount == 1 ? string.Empty : "s")}" +
                    (vmp.FileBytes > 0 ? $" · {ByteFormatter.Format(vmp.FileBytes, 0)}" : string.Empty)));
                return new AtlasVolumeRow(path, detail, fill, inside);
            }));
            return new AtlasDiskRow(title, meta, health, healthKind, glyph, children);
        }));

        // Only the first two addresses are listed, and parts that are empty or an em dash are
        // dropped; an adapter that is up is "b" if virtual and "g" otherwise, and any other status
        // gets "m".
        Replace(Network, s.Network.Select(n => F(n.Name, string.Join(" · ", new[] {
            n.Description, n.Status, AtlasText.Speed(n.SpeedBitsPerSecond),
            n.MacAddress.Length > 0 ? $"MAC {Sensitive(n.MacAddress)}" : string.Empty,
            string.Join(", ", n.Addresses.Take(2))
        }.Where(x => x.Length > 0 && x != "—")), n.Status == "Up" ? (n.Kind == "Virtual" ? "b" : "g") : "m"))
        .Concat(s.Switches.Select(w => F($"Switch {w.Name}", w.Type + (w.Adapter.Length > 0 ? $" · {w.Adapter}" : string.Empty), "q"))));

        Replace(Gaps, s.Gaps);
        OnPropertyChanged(nameof(HasGaps));
        RenderChanges();
    }

    private void RenderChanges()
    {
        // With no read or no baseline, the diff is emptied and the prompt text comes back.
        if (Current is null || Baseline is null)
        {
            Changes.Clear();
            ChangesSummary = "Take a snapshot to compare against later.";
            return;
        }
        // The baseline goes first, so Added and Removed describe how Current differs from it.
        var changes = AtlasDiff.Compare(Baseline.Snapshot, Current);
        Replace(Changes, changes.Select(c => new AtlasChangeRow(
            c.Section.ToUpperInvariant(),
            c.Shown(ShowSerials),
            c.Kind switch { AtlasChangeKind.Added => "g", AtlasChangeKind.Removed => "r", _ => "b" },
            c.Kind switch { AtlasChangeKind.Added => "\uE710", AtlasChangeKind.Removed => "\uE738", _ => "\uE70F" })));
        // 2.5 days gives "2 days ago", 1.2 days gives "1 day ago", 3.4 hours gives "3 h ago", and
        // anything under an hour, including a negative span, gives "minutes ago".
        var since = DateTimeOffset.Now - Baseline.Snapshot.TakenAt;
        var age = since.TotalDays >= 1 ? $"{(int)since.TotalDays} day{((int)since.TotalDays == 1 ? string.Empty : "s")} ago"
                : since.TotalHours >= 1 ? $"{(int)since.TotalHours} h ago" : "minutes ago";
        ChangesSummary = changes.Count == 0
            ? $"Nothing changed since \"{Baseline.Title}\" ({age})."
            : $"{changes.Count} change{(changes.Count == 1 ? string.Empty : "s")} since \"{Baseline.Title}\" ({age}).";
    }

    /// <summary>
    /// Clears the collection and adds the items one by one, so the bound list is fully rebuilt; a
    /// lazy query in items only runs at this point.
    /// </summary>
    private static void Replace<T>(ObservableCollection<T> target, IEnumerable<T> items)
    {
        target.Clear();
        foreach (var item in items) target.Add(item);
    }

    /// <summary>
    /// Fires when the user picks another baseline and when LoadSnapshots picks a different one, so
    /// the diff always follows the selection.
    /// </summary>
    partial void OnBaselineChanged(AtlasSnapshotRow? value) => RenderChanges();
    /// <summary>
    /// A full Render, because serials appear in the overview, the memory slots, the disks, the
    /// network rows and the diff text.
    /// </summary>
    partial void OnShowSerialsChanged(bool value) => Render();
}

/// <summary>The file kinds the atlas can be exported as.</summary>
public enum AtlasExportFormat
{
    /// <summary>
    /// ExportAsync writes HTML only for Html and JSON for every other value.
    /// </summary>
    Json,
    Html,
}
