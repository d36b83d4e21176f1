/*
 * View model for a USB drive tool page. It lists removable drives, inspects the selected one and
 * runs one long device operation at a time through IUsbToolService. Choosing a drive cancels any
 * pending inspection and starts a new one, which fills Facts and Notes. Scan, capacity, benchmark,
 * erase and format all go through RunAsync. RunAsync resets the shared run state, runs the service
 * call on the thread pool and routes progress into Apply, which keeps the gauge fields, the
 * Samples/Spans chart timeline and the Log in step. A per-operation summarize lambda then turns
 * the result into a title, text, kind code and fact rows, which are shown, saved as a text report
 * and published as an alert.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Microsoft.UI.Dispatching;
using Privilix.Alerts;
using Privilix.App.Controls.Mission;
using Privilix.Core.Abstractions;
using Privilix.Core.Jobs;
using Privilix.Core.Deletion;
using Privilix.Core.Packaging;
using Privilix.Core.Usb;
using Privilix.Core.Utilities;
using System.Text;

namespace Privilix.App.ViewModels;

/// <summary>
/// The USB Lab: inspect a stick, test it, erase it, format it.
/// </summary>
public sealed partial class UsbLabViewModel : ObservableObject
{
    /// <summary>
    /// Service that does all the device work: listing drives, inspecting, the operations and eject.
    /// </summary>
    private readonly IUsbToolService _tool;
    private readonly DispatcherQueue _dispatcher;
    private readonly ILogger<UsbLabViewModel> _logger;

    /// <summary>
    /// Token source of the running operation. RunAsync replaces it at each start, and Cancel
    /// signals it.
    /// </summary>
    private CancellationTokenSource? _cts;
    /// <summary>
    /// Kept apart from _cts, so changing the drive cancels only a pending inspection and never a
    /// running operation.
    /// </summary>
    private CancellationTokenSource? _inspectCts;

    // timeline of the running job, shared with the chart and the gauge
    private DateTimeOffset _started;
    /// <summary>
    /// Timeline phase currently open. Apply closes it into a PhaseSpan when the stage flips between
    /// reading and writing.
    /// </summary>
    private JobPhase _phase;
    /// <summary>
    /// Seconds after _started at which the open phase began.
    /// </summary>
    private double _phaseStart;

    /// <summary>Measured throughput in GB/s.</summary>
    public List<ThroughputSample> Samples { get; } = [];

    /// <summary>Copy → verify spans for the chart.</summary>
    public List<PhaseSpan> Spans { get; } = [];

    /// <summary>Seconds the chart's domain covers; grows with the job.</summary>
    public double ChartDomainSeconds { get; private set; } = 60;

    /// <summary>Fires once a run completes.</summary>
    public event EventHandler? Completed;
    /// <summary>
    /// Raised from Apply each time a throughput sample is appended, so a chart can redraw.
    /// </summary>
    public event EventHandler? SamplesChanged;

    /// <summary>Newest first.</summary>
    public ObservableCollection<string> Log { get; } = new();

    /// <summary>
    /// Title, text and kind code are set together by ShowResult. The kind uses the same
    /// single-letter codes as the fact rows.
    /// </summary>
    [ObservableProperty] private string _resultTitle = string.Empty;
    [ObservableProperty] private string _resultText = string.Empty;
    [ObservableProperty] private string _resultKind = "g";
    public ObservableCollection<FactRow> ResultFacts { get; } = new();

    /// <summary>Where the last run's report was written to disk.</summary>
    [ObservableProperty] private string? _reportPath;

    // ----- Format ---------------------------------------------------------

    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsCustomPreset), nameof(FormatSummary), nameof(LabelError))] private int _presetIndex;
    /// <summary>
    /// Read only when the preset is Custom. Any other preset decides the file system itself.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(FormatSummary), nameof(LabelError))] private int _fileSystemIndex;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(FormatSummary))] private int _schemeIndex;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(FormatSummary), nameof(LabelError))] private string _label = string.Empty;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(FormatSummary))] private int _clusterIndex;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(FormatSummary))] private bool _fullFormat;
    /// <summary>
    /// Passed as Snapshot in both the erase and the format request.
    /// </summary>
    [ObservableProperty] private bool _snapshotFirst = true;

    /// <summary>0 = random, 1 = zeros, 2 = Privilix three-pass.</summary>
    [ObservableProperty] private int _eraseModeIndex;
    /// <summary>
    /// EraseVerify and EraseTrim map to the Verify and TrimFirst fields of the erase request.
    /// </summary>
    [ObservableProperty] private bool _eraseVerify = true;
    [ObservableProperty] private bool _eraseTrim = true;
    /// <summary>
    /// Changes both the operation name and the request flag of ProbeCapacityAsync.
    /// </summary>
    [ObservableProperty] private bool _thoroughCapacity;
    [ObservableProperty] private bool _benchmarkWrites;

    /// <summary>
    /// Compares the raw selector index with the Custom member of UsbPreset.
    /// </summary>
    public bool IsCustomPreset => PresetIndex == (int)UsbPreset.Custom;

    /// <summary>
    /// For Custom, the selector index is clamped to 0 through Fat32's value, so an out-of-range
    /// index falls back to the nearest end. Other presets take their file system from
    /// UsbPresets.Resolve.
    /// </summary>
    public UsbFileSystem ChosenFileSystem => IsCustomPreset
        ? (UsbFileSystem)Math.Clamp(FileSystemIndex, 0, (int)UsbFileSystem.Fat32)
        : UsbPresets.Resolve((UsbPreset)PresetIndex).FileSystem;

    /// <summary>
    /// Same clamping as ChosenFileSystem, bounded by PartitionScheme.Gpt.
    /// </summary>
    public PartitionScheme ChosenScheme => IsCustomPreset
        ? (PartitionScheme)Math.Clamp(SchemeIndex, 0, (int)PartitionScheme.Gpt)
        : UsbPresets.Resolve((UsbPreset)PresetIndex).Scheme;

    /// <summary>A warning, empty when fine.</summary>
    public string LabelError => UsbPresets.ValidateLabel(ChosenFileSystem, Label);

    /// <summary>
    /// One summary line made of file system, scheme, cluster size, quick or full, and an extra note
    /// for FAT32 on drives above 32 GiB. For example, ClusterIndex 3 picks 16384 bytes and shows
    /// "16 KiB clusters".
    /// </summary>
    public string FormatSummary
    {
        get
        {
            // With no drive the size is 0. That value goes to the automatic cluster lookup and
            // never passes the 32 GiB test.
            var size = SelectedDrive?.TotalBytes ?? 0L;
            // Index clamped into the array, so a stale selector value cannot throw. Entry 0 means
            // the size comes from UsbPresets.DefaultClusterBytes.
            var cluster = ClusterChoices[Math.Clamp(ClusterIndex, 0, ClusterChoices.Length - 1)];
            var clusterText = cluster == 0
                ? $"{UsbPresets.DefaultClusterBytes(ChosenFileSystem, size) / 1024} KiB clusters (automatic)"
                : $"{cluster / 1024} KiB clusters";
            // 32L * 1024^3 is 34,359,738,368 bytes, computed as long to avoid int overflow. Only
            // sizes strictly above it get the note.
            var fat32Note = ChosenFileSystem == UsbFileSystem.Fat32 && size > 32L * 1024 * 1024 * 1024
                ? " · BelviRa FAT32 formatter (Windows stops at 32 GB)"
                : string.Empty;
            return $"{UsbPresets.Name(ChosenFileSystem)} · {ChosenScheme.ToString().ToUpperInvariant()} · {clusterText}{(FullFormat ? " · full overwrite first" : " · quick")}{fat32Note}";
        }
    }

    /// <summary>Cluster sizes the selector offers; 0 = automatic.</summary>
    private static readonly int[] ClusterChoices = [0, 4 * 1024, 8 * 1024, 16 * 1024, 32 * 1024, 64 * 1024, 128 * 1024];

    /// <summary>Passes the erase will write.</summary>
    public IReadOnlyList<ErasePattern> ChosenPasses => EraseModeIndex switch
    {
        1 => [ErasePattern.Zeros],
        2 => [ErasePattern.Privilix, ErasePattern.Zeros, ErasePattern.Random],
        _ => [ErasePattern.Random],
    };

    /// <summary>Where run reports are saved.</summary>
    public static string ReportFolder => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Privilix", "Reports");

    /// <summary>
    /// Lists drives at once. If that sets a selection, OnSelectedDriveChanged starts the first
    /// inspection.
    /// </summary>
    public UsbLabViewModel(IUsbToolService tool, DispatcherQueue dispatcher, ILogger<UsbLabViewModel> logger)
    {
        _tool = tool;
        _dispatcher = dispatcher;
        _logger = logger;
        RefreshDrives();
    }

    // ----- Drives & inspection -------------------------------------------

    public ObservableCollection<UsbDrive> Drives { get; } = new();

    /// <summary>
    /// Other dependants of the drive (CanStart, FormatSummary, Label, inspection) are handled in
    /// OnSelectedDriveChanged.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasDrive), nameof(DriveTitle), nameof(DriveLetter))]
    private UsbDrive? _selectedDrive;

    [ObservableProperty] private string _noDrivesText = string.Empty;

    /// <summary>Model and SMART data for the chosen drive, or null until inspected.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HealthKind), nameof(HealthText))]
    private UsbDeviceReport? _report;

    [ObservableProperty] private bool _isInspecting;

    public bool HasDrive => SelectedDrive is not null;
    public string DriveTitle => SelectedDrive?.DisplayName ?? "No drive selected";
    /// <summary>
    /// Drive letter without its trailing colon, e.g. "E:" becomes "E".
    /// </summary>
    public string DriveLetter => SelectedDrive?.Letter.TrimEnd(':') ?? string.Empty;

    /// <summary>
    /// Both read the service's value on every access. Nothing here raises change notifications for
    /// them.
    /// </summary>
    public bool CanAccessDevices => _tool.CanAccessDevices;
    public bool NeedsElevation => !_tool.CanAccessDevices;

    public string HealthText => Report?.HealthStatus ?? "—";
    /// <summary>
    /// Maps the inspected health status to a kind code. A null report or any other status gives
    /// "m".
    /// </summary>
    public string HealthKind => Report?.HealthStatus switch
    {
        "Healthy" => "g",
        "Warning" => "a",
        "Unhealthy" => "r",
        _ => "m",
    };

    /// <summary>Labelled rows shown under the device.</summary>
    public ObservableCollection<FactRow> Facts { get; } = new();
    /// <summary>Notes returned with the inspection.</summary>
    public ObservableCollection<string> Notes { get; } = new();

    /// <summary>
    /// Remembers the root of the current selection and rebuilds Drives. It then reselects the drive
    /// with the same root (case-insensitive), else the first drive, else null. Reselection goes
    /// through the SelectedDrive setter, so a changed selection starts a new inspection.
    /// </summary>
    public void RefreshDrives()
    {
        var current = SelectedDrive?.Root;
        var drives = _tool.ListDrives();
        Drives.Clear();
        foreach (var drive in drives)
        {
            Drives.Add(drive);
        }
        // An empty list shows a rescan hint. Otherwise the hint is cleared.
        NoDrivesText = drives.Count == 0 ? "No USB or SD drive found. Plug one in and click Rescan." : string.Empty;
        SelectedDrive = drives.FirstOrDefault(d => string.Equals(d.Root, current, StringComparison.OrdinalIgnoreCase))
            ?? drives.FirstOrDefault();
    }

    /// <summary>
    /// CanStart and FormatSummary depend on the drive but are not listed on the field attribute, so
    /// they are raised here.
    /// </summary>
    partial void OnSelectedDriveChanged(UsbDrive? value)
    {
        OnPropertyChanged(nameof(CanStart));
        OnPropertyChanged(nameof(FormatSummary));
        if (value is not null)
        {
            // Copies the volume's label into the format label, replacing whatever was typed.
            Label = value.Label;
        }
        // Fire and forget: InspectAsync catches its own exceptions and cancels any older
        // inspection.
        _ = InspectAsync(value);
    }

    /// <summary>
    /// Clears the previous inspection, asks the service for a device report, then builds the
    /// labelled Facts rows and the Notes.
    /// </summary>
    private async Task InspectAsync(UsbDrive? drive)
    {
        // Cancelled first, so an older inspection that finishes late sees its flag set and drops
        // its result.
        _inspectCts?.Cancel();
        Report = null;
        Facts.Clear();
        Notes.Clear();
        if (drive is null)
        {
            IsInspecting = false;
            return;
        }
        // The local keeps this run's own source, so later checks still refer to it after
        // _inspectCts is replaced.
        var cts = _inspectCts = new CancellationTokenSource();
        IsInspecting = true;
        try
        {
            var report = await _tool.InspectAsync(drive.Root, cts.Token);
            if (cts.IsCancellationRequested)
            {
                return; // an older answer for a drive already left behind
            }
            Report = report;

            // A blank model falls back to the volume's device name.
            Facts.Add(new FactRow("Device", string.IsNullOrWhiteSpace(report.Model) ? drive.DeviceName : report.Model, "b"));
            // The disk size is shown beside the volume size only when the service reported a
            // positive disk size.
            Facts.Add(new FactRow("Capacity",
                report.DiskBytes > 0 ? $"{ByteFormatter.Format(report.DiskBytes, 1)} disk · {ByteFormatter.Format(drive.TotalBytes, 1)} volume" : ByteFormatter.Format(drive.TotalBytes, 1),
                "m"));
            Facts.Add(new FactRow("Bus · media", $"{drive.Bus} · {report.MediaType}", "m"));
            // FAT file systems get kind "a". Everything else gets "m".
            Facts.Add(new FactRow("File system",
                $"{drive.FileSystem} · {ByteFormatter.Format(drive.FreeBytes, 1)} free",
                drive.FileSystem.StartsWith("FAT", StringComparison.OrdinalIgnoreCase) ? "a" : "m"));
            if (report.Scheme is { } scheme)
            {
                Facts.Add(new FactRow("Partitions", $"{scheme.ToString().ToUpperInvariant()} · {report.PartitionCount}", "m"));
            }
            if (!string.IsNullOrWhiteSpace(report.SerialNumber))
            {
                // A serial made only of zeros, e.g. "0000", trims to empty and gets kind "r".
                Facts.Add(new FactRow("Serial", report.SerialNumber, report.SerialNumber.Trim('0').Length == 0 ? "r" : "m"));
            }
            if (!string.IsNullOrWhiteSpace(report.Firmware))
            {
                Facts.Add(new FactRow("Firmware", report.Firmware, "m"));
            }
            Facts.Add(new FactRow("Sectors", $"{report.LogicalSectorBytes} B logical · {report.PhysicalSectorBytes} B physical", "m"));
            if (report.TemperatureC is { } temp)
            {
                // Reaching 60 °C or more gives "a". Lower gives "g".
                Facts.Add(new FactRow("Temperature", $"{temp} °C", temp >= 60 ? "a" : "g"));
            }
            if (report.WearPercent is { } wear)
            {
                // Wear of 80 or more gives "r", 50 to 79 gives "a", below gives "g". For example,
                // 65 gives "a".
                Facts.Add(new FactRow("Wear", $"{wear} %", wear >= 80 ? "r" : wear >= 50 ? "a" : "g"));
            }
            if (report.PowerOnHours is { } hours)
            {
                Facts.Add(new FactRow("Power-on", $"{hours:N0} h", "m"));
            }
            // Shown when either counter was reported, with a missing one counted as 0. For
            // example, 3 read and null write shows "3 read · 0 write" with kind "a".
            if (report.ReadErrors is not null || report.WriteErrors is not null)
            {
                var errors = (report.ReadErrors ?? 0) + (report.WriteErrors ?? 0);
                Facts.Add(new FactRow("Logged errors", $"{report.ReadErrors ?? 0} read · {report.WriteErrors ?? 0} write", errors > 0 ? "a" : "g"));
            }
            Facts.Add(new FactRow("TRIM", report.SupportsTrim ? "supported" : "not reported", report.SupportsTrim ? "g" : "m"));
            foreach (var note in report.Notes)
            {
                Notes.Add(note);
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            // Any other failure is logged and surfaced as a note. Report stays null, so health
            // shows "—".
            _logger.LogWarning(ex, "Inspect failed for {Root}", drive.Root);
            Notes.Add("Could not read device details: " + ex.Message);
        }
        finally
        {
            // Only the run that is still current may clear the spinner: inspect
            // is cancelled and re-raced on every drive change, and a cancelled
            // run must not switch off the one that replaced it.
            if (!cts.IsCancellationRequested)
            {
                IsInspecting = false;
            }
        }
    }

    // ----- Operations -----------------------------------------------------

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsIdle), nameof(CanStart))]
    private bool _isRunning;

    /// <summary>
    /// A fresh BlockMap per run, sized in RunAsync and handed to the operation body.
    /// </summary>
    [ObservableProperty] private BlockMap? _map;

    [ObservableProperty] private string _operationCaption = "BELVIRA · USB LAB";
    [ObservableProperty] private string _operationName = "Ready";
    [ObservableProperty] private UsbToolStage _stage;
    /// <summary>UPPERCASE status word shown on the gauge.</summary>
    [ObservableProperty] private string _stageText = "IDLE";
    [ObservableProperty] private string _message = "Select a drive to inspect it.";
    /// <summary>
    /// Changing Fraction also refreshes PercentText.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(PercentText))]
    private double _fraction;
    [ObservableProperty] private string _rateText = "—";
    [ObservableProperty] private string _etaText = "—";
    [ObservableProperty] private string _passText = string.Empty;
    [ObservableProperty] private GaugeMode _gaugeMode;
    [ObservableProperty] private bool _isReadingStage;

    /// <summary>
    /// Math.Round rounds halves to even, so 0.125 shows "12%" and 0.456 shows "46%".
    /// </summary>
    public string PercentText => $"{Math.Round(Fraction * 100)}%";
    public bool IsIdle => !IsRunning;
    /// <summary>
    /// Starting needs both no running job and a selected drive.
    /// </summary>
    public bool CanStart => !IsRunning && HasDrive;

    [ObservableProperty]
    private bool _hasResult;

    /// <summary>
    /// Progress callback. It copies the report into the gauge fields, extends the chart timeline
    /// and logs new messages.
    /// </summary>
    void Apply(UsbToolProgress p)
    {
        Stage = p.Stage;
        StageText = p.Stage.ToString().ToUpperInvariant();
        Message = p.Message;
        Fraction = p.Fraction;
        RateText = p.BytesPerSecond > 0 ? ByteFormatter.FormatRate(p.BytesPerSecond) : "—";
        var remaining = p.Remaining;
        // From one hour up the ETA reads h:mm:ss, e.g. 1 h 5 min 9 s shows "1:05:09". Below that
        // it reads mm:ss, e.g. "04:07". No estimate shows "—".
        EtaText = remaining is { } left
            ? left.TotalHours >= 1 ? $"{(int)left.TotalHours}:{left.Minutes:00}:{left.Seconds:00}" : $"{left.Minutes:00}:{left.Seconds:00}"
            : "—";
        // The pass counter is shown only when the service reports a positive pass count.
        PassText = p.PassCount > 0 ? $"PASS {p.Pass} / {p.PassCount}" : string.Empty;
        // These four stages count as the Verify phase on the timeline. Every other stage counts as
        // Copy.
        IsReadingStage = p.Stage is UsbToolStage.Verifying or UsbToolStage.ReadingSurface or UsbToolStage.Trimming or UsbToolStage.WritingFilesystem;

        // Keep the timeline alongside so chart, gauge and dashboard agree.
        var phase = IsReadingStage ? JobPhase.Verify : JobPhase.Copy;
        // Seconds since _started, which RunAsync sets just before the body starts.
        var elapsed = (DateTimeOffset.UtcNow - _started).TotalSeconds;
        // On a phase flip the open phase is stored as a span from _phaseStart to now, and the new
        // phase starts at now.
        if (phase != _phase)
        {
            Spans.Add(new PhaseSpan(_phase, _phaseStart, elapsed));
            _phase = phase;
            _phaseStart = elapsed;
        }
        // Only positive rates become samples. Bytes per second divided by 1e9 gives GB/s, e.g.
        // 250,000,000 B/s becomes 0.25.
        if (p.BytesPerSecond > 0)
        {
            // GB/s for the chart, rebased like the dashboard.
            Samples.Add(new ThroughputSample(elapsed, p.BytesPerSecond / 1e9, phase, false));
            // The chart domain grows once a sample passes 90 % of it. With 60 s, a sample at 55 s
            // (past 54) sets it to max(60, 77) = 77.
            if (elapsed > ChartDomainSeconds * 0.9)
            {
                ChartDomainSeconds = Math.Max(60, elapsed * 1.4);
            }
            SamplesChanged?.Invoke(this, EventArgs.Empty);
        }
        // Log entries are "time  text". Splitting once on the double space and taking the last
        // part recovers the text, so a message equal to the newest entry is not logged again.
        if (Log.Count == 0 || !string.Equals(Log[0].Split("  ", 2)[^1], p.Message, StringComparison.Ordinal))
        {
            AddLog(p.Message);
        }
    }

    /// <summary>
    /// Newest entry goes to index 0. Entries past 300 are dropped from the end, which holds the
    /// oldest.
    /// </summary>
    void AddLog(string text)
    {
        Log.Insert(0, $"{DateTime.Now:HH:mm:ss}  {text}");
        while (Log.Count > 300)
        {
            Log.RemoveAt(Log.Count - 1);
        }
    }

    /// <summary>
    /// Replaces the result rows rather than appending to them, then raises HasResult.
    /// </summary>
    void ShowResult(string title, string text, string kind, List<FactRow> facts)
    {
        ResultTitle = title;
        ResultText = text;
        ResultKind = kind;
        ResultFacts.Clear();
        foreach (var fact in facts)
        {
            ResultFacts.Add(fact);
        }
        HasResult = true;
    }

    /// <summary>
    /// Affects only the running operation, not an inspection. Does nothing before any run has
    /// started.
    /// </summary>
    public void Cancel() => _cts?.Cancel();

    /// <summary>
    /// Returns the service's own success flag and message. Only a missing selection is answered
    /// here.
    /// </summary>
    public (bool ok, string message) Eject()
    {
        var drive = SelectedDrive;
        if (drive is null)
        {
            return (false, "No drive selected.");
        }
        return _tool.Eject(drive.Root);
    }

    // ----- Surface scan --------------------------------------------------

    public Task ScanAsync() => RunAsync(
        "Surface scan", "USB LAB · SURFACE SCAN · READ ONLY", GaugeMode.Verify,
        (map, p, ct) => _tool.ScanAsync(SelectedDrive!.Root, map, p, ct),
        static (r, d) =>
        {
            // Result rows for a scan. Latency shows min and average to one decimal place and max
            // as a whole number.
            var facts = new List<FactRow>
            {
                new("Read", ByteFormatter.Format(r.BytesRead, 1), "b"),
                new("Throughput", ByteFormatter.FormatRate(r.BytesPerSecond), "b"),
                new("Latency", $"{r.MinLatencyMs:0.#} / {r.AverageLatencyMs:0.#} / {r.MaxLatencyMs:0} ms (min / avg / max)", "m"),
                new("Bad ranges", r.BadRanges.Count == 0 ? "none" : $"{r.BadRanges.Count} · {ByteFormatter.Format(r.BadBytes, 1)}", r.BadRanges.Count == 0 ? "g" : "r"),
                new("Slow regions", r.SlowCells == 0 ? "none" : $"{r.SlowCells} chunk(s) far slower than average", r.SlowCells == 0 ? "g" : "a"),
                new("Time", ByteFormatter.FormatDuration(r.Elapsed), "m"),
            };
            // At most five unreadable ranges are listed. Offsets are in decimal megabytes, e.g.
            // 1,500,000 shows "1.5 MB".
            foreach (var bad in r.BadRanges.Take(5))
            {
                facts.Add(new FactRow("Unreadable", $"{bad.Offset / 1e6:0.0} MB · {ByteFormatter.Format(bad.Length, 1)} · {bad.Error}", "r"));
            }
            // An unhealthy scan gives the "r" result. A healthy one gives "a" if slow regions were
            // found, else "g".
            if (!r.IsHealthy)
            {
                return ("Unreadable sectors found",
                    $"{r.BadRanges.Count} region(s) of {d.DisplayName} cannot be read. Copy what you can, then retire the drive; a format may remap the blocks, but the controller is failing.",
                    "r", facts);
            }
            return (r.SlowCells == 0 ? "Surface is clean" : "Surface is readable, with slow regions",
                $"Every byte of {d.DisplayName} read back without error.",
                r.SlowCells == 0 ? "g" : "a", facts);
        });

    // ----- Capacity ------------------------------------------------------

    public Task QuickCheckAsync() => RunAsync(
        "Quick capacity check", "USB LAB · CAPACITY · QUICK (NON-DESTRUCTIVE)", GaugeMode.Verify,
        (map, p, ct) => _tool.QuickCapacityCheckAsync(SelectedDrive!.Root, p, ct),
        static (r, _) => SummarizeCapacity(r));

    /// <summary>
    /// The title reads ThoroughCapacity when the method is called. The request reads it again when
    /// the body runs on the thread pool.
    /// </summary>
    public Task ProbeCapacityAsync() => RunAsync(
        ThoroughCapacity ? "Thorough capacity test" : "Capacity test",
        "USB LAB · CAPACITY · WRITE + READ BACK", GaugeMode.Copy,
        (map, p, ct) => _tool.ProbeCapacityAsync(new CapacityProbeRequest(SelectedDrive!.Root, ThoroughCapacity), map, p, ct),
        static (r, _) => SummarizeCapacity(r));

    /// <summary>
    /// Shared by the quick and the write-and-read-back capacity checks.
    /// </summary>
    static (string title, string text, string kind, List<FactRow> facts) SummarizeCapacity(CapacityProbeResult r)
    {
        // For a counterfeit verdict, the Real row shows "about" the measured size when it is
        // positive, else "less than claimed".
        var facts = new List<FactRow>
        {
            new("Claimed", ByteFormatter.Format(r.ClaimedBytes, 2), "b"),
            new("Real", r.Verdict == CapacityVerdict.Counterfeit ? r.RealBytes > 0 ? $"about {ByteFormatter.Format(r.RealBytes, 2)}" : "less than claimed" : ByteFormatter.Format(r.RealBytes, 2),
                r.Verdict == CapacityVerdict.Counterfeit ? "r" : "g"),
            new("Tested", $"{r.BlocksTested} blocks · {ByteFormatter.Format(r.TestedBytes, 1)}", "m"),
            new("Time", ByteFormatter.FormatDuration(r.Elapsed), "m"),
        };
        // Any verdict other than Genuine or Counterfeit reports "Could not decide" with kind "a".
        return r.Verdict switch
        {
            CapacityVerdict.Genuine => ("Capacity is genuine", r.Message, "g", facts),
            CapacityVerdict.Counterfeit => ("Counterfeit drive", r.Message, "r", facts),
            _ => ("Could not decide", r.Message, "a", facts),
        };
    }

    // ----- Benchmark -----------------------------------------------------

    public Task BenchmarkAsync() => RunAsync(
        "Benchmark", "USB LAB · BENCHMARK", GaugeMode.Verify,
        (map, p, ct) => _tool.BenchmarkAsync(new BenchmarkRequest(SelectedDrive!.Root, BenchmarkWrites), map, p, ct),
        static (r, d) =>
        {
            // Write figures are null on a read-only run and show "not tested". The Class row's
            // kind comes from substrings of the classification text.
            var facts = new List<FactRow>
            {
                new("Sequential read", ByteFormatter.FormatRate(r.SequentialReadBps), "b"),
                new("Sequential write", r.SequentialWriteBps is { } sw ? ByteFormatter.FormatRate(sw) : "not tested (read-only run)", r.SequentialWriteBps is null ? "m" : "b"),
                new("Random 4 KiB read", $"{r.RandomReadIops:N0} IOPS · p50 {r.ReadLatencyP50Ms:0.##} ms · p99 {r.ReadLatencyP99Ms:0.##} ms", "b"),
                new("Random 4 KiB write", r.RandomWriteIops is { } iops ? $"{iops:N0} IOPS" : "not tested (read-only run)", r.RandomWriteIops is null ? "m" : "b"),
                new("Class", r.Classification, r.Classification.Contains("counterfeit", StringComparison.OrdinalIgnoreCase) ? "r" : r.Classification.Contains("2.0", StringComparison.Ordinal) ? "a" : "g"),
                new("Time", ByteFormatter.FormatDuration(r.Elapsed), "m"),
            };
            // The service's classification string becomes the result title.
            return (r.Classification,
                $"{d.DisplayName} reads at {ByteFormatter.FormatRate(r.SequentialReadBps)} sequentially and {r.RandomReadIops:N0} small reads per second. Disk I/O is bound by the stick's controller and port: no GPU or NPU can change these numbers; unbuffered large sequential I/O gets the most out of them.",
                "b", facts);
        });

    // ----- Secure erase --------------------------------------------------

    public Task EraseAsync() => RunAsync(
        "Secure erase", "USB LAB · SECURE ERASE", GaugeMode.Erase,
        (map, p, ct) => _tool.EraseAsync(new EraseRequest
        {
            Root = SelectedDrive!.Root,
            Passes = ChosenPasses,
            Verify = EraseVerify,
            TrimFirst = EraseTrim,
            Snapshot = SnapshotFirst,
        }, map, p, ct),
        static (r, d) =>
        {
            // Pass patterns are named through DeletePlanner.PatternName and joined in the order
            // written.
            var facts = new List<FactRow>
            {
                new("Passes", string.Join(" → ", r.Passes.Select(DeletePlanner.PatternName)), "b"),
                new("Written", ByteFormatter.Format(r.BytesWritten, 1), "b"),
                new("TRIM", r.TrimUsed ? "device discarded all blocks first" : "not supported by this device", "m"),
                new("Verification", r.Verified ? "every byte read back as the last pass" : r.VerifyMismatches > 0 ? $"{r.VerifyMismatches} chunk(s) differ — the device does not keep what is written" : "skipped",
                    r.Verified ? "g" : r.VerifyMismatches > 0 ? "r" : "m"),
                new("Time", ByteFormatter.FormatDuration(r.Elapsed), "m"),
            };
            // Any mismatched chunk turns the outcome into the "r" result, whatever else succeeded.
            return r.VerifyMismatches > 0
                ? ("Erase finished, verification failed", $"{d.DisplayName} did not retain the overwrite everywhere. The old data is gone, but the drive is unreliable (counterfeit or failing).", "r", facts)
                : ("Drive erased", $"Every block of {d.DisplayName} was overwritten{(r.Verified ? " and verified" : string.Empty)}. The drive has no file system now: format it before use.", "g", facts);
        });

    // ----- Format --------------------------------------------------------

    public Task FormatAsync() => RunAsync(
        "Format", "USB LAB · FORMAT", GaugeMode.Copy,
        (map, p, ct) => _tool.FormatAsync(new FormatRequest
        {
            Root = SelectedDrive!.Root,
            Preset = (UsbPreset)Math.Clamp(PresetIndex, 0, 3),
            FileSystem = ChosenFileSystem,
            Scheme = ChosenScheme,
            Label = Label.Trim(),
            ClusterBytes = ClusterChoices[Math.Clamp(ClusterIndex, 0, ClusterChoices.Length - 1)],
            Full = FullFormat,
            Snapshot = SnapshotFirst,
        }, map, p, ct),
        static (r, _) =>
        {
            // A null SnapshotPath shows "not saved" with kind "m".
            var facts = new List<FactRow>
            {
                new("File system", $"{UsbPresets.Name(r.FileSystem)} · {r.Scheme.ToString().ToUpperInvariant()}", "b"),
                new("Clusters", $"{r.ClusterBytes / 1024} KiB", "b"),
                new("Volume", ByteFormatter.Format(r.VolumeBytes, 2), "m"),
                new("Label", string.IsNullOrWhiteSpace(r.Label) ? "(none)" : r.Label, "m"),
                new("Formatter", r.UsedOwnFat32Formatter ? "BelviRa FAT32 (any size)" : "Windows Storage API", "m"),
                new("Partition backup", r.SnapshotPath ?? "not saved", r.SnapshotPath is null ? "m" : "g"),
                new("Time", ByteFormatter.FormatDuration(r.Elapsed), "m"),
            };
            // The title drops the root's trailing backslash, e.g. "E:\" becomes "E:". The closing
            // sentence picks FAT32, NTFS, or a third text for any other file system.
            return ($"{r.Root.TrimEnd('\\')} is ready", $"Formatted as {UsbPresets.Name(r.FileSystem)} on a {r.Scheme.ToString().ToUpperInvariant()} partition table. {(r.FileSystem == UsbFileSystem.Fat32
                ? "Works in cameras, TVs, UEFI firmware and every OS; files are limited to 4 GB each."
                : r.FileSystem == UsbFileSystem.Ntfs
                    ? "Windows only (read-only on macOS); permissions and journaling."
                    : "Works on Windows, macOS and Linux with files of any size.")}", "g", facts);
        });

    // ----- Runner --------------------------------------------------------

    async Task RunAsync<T>(
        string name,
        string caption,
        GaugeMode mode,
        Func<BlockMap, IProgress<UsbToolProgress>, CancellationToken, Task<T>> body,
        Func<T, UsbDrive, (string title, string text, string kind, List<FactRow> facts)> summarize)
    {
        // Only one job at a time, and none without a drive. A rejected call just returns a
        // completed task.
        if (IsRunning || SelectedDrive is null)
        {
            return;
        }

        // Stored in _cts so Cancel reaches this run.
        var cts = _cts = new CancellationTokenSource();
        IsRunning = true;
        // Clears the previous run's result, samples, spans and log, so the chart and the report
        // hold only this run.
        HasResult = false;
        ResultFacts.Clear();
        Samples.Clear();
        Spans.Clear();
        Log.Clear();
        // Start of the run's time axis for Apply's elapsed seconds.
        _started = DateTimeOffset.UtcNow;
        // A Verify gauge starts in the Verify phase, so the first reading-stage progress does not
        // close an empty Copy span.
        _phase = mode == GaugeMode.Verify ? JobPhase.Verify : JobPhase.Copy;
        _phaseStart = 0;
        ChartDomainSeconds = 60;
        OperationName = name;
        OperationCaption = caption;
        GaugeMode = mode;
        Fraction = 0;
        RateText = "—";
        EtaText = "—";
        PassText = string.Empty;
        Stage = UsbToolStage.Preparing;
        StageText = "PREPARING";
        Message = $"{name} on {SelectedDrive!.DisplayName}";
        // The map covers the inspected disk size when positive, otherwise the volume size, and
        // never less than 1. A null Report makes the comparison false.
        Map = new BlockMap(Math.Max(1, Report?.DiskBytes > 0 ? Report.DiskBytes : SelectedDrive.TotalBytes));
        AddLog($"{name} started on {SelectedDrive.DisplayName} ({SelectedDrive.DeviceName}).");
        // Captured so the summary, report and alert use the drive the run began on, even after
        // RefreshDrives changes the selection.
        var drive = SelectedDrive;
        // Progress<T> posts Apply to the synchronization context current here, so the UI fields
        // are set on that context while the body runs elsewhere.
        var progress = new Progress<UsbToolProgress>(Apply);

        try
        {
            // The body runs on the thread pool. Passing the token to Task.Run also stops it before
            // it starts if already cancelled.
            var value = await Task.Run(() => body(Map, progress, cts.Token), cts.Token);
            var (title, text, kind, facts) = summarize(value, drive);
            Stage = UsbToolStage.Done;
            // An "r" outcome shows ATTENTION with a stopped gauge. Any other outcome shows
            // COMPLETE.
            StageText = kind == "r" ? "ATTENTION" : "COMPLETE";
            GaugeMode = kind == "r" ? GaugeMode.Stopped : GaugeMode.Complete;
            Fraction = 1;
            EtaText = "done";
            ShowResult(title, text, kind, facts);
            // ReportPath becomes null when the report could not be saved.
            ReportPath = WriteReport(name, drive, title, text, facts);
            AddLog($"{title} — {text}");
            Alert(kind == "r" ? AlertSeverity.Warning : AlertSeverity.Info,
                "job.completed", "USB Lab · " + title, drive, text, facts);
            // Completed is raised only on this path, never after a cancel or a failure.
            Completed?.Invoke(this, EventArgs.Empty);
        }
        catch (OperationCanceledException)
        {
            // Cancellation shows an amber result and sends no alert.
            Stage = UsbToolStage.Failed;
            StageText = "STOPPED";
            GaugeMode = GaugeMode.Stopped;
            ShowResult(name + " stopped", "Stopped by you. A read-only operation leaves the drive unchanged; a stopped write operation leaves it partly written — format it before use.", "a", []);
            AddLog("Stopped by user.");
        }
        catch (Exception ex)
        {
            // Other failures show the exception message as the "r" result and publish an Error
            // alert.
            _logger.LogError(ex, "{Operation} failed on {Root}", name, drive.Root);
            Stage = UsbToolStage.Failed;
            StageText = "FAILED";
            GaugeMode = GaugeMode.Stopped;
            ShowResult(name + " failed", ex.Message, "r", []);
            AddLog("Failed: " + ex.Message);
            Alert(AlertSeverity.Error, "job.failed", "USB Lab · " + name + " failed", drive, ex.Message, []);
        }
        finally
        {
            // Always re-lists drives after a job, since erase and format change volume data.
            // Reselection then starts a fresh inspection.
            IsRunning = false;
            RefreshDrives();
        }
    }

    // ----- Report --------------------------------------------------------

    string WriteReport(string operation, UsbDrive drive, string title, string text, List<FactRow> facts)
    {
        // Writes a plain-text report to ReportFolder and returns its path.
        try
        {
            Directory.CreateDirectory(ReportFolder);
            // Characters invalid in file names become '_', and a blank label becomes "usb". For
            // example, "A/B" becomes "A_B".
            var safe = string.Concat((string.IsNullOrWhiteSpace(drive.Label) ? "usb" : drive.Label)
                .Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
            // The name carries the local time down to the second.
            var path = Path.Combine(ReportFolder, $"usb-lab-{safe}-{DateTime.Now:yyyyMMdd-HHmmss}.txt");
            var builder = new StringBuilder();
            builder.AppendLine("BELVIRA USB LAB REPORT");
            builder.AppendLine(CultureInfo.InvariantCulture, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} · {Environment.MachineName}");
            builder.AppendLine();
            builder.AppendLine(CultureInfo.InvariantCulture, $"Operation : {operation}");
            // The drive's serial is printed with the X8 format, as eight hexadecimal digits.
            builder.AppendLine(CultureInfo.InvariantCulture, $"Drive     : {drive.DisplayName} · {drive.DeviceName} · {drive.Bus} · serial {drive.SerialNumber:X8}");
            builder.AppendLine(CultureInfo.InvariantCulture, $"Capacity  : {ByteFormatter.Format(drive.TotalBytes, 2)} · {drive.FileSystem}");
            builder.AppendLine();
            builder.AppendLine(CultureInfo.InvariantCulture, $"Result    : {title}");
            builder.AppendLine(CultureInfo.InvariantCulture, $"            {text}");
            builder.AppendLine();
            foreach (var fact in facts)
            {
                builder.AppendLine(CultureInfo.InvariantCulture, $"{fact.Label,-18}: {fact.Value}");
            }
            // The DEVICE section repeats the rows of the latest inspection, if any.
            if (Facts.Count > 0)
            {
                builder.AppendLine();
                builder.AppendLine("DEVICE");
                foreach (var fact in Facts)
                {
                    builder.AppendLine(CultureInfo.InvariantCulture, $"{fact.Label,-18}: {fact.Value}");
                }
            }
            builder.AppendLine();
            builder.AppendLine("LOG");
            // Log is stored newest first. Reversing it makes the file read in time order.
            foreach (var line in Log.Reverse())
            {
                builder.AppendLine(line);
            }
            File.WriteAllText(path, builder.ToString());
            return path;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // A report is a convenience; failing to save it must not undo the job.
            _logger.LogWarning(ex, "Could not write the USB Lab report");
            // Only I/O and access errors are caught here. Other exceptions reach RunAsync's catch.
            return null!;
        }
    }

    /// <summary>
    /// Resolves AlertService from App on each call. The alert holds a drive row plus at most five
    /// of the given facts. An InvalidOperationException from resolving or publishing is swallowed.
    /// </summary>
    static void Alert(AlertSeverity severity, string evt, string title, UsbDrive drive, string text, List<FactRow> facts)
    {
        try
        {
            App.GetService<Privilix.App.Services.AlertService>().Publish(new Alert
            {
                Event = evt,
                Severity = severity,
                Title = title,
                Facts =
                [
                    new AlertFact("Drive", $"{drive.DisplayName} · {drive.DeviceName}"),
                    ..facts.Take(5).Select(f => new AlertFact(f.Label, f.Value)),
                ],
                Detail = text,
            });
        }
        catch (InvalidOperationException)
        {
            // alerting is optional plumbing
        }
    }
}
