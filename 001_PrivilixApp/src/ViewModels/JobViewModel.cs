/*
 * Turns one background job (clone, deletion, archive, copy to USB or restore) into observable
 * dashboard state, using the MVVM Toolkit's generated properties and commands. Each constructor
 * fixes the captions, byte totals and step list from its plan. Progress reports enter through
 * Apply. It switches phases (EndPhase times the old one, EnterPhase marks the steps), keeps
 * counters from going backwards, samples throughput and then calls Refresh to rebuild every
 * derived text. Tick refreshes between reports. A Complete overload or Fail times the last phase,
 * sets the closing texts and raises Finished, and reports after that are ignored. The pause and
 * cancel commands drive the job's PauseController and CancellationTokenSource.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using Privilix.App.ViewModels;
using Privilix.Core.Cloning;
using Privilix.Core.Deletion;
using Privilix.Core.Jobs;
using Privilix.Core.Packaging;
using Privilix.Core.Utilities;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Privilix.App.ViewModels;

/// <summary>
/// The live view of one running operation: cloning, deletion, archiving, copying to USB or
/// restoring. Bound to the Jobs dashboard.
/// </summary>
public sealed partial class JobViewModel : ObservableObject
{
    /// <summary>
    /// Used only to turn a clone's byte counts into chunk counts: 8 × 1,048,576 = 8,388,608 bytes.
    /// Counts round up, so a 20 MiB disk is (20 + 7) / 8 = 3 chunks.
    /// </summary>
    private const long ChunkBytes = 8L * 1_048_576;

    /// <summary>
    /// Total bytes the primary stream phase (copy, erase, compress or extract) moves. It is the
    /// denominator for that phase's progress, and CopiedBytes is pinned to it once verify starts or
    /// the job finishes.
    /// </summary>
    private readonly long _primaryTotal;
    /// <summary>
    /// Total bytes the verify phase reads. For a delete this is the erase size of one pass, which
    /// Refresh also uses as the size of a single pass.
    /// </summary>
    private readonly long _verifyTotal;
    /// <summary>
    /// Start time of each phase entered. EnterPhase overwrites the entry on re-entry, and
    /// PhaseSpans orders the entries by time for the timeline.
    /// </summary>
    private readonly Dictionary<JobPhase, DateTimeOffset> _phaseStart = new();
    /// <summary>
    /// Duration of each phase, written once by EndPhase. AverageBps falls back on it when a phase
    /// produced no throughput samples.
    /// </summary>
    private readonly Dictionary<JobPhase, double> _phaseSeconds = new();
    /// <summary>
    /// Starts at MinValue, so the first report that carries a positive rate always adds a sample.
    /// </summary>
    private DateTimeOffset _lastSample = DateTimeOffset.MinValue;
    /// <summary>
    /// Retry count when the previous sample was taken, so a new sample can be flagged when retries
    /// grew in between.
    /// </summary>
    private int _retriesAtLastSample;
    /// <summary>
    /// Set by Finish or Fail. It freezes ElapsedSeconds, so the clock stops at the moment the job
    /// ended.
    /// </summary>
    private DateTimeOffset? _finishedAt;
    /// <summary>
    /// Latest estimate from the worker, kept across reports that carry none. It is only used while
    /// a stream or verify phase runs.
    /// </summary>
    private TimeSpan? _lastEta;

    /// <summary>
    /// Fixed time added to the worker's estimate for the step after the stream: registering for
    /// non-delete jobs, and the next constant (cleanup) for deletes.
    /// </summary>
    private static readonly TimeSpan RegisterEstimate = TimeSpan.FromSeconds(10);
    private static readonly TimeSpan CleanupEstimate = TimeSpan.FromSeconds(3);

    /// <summary>
    /// A clone job. Captions, totals and steps are fixed here from the plan and never change; only
    /// the observable properties move afterwards.
    /// </summary>
    public JobViewModel(Guid id, ClonePlan plan)
    {
        ArgumentNullException.ThrowIfNull(plan);

        Id = id;
        Kind = JobKind.Clone;
        Title = $"Clone · {plan.SourceName} → {plan.Request.NewName}";
        Subtitle = plan.Request.DestinationFolder;
        SourceName = plan.SourceName;
        DestName = plan.Request.NewName;

        // A plan with no files copies configuration only, and the arc labels say so instead of
        // naming a disk.
        var firstFile = plan.Files.FirstOrDefault();
        SourceFile = firstFile?.SourceName ?? "(configuration only)";
        DestFile = firstFile?.DestinationName ?? "(configuration only)";
        SourceFolder = firstFile is not null ? Path.GetDirectoryName(firstFile.SourcePath) ?? string.Empty : string.Empty;
        // Falls back to the requested destination folder when there is no file or its path has no
        // directory part.
        DestFolder = firstFile is not null
            ? Path.GetDirectoryName(firstFile.DestinationPath) ?? plan.Request.DestinationFolder
            : plan.Request.DestinationFolder;
        DestinationRoot = plan.Request.DestinationFolder;

        TotalBytes = plan.TotalBytes;
        // A clone copies the whole plan once and verifies it once, so both totals equal
        // TotalBytes.
        _primaryTotal = plan.TotalBytes;
        _verifyTotal = plan.TotalBytes;
        DiskCount = plan.Files.Count;
        // Ceiling division per file, so each file's partial last chunk counts. Files of 20 MiB and
        // 8 MiB give 3 + 1 = 4 chunks.
        TotalChunks = (int)plan.Files.Sum(f => (f.Bytes + ChunkBytes - 1) / ChunkBytes);
        Verify = plan.Request.VerifyCopy;
        SourceDetail = $"{DiskCount} disk(s) · {ByteFormatter.Format(TotalBytes)} · read only";

        HeaderCaption = "XEROGENT · JOBS · COLD CLONE";
        SourceCaption = "SOURCE · READ ONLY";
        DestCaption = "DESTINATION · NEW VM";
        PrimaryLegend = "COPY";
        IntegrityCaption = "INTEGRITY";
        DoneTitle = "MISSION COMPLETE";
        ArrowGlyph = "➜";
        SourceIoLabel = "READ";
        DestDetail = "Waiting for preflight";

        // Step numbers are 1-based. Later steps use Steps.Count + 1, so the numbering stays
        // contiguous whether or not Verify is added.
        Steps.Add(new JobStepViewModel(1, "Preflight", "\uE9D5", JobPhase.Preflight));
        Steps.Add(new JobStepViewModel(2, "Copy", "\uE8C8", JobPhase.Copy));
        if (Verify) Steps.Add(new JobStepViewModel(3, "Verify", "\uEA18", JobPhase.Verify));
        Steps.Add(new JobStepViewModel(Steps.Count + 1, "Register", "\uE7F8", JobPhase.Register));

        // Every constructor ends this way: start time, Queued state and phase, and the pause
        // subscription that keeps IsPaused in sync.
        StartedAt = DateTimeOffset.Now;
        State = JobState.Queued;
        Phase = JobPhase.Queued;
        StatusText = "Queued";
        Pause.Changed += OnPauseChanged;
    }

    /// <summary>
    /// A deletion job: unregistering the VM and, depending on the method, overwriting and
    /// removing its files.
    /// </summary>
    public JobViewModel(Guid id, DeletePlan plan)
    {
        ArgumentNullException.ThrowIfNull(plan);

        Id = id;
        Kind = JobKind.Delete;
        DeletePlan = plan;

        // The short method name is both the title prefix and the destination name, and it is the
        // destination legend when nothing is overwritten.
        var method = DeletePlanner.ShortName(plan.Method);
        Title = $"{method} · {plan.VmName}";
        Subtitle = plan.ConfigurationLocation;
        SourceName = plan.VmName;
        DestName = method;

        // The file being worked on now, for the SOURCE arc. More useful than the .vmcx, which
        // is usually the first entry of the plan.
        var removed = plan.Files.Where(f => f.IsRemoved).ToList();
        // Prefers the first removed file whose kind sorts at or before VirtualDisk in the enum,
        // then any removed file. With nothing removed, the label reads "(no files)".
        var firstFile = removed.FirstOrDefault(f => f.Kind <= DeletionFileKind.VirtualDisk) ?? removed.FirstOrDefault();
        SourceFile = firstFile?.Name ?? "(no files)";
        SourceFolder = plan.ConfigurationLocation;
        DestinationRoot = plan.ConfigurationLocation;

        TotalBytes = plan.RemoveBytes;
        // Overwriting writes the whole set once per pass, so that is the meaningful total;
        // deleting has passes == 0 and writes nothing.
        _primaryTotal = plan.Passes.Count > 0 ? plan.WriteBytes : plan.RemoveBytes;
        // For a delete the verify total is the erase size of one pass. Refresh divides by it when
        // splitting CopiedBytes into the current pass.
        _verifyTotal = plan.EraseBytes;
        // For a delete, TotalChunks counts files to remove, not chunks. The Shred progress and the
        // files readout divide by it.
        DiskCount = plan.RemoveCount;
        TotalChunks = plan.RemoveCount;
        Verify = plan.Verify;
        // The kept note is added only when files are kept. For example, 3 removed and 1 kept reads
        // "3 file(s) · <size> · 1 kept".
        SourceDetail = $"{plan.RemoveCount} file(s) · {ByteFormatter.Format(plan.RemoveBytes)}" +
                       (plan.KeepCount > 0 ? $" · {plan.KeepCount} kept" : string.Empty);

        // The destination legend: the patterns the files are overwritten with, or the method
        // when nothing is overwritten.
        var erasing = plan.Passes.Count > 0;
        // Lists the patterns in pass order. For example, Zeros then Ones then another pattern
        // gives "0x00 → 0xFF → random".
        DestFile = erasing
            ? string.Join(" → ", plan.Passes.Select(PatternShort))
            : DeletePlanner.ShortName(plan.Method);
        // When overwriting, the folder line names the stream the passes are written from.
        // Otherwise it holds the method's standard text from DeletePlanner.
        DestFolder = erasing ? "SplitMix64 counter stream" : DeletePlanner.Standard(plan.Method);

        // Three cases: any pass at all means secure erase; otherwise DeleteVm reads "delete" and
        // every other method reads "remove".
        HeaderCaption = "XEROGENT · JOBS · " + (erasing
            ? "SECURE ERASE"
            : plan.Method == DeleteMethod.DeleteVm ? "DELETE VM" : "REMOVE VM");
        SourceCaption = erasing ? "TARGET · BEING DESTROYED" : "TARGET · VIRTUAL MACHINE";
        // The plural suffix is added for any count but one: 1 PASS, 3 PASSES.
        DestCaption = erasing
            ? $"ERASE ENGINE · {plan.Passes.Count} PASS{(plan.Passes.Count == 1 ? string.Empty : "ES")}"
            : "DELETE ENGINE";
        PrimaryLegend = "ERASE";
        IntegrityCaption = "DESTROYED";
        DoneTitle = erasing ? "DATA DESTROYED" : plan.Method == DeleteMethod.DeleteVm ? "VM DELETED" : "VM REMOVED";
        ArrowGlyph = "✕";
        SourceIoLabel = erasing ? "OVERWRITE" : "DELETE";
        DestDetail = erasing
            ? $"Fresh key per pass · {ByteFormatter.Format(_verifyTotal)} per pass"
            : "Waiting for preflight";

        // Steps for a delete are Preflight and Unregister, then Erase only when there are passes,
        // Verify when asked, and Shred last. With 3 passes and verify that makes five steps.
        Steps.Add(new JobStepViewModel(1, "Preflight", "\uE9D5", JobPhase.Preflight));
        Steps.Add(new JobStepViewModel(2, "Unregister", "\uE77A", JobPhase.Unregister));
        if (erasing)
        {
            Steps.Add(new JobStepViewModel(
                Steps.Count + 1,
                plan.Passes.Count > 1 ? $"Erase ×{plan.Passes.Count}" : "Erase",
                "\uE75C",
                JobPhase.Erase));
        }
        if (Verify) Steps.Add(new JobStepViewModel(Steps.Count + 1, "Verify", "\uEA18", JobPhase.Verify));
        // The last step is labelled Clean up when nothing is overwritten, but it is the Shred
        // phase either way.
        Steps.Add(new JobStepViewModel(Steps.Count + 1, erasing ? "Shred" : "Clean up", "\uE74D", JobPhase.Shred));

        StartedAt = DateTimeOffset.Now;
        State = JobState.Queued;
        Phase = JobPhase.Queued;
        StatusText = "Queued";
        Pause.Changed += OnPauseChanged;
    }

    public Guid Id { get; }
    public JobKind Kind { get; }
    public bool IsClone => Kind == JobKind.Clone;
    public bool IsDelete => Kind == JobKind.Delete;
    public DeletePlan? DeletePlan { get; }
    /// <summary>
    /// The commands toggle this, and its Changed event feeds IsPaused through OnPauseChanged.
    /// </summary>
    public PauseController Pause { get; } = new();
    /// <summary>
    /// Cancel signals this. It is internal, so the token is reachable only inside this assembly.
    /// </summary>
    internal CancellationTokenSource Cancellation { get; } = new();

    public string Title { get; }
    public string Subtitle { get; }
    public string SourceName { get; }
    public string DestName { get; }
    public string SourceFolder { get; }
    public string DestFolder { get; }
    /// <summary>Where the final, verified writes land; used to find the disk to pace.</summary>
    public string DestinationRoot { get; }
    public string SourceDetail { get; }
    /// <summary>
    /// Shown size of the job. For a delete it is the bytes removed, which can differ from the
    /// primary total when files are overwritten several times.
    /// </summary>
    public long TotalBytes { get; }
    public int DiskCount { get; }
    /// <summary>
    /// Chunks for a clone, and files for every other kind. The readouts and the Shred progress
    /// divide by it.
    /// </summary>
    public int TotalChunks { get; }
    /// <summary>
    /// Decides whether a Verify step exists, whether VerifiedBytes is filled at finish, and the
    /// verify wording of the closing texts.
    /// </summary>
    public bool Verify { get; }
    public DateTimeOffset StartedAt { get; }
    /// <summary>
    /// Local start time as hours, minutes and seconds after "started".
    /// </summary>
    public string StartedText => $"started {StartedAt.LocalDateTime:HH:mm:ss}";

    public string HeaderCaption { get; }
    public string SourceCaption { get; }
    public string DestCaption { get; }
    public string PrimaryLegend { get; }
    public string IntegrityCaption { get; }
    public string DoneTitle { get; }
    public string ArrowGlyph { get; }

    /// <summary>
    /// Only the constructors add steps. Later code changes each step's state and time text, never
    /// the collection.
    /// </summary>
    public ObservableCollection<JobStepViewModel> Steps { get; } = new();
    /// <summary>
    /// Throughput history for the chart; Apply drops the oldest entries beyond 2400.
    /// </summary>
    public ObservableCollection<ThroughputSample> Samples { get; } = new();
    /// <summary>
    /// Log lines; AddLog keeps only the newest 500.
    /// </summary>
    public ObservableCollection<JobLogLine> Log { get; } = new();

    /// <summary>
    /// PhaseEntered fires from EnterPhase. PassStarted fires once per new erase pass, and
    /// RetryOccurred when the retry count grows. Finished carries true from a Complete overload and
    /// false from Fail.
    /// </summary>
    public event EventHandler<JobPhase>? PhaseEntered;
    public event EventHandler<int>? PassStarted;
    public event EventHandler? RetryOccurred;
    public event EventHandler<bool>? Finished;

    // ---- Observable state -------------------------------------------------

    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsActive), nameof(IsFinished), nameof(IsCompleted), nameof(IsFailed), nameof(IsAborted), nameof(IsCloneDone), nameof(IsDeleteDone), nameof(IsVmResultDone), nameof(IsArchiveDone), nameof(IsUsbDone))]
    [NotifyCanExecuteChangedFor(nameof(TogglePauseCommand), nameof(CancelCommand))]
    public partial JobState State { get; private set; }

    /// <summary>
    /// This and the properties below have private setters, so only Apply, the Complete overloads,
    /// Fail, Finish and Refresh move them.
    /// </summary>
    [ObservableProperty] public partial JobPhase Phase { get; private set; }
    /// <summary>
    /// Only rises while the job runs, because Apply keeps the maximum. Finish sets it to 1.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(PercentText))] public partial double Overall { get; private set; }
    /// <summary>
    /// Position along the whole step list from 0 to 1, computed in Refresh.
    /// </summary>
    [ObservableProperty] public partial double QuestFraction { get; private set; }
    [ObservableProperty] public partial string PhaseLabel { get; private set; } = "PREFLIGHT";
    [ObservableProperty] public partial string StatusText { get; private set; } = string.Empty;
    /// <summary>
    /// Mirrors Pause.IsPaused, and the pause button's label and glyph follow it.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(PauseLabel), nameof(PauseGlyph))] public partial bool IsPaused { get; private set; }

    [ObservableProperty] public partial string SourceFile { get; private set; } = string.Empty;
    [ObservableProperty] public partial string DestFile { get; private set; } = string.Empty;

    /// <summary>
    /// Running total of the primary stream. For a multi-pass erase it spans all passes so far.
    /// </summary>
    [ObservableProperty] public partial long CopiedBytes { get; private set; }
    [ObservableProperty] public partial long VerifiedBytes { get; private set; }
    /// <summary>
    /// Current erase pass, 1-based. It stays 0 until the first Erase report and only moves forward.
    /// </summary>
    [ObservableProperty] public partial int Pass { get; private set; }
    [ObservableProperty] public partial int PassCount { get; private set; }
    [ObservableProperty] public partial int FilesDone { get; private set; }

    [ObservableProperty] public partial double ReadFraction { get; private set; }
    [ObservableProperty] public partial double WriteFraction { get; private set; }
    [ObservableProperty] public partial bool IsVerifyStage { get; private set; }
    [ObservableProperty] public partial bool SourceActive { get; private set; }
    [ObservableProperty] public partial bool DestActive { get; private set; }

    [ObservableProperty] public partial string ReadRateText { get; private set; } = "—";
    [ObservableProperty] public partial string WriteRateText { get; private set; } = "—";
    [ObservableProperty] public partial string SourceIoLabel { get; private set; } = "READ";
    [ObservableProperty] public partial string WriteLabel { get; private set; } = "WRITE";
    [ObservableProperty] public partial string DestDetail { get; private set; } = string.Empty;
    /// <summary>
    /// Changes only during stream and verify phases, and only with a positive rate. A report with
    /// no rate keeps the previous value.
    /// </summary>
    [ObservableProperty] public partial double RateBps { get; private set; }
    /// <summary>
    /// Highest reported rate in GB/s, on the 1e9 scale.
    /// </summary>
    [ObservableProperty] public partial double PeakGbps { get; private set; }

    [ObservableProperty] public partial string ThroughputValue { get; private set; } = "0.00";
    [ObservableProperty] public partial string ThroughputSub { get; private set; } = "peak —";
    [ObservableProperty] public partial string EtaText { get; private set; } = "--:--";
    [ObservableProperty] public partial string EtaSub { get; private set; } = "smoothed estimate";
    [ObservableProperty] public partial string ElapsedText { get; private set; } = "00:00";
    [ObservableProperty] public partial string ChunksText { get; private set; } = "0";
    [ObservableProperty] public partial string IntegritySub { get; private set; } = "xxHash3-128 streaming";
    [ObservableProperty] public partial string GaugeDetail { get; private set; } = "Starting…";
    [ObservableProperty] public partial string CurrentFile { get; private set; } = string.Empty;
    [ObservableProperty] public partial int Retries { get; private set; }

    /// <summary>
    /// 0 when idle. Non-delete jobs use 1 for the stream and 2 for verify; deletes use 3 and 4 for
    /// the same.
    /// </summary>
    [ObservableProperty] public partial int StreamMode { get; private set; }
    [ObservableProperty] public partial double StreamIntensity { get; private set; }
    /// <summary>
    /// Chart range in seconds, never below 30; Refresh recomputes it.
    /// </summary>
    [ObservableProperty] public partial double ChartDomainSeconds { get; private set; } = 60;
    [ObservableProperty] public partial string ResultMessage { get; private set; } = string.Empty;

    // The closing readout: three value + label pairs. Fixed at completion time: each rate is
    // an average over the whole phase, so it does not need refreshing.
    [ObservableProperty] public partial string CopyAvgText { get; private set; } = "—";
    [ObservableProperty] public partial string VerifyAvgText { get; private set; } = "—";
    [ObservableProperty] public partial string Stat1Value { get; private set; } = string.Empty;
    [ObservableProperty] public partial string Stat1Label { get; private set; } = string.Empty;
    [ObservableProperty] public partial string Stat2Value { get; private set; } = string.Empty;
    [ObservableProperty] public partial string Stat2Label { get; private set; } = string.Empty;
    [ObservableProperty] public partial string Stat3Value { get; private set; } = string.Empty;
    [ObservableProperty] public partial string Stat3Label { get; private set; } = string.Empty;

    /// <summary>
    /// Uses the current time until _finishedAt is set, then stays at the end time.
    /// </summary>
    public double ElapsedSeconds => ((_finishedAt ?? DateTimeOffset.Now) - StartedAt).TotalSeconds;
    public bool IsActive => !State.IsTerminal();
    public bool IsFinished => State.IsTerminal();
    public bool IsCompleted => State == JobState.Completed;
    /// <summary>Completed clone: shows the compare sheet. Same shape as <see cref="IsDeleteDone"/>.</summary>
    public bool IsCloneDone => IsCompleted && IsClone;
    /// <summary>Completed cleanup: shows the "results" panel instead of the clone's VM comparison.</summary>
    public bool IsDeleteDone => IsCompleted && IsDelete;
    public bool IsFailed => State == JobState.Failed;
    public bool IsAborted => State == JobState.Aborted;
    /// <summary>
    /// One decimal place: an Overall of 0.4567 shows as 45.7%.
    /// </summary>
    public string PercentText => $"{Overall * 100:0.0}%";
    public string PauseLabel => IsPaused ? "RESUME" : "PAUSE";
    public string PauseGlyph => IsPaused ? "\uE768" : "\uE769";
    public string ChunksTotalText => $"/ {TotalChunks:N0} chunks";
    public DeleteResult? DeleteResult { get; private set; }
    /// <summary>Filled in once the job has created a VM, so the page can point the user at it.</summary>
    public string? ResultVmName { get; private set; }
    public Guid? ResultVmId { get; private set; }
    public string? ResultLocation { get; private set; }

    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasReport))]
    public partial string? ReportPath { get; set; }
    /// <summary>
    /// True once the public ReportPath setter has been given a non-empty string.
    /// </summary>
    public bool HasReport => !string.IsNullOrEmpty(ReportPath);

    public CloneResult? Result { get; private set; }

    /// <summary>
    /// Phases whose progress comes from CopiedBytes. Refresh treats them as write phases.
    /// </summary>
    private bool IsStreamPhase => Phase is JobPhase.Copy or JobPhase.Erase or JobPhase.Compress or JobPhase.Extract;

    private string CurrentPattern => DeletePlan?.Passes is { Count: > 0 } passes && Pass > 0
        ? DeletePlanner.PatternName(passes[Math.Min(Pass, passes.Count) - 1])
        : "random";

    /// <summary>
    /// Pattern of the current pass. A Pass beyond the plan's count is clamped, so with 3 passes and
    /// Pass 5 the index is min(5, 3) − 1 = 2. Before the first pass, or without passes, it reads
    /// random.
    /// </summary>
    private string CurrentPatternShort => DeletePlan?.Passes is { Count: > 0 } passes && Pass > 0
        ? PatternShort(passes[Math.Min(Pass, passes.Count) - 1])
        : "random";

    // ---- Package work (archive / USB copy / restore) -----------------------

    public ArchivePlan? ArchivePlan { get; }
    public UsbCopyPlan? UsbPlan { get; }
    public RestorePlan? RestorePlan { get; }
    /// <summary>
    /// Kind flags. The Done flags combine them with IsCompleted and are re-notified whenever State
    /// changes.
    /// </summary>
    public bool IsArchive => Kind == JobKind.Archive;
    public bool IsUsb => Kind == JobKind.UsbCopy;
    public bool IsRestore => Kind == JobKind.Restore;
    /// <summary>Cloned and restored jobs both end in a registered VM, which the Jobs page links to.</summary>
    public bool CreatesVm => IsClone || IsRestore;
    public bool IsVmResultDone => IsCompleted && CreatesVm;
    public bool IsArchiveDone => IsCompleted && IsArchive;
    public bool IsUsbDone => IsCompleted && IsUsb;
    public ArchiveResult? ArchiveResult { get; private set; }
    public UsbCopyResult? UsbResult { get; private set; }
    public RestoreResult? RestoreResult { get; private set; }

    /// <summary>The drive has gone; the cockpit shows a reconnect prompt instead of the arc.</summary>
    [ObservableProperty] public partial bool IsWaitingForDevice { get; private set; }
    /// <summary>
    /// Raised by ApplyDevice only when the waiting flag actually changes, with the new value.
    /// </summary>
    public event EventHandler<bool>? DeviceWaitingChanged;

    /// <summary>The drive asked for a breather and the copy slowed down.</summary>
    [ObservableProperty] public partial bool IsPacing { get; private set; }
    /// <summary>
    /// Same as above for pacing: raised only on a change, with the new value.
    /// </summary>
    public event EventHandler<bool>? PacingChanged;

    /// <summary>Most recent write latency of the destination drive; drives the arc text.</summary>
    [ObservableProperty] public partial double LatencyMs { get; private set; }
    /// <summary>
    /// Only grows: ApplyDevice and the archive and USB completions take the larger of the shown and
    /// reported counts.
    /// </summary>
    [ObservableProperty] public partial int Reconnects { get; private set; }

    /// <summary>Bytes actually written to the drive (USB copy) or in the finished archive.</summary>
    [ObservableProperty] public partial long CompressedBytes { get; private set; }
    /// <summary>
    /// Unit for ThroughputValue; SplitRate picks GB/s or MB/s.
    /// </summary>
    [ObservableProperty] public partial string ThroughputUnit { get; private set; } = "GB/s";
    [ObservableProperty] public partial string TipText { get; private set; } = string.Empty;

    public void Complete(ArchiveResult result)
    {
        // Finish runs before AverageText so the compress and verify durations are recorded for the
        // fallback. It also sets State to Completed, which Refresh needs for the done texts.
        ArgumentNullException.ThrowIfNull(result);

        ArchiveResult = result;
        CompressedBytes = result.ArchiveBytes;
        Reconnects = Math.Max(Reconnects, result.Reconnects);
        Finish();
        CopyAvgText = AverageText(JobPhase.Compress);
        VerifyAvgText = AverageText(JobPhase.Verify);
        Refresh();

        // The share of the VM's size that the archive takes up.
        var kept = TotalBytes > 0 ? (double)result.ArchiveBytes / TotalBytes : result.Ratio;
        // Example: a 40 GB VM packed to 12 GB gives 12 / 40 = 30%. When TotalBytes is 0 the
        // result's own ratio is used instead.
        ResultMessage = $"{result.VmName} is packed into {Path.GetFileName(result.Path)}: {ByteFormatter.Format(TotalBytes)} → " +
                        $"{ByteFormatter.Format(result.ArchiveBytes)} ({kept:P0} of the VM)" +
                        (result.Verified ? ", read back and verified." : ".") +
                        (result.CompactionSavedBytes > 0
                            ? $" Compaction reclaimed {ByteFormatter.Format(result.CompactionSavedBytes)} of that before compressing."
                            : string.Empty);
        Stat1Value = ByteFormatter.Format(result.ArchiveBytes);
        Stat1Label = $"archive · {kept:P0} of the VM";
        // Clamped at zero, so an archive larger than the VM shows 0 rather than a negative saving.
        Stat2Value = ByteFormatter.Format(Math.Max(0, TotalBytes - result.ArchiveBytes));
        Stat2Label = "smaller than the VM";
        Stat3Value = ElapsedText;
        Stat3Label = result.Verified ? "verified · every chunk" : "not verified";
        // Puts DoneTitle in sentence case, so ARCHIVE READY becomes "Archive ready".
        AddLog($"{char.ToUpperInvariant(DoneTitle.ToLowerInvariant()[0]) + DoneTitle.ToLowerInvariant()[1..]} in {ByteFormatter.FormatDuration(result.Elapsed)}.", LogKind.Ok);
        // Finished is raised last, after every readout is final.
        RaiseFinished();
    }

    public void Complete(UsbCopyResult result)
    {
        ArgumentNullException.ThrowIfNull(result);

        UsbResult = result;
        Reconnects = Math.Max(Reconnects, result.Reconnects);
        Finish();
        // The speed comes from the compress phase in archive mode and from the copy phase
        // otherwise, matching the step the USB constructor added.
        CopyAvgText = AverageText(result.Mode == UsbCopyMode.Archive ? JobPhase.Compress : JobPhase.Copy);
        VerifyAvgText = AverageText(JobPhase.Verify);
        Refresh();

        // Each clause appears only when it applies: packed size in archive mode, the verify note,
        // the disconnect count and resumed bytes. The eject message always closes it.
        ResultMessage = $"{result.VmName} is on {UsbPlan?.Drive?.DisplayName}: {ByteFormatter.Format(result.Bytes)}" +
                        (result.Mode == UsbCopyMode.Archive ? $" packed into {ByteFormatter.Format(result.BytesWritten)}" : " as a ready-to-use VM folder") +
                        (result.Verified ? ", read back from the drive and verified." : ".") +
                        (result.Reconnects > 0
                            ? $" The drive disconnected {result.Reconnects} time(s); the copy resumed each time without starting over."
                            : string.Empty) +
                        (result.ResumedBytes > 0 ? $" {ByteFormatter.Format(result.ResumedBytes)} was resumed from an earlier run." : string.Empty) +
                        $" {result.EjectMessage}";
        Stat1Value = ByteFormatter.Format(result.Bytes);
        Stat1Label = result.Verified ? "on the drive · verified" : "on the drive";
        Stat2Value = CopyAvgText;
        Stat2Label = "average speed";
        // Invariant culture keeps the count free of locale formatting. A count of 1 reads
        // "disconnect survived"; any other count reads "disconnects survived".
        Stat3Value = result.Reconnects.ToString(System.Globalization.CultureInfo.InvariantCulture);
        Stat3Label = result.Reconnects == 1 ? "disconnect survived" : "disconnects survived";
        AddLog($"Copy to USB finished in {ByteFormatter.FormatDuration(result.Elapsed)}.", LogKind.Ok);
        RaiseFinished();
    }

    public void Complete(RestoreResult result)
    {
        ArgumentNullException.ThrowIfNull(result);

        // The new VM's id, name and location are stored first, so the page can point at the
        // registered VM once State turns Completed.
        RestoreResult = result;
        ResultVmId = result.NewVmId;
        ResultVmName = result.NewName;
        ResultLocation = result.Location;
        Finish();
        // PrimaryPhase resolves to Extract for an archive source and to Copy for a folder, since
        // those are the steps the restore constructor adds.
        CopyAvgText = AverageText(PrimaryPhase);
        VerifyAvgText = AverageText(JobPhase.Verify);
        Refresh();

        ResultMessage = $"{result.NewName} is registered in Hyper-V with a new ID. {ByteFormatter.Format(result.Bytes)} restored and verified." +
                        (result.Warnings.Count == 0 ? string.Empty : " " + string.Join(" ", result.Warnings));
        Stat1Value = ByteFormatter.Format(result.Bytes);
        Stat1Label = "restored · verified";
        Stat2Value = CopyAvgText;
        Stat2Label = "average speed";
        Stat3Value = ElapsedText;
        Stat3Label = "elapsed";
        AddLog($"Restore complete in {ByteFormatter.FormatDuration(result.Elapsed)}.", LogKind.Ok);
        RaiseFinished();
    }

    /// <summary>
    /// The first step that streams data. It falls back to Copy when none does, as with a delete
    /// that only removes files (steps Preflight, Unregister, Clean up).
    /// </summary>
    private JobPhase PrimaryPhase =>
        Steps.Select(s => s.Phase).FirstOrDefault(p => p is JobPhase.Copy or JobPhase.Erase or JobPhase.Compress or JobPhase.Extract, JobPhase.Copy);

    [RelayCommand(CanExecute = nameof(CanControl))]
    private void TogglePause()
    {
        // Reads the controller's own state; IsPaused follows through its Changed event.
        if (Pause.IsPaused)
        {
            Pause.Resume();
            AddLog("Resumed.", LogKind.Info);
        }
        else
        {
            Pause.Pause();
            AddLog("Paused (the current chunk finishes first).", LogKind.Warn);
        }
    }

    [RelayCommand(CanExecute = nameof(CanControl))]
    private void Cancel()
    {
        // Deletes only stop, while the other kinds roll back, and the log line says which.
        AddLog(IsDelete ? "Abort requested — finishing the current chunk, then stopping…" : "Abort requested — finishing the current chunk, then rolling back…", LogKind.Warn);
        // Resume comes before Cancel, so a paused job is no longer held by the pause when the
        // token is signalled.
        Pause.Resume();
        Cancellation.Cancel();
    }

    /// <summary>
    /// Both commands are disabled once State is terminal. State's NotifyCanExecuteChangedFor makes
    /// them re-query this on every change.
    /// </summary>
    private bool CanControl() => !State.IsTerminal();

    private void OnPauseChanged(object? sender, EventArgs e)
    {
        // Copies the controller's state and refreshes at once, so the label, rates and stream
        // animation switch without waiting for the next tick.
        IsPaused = Pause.IsPaused;
        Refresh();
    }

    // ---- Applying progress ------------------------------------------------

    /// <summary>Called on the UI thread for every report from the job's Progress&lt;T&gt;.</summary>
    public void Apply(JobProgress p)
    {
        ArgumentNullException.ThrowIfNull(p);
        // Reports arriving after a Complete or Fail are dropped, so a late report cannot change a
        // finished job.
        if (State.IsTerminal()) return;

        // A phase is entered only when it changes. Done is left to the Complete overloads, which
        // go through Finish.
        if (p.Phase != Phase && p.Phase != JobPhase.Done)
            EnterPhase(p.Phase);

        // While paused, a running or waiting report is shown as Paused; any other reported state
        // passes through unchanged.
        State = IsPaused && p.State is JobState.Running or JobState.WaitingForDevice ? JobState.Paused : p.State;
        // Progress never goes back. Fractions are clamped to 0..1 and lower values are ignored:
        // with 0.42 shown, a report of 0.40 keeps 0.42.
        Overall = Math.Max(Overall, Math.Clamp(p.OverallFraction, 0, 1));

        ApplyDevice(p);

        // PassCount follows every report that carries it. Pass moves only forward and only during
        // Erase, so repeated reports raise PassStarted once per pass.
        if (p.PassCount > 0)
        {
            PassCount = p.PassCount;
            if (p.Phase == JobPhase.Erase && p.Pass > Pass)
            {
                Pass = p.Pass;
                PassStarted?.Invoke(this, p.Pass);
            }
        }

        if (p.Phase == JobPhase.Shred)
        {
            // The files-done count only grows during Shred.
            FilesDone = Math.Max(FilesDone, p.FilesDone);
            if (!string.IsNullOrEmpty(p.CurrentFile))
            {
                CurrentFile = Path.GetFileName(p.CurrentFile);
                // The SOURCE arc labels the thing being worked on, which while shredding is the
                // file itself rather than the VM name.
                SourceFile = CurrentFile;
            }
        }

        // Stream and verify reports share BytesDone, so the branch below decides which counter it
        // feeds.
        if (p.Phase is JobPhase.Copy or JobPhase.Verify or JobPhase.Erase or JobPhase.Compress or JobPhase.Extract)
        {
            // Copy and Verify share BytesDone; the compare/hash pass writes nothing and must not
            // advance the WRITE side's tally.
            if (p.Phase is JobPhase.Copy or JobPhase.Erase or JobPhase.Compress or JobPhase.Extract)
                CopiedBytes = p.BytesDone;
            else
            {
                // In verify the primary stream is over, so its total is shown as complete and
                // BytesDone now counts verified bytes.
                CopiedBytes = _primaryTotal;
                VerifiedBytes = p.BytesDone;
            }

            // Filename only; a full path can run 120+ chars and wraps anywhere in the arc label.
            CurrentFile = Path.GetFileName(p.CurrentFile ?? string.Empty);
            // Only a delete relabels the SOURCE arc with the current file; other kinds keep their
            // constructor label.
            if (IsDelete && CurrentFile.Length > 0)
                SourceFile = CurrentFile;

            // A rate of zero or less leaves the last rate and the peak untouched.
            if (p.ThroughputBytesPerSecond > 0)
            {
                RateBps = p.ThroughputBytesPerSecond;
                PeakGbps = Math.Max(PeakGbps, p.ThroughputBytesPerSecond / 1e9);
            }
            // A report without an estimate keeps the previous one.
            if (p.EstimatedRemaining is { } eta) _lastEta = eta;
            // Retries is a running count. The event and the log line fire once per increase, not
            // once per report.
            if (p.Retries > Retries)
            {
                Retries = p.Retries;
                RetryOccurred?.Invoke(this, EventArgs.Empty);
                AddLog($"Transient I/O error recovered (retry {Retries}). {(IsDelete ? "The chunk was written again." : "Data is safe.")}", LogKind.Warn);
            }

            var now = DateTimeOffset.Now;
            // Adds a sample at most every 500 ms and only with a positive rate. A sample taken
            // while paused records 0 GB/s, and the flag marks retries since the previous sample.
            if (now - _lastSample >= TimeSpan.FromMilliseconds(500) && p.ThroughputBytesPerSecond > 0)
            {
                _lastSample = now;
                Samples.Add(new ThroughputSample(ElapsedSeconds, IsPaused ? 0 : p.ThroughputBytesPerSecond / 1e9, p.Phase, Retries > _retriesAtLastSample));
                _retriesAtLastSample = Retries;
                while (Samples.Count > 2400) Samples.RemoveAt(0);
            }
        }

        // An empty message keeps the previous status text.
        if (!string.IsNullOrEmpty(p.Message)) StatusText = p.Message;
        Refresh();
    }

    /// <summary>Called independently of job events, so the elapsed clock stays live.</summary>
    public void Tick()
    {
        // Terminal jobs are not refreshed, so the final texts and the frozen clock stay as
        // Complete or Fail left them.
        if (!State.IsTerminal()) Refresh();
    }

    public void AddLog(string text)
    {
        // Severity is inferred from the wording by Classify.
        AddLog(text, Classify(text));
    }

    public void AddLog(string text, LogKind kind)
    {
        Log.Add(new JobLogLine(DateTimeOffset.Now, text, kind));
        while (Log.Count > 500) Log.RemoveAt(0);
    }

    // ---- Completion -------------------------------------------------------

    public void Complete(CloneResult result)
    {
        ArgumentNullException.ThrowIfNull(result);
        Result = result;
        // Stores the new VM's id, name and location before Finish, so the link exists when State
        // turns Completed.
        RememberResult(result);
        Finish();
        CopyAvgText = AverageText(JobPhase.Copy);
        VerifyAvgText = AverageText(JobPhase.Verify);
        ResultMessage = $"{result.NewName} is registered in Hyper-V with a new ID. {ByteFormatter.Format(result.BytesCopied)} copied once" +
                        $"{(result.Verified ? " and verified byte-for-byte." : ".")}" +
                        (result.Warnings.Count == 0 ? string.Empty : " " + string.Join(" ", result.Warnings));
        // Refresh does not write the Stat fields, so setting them after it only changes when they
        // notify.
        Refresh();
        Stat1Value = ByteFormatter.Format(TotalBytes);
        Stat1Label = Verify ? "verified · hashes match" : "copied";
        Stat2Value = CopyAvgText;
        Stat2Label = "average copy speed";
        Stat3Value = ElapsedText;
        // RetryLine gives "flawless · zero retries" for 0, "1 transient error recovered" for 1 and
        // "3 transient errors recovered" for 3.
        Stat3Label = RetryLine(Retries);
        AddLog($"Mission complete in {ByteFormatter.FormatDuration(result.Elapsed)}.", LogKind.Ok);
        // Raised directly with true, to the same effect as RaiseFinished in the package
        // completions.
        Finished?.Invoke(this, true);
    }

    public void Complete(DeleteResult result)
    {
        ArgumentNullException.ThrowIfNull(result);
        DeleteResult = result;
        FilesDone = result.RemovedCount;
        // Keeps the larger of the retries already seen and those in the result.
        Retries = Math.Max(Retries, result.Retries);
        Finish();
        CopyAvgText = AverageText(JobPhase.Erase);
        VerifyAvgText = AverageText(JobPhase.Verify);
        Refresh();

        // Counts the kept files; the RemoveVm message reports them as the virtual disks left in
        // place.
        var shared = result.Files.Count(f => f.Action == DeletionAction.Keep);
        var empty = result.RemovedFolders.Count;
        // Both sentence endings close with a period whether or not folders or kept files are
        // mentioned.
        var foldersNote = empty > 0 ? $" and {empty} empty folder(s) removed." : ".";
        var keptNote = shared > 0 ? $" {shared} shared file(s) were kept." : string.Empty;

        switch (result.Method)
        {
            case DeleteMethod.RemoveVm:
                // Nothing on disk changed; the headline metric is the removal itself.
                ResultMessage = $"{result.VmName} is no longer registered in Hyper-V. Its {shared} virtual disk file(s) were kept where they are.";
                Stat1Value = "Unregistered";
                Stat1Label = "removed from Hyper-V";
                Stat2Value = shared.ToString(System.Globalization.CultureInfo.InvariantCulture);
                Stat2Label = "virtual disks kept";
                Stat3Value = ElapsedText;
                Stat3Label = "elapsed";
                break;
            case DeleteMethod.DeleteVm:
                ResultMessage = $"{result.VmName} is gone. {result.RemovedCount} file(s), {ByteFormatter.Format(result.RemovedBytes)}, were deleted without overwriting" + foldersNote + keptNote;
                Stat1Value = ByteFormatter.Format(result.RemovedBytes);
                Stat1Label = "deleted · not overwritten";
                Stat2Value = result.RemovedCount.ToString(System.Globalization.CultureInfo.InvariantCulture);
                Stat2Label = "files deleted";
                Stat3Value = ElapsedText;
                Stat3Label = "elapsed";
                break;
            // Every other method overwrites. The message names the pass count and each pattern, so
            // 3 passes reads "overwritten 3×".
            default:
                var passes = result.Passes.Count;
                var erasedFoldersNote = empty > 0 ? $"; {empty} empty folder(s) removed." : ".";
                ResultMessage = $"{result.VmName} is gone. {result.RemovedCount} file(s), {ByteFormatter.Format(result.RemovedBytes)}, were overwritten {passes}× ({string.Join(", ", result.Passes.Select(DeletePlanner.PatternName))})" +
                                (result.Verified ? ", verified byte-for-byte," : string.Empty) +
                                $" renamed and deleted{erasedFoldersNote}{keptNote}";
                Stat1Value = ByteFormatter.Format(result.RemovedBytes);
                Stat1Label = result.Verified ? $"overwritten {passes}× · verified" : $"overwritten {passes}×";
                Stat2Value = CopyAvgText;
                Stat2Label = "average erase speed";
                Stat3Value = ElapsedText;
                Stat3Label = $"{result.RemovedCount} files destroyed";
                break;
        }

        // Same sentence-case step as the archive completion: DATA DESTROYED becomes "Data
        // destroyed".
        var headline = DoneTitle.ToLowerInvariant();
        AddLog($"{char.ToUpperInvariant(headline[0])}{headline[1..]} in {ByteFormatter.FormatDuration(result.Elapsed)}.", LogKind.Ok);
        Finished?.Invoke(this, true);
    }

    /// <summary>
    /// Ends the job without success. aborted picks Aborted over Failed. EndPhase runs first so
    /// the interrupted phase's time is recorded; it marks that step Done, so the step that was
    /// running is taken before it.
    /// </summary>
    public void Fail(string message, bool aborted)
    {
        var interrupted = Steps.Where(s => s.State == StepState.Active).ToList();
        EndPhase();
        _finishedAt = DateTimeOffset.Now;
        State = aborted ? JobState.Aborted : JobState.Failed;
        // A delete is not rolled back, so its abort status has no rollback note.
        StatusText = aborted ? (IsDelete ? "Aborted" : "Aborted · rolled back") : "Failed";
        ResultMessage = message;

        // Only the step that was running turns Failed; earlier steps stay Done and later ones stay
        // Pending.
        foreach (var step in interrupted) step.State = StepState.Failed;
        Refresh();
        if (IsDelete)
            AddLog(aborted ? message : "Failed: " + message, LogKind.Warn);
        else
            AddLog(aborted ? "Aborted by user. Partial files removed; nothing registered; source unchanged." : "Failed: " + message, LogKind.Warn);
        Finished?.Invoke(this, false);
    }

    /// <summary>
    /// Singular for exactly one error: 2 gives "2 transient errors recovered".
    /// </summary>
    public static string RetryLine(int retries) => retries == 0
        ? "flawless · zero retries"
        : $"{retries} transient error{(retries == 1 ? string.Empty : "s")} recovered";

    // ---- Derivation -------------------------------------------------------

    private void Finish()
    {
        // Shared end of every successful completion. It times the last phase, freezes the clock,
        // shows both totals as reached and moves to Done and Completed. VerifiedBytes stays 0
        // without a verify step.
        EndPhase();
        _finishedAt = DateTimeOffset.Now;
        CopiedBytes = _primaryTotal;
        VerifiedBytes = Verify ? _verifyTotal : 0;
        Overall = 1;
        Phase = JobPhase.Done;
        State = JobState.Completed;
        StatusText = "Completed";
    }

    private void EnterPhase(JobPhase phase)
    {
        // Closes the phase being left first. Then the new phase's start is stamped, overwriting
        // any earlier start for that same phase.
        EndPhase();
        Phase = phase;
        _phaseStart[phase] = DateTimeOffset.Now;

        // Steps before the new one become Done, the new one Active and the rest Pending. A phase
        // with no step leaves every step as it was.
        var index = Steps.ToList().FindIndex(s => s.Phase == phase);
        if (index >= 0)
        {
            for (var i = 0; i < Steps.Count; i++)
                Steps[i].State = i < index ? StepState.Done : i == index ? StepState.Active : StepState.Pending;
        }
        PhaseEntered?.Invoke(this, phase);
    }

    private void EndPhase()
    {
        // There is nothing to time before the job starts or after it is done.
        if (Phase is JobPhase.Queued or JobPhase.Done) return;
        // A phase is timed only once. A missing start or an existing duration means it is skipped.
        if (!_phaseStart.TryGetValue(Phase, out var started) || _phaseSeconds.ContainsKey(Phase)) return;

        var seconds = (DateTimeOffset.Now - started).TotalSeconds;
        _phaseSeconds[Phase] = seconds;

        if (Steps.FirstOrDefault(s => s.Phase == Phase) is { } step)
        {
            step.State = StepState.Done;
            // The step shows the job clock at the end of the phase, not the phase length: a phase
            // starting at 30 s and running 45 s shows 75 s.
            step.TimeText = ByteFormatter.FormatDuration(TimeSpan.FromSeconds(ElapsedSecondsAt(started) + seconds));
        }
    }

    private double ElapsedSecondsAt(DateTimeOffset t) => (t - StartedAt).TotalSeconds;

    private string AverageText(JobPhase phase)
    {
        var bps = AverageBps(phase);
        // No data shows a dash instead of a zero rate.
        return bps > 0 ? ByteFormatter.FormatRate(bps) : "—";
    }

    private double AverageBps(JobPhase phase)
    {
        // Mean of the phase's positive samples, in bytes per second. Without samples it is total
        // bytes over the timed duration: 20 GB verified in 40 s gives 500 MB/s. With no duration
        // it is 0.
        var samples = Samples.Where(s => s.Phase == phase && s.Gbps > 0).ToList();
        if (samples.Count > 0) return samples.Average(s => s.Gbps) * 1e9;
        var seconds = _phaseSeconds.GetValueOrDefault(phase);
        // Verify divides its own total; every other phase uses the primary total.
        var bytes = phase == JobPhase.Verify ? _verifyTotal : _primaryTotal;
        return seconds > 0 && bytes > 0 ? bytes / seconds : 0;
    }

    /// <summary>Splits an average rate into its two header numbers; same 1000/1000 scale as ByteFormatter.FormatRate.</summary>
    private static (string Value, string Unit) SplitRate(double bps) => bps >= 1e9
        ? ((bps / 1e9).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture), "GB/s")
        : ((bps / 1e6).ToString("0", System.Globalization.CultureInfo.InvariantCulture), "MB/s");

    /// <summary>Same scale as SplitRate, for PEAK, which reads better on one line.</summary>
    private static string ShortRate(double bps)
    {
        // Example: 1.25e9 gives "1.25 GB/s" and 850e6 gives "850 MB/s".
        var (value, unit) = SplitRate(bps);
        return $"{value} {unit}";
    }

    /// <summary>
    /// Seconds from the job's start to t, the timeline's scale.
    /// </summary>
    private double Seconds(DateTimeOffset t) => (t - StartedAt).TotalSeconds;

    /// <summary>Short label for the erase-pattern legend: 0x00, 0xFF, random.</summary>
    private static string PatternShort(ErasePattern pattern) => pattern switch
    {
        ErasePattern.Zeros => "0x00",
        ErasePattern.Ones => "0xFF",
        _ => "random"
    };

    /// <summary>
    /// The phases as a sequence of segments for the timeline, with the still-running
    /// phase ended at the same instant the overview clock uses.
    /// </summary>
    public IReadOnlyList<PhaseSpan> PhaseSpans => _phaseStart
        .OrderBy(p => p.Value)
        .Select(p => new PhaseSpan(
            p.Key,
            Seconds(p.Value),
            _phaseSeconds.TryGetValue(p.Key, out var d) ? Seconds(p.Value) + d : ElapsedSeconds))
        .ToList();

    // ---- Timer tick -------------------------------------------------------

    private void Refresh()
    {
        // Rebuilds every derived text from the current fields. It runs after each report, on Tick,
        // on pause changes and at completion, and writes only observable properties.
        var finished = State.IsTerminal();
        var write = IsStreamPhase;
        var verify = Phase == JobPhase.Verify;
        // Running excludes the paused and disconnected states. Rates and activity lights show only
        // while running.
        var running = !finished && !IsPaused && !IsWaitingForDevice;
        // At least 1, so divisions by the per-pass size stay finite when the erase size is 0.
        var total = Math.Max(1, _verifyTotal);

        // Priority order: aborted, failed, paused, completed, then a package label when one
        // applies, then the plain phase name.
        PhaseLabel = IsAborted ? "ABORTED"
            : State == JobState.Failed ? "FAILED"
            : IsPaused ? "PAUSED"
            : IsCompleted ? (IsDelete ? DeleteDoneLabel() : IsClone ? "COMPLETE" : PackageDoneLabel())
            : PackagePhaseLabel() ?? Phase switch
            {
                JobPhase.Copy => "COPYING",
                JobPhase.Verify => "VERIFYING",
                JobPhase.Register => "REGISTERING",
                JobPhase.Unregister => "UNREGISTERING",
                JobPhase.Erase => PassCount > 1 ? $"ERASING · {Pass}/{PassCount}" : "ERASING",
                JobPhase.Shred => DeletePlan?.Passes.Count > 0 ? "SHREDDING" : "DELETING",
                _ => "PREFLIGHT",
            };

        var steps = Steps.ToList();
        // The current step's index; after completion it is the last step. A phase with no step
        // counts as the first.
        var index = finished && IsCompleted ? steps.Count - 1 : Math.Max(0, steps.FindIndex(s => s.Phase == Phase));
        // Progress within the current step: byte fractions for stream and verify, files for Shred,
        // a fixed half for Register and Unregister, otherwise 0.
        var currentStep = write ? (_primaryTotal > 0 ? (double)CopiedBytes / _primaryTotal : 0)
            : verify ? (_verifyTotal > 0 ? (double)VerifiedBytes / _verifyTotal : 0)
            : Phase == JobPhase.Shred && TotalChunks > 0 ? (double)FilesDone / TotalChunks
            : Phase is JobPhase.Register or JobPhase.Unregister ? 0.5 : 0.0;
        // Example: 4 steps, with copy at index 1 and half done, gives (1 + 0.5) / 3 = 0.5.
        QuestFraction = IsCompleted
            ? 1.0
            : Math.Clamp((index + currentStep) / Math.Max(1, steps.Count - 1), 0, 1);

        IsVerifyStage = verify || (IsCompleted && Verify);

        var headlineRate = ByteFormatter.FormatRate(RateBps);
        if (!IsDelete)
        {
            ReadFraction = TotalBytes > 0 ? (double)CopiedBytes / TotalBytes : 0;
            // During verify the write bar shows verified bytes; otherwise both bars track copied
            // bytes.
            WriteFraction = TotalBytes <= 0 ? 0 : IsVerifyStage ? (double)VerifiedBytes / TotalBytes : (double)CopiedBytes / TotalBytes;
            SourceActive = running && write;
            DestActive = running && (write || verify);
            WriteLabel = verify ? "RE-READ · HASH" : "WRITE";

            // Clone wording. For archive, USB and restore jobs, RefreshPackage replaces WriteLabel
            // and DestDetail right after.
            DestDetail = IsAborted ? "Removed · nothing registered"
                : IsCompleted ? $"Verified ✓ · attached to {DestName}"
                : Phase switch
                {
                    JobPhase.Copy => $"Writing · {ByteFormatter.Format(CopiedBytes)}",
                    JobPhase.Verify => $"Verifying · {ByteFormatter.Format(VerifiedBytes)}",
                    JobPhase.Register => "Verified ✓ · registering",
                    _ => $"Pre-allocating {ByteFormatter.Format(TotalBytes)}…",
                };

            StreamMode = !running ? 0 : write ? 1 : verify ? 2 : 0;
            if (!IsClone) RefreshPackage(write, verify);
        }
        else
        {
            var erasing = Phase == JobPhase.Shred;
            var multipass = DeletePlan?.Passes.Count > 0;
            // CopiedBytes counts every pass so far; this is the current pass's share.
            var written = CopiedBytes - Math.Max(0, Pass - 1) * total;

            // The read bar tracks the whole erase across passes, while the write bar tracks only
            // the current pass.
            ReadFraction = IsCompleted ? 1
                : write ? (_primaryTotal > 0 ? (double)CopiedBytes / _primaryTotal : 0)
                : verify ? (double)VerifiedBytes / total : erasing && TotalChunks > 0 ? (double)FilesDone / TotalChunks : 0;
            // Example: 10 GB per pass, pass 2 and 14 GB copied give written = 14 − 10 = 4 GB, so
            // the write bar shows 0.4.
            WriteFraction = IsCompleted ? 1 : write ? Math.Clamp((double)written / total, 0, 1) : verify ? (double)VerifiedBytes / total : 0;
            SourceActive = running && (write || verify || erasing);
            DestActive = running && (write || verify);
            // Shred and delete-only jobs read "DELETE", multi-pass jobs read "OVERWRITE", and
            // verify reads "RE-READ".
            SourceIoLabel = verify ? "RE-READ" : erasing || !multipass ? "DELETE" : "OVERWRITE";
            WriteLabel = verify ? "COMPARE" : "GENERATE";

            // During erase the legend shows the pass and its pattern. Otherwise the legend set
            // earlier is kept.
            DestFile = write && Pass > 0
                ? $"Pass {Pass}/{PassCount} · {CurrentPatternShort}"
                : verify ? "Verify · " + CurrentPatternShort : DestFile;
            DestDetail = IsAborted || State == JobState.Failed ? "Stopped · see log"
                : IsCompleted ? (Verify ? "Verified ✓ · every byte matched" : "Finished")
                : Phase switch
                {
                    JobPhase.Erase => $"Writing · {ByteFormatter.Format(Math.Max(0L, written))} of {ByteFormatter.Format(total)}",
                    JobPhase.Verify => $"Comparing · {ByteFormatter.Format(VerifiedBytes)}",
                    JobPhase.Shred => "Scrubbing names · truncating · deleting",
                    JobPhase.Unregister => "Waiting for Hyper-V to let go",
                    _ => DestDetail,
                };

            StreamMode = !running ? 0 : write ? 3 : verify ? 4 : 0;
        }
        // A rate shows only on the side that is actually moving data.
        ReadRateText = SourceActive && (write || verify) ? headlineRate : "—";
        WriteRateText = DestActive ? headlineRate : "—";
        // Scales the animation with 400 MB/s as 1: 200 MB/s gives 0.5. Rates of 1.2 GB/s and up
        // cap at 3, and anything under 120 MB/s is raised to 0.3.
        StreamIntensity = Math.Clamp(RateBps / 400_000_000, 0.3, 3);

        var elapsed = TimeSpan.FromSeconds(ElapsedSeconds);
        ElapsedText = ByteFormatter.FormatDuration(elapsed);

        // The worker's estimate covers only the stream, so the fixed time for the final step is
        // added. Register and Shred get a flat 5 s, and other phases get no estimate.
        var extra = IsDelete ? CleanupEstimate : RegisterEstimate;
        TimeSpan? etaRemaining = (write || verify) && _lastEta is { } e ? e + extra
            : (Phase is JobPhase.Register or JobPhase.Shred) ? TimeSpan.FromSeconds(5) : null;
        EtaText = IsCompleted ? "Done" : finished ? "—" : etaRemaining is null ? "--:--" : ByteFormatter.FormatDuration(etaRemaining);
        EtaSub = IsCompleted ? $"finished at {_finishedAt?.LocalDateTime:HH:mm:ss}" : "smoothed estimate";

        // TotalSeconds, not Seconds: the latter is only the 0–59s part of the timespan.
        ChartDomainSeconds = Math.Max(30, finished
            ? elapsed.TotalSeconds
            : elapsed.TotalSeconds + (etaRemaining ?? TimeSpan.FromSeconds(20)).TotalSeconds);

        // The three arc readouts. The number lines up under BPS at any realistic throughput:
        // GB/s never drops below ~1, MB/s is never more than 1000.
        if (IsCompleted && Samples.Count > 0)
        {
            // The phase average, not the instantaneous rate: the arc is done by now and never
            // yields another sample, so the final second of idle must not be what gets shown.
            var (value, unit) = SplitRate(AverageBps(PrimaryPhase));
            ThroughputValue = value;
            ThroughputUnit = unit;
            // The verify average is appended only when a verify step ran and produced a rate.
            var verifyAvg = AverageBps(JobPhase.Verify);
            ThroughputSub = "average" + (Verify && verifyAvg > 0 ? " · verify " + ShortRate(verifyAvg) : string.Empty);
        }
        else if ((write || verify) && running)
        {
            (ThroughputValue, ThroughputUnit) = SplitRate(RateBps);
        }
        else if (!IsCompleted)
        {
            (ThroughputValue, ThroughputUnit) = ("0.00", "GB/s");
        }
        else
        {
            (ThroughputValue, ThroughputUnit) = ("—", string.Empty);
        }
        // Except after a completion with samples, the sub-line shows the peak: 1.8 GB/s reads
        // "peak 1.80 GB/s".
        if (!IsCompleted || Samples.Count == 0)
            ThroughputSub = PeakGbps > 0 ? $"peak {ShortRate(PeakGbps * 1e9)}" : "peak —";

        // Chunks done for a clone, files done for a delete.
        if (IsClone)
        {
            // Chunks done come from bytes with the constructor's ceiling division, capped at the
            // total: 20 MiB copied gives 3 chunks.
            var copied = IsVerifyStage ? VerifiedBytes : CopiedBytes;
            var done = IsCompleted ? TotalChunks : (int)Math.Min(TotalChunks, (copied + ChunkBytes - 1) / ChunkBytes);
            ChunksText = done.ToString("N0", System.Globalization.CultureInfo.InvariantCulture);
            // "retry" for exactly one, "retries" for 0 or more than one.
            IntegritySub = $"of {TotalChunks:N0} · {Retries} retr{(Retries == 1 ? "y" : "ies")} recovered";
        }
        else if (IsDelete)
        {
            ChunksText = FilesDone.ToString("N0", System.Globalization.CultureInfo.InvariantCulture);
            IntegritySub = $"of {TotalChunks:N0} files · {Retries} retr{(Retries == 1 ? "y" : "ies")}";
        }

        // Compressed share of what has been read so far; it stays 0 until both counts are known.
        var ratio = CopiedBytes > 0 && CompressedBytes > 0 ? (double)CompressedBytes / CopiedBytes : 0;

        // The cockpit's center caption. Checked first so the warning always wins.
        GaugeDetail = IsWaitingForDevice
            ? "Drive disconnected\nplug it back in"
            : IsAborted ? (IsDelete || IsUsb ? "Aborted · see log" : "Rolled back · source unchanged")
            : State == JobState.Failed ? "Stopped · see log"
            : IsCompleted ? Kind switch
            {
                JobKind.Delete => DeleteDoneDetail(),
                JobKind.Archive => $"Archive ready\n{ratio:P0} of the VM",
                JobKind.UsbCopy => UsbResult?.Ejected == true ? "Verified on the drive\nsafe to remove" : "Verified on the drive",
                JobKind.Restore => "Registered\nwith a new ID",
                _ => "All phases complete",
            }
            : Phase switch
            {
                JobPhase.Compact => "Compacting virtual disks…",
                JobPhase.Compress => $"{ByteFormatter.Format(CopiedBytes)} of {ByteFormatter.Format(_primaryTotal)} packed\n{(ratio > 0 ? $"{ratio:P0} · " : string.Empty)}{EtaText} left",
                JobPhase.Extract => $"{ByteFormatter.Format(CopiedBytes)} of {ByteFormatter.Format(_primaryTotal)} extracted\n{EtaText} left",
                JobPhase.Finalize => UsbPlan?.Request.EjectWhenDone == true ? "Writing manifest\nejecting the drive…" : "Writing manifest…",
                JobPhase.Copy => $"{ByteFormatter.Format(CopiedBytes)} of {ByteFormatter.Format(_primaryTotal)}\n{EtaText} left",
                JobPhase.Erase => $"{ByteFormatter.Format(CopiedBytes)} of {ByteFormatter.Format(_primaryTotal)} written\n{EtaText} left",
                JobPhase.Verify => $"{ByteFormatter.Format(VerifiedBytes)} of {ByteFormatter.Format(_verifyTotal)} verified\n{EtaText} left",
                JobPhase.Register => "Registering the new VM with Hyper-V…",
                JobPhase.Unregister => "Unregistering from Hyper-V…",
                JobPhase.Shred => $"{FilesDone} of {TotalChunks} files\nscrubbing and deleting…",
                _ => IsDelete ? "Checking the virtual machine…" : IsUsb ? "Checking the drive…" : IsRestore ? "Reading the package…" : "Exporting configuration…",
            };
        // The tip is recomputed on every refresh, so it follows pauses, disconnects and phase
        // changes.
        TipText = Tip();
    }

    /// <summary>
    /// Without a DeletePlan the default arm applies.
    /// </summary>
    private string DeleteDoneLabel() => DeletePlan?.Method switch
    {
        DeleteMethod.RemoveVm => "REMOVED",
        DeleteMethod.DeleteVm => "DELETED",
        _ => "ERASED",
    };

    private string DeleteDoneDetail() => DeletePlan?.Method switch
    {
        DeleteMethod.RemoveVm => "Unregistered · disks kept",
        DeleteMethod.DeleteVm => "All files deleted",
        _ => Verify ? "Overwritten · verified\nall files destroyed" : "Overwritten\nall files destroyed",
    };


    /// <summary>
    /// RaiseFinished passes true through here; the clone and delete completions and Fail invoke
    /// Finished directly.
    /// </summary>
    private void FinishedRaise(bool success) => Finished?.Invoke(this, success);

    private void RaiseFinished() => FinishedRaise(true);

    private void RememberResult(CloneResult result)
    {
        ResultVmId = result.NewVmId;
        ResultVmName = result.NewName;
        ResultLocation = result.Location;
    }

    /// <summary>
    /// Order settles overlaps: the first warning list beats the success list, which beats the
    /// generic retry and failure words. So "Wrote 4 files after 1 retry" is Ok, "Copy failed" is
    /// Warn, and unmatched text is Info for known progress openings and Plain otherwise.
    /// </summary>
    private static LogKind Classify(string text)
    {
        if (text.Contains("before they could be overwritten", StringComparison.Ordinal) ||
            text.StartsWith("Aborted", StringComparison.Ordinal) ||
            text.Contains("disconnected", StringComparison.Ordinal) ||
            text.StartsWith("Write latency spiked", StringComparison.Ordinal) ||
            text.StartsWith("Fake-capacity", StringComparison.Ordinal))
        {
            return LogKind.Warn;
        }

        if (text.Contains('✓', StringComparison.Ordinal) ||
            text.StartsWith("Registered", StringComparison.Ordinal) ||
            text.StartsWith("Configuration exported", StringComparison.Ordinal) ||
            text.Contains("Completed", StringComparison.Ordinal) ||
            text.StartsWith("Erased", StringComparison.Ordinal) ||
            text.StartsWith("Unregistered", StringComparison.Ordinal) ||
            text.StartsWith("Removed empty folder", StringComparison.Ordinal) ||
            text.StartsWith("Deleted", StringComparison.Ordinal) ||
            text.Contains("is back", StringComparison.Ordinal) ||
            text.StartsWith("Latency is back", StringComparison.Ordinal) ||
            text.StartsWith("Wrote ", StringComparison.Ordinal))
        {
            return LogKind.Ok;
        }

        // Case-insensitive, so both "retry" and "Retries", and both "failed" and "Failed", match.
        if (text.Contains("retr", StringComparison.OrdinalIgnoreCase) ||
            text.StartsWith("Could not", StringComparison.Ordinal) ||
            text.Contains("failed", StringComparison.OrdinalIgnoreCase) ||
            text.Contains("Cancel", StringComparison.Ordinal))
        {
            return LogKind.Warn;
        }

        return text.StartsWith("Copying", StringComparison.Ordinal) ||
               text.StartsWith("Clone of", StringComparison.Ordinal) ||
               text.StartsWith("Importing", StringComparison.Ordinal) ||
               text.StartsWith("Exporting", StringComparison.Ordinal) ||
               text.StartsWith("Overwriting", StringComparison.Ordinal) ||
               text.StartsWith("Unregistering", StringComparison.Ordinal) ||
               text.StartsWith("Pinned", StringComparison.Ordinal) ||
               text.StartsWith("Reading back", StringComparison.Ordinal) ||
               text.StartsWith("Pass ", StringComparison.Ordinal) ||
               text.StartsWith("Target", StringComparison.Ordinal) ||
               text.StartsWith("Discarding", StringComparison.Ordinal) ||
               text.StartsWith("Compressing", StringComparison.Ordinal) ||
               text.StartsWith("Compacting", StringComparison.Ordinal) ||
               text.StartsWith("Archiving", StringComparison.Ordinal) ||
               text.StartsWith("Verifying", StringComparison.Ordinal) ||
               text.StartsWith("Checking", StringComparison.Ordinal) ||
               text.StartsWith("Keep-awake", StringComparison.Ordinal) ||
               text.StartsWith("Restoring", StringComparison.Ordinal) ||
               text.StartsWith("Extracting", StringComparison.Ordinal) ||
               text.StartsWith("Flushing", StringComparison.Ordinal) ||
               text.StartsWith("Resuming", StringComparison.Ordinal)
            ? LogKind.Info
            : LogKind.Plain;
    }

    public JobViewModel(Guid id, ArchivePlan plan)
    {
        // An archive job. Each file counts as one item and both totals are the VM size; the
        // compressed output is tracked separately in CompressedBytes.
        ArgumentNullException.ThrowIfNull(plan);

        Id = id;
        Kind = JobKind.Archive;
        ArchivePlan = plan;

        var file = Path.GetFileName(plan.Request.DestinationPath);
        Title = $"Archive · {plan.VmName}";
        Subtitle = plan.Request.DestinationPath;
        SourceName = plan.VmName;
        DestName = file;

        var firstFile = plan.Files.FirstOrDefault();
        SourceFile = firstFile?.Name ?? "(configuration only)";
        SourceFolder = firstFile is not null ? Path.GetDirectoryName(firstFile.Source) ?? string.Empty : string.Empty;
        DestFile = file;
        DestFolder = Path.GetDirectoryName(plan.Request.DestinationPath) ?? string.Empty;
        DestinationRoot = DestFolder;

        TotalBytes = plan.TotalBytes;
        _primaryTotal = plan.TotalBytes;
        _verifyTotal = plan.TotalBytes;
        DiskCount = plan.Files.Count;
        TotalChunks = plan.Files.Count;
        Verify = plan.Request.Verify;
        SourceDetail = $"{DiskCount} disk(s) · {ByteFormatter.Format(TotalBytes)} · read only";

        HeaderCaption = "XEROGENT · JOBS · ARCHIVE (ZIP)";
        SourceCaption = "SOURCE · READ ONLY";
        DestCaption = "ARCHIVE · ZIP64 · " + PackagePlanner.LevelText(plan.Request.Level).ToUpperInvariant();
        PrimaryLegend = "COMPRESS";
        IntegrityCaption = "SIZE RATIO";
        DoneTitle = "ARCHIVE READY";
        ArrowGlyph = "➜";
        SourceIoLabel = "READ";
        // Starts from the plan's size estimate. RefreshPackage replaces it once compression runs.
        DestDetail = $"≈ {ByteFormatter.Format(plan.EstimatedBytes)} expected";

        Steps.Add(new JobStepViewModel(1, "Preflight", "\uE9D5", JobPhase.Preflight));
        // Compact is a step only when the plan will compact.
        if (plan.WillCompact)
            Steps.Add(new JobStepViewModel(Steps.Count + 1, "Compact", "\uE7B8", JobPhase.Compact));
        Steps.Add(new JobStepViewModel(Steps.Count + 1, "Compress", "\uE74E", JobPhase.Compress));
        if (Verify) Steps.Add(new JobStepViewModel(Steps.Count + 1, "Verify", "\uEA18", JobPhase.Verify));

        StartedAt = DateTimeOffset.Now;
        State = JobState.Queued;
        Phase = JobPhase.Queued;
        StatusText = "Queued";
        // Package kinds set the tip immediately; clone and delete jobs first get one at their
        // first Refresh.
        TipText = Tip();
        Pause.Changed += OnPauseChanged;
    }

    public JobViewModel(Guid id, UsbCopyPlan plan)
    {
        // A USB copy job. The mode picks between packing into a .zip and copying a ready VM
        // folder, which changes the labels, the stream step and DestinationRoot.
        ArgumentNullException.ThrowIfNull(plan);

        Id = id;
        Kind = JobKind.UsbCopy;
        UsbPlan = plan;

        var drive = plan.Drive;
        var zip = plan.Request.Mode == UsbCopyMode.Archive;
        Title = $"USB · {plan.VmName} → {drive.Letter}";
        Subtitle = plan.Destination;
        SourceName = plan.VmName;
        DestName = drive.DisplayName;

        var firstFile = plan.Files.FirstOrDefault();
        SourceFile = firstFile?.Name ?? "(configuration only)";
        SourceFolder = firstFile is not null ? Path.GetDirectoryName(firstFile.Source) ?? string.Empty : string.Empty;
        // In archive mode the destination file is the .zip. In folder mode it is the first disk,
        // or the VM name when there are no files.
        DestFile = zip ? Path.GetFileName(plan.Destination) : firstFile?.Name ?? plan.VmName;
        DestFolder = plan.Destination;
        // For a ZIP the archive's folder is the write target; for a VM folder it is the folder itself.
        DestinationRoot = zip ? Path.GetDirectoryName(plan.Destination) ?? drive.Root : plan.Destination;

        TotalBytes = plan.TotalBytes;
        _primaryTotal = plan.TotalBytes;
        _verifyTotal = plan.TotalBytes;
        DiskCount = plan.Files.Count;
        TotalChunks = plan.Files.Count;
        Verify = plan.Request.Verify;
        SourceDetail = $"{DiskCount} disk(s) · {ByteFormatter.Format(TotalBytes)} · read only";

        HeaderCaption = "XEROGENT · JOBS · COPY TO USB";
        SourceCaption = "SOURCE · READ ONLY";
        DestCaption = "USB · " + drive.FileSystem.ToUpperInvariant() + " · " + (zip ? "ZIP ARCHIVE" : "READY-TO-USE VM");
        PrimaryLegend = zip ? "COMPRESS" : "COPY";
        IntegrityCaption = "DRIVE";
        // When eject is requested, the job ends on "SAFE TO REMOVE" with a step labelled Eject.
        DoneTitle = plan.Request.EjectWhenDone ? "SAFE TO REMOVE" : "COPY COMPLETE";
        ArrowGlyph = "➜";
        SourceIoLabel = "READ";
        DestDetail = drive.DeviceName ?? string.Empty;

        Steps.Add(new JobStepViewModel(1, "Preflight", "\uE9D5", JobPhase.Preflight));
        Steps.Add(new JobStepViewModel(2, zip ? "Compress" : "Copy", "\uE88E", zip ? JobPhase.Compress : JobPhase.Copy));
        // Verify is numbered 3 directly, because Preflight and the stream step are always 1 and 2.
        if (Verify) Steps.Add(new JobStepViewModel(3, "Verify", "\uEA18", JobPhase.Verify));
        Steps.Add(new JobStepViewModel(Steps.Count + 1, plan.Request.EjectWhenDone ? "Eject" : "Finish", "\uE73E", JobPhase.Finalize));

        StartedAt = DateTimeOffset.Now;
        State = JobState.Queued;
        Phase = JobPhase.Queued;
        StatusText = "Queued";
        TipText = Tip();
        Pause.Changed += OnPauseChanged;
    }

    public JobViewModel(Guid id, RestorePlan plan)
    {
        ArgumentNullException.ThrowIfNull(plan);

        Id = id;
        Kind = JobKind.Restore;
        RestorePlan = plan;

        // An archive source extracts and a folder source copies; the steps, captions and verify
        // all depend on this.
        var fromArchive = plan.SourceKind == RestoreSourceKind.Archive;
        Title = $"Restore · {plan.Request.NewName}";
        Subtitle = plan.Request.DestinationFolder;
        // Without a manifest, the name falls back to the last segment of the source path.
        SourceName = plan.Manifest?.VmName ?? Path.GetFileName(plan.Request.SourcePath);
        DestName = plan.Request.NewName;

        // Prefers the first virtual hard disk over configuration files for the arc label.
        var firstFile = plan.Files.FirstOrDefault(f => f.Kind == PackageFileKind.VirtualHardDisk) ?? plan.Files.FirstOrDefault();
        SourceFile = fromArchive ? Path.GetFileName(plan.Request.SourcePath) : firstFile?.Name ?? string.Empty;
        SourceFolder = fromArchive ? Path.GetDirectoryName(plan.Request.SourcePath) ?? string.Empty : plan.Request.SourcePath;
        DestFile = firstFile?.Name ?? plan.Request.NewName;
        DestFolder = plan.Request.DestinationFolder;
        DestinationRoot = plan.Request.DestinationFolder;

        TotalBytes = plan.TotalBytes;
        _primaryTotal = plan.TotalBytes;
        _verifyTotal = plan.TotalBytes;
        DiskCount = plan.Files.Count;
        TotalChunks = plan.Files.Count;
        // Archive sources never get a Verify step, whatever the request asks.
        Verify = !fromArchive && plan.Request.Verify;
        // A missing manifest leaves the date and host blank in this line.
        SourceDetail = $"{plan.Files.Count} file(s) · {ByteFormatter.Format(TotalBytes)} · made {plan.Manifest?.Created:yyyy-MM-dd} on {plan.Manifest?.Host}";

        HeaderCaption = "XEROGENT · JOBS · RESTORE";
        SourceCaption = fromArchive ? "PACKAGE · ZIP ARCHIVE" : "PACKAGE · VM FOLDER";
        DestCaption = "NEW VM · NEW ID";
        PrimaryLegend = fromArchive ? "EXTRACT" : "COPY";
        IntegrityCaption = "INTEGRITY";
        DoneTitle = "VM RESTORED";
        ArrowGlyph = "➜";
        SourceIoLabel = "READ";
        DestDetail = "Waiting for preflight";

        Steps.Add(new JobStepViewModel(1, "Preflight", "\uE9D5", JobPhase.Preflight));
        Steps.Add(new JobStepViewModel(2, fromArchive ? "Extract" : "Copy", "\uE896", fromArchive ? JobPhase.Extract : JobPhase.Copy));
        if (Verify) Steps.Add(new JobStepViewModel(3, "Verify", "\uEA18", JobPhase.Verify));
        Steps.Add(new JobStepViewModel(Steps.Count + 1, "Register", "\uE7F8", JobPhase.Register));

        StartedAt = DateTimeOffset.Now;
        State = JobState.Queued;
        Phase = JobPhase.Queued;
        StatusText = "Queued";
        TipText = Tip();
        Pause.Changed += OnPauseChanged;
    }

    // ---- Package progress --------------------------------
    //
    // Everything below is only relevant to Archive / UsbCopy / Restore; for a clone or a delete
    // these keep their defaults.

    private void ApplyDevice(JobProgress p)
    {
        // Only non-zero latency and compressed sizes replace the shown values, and Reconnects only
        // grows. Each event fires only on an actual change.
        if (p.LatencyMs > 0) LatencyMs = p.LatencyMs;
        Reconnects = Math.Max(Reconnects, p.Reconnects);
        if (p.CompressedBytes > 0) CompressedBytes = p.CompressedBytes;
        if (p.Pacing != IsPacing) { IsPacing = p.Pacing; PacingChanged?.Invoke(this, IsPacing); }
        if (p.WaitingForDevice != IsWaitingForDevice) { IsWaitingForDevice = p.WaitingForDevice; DeviceWaitingChanged?.Invoke(this, IsWaitingForDevice); }
    }

    /// <summary>Current progress line for whichever package phase is underway; null for the common phases.</summary>
    private string? PackagePhaseLabel() => IsWaitingForDevice ? "RECONNECT DRIVE" : Phase switch
    {
        JobPhase.Compact => "COMPACTING",
        JobPhase.Compress => IsPacing ? "COMPRESSING · PACING" : "COMPRESSING",
        JobPhase.Extract => "EXTRACTING",
        JobPhase.Copy when IsUsb && IsPacing => "COPYING · PACING",
        JobPhase.Finalize => UsbPlan?.Request.EjectWhenDone == true ? "EJECTING" : "FINISHING",
        _ => null,
    };

    /// <summary>
    /// A USB job shows "SAFE TO REMOVE" only when the result says the drive was ejected.
    /// </summary>
    private string PackageDoneLabel() => Kind switch
    {
        JobKind.Archive => "ARCHIVED",
        JobKind.UsbCopy => UsbResult?.Ejected == true ? "SAFE TO REMOVE" : "COPIED",
        JobKind.Restore => "RESTORED",
        _ => "COMPLETE",
    };

    /// <summary>The feature-specific card texts for archiving, copying to USB and restoring.</summary>
    private void RefreshPackage(bool stream, bool verify)
    {
        // Same ratio as in Refresh: 4 GB compressed from 10 GB read gives 40%.
        var ratio = CopiedBytes > 0 && CompressedBytes > 0 ? (double)CompressedBytes / CopiedBytes : 0;

        switch (Kind)
        {
            case JobKind.Archive:
                // The texts below replace what Refresh's non-delete branch set just before this
                // call.
                WriteLabel = verify ? "CHECK · CRC" : "COMPRESS";
                DestDetail = IsAborted || IsFailed ? "Removed · nothing left behind"
                    : IsCompleted ? $"{ByteFormatter.Format(CompressedBytes)} · {ratio:P0} of the VM · verified"
                    : Phase switch
                    {
                        JobPhase.Compact => "Compacting disks before compression",
                        JobPhase.Compress => $"{ByteFormatter.Format(CompressedBytes)} written · {ratio:P0} of input",
                        JobPhase.Verify => $"Checking · {ByteFormatter.Format(VerifiedBytes)}",
                        _ => DestDetail,
                    };
                ChunksText = ratio > 0 ? ratio.ToString("P0", System.Globalization.CultureInfo.InvariantCulture) : "—";
                // Example: 10 GB read and 4 GB written shows 6 GB saved, and the figure never goes
                // negative.
                IntegritySub = CopiedBytes > 0 ? $"of the VM · {ByteFormatter.Format(Math.Max(0L, CopiedBytes - CompressedBytes))} saved" : "compressed ÷ original";
                break;

            case JobKind.UsbCopy:
                WriteLabel = verify ? "READ BACK" : UsbPlan?.Request.Mode == UsbCopyMode.Archive ? "COMPRESS" : "WRITE";
                // A disconnection overrides the outcome and phase text.
                DestDetail = IsWaitingForDevice ? "DISCONNECTED · plug it back in"
                    : IsAborted || IsFailed ? "Stopped · progress is kept for resume"
                    : IsCompleted ? (UsbResult?.Ejected == true ? "Ejected ✓ safe to remove" : "Copied ✓ use Safely Remove")
                    : IsPacing ? $"Pacing · latency {LatencyMs:0} ms"
                    : Phase switch
                    {
                        JobPhase.Copy or JobPhase.Compress => $"Writing · {ByteFormatter.Format(CopiedBytes)}" + (LatencyMs > 0 ? $" · {LatencyMs:0} ms" : string.Empty),
                        JobPhase.Verify => $"Reading back · {ByteFormatter.Format(VerifiedBytes)}",
                        JobPhase.Finalize => UsbPlan?.Request.EjectWhenDone == true ? "Flushing and ejecting…" : "Writing manifest…",
                        _ => DestDetail,
                    };
                // For a USB copy the integrity readout shows the drive's write latency, or OFFLINE
                // while it is disconnected.
                ChunksText = IsWaitingForDevice ? "OFFLINE" : LatencyMs > 0 ? $"{LatencyMs:0} ms" : "—";
                IntegritySub = $"write latency · {Reconnects} reconnect{(Reconnects == 1 ? string.Empty : "s")}";
                break;

            case JobKind.Restore:
                WriteLabel = verify ? "VERIFY" : "WRITE";
                DestDetail = IsAborted || IsFailed ? "Removed · nothing registered"
                    : IsCompleted ? $"Registered as {DestName} ✓"
                    : Phase switch
                    {
                        JobPhase.Copy => $"Writing · {ByteFormatter.Format(CopiedBytes)}",
                        JobPhase.Verify => $"Verifying · {ByteFormatter.Format(VerifiedBytes)}",
                        JobPhase.Register => "Verified ✓ · registering",
                        JobPhase.Extract => $"Extracting · {ByteFormatter.Format(CopiedBytes)}",
                        _ => DestDetail,
                    };
                // A restore shows bytes instead of a chunk count: the whole size once completed,
                // copied bytes before that.
                ChunksText = ByteFormatter.Format(IsCompleted ? TotalBytes : CopiedBytes);
                IntegritySub = RestorePlan?.SourceKind == RestoreSourceKind.Archive ? "restored · CRC per chunk" : "restored · re-read and hashed";
                break;
        }
    }

    /// <summary>The safety note under the cockpit for the current state and phase.</summary>
    private string Tip()
    {
        // Checked in priority order: a disconnect, pacing and a pause override the outcome and
        // phase tips.
        if (IsWaitingForDevice) return "Plug the drive back in (any USB port). XeroGent recognises it by its serial number and continues from the last commit point; nothing already on the drive is copied again.";
        if (IsPacing) return "The drive's write latency spiked: its cache filled up or it is getting hot. XeroGent slows down briefly instead of pushing it into a reset, which is what usually breaks copies at 95%.";
        if (IsPaused) return "Paused after the current chunk. Resume continues exactly where it stopped.";
        // Kinds without their own case get the general line.
        if (IsAborted || IsFailed) return Kind switch
        {
            JobKind.Delete => "Check the log to see which files remain.",
            JobKind.UsbCopy => "Start the same copy again to resume: the journal on the drive remembers every verified segment.",
            _ => "Nothing was left half-done; see the log for details.",
        };
        if (IsCompleted) return Kind switch
        {
            JobKind.Clone => "Before running both VMs on the same network, rename the guest (or run Sysprep): it still has the original's computer name.",
            JobKind.Delete => "Keep the erasure report: it lists every file, how it was destroyed and a SHA-256 seal.",
            JobKind.Archive => "Restore with Virtual Machines › Restore…, or extract it and run Import-VM.ps1 on any Hyper-V host. Windows Explorer and 7-Zip can open it.",
            JobKind.UsbCopy => "On another host: Virtual Machines › Restore… and pick the folder or .zip on the drive, or run Import-VM.ps1 from the drive.",
            JobKind.Restore => "The restored VM has a new ID and new MAC addresses. Connect its network adapter to a switch on this host if needed.",
            _ => string.Empty,
        };
        // Phase tips are keyed by both phase and kind. Any pair not listed falls back to a
        // per-kind default.
        return Phase switch
        {
            JobPhase.Copy when Kind == JobKind.Clone => "The source VM is only read. Pause any time: the current chunk finishes first.",
            JobPhase.Verify when Kind == JobKind.Clone => "Every byte of the copy is read back and its xxHash3-128 compared with the source.",
            JobPhase.Register when Kind == JobKind.Clone => "Registering with a new ID and new MAC addresses so both VMs can coexist.",
            JobPhase.Preflight when Kind == JobKind.Delete => "Nothing changes until the plan has been checked again. Aborting now is completely safe.",
            JobPhase.Unregister when Kind == JobKind.Delete => "From here on the VM is unregistered. Aborting later stops erasing and lists the remaining files.",
            JobPhase.Erase when Kind == JobKind.Delete => "Every allocated block is overwritten with unbuffered, write-through I/O and flushed after each pass.",
            JobPhase.Verify when Kind == JobKind.Delete => "The last pass is read back to prove it really reached the disk.",
            JobPhase.Shred when Kind == JobKind.Delete => "Files are renamed to random characters, truncated and deleted; empty VM folders are removed.",
            JobPhase.Compact when Kind == JobKind.Archive => "Compaction returns space that was deleted inside the guest, so it is not archived. The VM is otherwise unchanged.",
            JobPhase.Compress when Kind == JobKind.Archive => "Standard ZIP64 with Deflate on every core. Fast uses the least CPU; Smallest saves a few % more but takes longer.",
            JobPhase.Verify when Kind == JobKind.Archive => "Reading the archive back: every 4 MiB chunk's CRC and every file's hash is checked.",
            JobPhase.Preflight when Kind == JobKind.UsbCopy => "Best results: a USB 3 port on the PC itself (not a hub or front panel), mains power, and no other copy to the same drive.",
            JobPhase.Copy or JobPhase.Compress when Kind == JobKind.UsbCopy => "Unplugging only pauses the copy: plug the drive back in and it continues from its last 64 MiB commit point.",
            JobPhase.Verify when Kind == JobKind.UsbCopy => "Everything is read back from the drive. This is what catches faulty or counterfeit drives before you rely on them.",
            JobPhase.Finalize when Kind == JobKind.UsbCopy => "Wait for \"Safe to remove\" before unplugging the drive.",
            JobPhase.Extract when Kind == JobKind.Restore => "Chunks are inflated on all cores and each chunk's CRC is checked as it is written.",
            JobPhase.Copy or JobPhase.Verify when Kind == JobKind.Restore => "Files are copied from the package and verified against the source before registering.",
            JobPhase.Register when Kind == JobKind.Restore => "Registering with a new ID and new MAC addresses.",
            _ => Kind switch
            {
                JobKind.Archive => "The VM must stay Off while it is archived.",
                JobKind.UsbCopy => "Best results: a USB 3 port on the PC itself (not a hub or front panel), mains power, and no other copy to the same drive.",
                _ => "Pause and Abort are always safe; the log explains every step.",
            },
        };
    }
}
