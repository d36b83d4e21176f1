/*
 * Drives a page that lists removable drives, inspects the selected one and runs one long disk
 * operation at a time on it. RefreshDrivesAsync fills Drives, and setting SelectedDrive starts
 * InspectAsync, which fills Report, Facts and Notes. Every tool method except the partition-table
 * restore goes through RunAsync: it resets the shared gauge, chart and log state, runs the tool
 * body on the thread pool, and folds progress into that state through Apply. When the body
 * returns, a Summarize method turns its result into a title, text, kind tag and fact rows, which
 * are shown, written to a report and published as an alert. Every run ends by rescanning the
 * drives, which can reselect a drive and start a new inspection.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using Privilix.Alerts;
using Privilix.App.Controls.Mission;
using Privilix.Core.Abstractions;
using Privilix.Core.Deletion;
using Privilix.Core.Jobs;
using Privilix.Core.Packaging;
using Privilix.Core.Usb;
using Privilix.Core.Utilities;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;
using Microsoft.UI.Dispatching;

namespace Privilix.App.ViewModels;

/// <summary>The USB Lab page: a target picker, the drive's facts and health, and the tools.</summary>
public sealed partial class UsbLabViewModel : ObservableObject
{
    /// <summary>
    /// Cluster sizes offered for formatting, in bytes, picked by ClusterIndex. The leading 0 means
    /// automatic: FormatSummary then shows UsbPresets.DefaultClusterBytes instead.
    /// </summary>
    private static readonly int[] ClusterChoices = [0, 4096, 8192, 16384, 32768, 65536, 131072];

    /// <summary>
    /// Performs every device action; this view model only orchestrates it and presents the results.
    /// </summary>
    private readonly IUsbToolService _tool;
    private readonly DispatcherQueue _dispatcher;
    private readonly ILogger<UsbLabViewModel> _logger;
    /// <summary>
    /// Token of the running operation; Cancel signals it. Each RunAsync replaces it and never
    /// clears it.
    /// </summary>
    private CancellationTokenSource? _cts;
    /// <summary>
    /// Token of the latest inspection; a new inspection cancels the previous one so only the newest
    /// result is shown.
    /// </summary>
    private CancellationTokenSource? _inspectCts;
    /// <summary>
    /// Start time of the current run; Apply measures chart x positions in seconds from it.
    /// </summary>
    private DateTimeOffset _started;
    /// <summary>
    /// Chart phase that the open span is in, and the second it began; Apply closes the span when
    /// the phase changes.
    /// </summary>
    private JobPhase _phase;
    private double _phaseStart;
    /// <summary>
    /// The drive scan in flight, if any, so concurrent refresh requests share one scan.
    /// </summary>
    private Task? _scan;

    public ObservableCollection<UsbDrive> Drives { get; } = [];

    /// <summary>
    /// Changing the drive also updates the confirmation token and the needs-format state;
    /// OnSelectedDriveChanged raises the rest and starts an inspection.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasDrive), nameof(DriveTitle), nameof(DriveLetter), nameof(ConfirmToken), nameof(NeedsFormat), nameof(NeedsFormatText))]
    private UsbDrive? selectedDrive;

    [ObservableProperty] public partial GaugeMode GaugeMode { get; private set; }

    [ObservableProperty] public partial string NoDrivesText { get; private set; } = string.Empty;
    public ObservableCollection<FactRow> Facts { get; } = [];
    public ObservableCollection<string> Notes { get; } = [];

    /// <summary>
    /// Filled only by a finished inspection and null while one is pending. The disk size, sector
    /// size and health state it carries feed the format checks.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HealthKind), nameof(HealthText), nameof(FormatSummary), nameof(FormatProblem), nameof(CanFormat))]
    public partial UsbDeviceReport? Report { get; private set; }

    [ObservableProperty] public partial bool IsInspecting { get; private set; }

    public bool HasDrive => SelectedDrive is not null;
    public string DriveTitle => SelectedDrive?.DisplayName ?? "No drive selected";
    public string DriveLetter => SelectedDrive?.Letter.TrimEnd(':') ?? string.Empty;
    /// <summary>
    /// Token the user must type to confirm a destructive action: the disk number when the drive has
    /// no volume (disk 3 gives "3"), otherwise the letter without its colon ("E:" gives "E").
    /// </summary>
    public string ConfirmToken => SelectedDrive is { HasVolume: false } drive
        ? drive.DiskNumber.ToString(CultureInfo.InvariantCulture)
        : DriveLetter;
    public bool NeedsFormat => SelectedDrive is { HasVolume: false };
    public string NeedsFormatText => SelectedDrive is { HasVolume: false } drive
        ? $"{drive.DeviceName} has no usable volume ({drive.FileSystem.ToLowerInvariant()}), so Windows shows no drive letter for it. This happens after an erase, an interrupted format, or with a new blank stick. Format it to use it again."
        : string.Empty;
    public bool CanAccessDevices => _tool.CanAccessDevices;
    public bool NeedsElevation => !_tool.CanAccessDevices;
    public string HealthText => Report?.HealthStatus ?? "—";
    /// <summary>
    /// Maps the inspected health state to a kind tag; any other state, including no report, gets
    /// "m".
    /// </summary>
    public string HealthKind => Report?.HealthStatus switch
    {
        "Healthy" => "g",
        "Warning" => "a",
        "Unhealthy" => "r",
        _ => "m"
    };

    /// <summary>
    /// Guards every operation entry point, so only one operation runs at a time.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsIdle), nameof(CanStart), nameof(CanFormat))]
    public partial bool IsRunning { get; private set; }

    [ObservableProperty] public partial BlockMap? Map { get; private set; }
    [ObservableProperty] public partial UsbToolStage Stage { get; private set; }

    [ObservableProperty] public partial string OperationCaption { get; private set; } = "BELVIRA · USB LAB";
    [ObservableProperty] public partial string OperationName { get; private set; } = "Ready";
    [ObservableProperty] public partial string StageText { get; private set; } = "IDLE";
    [ObservableProperty] public partial string Message { get; private set; } = "Select a drive to inspect it.";

    /// <summary>
    /// Progress from 0 to 1; PercentText rounds it, so 0.456 shows as "46%".
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PercentText))]
    public partial double Fraction { get; private set; }

    [ObservableProperty] public partial string RateText { get; private set; } = "—";
    [ObservableProperty] public partial string EtaText { get; private set; } = "—";
    [ObservableProperty] public partial string PassText { get; private set; } = string.Empty;
    [ObservableProperty] public partial bool IsReadingStage { get; private set; }

    public string PercentText => $"{Math.Round(Fraction * 100)}%";
    public bool IsIdle => !IsRunning;
    public bool CanStart => !IsRunning && HasDrive;

    public List<ThroughputSample> Samples { get; } = [];
    public List<PhaseSpan> Spans { get; } = [];
    /// <summary>
    /// Seconds the chart's x axis spans; Apply widens it as a run passes 90 % of it.
    /// </summary>
    public double ChartDomainSeconds { get; private set; } = 60;
    public ObservableCollection<string> Log { get; } = [];
    [ObservableProperty] public partial bool HasResult { get; private set; }
    [ObservableProperty] public partial string ResultTitle { get; private set; } = string.Empty;
    [ObservableProperty] public partial string ResultText { get; private set; } = string.Empty;
    [ObservableProperty] public partial string ResultKind { get; private set; } = "g";
    public ObservableCollection<FactRow> ResultFacts { get; } = [];
    [ObservableProperty] public partial string? ReportPath { get; private set; }

    /// <summary>
    /// Index 3 is the custom preset; indexes 0 to 2 are fixed presets that OnPresetIndexChanged
    /// copies into the file-system and scheme pickers.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsCustomPreset), nameof(FormatSummary), nameof(LabelError), nameof(FormatProblem), nameof(CanFormat))]
    private int presetIndex;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FormatSummary), nameof(LabelError), nameof(FormatProblem), nameof(CanFormat))]
    private int fileSystemIndex;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FormatSummary), nameof(FormatProblem), nameof(CanFormat))]
    private int schemeIndex;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FormatSummary), nameof(LabelError), nameof(FormatProblem), nameof(CanFormat))]
    private string label = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FormatSummary), nameof(FormatProblem), nameof(CanFormat))]
    private int clusterIndex;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FormatSummary))]
    private bool fullFormat;

    [ObservableProperty] private bool snapshotFirst = true;
    [ObservableProperty] private int eraseModeIndex;
    [ObservableProperty] private bool eraseVerify = true;
    [ObservableProperty] private bool eraseTrim = true;
    [ObservableProperty] private bool thoroughCapacity;
    [ObservableProperty] private bool benchmarkWrites;
    [ObservableProperty] private bool imageVerify = true;
    public bool IsCustomPreset => PresetIndex == 3;
    /// <summary>
    /// A fixed preset decides the file system and scheme; the custom preset uses the pickers,
    /// clamped to file systems 0 to 2 and schemes 0 to 1, so an out-of-range index still casts to a
    /// defined value.
    /// </summary>
    public UsbFileSystem ChosenFileSystem => !IsCustomPreset
        ? UsbPresets.Resolve((UsbPreset)PresetIndex).Item1
        : (UsbFileSystem)Math.Clamp(FileSystemIndex, 0, 2);
    public PartitionScheme ChosenScheme => !IsCustomPreset
        ? UsbPresets.Resolve((UsbPreset)PresetIndex).Item2
        : (PartitionScheme)Math.Clamp(SchemeIndex, 0, 1);
    /// <summary>
    /// Null when the label suits the chosen file system, otherwise the message that blocks
    /// formatting.
    /// </summary>
    public string? LabelError => UsbPresets.ValidateLabel(ChosenFileSystem, Label);
    /// <summary>
    /// Clamps the picker index so it always selects an entry: index 3 gives 16384, and -1 gives 0,
    /// which means automatic.
    /// </summary>
    public int ChosenClusterBytes => ClusterChoices[Math.Clamp(ClusterIndex, 0, ClusterChoices.Length - 1)];
    /// <summary>
    /// Null without a drive, so no problem shows before a selection. A label error wins over a plan
    /// error. The plan check assumes 512-byte logical sectors until an inspection reports the real
    /// size.
    /// </summary>
    public string? FormatProblem => SelectedDrive is null
        ? null
        : LabelError ?? UsbPresets.ValidatePlan(ChosenFileSystem, ChosenScheme, ChosenClusterBytes, DiskBytes, Report?.LogicalSectorBytes ?? 512);
    public bool CanFormat => CanStart && CanAccessDevices && FormatProblem is null;
    /// <summary>
    /// Prefers the whole-disk size from the inspection and falls back to the volume size, then to 0
    /// when there is no drive.
    /// </summary>
    public long DiskBytes => Report is { DiskBytes: > 0 } r ? r.DiskBytes : SelectedDrive?.TotalBytes ?? 0;
    /// <summary>The selected drive as the destructive-action prompt names it: its name, the inspected model and its bus.</summary>
    public string DiskName => SelectedDrive?.DisplayName ?? string.Empty;
    public string DiskModel => Report?.Model ?? string.Empty;
    public string DiskBus => SelectedDrive?.Bus ?? string.Empty;
    /// <summary>
    /// One-line preview of the format plan, for example "32 KiB clusters" when 32768 is chosen. It
    /// adds a note about the separate formatter when FAT32 is chosen for a disk over 32 GiB
    /// (34,359,738,368 bytes).
    /// </summary>
    public string FormatSummary
    {
        get
        {
            var cluster = ChosenClusterBytes;
            var label = cluster == 0
                ? $"{UsbPresets.DefaultClusterBytes(ChosenFileSystem, DiskBytes) / 1024} KiB clusters (automatic)"
                : $"{cluster / 1024} KiB clusters";
            var wide = ChosenFileSystem == UsbFileSystem.Fat32 && DiskBytes > (long)32 * 1024 * 1024 * 1024
                ? " · VM GEM FAT32 formatter (Windows stops at 32 GB)"
                : string.Empty;
            return $"{UsbPresets.Name(ChosenFileSystem)} · {ChosenScheme.ToString().ToUpperInvariant()} · {label}" +
                   $"{(FullFormat ? " · full overwrite first" : " · quick")}{wide}";
        }
    }
    /// <summary>
    /// Maps the erase mode to passes: 1 is one random pass, 2 is ones then random then zeros, and
    /// any other index is a single zero pass.
    /// </summary>
    public IReadOnlyList<ErasePattern> ChosenPasses => EraseModeIndex switch
    {
        1 => [ErasePattern.Random],
        2 => [ErasePattern.Ones, ErasePattern.Random, ErasePattern.Zeros],
        _ => [ErasePattern.Zeros]
    };

    [ObservableProperty] public partial bool IsScanningDrives { get; private set; }
    [ObservableProperty] public partial string SlowDrivesText { get; private set; } = string.Empty;

    /// <summary>
    /// The initial drive scan is started without awaiting, so the constructor returns at once and
    /// the list fills in when the scan finishes.
    /// </summary>
    public UsbLabViewModel(IUsbToolService tool, DispatcherQueue dispatcher, ILogger<UsbLabViewModel> logger)
    {
        _tool = tool;
        _dispatcher = dispatcher;
        _logger = logger;
        _ = RefreshDrivesAsync();
    }

    /// <summary>The folder the run reports are written to.</summary>
    public static string ReportFolder => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Privilix", "Reports");

    /// <summary>Raised when an operation completes.</summary>
    public event EventHandler? Completed;
    /// <summary>
    /// Raised whenever Apply adds a throughput sample, because Samples and Spans are plain lists
    /// that send no change notifications.
    /// </summary>
    public event EventHandler? SamplesChanged;

    /// <summary>
    /// Lists the drives again; while a scan is under way, that scan is returned instead of
    /// starting a second one.
    /// </summary>
    public Task RefreshDrivesAsync()
    {
        // Reading _scan once means the completion check and the returned task refer to the same
        // scan.
        var pending = _scan;
        if (pending is not null && !pending.IsCompleted) return pending;
        return _scan = RefreshDrivesCoreAsync();
    }

    /// <summary>
    /// Replaces Drives only after a successful listing; on failure the old list stays and
    /// NoDrivesText carries the error.
    /// </summary>
    private async Task RefreshDrivesCoreAsync()
    {
        IsScanningDrives = true;
        if (Drives.Count == 0) NoDrivesText = "Looking for USB and SD drives…";
        try
        {
            // The selection is captured before the await, so UsbDriveSelection.Follow can choose
            // the new selection from the fresh list based on what was selected before.
            var current = SelectedDrive;
            var scan = await _tool.ListDrivesAsync();
            Drives.Clear();
            foreach (var drive in scan.Drives) Drives.Add(drive);
            // Lists the roots that timed out, without trailing backslashes, with singular or
            // plural wording: one root gives "was", two give "were".
            SlowDrivesText = scan.NotResponding.Count == 0
                ? string.Empty
                : string.Join(", ", scan.NotResponding.Select(r => r.TrimEnd('\\'))) +
                  " did not answer within a few seconds and " + (scan.NotResponding.Count == 1 ? "was" : "were") +
                  " skipped: a failing, sleeping or disconnected drive. Rescan to try again.";
            if (scan.NotResponding.Count > 0)
                _logger.LogWarning("USB Lab: drives not responding: {Drives}", string.Join(", ", scan.NotResponding));
            NoDrivesText = scan.Drives.Count == 0 ? "No USB or SD drive found. Plug one in and click Rescan." : string.Empty;
            // Setting the selection fires OnSelectedDriveChanged, so a rescan can start a new
            // inspection.
            SelectedDrive = UsbDriveSelection.Follow(scan.Drives, current);
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            _logger.LogError(ex, "USB Lab: listing drives failed");
            NoDrivesText = $"Drives could not be listed: {ex.Message}";
        }
        finally
        {
            IsScanningDrives = false;
        }
    }

    /// <summary>
    /// These computed properties read SelectedDrive but are not listed on the field's notify
    /// attribute, so they are raised here by hand.
    /// </summary>
    partial void OnSelectedDriveChanged(UsbDrive? value)
    {
        OnPropertyChanged(nameof(CanStart));
        OnPropertyChanged(nameof(FormatSummary));
        OnPropertyChanged(nameof(FormatProblem));
        OnPropertyChanged(nameof(CanFormat));
        // Loads the drive's current label into the format form, which also revalidates it against
        // the chosen file system.
        if (value is not null) Label = value.Label;
        // Fire-and-forget: InspectAsync handles its own failures and cancels the inspection it
        // replaces.
        _ = InspectAsync(value);
    }

    partial void OnPresetIndexChanged(int value)
    {
        // The custom preset (3) and out-of-range values leave the pickers alone, so switching to
        // custom starts from the last fixed preset's choices.
        if (value is >= 0 and < 3)
        {
            var (fileSystem, scheme) = UsbPresets.Resolve((UsbPreset)value);
            FileSystemIndex = (int)fileSystem;
            SchemeIndex = (int)scheme;
        }
    }

    /// <summary>
    /// Reads the device-level facts for <paramref name="drive"/> and shows them above the tools.
    /// </summary>
    private async Task InspectAsync(UsbDrive? drive)
    {
        // Cancels any earlier inspection and clears its output before the new drive is looked at,
        // so facts from two drives never mix.
        _inspectCts?.Cancel();
        Report = null;
        Facts.Clear();
        Notes.Clear();
        if (drive is null) return;

        // Each inspection keeps its own token source in a local, so the checks below test this
        // inspection's token even after _inspectCts has been replaced.
        var cts = _inspectCts = new CancellationTokenSource();
        IsInspecting = true;
        try
        {
            var report = await _tool.InspectAsync(drive.Root, cts.Token);
            // A newer inspection has started while this one awaited; its result must not overwrite
            // the newer one's.
            if (cts.IsCancellationRequested) return;

            Report = report;
            Facts.Add(new("Device", string.IsNullOrWhiteSpace(report.Model) ? drive.DeviceName : report.Model, "b"));
            // Shows both disk and volume sizes when both are known; otherwise shows one size,
            // labelled as the disk.
            Facts.Add(new("Capacity", report.DiskBytes > 0 && drive.HasVolume
                ? $"{ByteFormatter.Format(report.DiskBytes, 1)} disk · {ByteFormatter.Format(drive.TotalBytes, 1)} volume"
                : ByteFormatter.Format(report.DiskBytes > 0 ? report.DiskBytes : drive.TotalBytes, 1) + " disk", "m"));
            Facts.Add(new("Bus · media", $"{drive.Bus} · {report.MediaType}", "m"));
            // FAT volumes get kind "a", other file systems "m", and a drive without a volume gets
            // "r" with a prompt to format.
            Facts.Add(drive.HasVolume
                ? new("File system", $"{drive.FileSystem} · {ByteFormatter.Format(drive.FreeBytes, 1)} free",
                    drive.FileSystem.StartsWith("FAT", StringComparison.OrdinalIgnoreCase) ? "a" : "m")
                : new("File system", $"none ({drive.FileSystem.ToLowerInvariant()}) · format to use", "r"));
            if (report.Scheme is { } scheme) Facts.Add(new("Partitions", $"{scheme.ToString().ToUpperInvariant()} · {report.PartitionCount}", "m"));
            // A serial made only of zeros, such as "0000", trims to an empty string and gets kind
            // "r".
            if (!string.IsNullOrWhiteSpace(report.SerialNumber))
                Facts.Add(new("Serial", report.SerialNumber, report.SerialNumber.Trim('0').Length == 0 ? "r" : "m"));
            if (!string.IsNullOrWhiteSpace(report.Firmware)) Facts.Add(new("Firmware", report.Firmware, "m"));
            Facts.Add(new("Sectors", $"{report.LogicalSectorBytes} B logical · {report.PhysicalSectorBytes} B physical", "m"));
            if (report.TemperatureC is { } tc)
                Facts.Add(new("Temperature", $"{tc} °C", tc >= 60 ? "a" : "g"));
            // Thresholds: 85 % gives "r", 55 % gives "a", 20 % gives "g".
            if (report.WearPercent is { } wear)
                Facts.Add(new("Wear", $"{wear} %", wear >= 80 ? "r" : wear >= 50 ? "a" : "g"));
            if (report.PowerOnHours is { } hours)
                Facts.Add(new("Power-on", $"{hours:N0} h", "m"));
            // Shows the row when either counter is reported, treating a missing one as 0: 2 read
            // errors and no write counter give a total of 2 and kind "a".
            if (report.ReadErrors is not null || report.WriteErrors is not null)
            {
                var errors = (report.ReadErrors ?? 0) + (report.WriteErrors ?? 0);
                Facts.Add(new("Logged errors", $"{report.ReadErrors ?? 0} read · {report.WriteErrors ?? 0} write", errors > 0 ? "a" : "g"));
            }
            Facts.Add(new("TRIM", report.SupportsTrim ? "supported" : "not reported", report.SupportsTrim ? "g" : "m"));
            foreach (var note in report.Notes) Notes.Add(note);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Inspect failed for {Root}", drive.Root);
            Notes.Add($"Could not read device details: {ex.Message}");
        }
        finally
        {
            // A cancelled inspection leaves the flag alone, because the inspection that replaced
            // it has already set it to true.
            if (!cts.IsCancellationRequested) IsInspecting = false;
        }
    }

    /// <summary>
    /// Stops the running operation only; inspections are cancelled by choosing another drive.
    /// </summary>
    public void Cancel() => _cts?.Cancel();

    /// <summary>Ejects the selected drive.</summary>
    public Task<(bool Ok, string Detail)> EjectAsync()
        => SelectedDrive is { } drive ? _tool.EjectAsync(drive.Root) : Task.FromResult<(bool Ok, string Detail)>((false, "No drive selected."));
    /// <summary>
    /// Each tool method passes RunAsync a body that calls the tool on the selected drive, plus the
    /// summarizer for its result type. The gauge mode picks the chart's starting phase: Verify
    /// starts in the reading phase, and the other modes start in the writing phase.
    /// </summary>
    public Task ScanAsync() => RunAsync("Surface scan", "USB LAB · SURFACE SCAN · READ ONLY", GaugeMode.Verify,
        (map, p, ct) => _tool.ScanAsync(SelectedDrive!.Root, map, p, ct), SummarizeScan);

    /// <summary>
    /// This check takes no block map, so its body ignores the map RunAsync creates.
    /// </summary>
    public Task QuickCheckAsync() => RunAsync("Quick capacity check", "USB LAB · CAPACITY · QUICK (NON-DESTRUCTIVE)", GaugeMode.Verify,
        (map, p, ct) => _tool.QuickCapacityCheckAsync(SelectedDrive!.Root, p, ct), SummarizeCapacity);

    /// <summary>
    /// ThoroughCapacity is read when this is called for the name, and again inside the body for the
    /// request.
    /// </summary>
    public Task ProbeCapacityAsync() => RunAsync(ThoroughCapacity ? "Thorough capacity test" : "Capacity test",
        "USB LAB · CAPACITY · WRITE + READ BACK", GaugeMode.Copy,
        (map, p, ct) => _tool.ProbeCapacityAsync(new CapacityProbeRequest(SelectedDrive!.Root, ThoroughCapacity), map, p, ct), SummarizeCapacity);

    public Task BenchmarkAsync() => RunAsync("Benchmark", "USB LAB · BENCHMARK", GaugeMode.Verify,
        (map, p, ct) => _tool.BenchmarkAsync(new BenchmarkRequest(SelectedDrive!.Root, BenchmarkWrites), map, p, ct), SummarizeBenchmark);

    public Task EraseAsync() => RunAsync("Secure erase", "USB LAB · SECURE ERASE", GaugeMode.Erase,
        (map, p, ct) => _tool.EraseAsync(new EraseRequest
        {
            Root = SelectedDrive!.Root, Passes = ChosenPasses, Verify = EraseVerify, TrimFirst = EraseTrim, Snapshot = SnapshotFirst
        }, map, p, ct), SummarizeErase);

    /// <summary>
    /// The preset is clamped to 0 to 3 and the label is trimmed; the file system, scheme and
    /// cluster size are the same resolved values FormatProblem checked.
    /// </summary>
    public Task FormatAsync() => RunAsync("Format", "USB LAB · FORMAT", GaugeMode.Copy,
        (map, p, ct) => _tool.FormatAsync(new FormatRequest
        {
            Root = SelectedDrive!.Root, Preset = (UsbPreset)Math.Clamp(PresetIndex, 0, 3),
            FileSystem = ChosenFileSystem, Scheme = ChosenScheme, Label = Label.Trim(),
            ClusterBytes = ChosenClusterBytes, Full = FullFormat, Snapshot = SnapshotFirst
        }, map, p, ct), SummarizeFormat);

    /// <summary>Reads the entire drive into an image in <paramref name="folder"/>.</summary>
    public Task BackupImageAsync(string folder) => RunAsync("Image backup", "USB LAB · IMAGE BACKUP · READ ONLY", GaugeMode.Verify,
        (map, p, ct) => _tool.BackupImageAsync(new ImageBackupRequest(SelectedDrive!.Root, Path.Combine(folder, ImageFileName(SelectedDrive)), ImageVerify), map, p, ct),
        SummarizeBackup);

    /// <summary>Writes the image at <paramref name="imagePath"/> over the whole drive — ISO included.</summary>
    public Task WriteImageAsync(string imagePath) => RunAsync("Write image", "USB LAB · WRITE IMAGE", GaugeMode.Copy,
        (map, p, ct) => _tool.WriteImageAsync(new ImageWriteRequest
        {
            Root = SelectedDrive!.Root, SourcePath = imagePath,
            Verify = ImageVerify, Snapshot = SnapshotFirst
        }, map, p, ct), SummarizeWrite);

    /// <summary>A default image file name for <paramref name="drive"/>, e.g. "sandisk-20251005-1412.img".</summary>
    public static string ImageFileName(UsbDrive drive)
    {
        // Invalid file-name characters and spaces become '-', and outer dashes are trimmed. A
        // label of "MY STICK" becomes "MY-STICK" followed by the local time stamp. A stem left
        // empty falls back to "usb".
        ArgumentNullException.ThrowIfNull(drive);
        var stem = new string((string.IsNullOrWhiteSpace(drive.Label) ? drive.DeviceName : drive.Label).Trim()
            .Select(c => Path.GetInvalidFileNameChars().Contains(c) || c == ' ' ? '-' : c).ToArray()).Trim('-');
        return $"{(stem.Length == 0 ? "usb" : stem)}-{DateTime.Now:yyyyMMdd-HHmm}.img";
    }

    /// <summary>Restores a saved partition table onto the selected drive.</summary>
    public async Task RestorePartitionTableAsync(string snapshotPath)
    {
        // Uses the same guard as RunAsync, but has no cancellation, progress or report: the gauge
        // is held at half until the single call returns.
        if (IsRunning || SelectedDrive is not { } drive) return;
        IsRunning = true;
        HasResult = false;
        ResultFacts.Clear();
        Log.Clear();
        OperationName = "Restore partition table";
        OperationCaption = "USB LAB · RESTORE PARTITION TABLE";
        GaugeMode = GaugeMode.Copy;
        Stage = UsbToolStage.Writing;
        StageText = "WRITING";
        Fraction = 0.5;
        Message = $"Writing {Path.GetFileName(snapshotPath)} to {drive.DisplayName}";
        AddLog($"Restore of {Path.GetFileName(snapshotPath)} started on {drive.DisplayName} ({drive.DeviceName}).");
        try
        {
            var result = await _tool.RestorePartitionTableAsync(drive.Root, snapshotPath);
            Stage = UsbToolStage.Complete;
            StageText = "COMPLETE";
            GaugeMode = GaugeMode.Complete;
            Fraction = 1;
            ShowResult("Partition table restored", result, "g",
                [new("Backup", snapshotPath, "b"), new("Drive", $"{drive.DisplayName} · {drive.DeviceName}", "m")]);
            AddLog("Partition table restored.");
            // A success raises Completed but publishes no alert and writes no report.
            Completed?.Invoke(this, EventArgs.Empty);
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            _logger.LogError(ex, "Restoring the partition table of {Root} failed", drive.Root);
            Stage = UsbToolStage.Failed;
            StageText = "FAILED";
            GaugeMode = GaugeMode.Stopped;
            ShowResult("Restore failed", ex.Message, "r", []);
            AddLog($"Failed: {ex.Message}");
        }
        finally
        {
            IsRunning = false;
            // The restored table can change the drive's volumes, so the list is rescanned.
            _ = RefreshDrivesAsync();
        }
    }

    /// <summary>
    /// Runs one operation on the selected drive, mapping its progress onto the gauge, the chart
    /// and the log.
    /// </summary>
    private async Task RunAsync<T>(string name, string caption, GaugeMode mode,
        Func<BlockMap, IProgress<UsbToolProgress>, CancellationToken, Task<T>> body,
        Func<T, UsbDrive, (string Title, string Text, string Kind, List<FactRow> Facts)> summarize)
    {
        // Ignores the request while another run is active or when no drive is selected; the drive
        // captured here is the one named in the logs, summary and report.
        if (IsRunning || SelectedDrive is not { } drive) return;

        var cts = _cts = new CancellationTokenSource();
        IsRunning = true;
        HasResult = false;
        ResultFacts.Clear();
        // Clears the chart and log from the previous run before the new start time is recorded.
        Samples.Clear();
        Spans.Clear();
        Log.Clear();
        _started = DateTimeOffset.UtcNow;
        _phase = mode == GaugeMode.Verify ? JobPhase.Hashing : JobPhase.Copying;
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
        Message = $"{name} on {drive.DisplayName}";
        // Sizes the block map from the inspected disk size, or from the volume size when none is
        // known. The floor of 1 keeps a zero size out of the map constructor.
        Map = new(Math.Max(1, Report is { DiskBytes: > 0 } r ? r.DiskBytes : drive.TotalBytes), 4096);
        AddLog($"{name} started on {drive.DisplayName} ({drive.DeviceName}).");

        // Progress<T> posts each report to the synchronization context captured when it is
        // created, so Apply updates bound properties there rather than on the worker thread.
        var progress = new Progress<UsbToolProgress>(Apply);
        try
        {
            // Task.Run moves the blocking device work off the calling thread; passing the token
            // there only stops the body from starting if it was cancelled before.
            var value = await Task.Run(() => body(Map, progress, cts.Token), cts.Token);
            var (title, text, kind, facts) = summarize(value, drive);
            Stage = UsbToolStage.Complete;
            // A summary with kind "r" ends as ATTENTION with a stopped gauge and a Warning alert;
            // any other kind counts as a normal completion.
            StageText = kind == "r" ? "ATTENTION" : "COMPLETE";
            GaugeMode = kind == "r" ? GaugeMode.Stopped : GaugeMode.Complete;
            Fraction = 1;
            EtaText = "done";
            ShowResult(title, text, kind, facts);
            // The report is written before the final log line is added, so its LOG section ends
            // with the last progress message.
            ReportPath = WriteReport(name, drive, title, text, facts);
            AddLog($"{title} — {text}");
            Alert(kind == "r" ? AlertSeverity.Warning : AlertSeverity.Success, "job.completed", $"USB Lab · {title}", drive, text, facts);
            Completed?.Invoke(this, EventArgs.Empty);
        }
        catch (OperationCanceledException)
        {
            Stage = UsbToolStage.Failed;
            StageText = "STOPPED";
            GaugeMode = GaugeMode.Stopped;
            ShowResult($"{name} stopped", "Stopped by you. A read-only operation leaves the drive unchanged; a stopped write operation leaves it partly written — format it before use.", "a", []);
            AddLog("Stopped by user.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "{Operation} failed on {Root}", name, drive.Root);
            Stage = UsbToolStage.Failed;
            StageText = "FAILED";
            GaugeMode = GaugeMode.Stopped;
            ShowResult($"{name} failed", ex.Message, "r", []);
            AddLog($"Failed: {ex.Message}");
            Alert(AlertSeverity.Critical, "job.failed", $"USB Lab · {name} failed", drive, ex.Message, []);
        }
        finally
        {
            IsRunning = false;
            // Rescans even after a failure, because the operation may have changed or removed the
            // drive's volumes.
            _ = RefreshDrivesAsync();
        }
    }

    /// <summary>Folds one progress report into the gauge and the chart.</summary>
    private void Apply(UsbToolProgress p)
    {
        Stage = p.Stage;
        StageText = p.Stage.ToString().ToUpperInvariant();
        Message = p.Message;
        Fraction = p.Fraction;
        RateText = p.BytesPerSecond > 0 ? ByteFormatter.FormatRate(p.BytesPerSecond, 2) : "—";
        // Elapsed time over an hour shows hours unpadded, so 1 h 5 min 3 s gives "1:05:03", while
        // 4 min 7 s gives "04:07".
        EtaText = p.Remaining is { } eta
            ? (eta.TotalHours >= 1 ? $"{(int)eta.TotalHours}:{eta.Minutes:00}:{eta.Seconds:00}" : $"{eta.Minutes:00}:{eta.Seconds:00}")
            : "—";
        PassText = p.PassCount > 0 ? $"PASS {p.Pass} / {p.PassCount}" : string.Empty;

        // Read stages are drawn as the reading phase on the chart, and every other stage as the
        // writing phase.
        IsReadingStage = p.Stage is UsbToolStage.Scanning or UsbToolStage.Verifying or UsbToolStage.BenchmarkRead
            or UsbToolStage.ImageRead;
        var phase = IsReadingStage ? JobPhase.Hashing : JobPhase.Copying;
        var at = (DateTimeOffset.UtcNow - _started).TotalSeconds;
        // On a phase change the open span closes at the current second and a new one starts there.
        // Spans stay contiguous, and the last one stays open.
        if (phase != _phase)
        {
            Spans.Add(new(_phase, _phaseStart, at));
            _phase = phase;
            _phaseStart = at;
        }
        if (p.BytesPerSecond > 0)
        {
            // Stores the rate in units of 10^9 bytes per second. Once a sample passes 90 % of the
            // axis, the axis grows to 1.4 times that time, never below 60: a sample at 55 s on a
            // 60 s axis widens it to 77 s.
            Samples.Add(new(at, p.BytesPerSecond / 1_000_000_000d, phase, false));
            if (at > ChartDomainSeconds * 0.9) ChartDomainSeconds = Math.Max(60, at * 1.4);
            SamplesChanged?.Invoke(this, EventArgs.Empty);
        }
        // Logs a message only when it differs from the newest entry's text after the timestamp and
        // two-space separator that AddLog writes, so repeated reports don't flood the log.
        if (Log.Count == 0 || !string.Equals(Log[0].Split("  ", 2)[^1], p.Message, StringComparison.Ordinal))
            AddLog(p.Message);
    }

    private void AddLog(string text)
    {
        // The newest entry goes first; entries beyond 300 are dropped from the oldest end.
        Log.Insert(0, $"{DateTime.Now:HH:mm:ss}  {text}");
        while (Log.Count > 300) Log.RemoveAt(Log.Count - 1);
    }

    private void ShowResult(string title, string text, string kind, List<FactRow> facts)
    {
        ResultTitle = title;
        ResultText = text;
        ResultKind = kind;
        ResultFacts.Clear();
        foreach (var f in facts) ResultFacts.Add(f);
        // HasResult is set last, after the title, text and facts are in place.
        HasResult = true;
    }

    private static (string, string, string, List<FactRow>) SummarizeScan(SurfaceScanResult r, UsbDrive drive)
    {
        var facts = new List<FactRow>
        {
            new("Read", ByteFormatter.Format(r.BytesRead, 1), "b"),
            new("Throughput", ByteFormatter.FormatRate(r.BytesPerSecond, 2), "b"),
            new("Latency", $"{r.MinLatencyMs:0.#} / {r.AverageLatencyMs:0.#} / {r.MaxLatencyMs:0} ms (min / avg / max)", "m"),
            new("Bad ranges", r.BadRanges.Count == 0 ? "none" : $"{r.BadRanges.Count} · {ByteFormatter.Format(r.BadBytes, 1)}", r.BadRanges.Count == 0 ? "g" : "r"),
            new("Slow regions", r.SlowCells == 0 ? "none" : $"{r.SlowCells} chunk(s) far slower than average", r.SlowCells == 0 ? "g" : "a"),
            new("Time", ByteFormatter.FormatDuration(r.Elapsed), "m")
        };
        // Only the first five bad ranges get their own row; offsets show in units of 10^6 bytes,
        // so 2,500,000 shows as "2.5 MB".
        foreach (var range in r.BadRanges.Take(5))
            facts.Add(new("Unreadable", $"{range.Offset / 1e6:0.0} MB · {ByteFormatter.Format(range.Length, 1)} · {range.Error}", "r"));
        // An unhealthy scan always gets kind "r"; otherwise slow regions downgrade the result from
        // "g" to "a".
        if (!r.IsHealthy)
        {
            return ("Unreadable sectors found", $"{r.BadRanges.Count} region(s) of {drive.DisplayName} cannot be read. Copy what you can, then retire the drive; a format may remap the blocks, but the controller is failing.", "r", facts);
        }
        return (r.SlowCells == 0 ? "Surface is clean" : "Surface is readable, with slow regions",
            $"Every byte of {drive.DisplayName} read back without error.", r.SlowCells == 0 ? "g" : "a", facts);
    }

    private static (string, string, string, List<FactRow>) SummarizeCapacity(CapacityProbeResult r, UsbDrive drive)
    {
        var facts = new List<FactRow>
        {
            new("Claimed", ByteFormatter.Format(r.ClaimedBytes, 2), "b"),
            new("Real", r.Verdict == CapacityVerdict.Counterfeit
                ? (r.RealBytes > 0 ? $"about {ByteFormatter.Format(r.RealBytes, 2)}" : "less than claimed")
                : ByteFormatter.Format(r.RealBytes, 2), r.Verdict == CapacityVerdict.Counterfeit ? "r" : "g"),
            new("Tested", $"{r.BlocksTested} blocks · {ByteFormatter.Format(r.TestedBytes, 1)}", "m"),
            new("Time", ByteFormatter.FormatDuration(r.Elapsed), "m")
        };
        // Any verdict other than genuine or counterfeit gives "Could not decide" with kind "a".
        return r.Verdict switch
        {
            CapacityVerdict.Genuine => ("Capacity is genuine", r.Message, "g", facts),
            CapacityVerdict.Counterfeit => ("Counterfeit drive", r.Message, "r", facts),
            _ => ("Could not decide", r.Message, "a", facts)
        };
    }

    private static (string, string, string, List<FactRow>) SummarizeBenchmark(BenchmarkResult r, UsbDrive drive)
    {
        // Write rows show "not tested" when the run made no writes. The class row gets "r" if the
        // text contains "counterfeit", else "a" if it contains "2.0", else "g".
        var facts = new List<FactRow>
        {
            new("Sequential read", ByteFormatter.FormatRate(r.SequentialReadBytesPerSecond, 2), "b"),
            new("Sequential write", r.SequentialWriteBytesPerSecond is { } w ? ByteFormatter.FormatRate(w, 2) : "not tested (read-only run)",
                r.SequentialWriteBytesPerSecond is null ? "m" : "b"),
            new("Random 4 KiB read", $"{r.RandomReadIops:N0} IOPS · p50 {r.RandomReadLatencyMs:0.##} ms · p99 {r.RandomReadLatencyP99Ms:0.##} ms", "b"),
            new("Random 4 KiB write", r.RandomWriteIops is { } iops ? $"{iops:N0} IOPS" : "not tested (read-only run)",
                r.RandomWriteIops is null ? "m" : "b"),
            new("Class", r.Classification, r.Classification.Contains("counterfeit", StringComparison.OrdinalIgnoreCase) ? "r" : r.Classification.Contains("2.0", StringComparison.Ordinal) ? "a" : "g"),
            new("Time", ByteFormatter.FormatDuration(r.Duration), "m")
        };
        // The classification becomes the title, and the overall kind is always "b", so RunAsync
        // treats every benchmark as a normal completion.
        return (r.Classification,
            $"{drive.DisplayName} reads at {ByteFormatter.FormatRate(r.SequentialReadBytesPerSecond, 2)} sequentially and {r.RandomReadIops:N0} small reads per second. Disk I/O is bound by the stick's controller and port: no GPU or NPU can change these numbers; unbuffered large sequential I/O gets the most out of them.", "b", facts);
    }

    private static (string, string, string, List<FactRow>) SummarizeErase(DeviceEraseResult r, UsbDrive drive)
    {
        // The verification row gets "g" when verified, "r" when chunks differ, and "m" when
        // skipped.
        var facts = new List<FactRow>
        {
            new("Passes", string.Join(" → ", r.Passes.Select(Privilix.Core.Deletion.DeletePlanner.PatternName)), "b"),
            new("Written", ByteFormatter.Format(r.BytesWritten, 1), "b"),
            new("TRIM", r.TrimUsed ? "device discarded all blocks first" : "not supported by this device", "m"),
            new("Verification", r.Verified ? "every byte read back as the last pass"
                : r.VerifyMismatches > 0 ? $"{r.VerifyMismatches} chunk(s) differ — the device does not keep what is written" : "skipped",
                r.Verified ? "g" : r.VerifyMismatches > 0 ? "r" : "m"),
            new("Time", ByteFormatter.FormatDuration(r.Elapsed), "m")
        };
        // Only verification mismatches fail an erase; an unverified erase counts as successful.
        return r.VerifyMismatches <= 0
            ? ("Drive erased", $"Every block of {drive.DisplayName} was overwritten{(r.Verified ? " and verified" : string.Empty)}. The drive has no file system now: format it before use.", "g", facts)
            : ("Erase finished, verification failed", $"{drive.DisplayName} did not retain the overwrite everywhere. The old data is gone, but the drive is unreliable (counterfeit or failing).", "r", facts);
    }

    private static (string, string, string, List<FactRow>) SummarizeBackup(DiskImageResult r, UsbDrive drive)
    {
        var facts = new List<FactRow>
        {
            new("Image", r.Path, "b"),
            new("Size", ByteFormatter.Format(r.Bytes, 2), "b"),
            new("SHA-256", r.Sha256, "m"),
            new("Verification", r.Verified ? "the file reads back with the same fingerprint"
                : r.Mismatches > 0 ? "the file read back differently" : "skipped",
                r.Verified ? "g" : r.Mismatches > 0 ? "r" : "m"),
            new("Unreadable", r.UnreadableBytes == 0 ? "none" : $"{ByteFormatter.Format(r.UnreadableBytes, 1)} saved as zeros",
                r.UnreadableBytes == 0 ? "g" : "a"),
            new("Time", ByteFormatter.FormatDuration(r.Elapsed), "m")
        };
        // Verification mismatches outrank unreadable sectors: a mismatched image gets "r" even if
        // every sector was read.
        return r.Mismatches > 0
            ? ("Image saved, but it did not verify", $"{Path.GetFileName(r.Path)} read back differently from what was copied. The drive it is on may be failing: save the image somewhere else.", "r", facts)
            : r.UnreadableBytes <= 0
                ? ("Image saved", $"Every byte of {drive.DisplayName} is in {Path.GetFileName(r.Path)}. Put it back on this or any drive of at least {ByteFormatter.Format(r.Bytes, 1)} with Write image.", "g", facts)
                : ("Image saved with unreadable sectors", $"Everything readable on {drive.DisplayName} is in the image; {ByteFormatter.Format(r.UnreadableBytes, 1)} could not be read and is zeros there. The drive is failing: copy what you need and stop using it.", "a", facts);
    }

    private static (string, string, string, List<FactRow>) SummarizeWrite(DiskImageResult r, UsbDrive drive)
    {
        var facts = new List<FactRow>
        {
            new("Image", r.Path, "b"),
            new("Contents", r.Kind switch { DiskImageKind.BootableIso => "bootable ISO", DiskImageKind.DiskImage => "disk image", _ => "raw image" }, "b"),
            new("Written", ByteFormatter.Format(r.Bytes, 2), "b"),
            new("SHA-256", r.Sha256, "m"),
            new("Verification", r.Verified ? "every byte read back as written"
                : r.Mismatches > 0 ? $"{r.Mismatches} chunk(s) read back differently" : "skipped",
                r.Verified ? "g" : r.Mismatches > 0 ? "r" : "m"),
            new("Time", ByteFormatter.FormatDuration(r.Elapsed), "m")
        };
        // A mismatch gets "r"; otherwise the text differs for a bootable ISO and for other image
        // kinds.
        return r.Mismatches > 0
            ? ("Image written, verification failed", $"{drive.DisplayName} did not keep what was written ({r.Mismatches} chunk(s) differ). It is counterfeit or failing: do not boot or store anything from it.", "r", facts)
            : ("Image written", r.Kind == DiskImageKind.BootableIso
                ? $"{drive.DisplayName} is now a bootable stick. Start the PC from it with the boot menu key (often F12, F11, F8 or Esc). Windows may call it unreadable and offer to format it: say no."
                : $"{drive.DisplayName} now holds {Path.GetFileName(r.Path)} byte for byte.", "g", facts);
    }

    private static (string, string, string, List<FactRow>) SummarizeFormat(FormatResult r, UsbDrive drive)
    {
        var facts = new List<FactRow>
        {
            new("File system", UsbPresets.Name(r.FileSystem) + " · " + r.Scheme.ToString().ToUpperInvariant(), "b"),
            new("Clusters", $"{r.ClusterBytes / 1024} KiB", "b"),
            new("Volume", ByteFormatter.Format(r.VolumeBytes, 2), "m"),
            new("Label", string.IsNullOrWhiteSpace(r.Label) ? "(none)" : r.Label, "m"),
            new("Formatter", r.UsedOwnFat32Formatter ? "VM GEM FAT32 (any size)" : "Windows Storage API", "m"),
            new("Partition backup", r.SnapshotPath ?? "not saved", r.SnapshotPath is null ? "m" : "g"),
            new("Time", ByteFormatter.FormatDuration(r.Elapsed), "m")
        };
        // The title uses the root without its trailing backslash, so "E:\" gives "E: is ready".
        // The closing sentence depends on the file system, and any other file system gets the
        // cross-platform wording.
        return ($"{r.Root.TrimEnd('\\')} is ready",
            $"Formatted as {UsbPresets.Name(r.FileSystem)} on a {r.Scheme.ToString().ToUpperInvariant()} partition table. " +
            (r.FileSystem switch
            {
                UsbFileSystem.Fat32 => "Works in cameras, TVs, UEFI firmware and every OS; files are limited to 4 GB each.",
                UsbFileSystem.Ntfs => "Windows only (read-only on macOS); permissions and journaling.",
                _ => "Works on Windows, macOS and Linux with files of any size."
            }), "g", facts);
    }

    /// <summary>
    /// Writes a plain-text report of the run; returns its path, or null when it could not be written.
    /// </summary>
    private string? WriteReport(string operation, UsbDrive drive, string title, string text, List<FactRow> facts)
    {
        try
        {
            Directory.CreateDirectory(ReportFolder);
            // An empty label falls back to "usb", and invalid file-name characters become '_'. The
            // stamp includes seconds, so two runs a minute apart get different files.
            var stem = new string((string.IsNullOrWhiteSpace(drive.Label) ? "usb" : drive.Label)
                .Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray());
            var path = Path.Combine(ReportFolder, $"usb-lab-{stem}-{DateTime.Now:yyyyMMdd-HHmmss}.txt");

            var lines = new System.Text.StringBuilder();
            lines.AppendLine("BELVIRA USB LAB REPORT");
            lines.AppendLine(CultureInfo.InvariantCulture, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} · {Environment.MachineName}");
            lines.AppendLine();
            lines.AppendLine(CultureInfo.InvariantCulture, $"Operation : {operation}");
            // The serial is written with the X8 format, as eight hex digits.
            lines.AppendLine(CultureInfo.InvariantCulture, $"Drive     : {drive.DisplayName} · {drive.DeviceName} · {drive.Bus} · serial {drive.SerialNumber:X8}");
            lines.AppendLine(CultureInfo.InvariantCulture, $"Capacity  : {ByteFormatter.Format(drive.TotalBytes, 2)} · {drive.FileSystem}");
            lines.AppendLine();
            lines.AppendLine(CultureInfo.InvariantCulture, $"Result    : {title}");
            lines.AppendLine(CultureInfo.InvariantCulture, $"            {text}");
            lines.AppendLine();
            foreach (var f in facts) lines.AppendLine(CultureInfo.InvariantCulture, $"{f.Label,-18}: {f.Value}");
            // The device facts from the last inspection go in only when an inspection produced
            // some.
            if (Facts.Count > 0)
            {
                lines.AppendLine();
                lines.AppendLine("DEVICE");
                foreach (var f in Facts) lines.AppendLine(CultureInfo.InvariantCulture, $"{f.Label,-18}: {f.Value}");
            }
            lines.AppendLine();
            lines.AppendLine("LOG");
            // Log is newest-first, so it is reversed to write the entries oldest-first.
            foreach (var line in Log.Reverse()) lines.AppendLine(line);

            File.WriteAllText(path, lines.ToString());
            return path;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _logger.LogWarning(ex, "Could not write the USB Lab report");
            return null;
        }
    }

    /// <summary>
    /// Raises an in-app alert for a run that touched <paramref name="drive"/>. Best-effort.
    /// </summary>
    private static void Alert(AlertSeverity severity, string evt, string title, UsbDrive drive, string text, List<FactRow> facts)
    {
        try
        {
            // Resolving the service from the app throws InvalidOperationException when there is no
            // running app; that case is swallowed below.
            var alerts = App.GetService<Privilix.App.Services.AlertService>();
            alerts.Publish(new Alert
            {
                Event = evt, Severity = severity, Title = title,
                Facts = new List<AlertFact> { new("Drive", $"{drive.DisplayName} · {drive.DeviceName}") }
                    .Concat(facts.Take(5).Select(f => new AlertFact(f.Label, f.Value))).ToList(),
                Detail = text
            });
        }
        catch (InvalidOperationException)
        {
            // No running app (a test, or shutdown) — nowhere to publish to.
        }
    }
}
