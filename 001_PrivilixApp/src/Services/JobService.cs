/*
 * Runs virtual-machine jobs in the background and mirrors their state for the UI. Each Start
 * method builds a JobViewModel from a plan, puts it at the front of Jobs, selects it, and runs the
 * service call on the thread pool. Outcomes are posted back through the DispatcherQueue. Clone and
 * delete set this up inline, while archive, USB copy, restore and move share Track and Run. Job
 * property changes feed Recount, which keeps the sidebar totals current. BusyReason scans active
 * jobs so the delete planner learns why a VM is already in use; the Plan methods are pass-throughs
 * that produce the plan a Start method takes.
 */
using System.Collections.ObjectModel;
using Privilix.App.ViewModels;
using Privilix.Core.Abstractions;
using Privilix.Core.Cloning;
using Privilix.Core.Deletion;
using Privilix.Core.Jobs;
using Privilix.Core.Models;
using Privilix.Core.Moving;
using Privilix.Core.Packaging;
using Privilix.Core.Utilities;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI.Dispatching;
using Microsoft.Extensions.Logging;

namespace Privilix.App.Services;

/// <summary>
/// The running and finished jobs: clones, deletions, moves, archives, restores and USB copies.
/// Their progress is reported off the UI thread; the job cards bind to what ends up here, and
/// the sidebar reads the count.
/// </summary>
public sealed partial class JobService : ObservableObject
{
    private readonly ICloneService _clone;
    private readonly IDeleteService _delete;
    private readonly IArchiveService _archive;
    private readonly IUsbService _usb;
    private readonly IMoveService _move;
    private readonly VmInventoryService _inventory;
    /// <summary>
    /// Every outcome handler is posted through this queue, so job cards, activity entries and
    /// inventory refreshes are changed on its thread and not on the pool thread that ran the work.
    /// </summary>
    private readonly DispatcherQueue _dispatcher;
    private readonly ILogger<JobService> _logger;

    /// <summary>
    /// Maps a clone job's id to its source VM id. A clone job is the only kind whose source VM is
    /// looked up here rather than read from a plan on the job; BusyReason reads this map to refuse
    /// deleting a VM that is being cloned.
    /// </summary>
    private readonly Dictionary<Guid, Guid> _cloneSources = [];

    /// <summary>
    /// Newest first: every Start method inserts at index 0, so the order here is also the order
    /// BusyReason scans in.
    /// </summary>
    public ObservableCollection<JobViewModel> Jobs { get; } = [];

    /// <summary>Archives, most recent first: the restore page offers these.</summary>
    public ObservableCollection<string> RecentPackages { get; } = [];

    /// <summary>Non-finished jobs; the sidebar badge.</summary>
    [ObservableProperty]
    public partial int ActiveCount { get; private set; }

    /// <summary>Average progress of the active jobs, for the sidebar bar.</summary>
    [ObservableProperty]
    public partial double ActiveFraction { get; private set; }

    /// <summary>
    /// Kept equal to ActiveCount &gt; 0 by Recount, so the binding needs no converter.
    /// </summary>
    [ObservableProperty]
    public partial bool HasActive { get; private set; }

    /// <summary>
    /// Set to each newly started job, so the card of the most recent job is the one shown.
    /// </summary>
    [ObservableProperty]
    public partial JobViewModel? Selected { get; set; }

    public JobService(ICloneService clone, IDeleteService delete,
        IArchiveService archive, IUsbService usb, IMoveService move, VmInventoryService inventory, DispatcherQueue dispatcher,
        ILogger<JobService> logger)
    {
        _clone = clone;
        _delete = delete;
        _archive = archive;
        _usb = usb;
        _move = move;
        _inventory = inventory;
        _dispatcher = dispatcher;
        _logger = logger;
    }

    /// <summary>
    /// Pass-through to the clone service; the returned plan is what StartClone takes.
    /// </summary>
    public Task<ClonePlan> PlanCloneAsync(CloneRequest request, CancellationToken cancellationToken = default)
        => _clone.PlanAsync(request, cancellationToken);

    /// <summary>Starts a clone and returns its job card; the work continues in the background.</summary>
    public JobViewModel StartClone(ClonePlan plan)
    {
        // The plan is required up front because its request supplies the source VM id recorded
        // below.
        ArgumentNullException.ThrowIfNull(plan);

        var job = new JobViewModel(Guid.NewGuid(), plan);
        // Recorded before the job enters Jobs, so a BusyReason call sees the source as soon as the
        // card exists.
        _cloneSources[job.Id] = plan.Request.SourceVmId;
        job.PropertyChanged += OnJobChanged;
        Jobs.Insert(0, job);
        Selected = job;
        Recount();

        // Progress<T> posts to the SynchronizationContext current when it is constructed. Building
        // it here, before Task.Run, sends job.Apply and job.AddLog to the caller's context when
        // this runs on the UI thread, instead of the pool.
        var progress = new Progress<JobProgress>(job.Apply);
        var log = new Progress<string>(job.AddLog);
        job.AddLog($"Clone of {plan.SourceName} to {plan.Request.DestinationFolder} started.");
        _inventory.AddActivity("\uE8C8", $"Clone started: {plan.SourceName} → {plan.Request.NewName}", ActivityKind.Info);

        // Fire-and-forget: the task is discarded, and every outcome, including failure, is
        // reported through the job card and the activity feed rather than to the caller.
        _ = Task.Run(async () =>
        {
            try
            {
                var result = await _clone.CloneAsync(
                    job.Id, plan, progress, log, job.Pause, job.Cancellation.Token);

                // The result is applied on the dispatcher thread because Complete changes bound
                // properties; the inventory is refreshed so the new VM can appear in the list.
                _dispatcher.TryEnqueue(() =>
                {
                    job.Complete(result);
                    _inventory.AddActivity(
                        "\uE73E",
                        $"Clone finished: {result.NewName} ({ByteFormatter.Format(result.BytesCopied)} in {ByteFormatter.FormatDuration(result.Elapsed)})",
                        ActivityKind.Success);
                    _ = _inventory.RefreshAsync();
                });
            }
            catch (OperationCanceledException)
            {
                // A cancellation is reported as an abort, not as an error, and is not logged as a
                // failure.
                _dispatcher.TryEnqueue(() =>
                {
                    job.Fail("The clone was cancelled. Files it had created were removed; "
                             + "the original VM was not changed.", aborted: true);
                    _inventory.AddActivity("\uE711", $"Clone cancelled: {plan.Request.NewName}", ActivityKind.Warning);
                });
            }
            catch (Exception ex)
            {
                // Only unexpected failures are logged; the card then shows the exception's
                // message.
                _logger.LogError(ex, "Clone job {Job} failed", job.Id);
                _dispatcher.TryEnqueue(() =>
                {
                    job.Fail(ex.Message, aborted: false);
                    _inventory.AddActivity("\uEA39", $"Clone failed: {plan.Request.NewName}: {ex.Message}", ActivityKind.Error);
                });
            }
        });

        return job;
    }

    /// <summary>The erasure reports are written here so they outlive any one job.</summary>
    public static string ReportFolder => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Privilix", "Reports");

    /// <summary>
    /// The current BusyReason for the VM is computed at planning time and handed to the delete
    /// planner, so a plan made while another job holds the VM carries that reason.
    /// </summary>
    public Task<DeletePlan> PlanDeleteAsync(DeleteRequest request, CancellationToken cancellationToken = default)
        => _delete.PlanAsync(request, BusyReason(request.VmId), cancellationToken);

    /// <summary>
    /// Why this VM cannot be deleted right now, or null when it can.
    /// </summary>
    public string? BusyReason(Guid vmId)
    {
        // Only active jobs count, and the first match wins. Example: with a delete of VM X and a
        // clone from X both active, whichever was started later is earlier in Jobs and supplies
        // the message. Null means no active job touches the VM.
        foreach (var job in Jobs.Where(j => j.IsActive))
        {
            if (job.IsDelete && job.DeletePlan is { } d && d.Request.VmId == vmId)
            {
                return "This virtual machine is already being deleted.";
            }

            // A clone keeps no VM id that this check can match, so its source comes from
            // _cloneSources, filled by StartClone.
            if (job.IsClone && _cloneSources.TryGetValue(job.Id, out var source) && source == vmId)
            {
                return $"A clone of this virtual machine is running ({job.DestName}). "
                       + "Wait for it to finish or abort it first.";
            }

            if (job.IsMove && job.MovePlan is { } m && m.Request.VmId == vmId)
            {
                return $"This virtual machine is being moved to {job.DestinationRoot}. Wait for the move to finish.";
            }

            // Archive and USB jobs share one message built from the job's own title.
            if ((job.IsArchive && job.ArchivePlan is { } a && a.Request.VmId == vmId)
                || (job.IsUsb && job.UsbPlan is { } u && u.Request.VmId == vmId))
            {
                return $"{job.Title} is running. Wait for it to finish or abort it first.";
            }
        }

        return null;
    }

    /// <summary>Starts a deletion and returns its job card; the work continues in the background.</summary>
    public JobViewModel StartDelete(DeletePlan plan)
    {
        ArgumentNullException.ThrowIfNull(plan);

        var job = new JobViewModel(Guid.NewGuid(), plan);
        job.PropertyChanged += OnJobChanged;
        Jobs.Insert(0, job);
        Selected = job;
        Recount();

        // Same wiring as in StartClone: the progress reporters are created on the calling thread
        // before the work moves to the pool.
        var progress = new Progress<JobProgress>(job.Apply);
        var log = new Progress<string>(job.AddLog);
        job.AddLog(
            $"{DeletePlanner.ShortName(plan.Method)} of {plan.VmName} started · {DeletePlanner.Standard(plan.Method)}.",
            LogKind.Info);
        _inventory.AddActivity(
            "\uE74D",
            $"{DeletePlanner.ShortName(plan.Method)} started: {plan.VmName}",
            ActivityKind.Warning);

        _ = Task.Run(async () =>
        {
            try
            {
                var result = await _delete.DeleteAsync(
                    job.Id, plan, progress, log, job.Pause, job.Cancellation.Token);
                // The report is written on the pool thread, before dispatching, so file I/O stays
                // off the UI thread; a null path means the write failed while the deletion itself
                // succeeded.
                var report = SaveReport(result);

                _dispatcher.TryEnqueue(() =>
                {
                    // ReportPath is set before Complete, so anything reacting to completion can
                    // already see the report path.
                    job.ReportPath = report;
                    job.Complete(result);
                    if (report is not null)
                    {
                        job.AddLog($"Erasure report saved: {report}", LogKind.Info);
                    }

                    _inventory.AddActivity("\uE73E",
                        $"{plan.VmName}: {DeletePlanner.ShortName(plan.Method).ToLowerInvariant()} finished "
                        + $"({result.RemovedCount} file(s), {ByteFormatter.Format(result.RemovedBytes)})",
                        ActivityKind.Success);
                    _ = _inventory.RefreshAsync();
                });
            }
            catch (OperationCanceledException ex)
            {
                // The inventory is refreshed on success, abort and failure alike, since a delete
                // stopped partway may already have changed what is registered.
                _dispatcher.TryEnqueue(() =>
                {
                    // A DeleteAbortedException, being caught here, is an
                    // OperationCanceledException that carries its own wording; any other
                    // cancellation gets the generic warning that the VM may already be
                    // unregistered.
                    var message = ex is DeleteAbortedException
                        ? ex.Message
                        : $"Aborted. {plan.VmName} may already be unregistered; see the log.";

                    job.Fail(message, aborted: true);
                    _inventory.AddActivity("\uE711", $"Delete aborted: {plan.VmName}", ActivityKind.Warning);
                    _ = _inventory.RefreshAsync();
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Delete job {Job} failed", job.Id);
                _dispatcher.TryEnqueue(() =>
                {
                    job.Fail(ex.Message, aborted: false);
                    _inventory.AddActivity("\uEA39", $"Delete failed: {plan.VmName}: {ex.Message}", ActivityKind.Error);
                    _ = _inventory.RefreshAsync();
                });
            }
        });

        return job;
    }

    /// <summary>Opens a finished job's erasure report in the default app.</summary>
    public void OpenReport(JobViewModel job)
    {
        // Opening does nothing when the job has no report or the file has since been removed.
        var path = job.ReportPath;

        if (path is null || !File.Exists(path))
        {
            return;
        }

        try
        {
            // UseShellExecute hands the path to the shell, which opens it in the app registered
            // for its file type.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(path) { UseShellExecute = true });
        }
        catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or InvalidOperationException)
        {
            _logger.LogWarning(ex, "Could not open {Report}", path);
        }
    }

    /// <summary>
    /// Writes the erasure report into ReportFolder, creating it if needed, and returns the full
    /// path. On an I/O or access failure it logs a warning and returns null. Other exceptions
    /// propagate into StartDelete's general handler and fail the job.
    /// </summary>
    private string? SaveReport(DeleteResult result)
    {
        try
        {
            Directory.CreateDirectory(ReportFolder);
            var path = Path.Combine(ReportFolder, ErasureReport.FileName(result));
            File.WriteAllText(path, ErasureReport.Build(result, Environment.MachineName, Environment.UserDomainName + "\\" + Environment.UserName));
            return path;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // The job succeeded; only the record could not be written.
            _logger.LogWarning(ex, "Could not save the erasure report");
            return null;
        }
    }

    /// <summary>
    /// Starts the VM a job created. Returns false when it cannot be found: the activity feed says so.
    /// </summary>
    public async Task<bool> StartResultVmAsync(JobViewModel job)
    {
        // First lookup uses the inventory as it stands; a miss triggers exactly one refresh and a
        // second lookup before giving up.
        var vm = FindResultVm(job);

        if (vm is null)
        {
            // The inventory may simply not have refreshed since the job finished.
            await _inventory.RefreshAsync();
            vm = FindResultVm(job);
        }

        if (vm is null)
        {
            _inventory.AddActivity("\uE7BA", $"Could not find {job.DestName} in the inventory yet. Try again in a moment.", ActivityKind.Warning);
            return false;
        }

        // Only reached with a VM found; the result of the state-change request is returned as is.
        return await _inventory.RequestStateChangeAsync(vm, VmStateRequest.Start);
    }

    /// <summary>Shows the archive file a pack job wrote, or else the job's result folder.</summary>
    public void OpenResultFolder(JobViewModel job)
    {
        // ArchiveResult is only used when its file still exists; otherwise control falls through
        // to the folder branch.
        var result = job.ArchiveResult;
        string folder;

        if (result is not null && File.Exists(result.Path))
        {
            try
            {
                // The /select switch opens Explorer with the archive highlighted; the path is
                // quoted because it may contain spaces or commas.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(
                    "explorer.exe", $"/select,\"{result.Path}\"") { UseShellExecute = true });
                return;
            }
            catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or InvalidOperationException)
            {
                // A failed launch is logged and the method falls through to opening the folder
                // instead.
                _logger.LogWarning(ex, "Could not show {Archive}", result.Path);
            }
        }

        // ResultLocation wins over DestinationRoot; when both are null, Directory.Exists returns
        // false and the activity feed reports the folder as not found.
        folder = job.ResultLocation ?? job.DestinationRoot;

        try
        {
            if (Directory.Exists(folder))
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(
                    "explorer.exe", $"\"{folder}\"") { UseShellExecute = true });
            }
            else
            {
                _inventory.AddActivity("\uE7BA", $"Folder not found: {folder}", ActivityKind.Warning);
            }
        }
        catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or InvalidOperationException)
        {
            _logger.LogWarning(ex, "Could not open {Folder}", folder);
        }
    }

    /// <summary>
    /// Matches by id first, then by name ignoring case. Example: a card with ResultVmId set and
    /// name "Web-Clone" matches an item named "web-clone" if no item has that id. With ResultVmId
    /// null the result is null, even if an item bears the name.
    /// </summary>
    public VmItemViewModel? FindResultVm(JobViewModel job)
        => job.ResultVmId is { } id
            ? _inventory.Items.FirstOrDefault(i => i.Id == id)
              ?? _inventory.Items.FirstOrDefault(i => string.Equals(i.Name, job.ResultVmName, StringComparison.OrdinalIgnoreCase))
            : null;

    public Task<ArchivePlan> PlanArchiveAsync(ArchiveRequest request, CancellationToken cancellationToken = default)
        => _archive.PlanArchiveAsync(request, cancellationToken);

    public Task<UsbCopyPlan> PlanUsbAsync(UsbCopyRequest request, CancellationToken cancellationToken = default)
        => _usb.PlanAsync(request, cancellationToken);

    public Task<RestorePlan> PlanRestoreAsync(RestoreRequest request, CancellationToken cancellationToken = default)
        => _archive.PlanRestoreAsync(request, cancellationToken);

    public Task<VmPackageManifest> InspectPackageAsync(string path, CancellationToken cancellationToken = default)
        => _archive.InspectAsync(path, cancellationToken);

    /// <summary>
    /// Pass-through to the USB service; takes no cancellation token.
    /// </summary>
    public Task<UsbDriveScan> ListUsbDrivesAsync() => _usb.ListDrivesAsync();

    /// <summary>Formats the chosen drive; this erases it.</summary>
    public Task FormatUsbAsync(string root, string fileSystem, string? label)
        => _usb.FormatAsync(root, fileSystem, label);

    /// <summary>
    /// Returns the service's success flag and message as a tuple.
    /// </summary>
    public Task<(bool Ok, string Message)> EjectUsbAsync(string root) => _usb.EjectAsync(root);

    /// <summary>Starts a pack job and returns its card; the work continues in the background.</summary>
    public JobViewModel StartArchive(ArchivePlan plan)
    {
        ArgumentNullException.ThrowIfNull(plan);

        // Track registers the card before Run starts, so progress never arrives for a job that is
        // not in Jobs yet.
        var job = Track(new JobViewModel(Guid.NewGuid(), plan));
        job.AddLog($"Archive of {plan.VmName} to {plan.Request.DestinationPath} started.", LogKind.Info);
        _inventory.AddActivity("\uE8D9", $"Archive started: {plan.VmName}", ActivityKind.Info);

        // Run receives a lambda rather than a started task, so the service call itself begins on
        // the pool thread inside Run.
        Run(job,
            (progress, log) => _archive.ArchiveAsync(job.Id, plan, progress, log,
                job.Pause, job.Cancellation.Token),
            result =>
            {
                job.Complete(result);
                // Moved to the front of RecentPackages, so the new archive is first on the restore
                // page.
                RememberPackage(result.Path);
                _inventory.AddActivity("\uE8D9", $"Archive ready: {Path.GetFileName(result.Path)} "
                    + $"({ByteFormatter.Format(result.ArchiveBytes)}, {result.Ratio:P0})", ActivityKind.Success);
            },
            what: "Archive",
            name: plan.VmName,
            abortNote: "The partial archive was deleted; the VM was not changed.");

        return job;
    }

    /// <summary>Starts a USB copy and returns its card.</summary>
    public JobViewModel StartUsbCopy(UsbCopyPlan plan)
    {
        ArgumentNullException.ThrowIfNull(plan);

        var job = Track(new JobViewModel(Guid.NewGuid(), plan));
        job.AddLog($"Copy of {plan.VmName} to {plan.Drive?.DisplayName} started.", LogKind.Info);
        _inventory.AddActivity("\uE88E", $"USB copy started: {plan.VmName} → {plan.Drive?.Letter}", ActivityKind.Info);

        Run(job,
            (progress, log) => _usb.CopyAsync(job.Id, plan, progress, log,
                job.Pause, job.Cancellation.Token),
            result =>
            {
                job.Complete(result);
                // The copy's destination goes into the same recent list as archives; Run's abort
                // note tells the user a new copy with the same plan resumes.
                RememberPackage(result.Destination);
                // The reconnect count is appended only when at least one disconnect occurred.
                _inventory.AddActivity("\uE88E",
                    $"USB copy finished: {result.VmName} on {plan.Drive?.Letter}"
                    + (result.Reconnects > 0 ? $" ({result.Reconnects} disconnect(s) survived)" : string.Empty),
                    ActivityKind.Success);
            },
            what: "USB copy",
            name: plan.VmName,
            abortNote: "Start the same copy again to resume: the journal on the drive keeps every verified segment.");

        return job;
    }

    /// <summary>Starts a restore and returns its card.</summary>
    public JobViewModel StartRestore(RestorePlan plan)
    {
        ArgumentNullException.ThrowIfNull(plan);

        var job = Track(new JobViewModel(Guid.NewGuid(), plan));
        job.AddLog($"Restore of {plan.Manifest?.VmName} as {plan.Request.NewName} started.", LogKind.Info);
        _inventory.AddActivity("\uE74E", $"Restore started: {plan.Request.NewName}", ActivityKind.Info);

        Run(job,
            (progress, log) => _archive.RestoreAsync(job.Id, plan, progress, log,
                job.Pause, job.Cancellation.Token),
            result =>
            {
                job.Complete(result);
                _inventory.AddActivity("\uE74E", $"Restored {result.NewName} ({ByteFormatter.Format(result.Bytes)})", ActivityKind.Success);
                // Refreshed after a restore so the newly registered VM shows up in the inventory.
                _ = _inventory.RefreshAsync();
            },
            what: "Restore",
            name: plan.Request.NewName,
            abortNote: "Extracted files were removed; nothing was registered.");

        return job;
    }

    /// <summary>The destinations a move may target.</summary>
    public Task<IReadOnlyList<MoveTarget>> ListMoveTargetsAsync(CancellationToken cancellationToken = default)
        => _move.ListTargetsAsync(cancellationToken);

    public Task<MovePlan> PlanMoveAsync(MoveRequest request, CancellationToken cancellationToken = default)
        => _move.PlanAsync(request, cancellationToken);

    /// <summary>Starts a move and returns its job card; the work continues in the background.</summary>
    public JobViewModel StartMove(MovePlan plan)
    {
        ArgumentNullException.ThrowIfNull(plan);

        var job = Track(new JobViewModel(Guid.NewGuid(), plan));
        // Only the log text depends on this choice. Example: a LiveMigration request logs
        // "Hyper-V's live move"; any other method logs the rename form when SameVolume is true and
        // the plain verified move otherwise.
        var mode = plan.Request.Method == MoveMethod.LiveMigration
            ? "Hyper-V's live move"
            : plan.SameVolume ? "verified move (same drive: rename)" : "verified move";
        job.AddLog($"Move of {plan.VmName} from {plan.OldRoot} to {plan.NewRoot} started · {mode}.", LogKind.Info);
        _inventory.AddActivity("\uE8DE", $"Move started: {plan.VmName} → {plan.NewRoot}", ActivityKind.Info);

        Run(job,
            (progress, log) => _move.MoveAsync(job.Id, plan, progress, log, job.Pause, job.Cancellation.Token),
            result =>
            {
                job.Complete(result);
                _inventory.AddActivity("\uE8DE",
                    $"Moved {result.VmName} to {result.NewRoot} ({ByteFormatter.Format(result.Bytes)} in {ByteFormatter.FormatDuration(result.Elapsed)})",
                    ActivityKind.Success);
                // The inventory is refreshed so the VM's new location shows.
                _ = _inventory.RefreshAsync();
            },
            what: "Move",
            name: plan.VmName,
            abortNote: "The VM was put back where it was; the originals were not touched.");

        return job;
    }

    /// <summary>
    /// Shared registration for the jobs that use Run: subscribe to changes, insert at the front,
    /// select, and recount, in the same order StartClone and StartDelete use inline.
    /// </summary>
    private JobViewModel Track(JobViewModel job)
    {
        job.PropertyChanged += OnJobChanged;
        Jobs.Insert(0, job);
        Selected = job;
        Recount();
        return job;
    }

    /// <summary>
    /// Runs a job's work in the background with the plumbing every operation shares: progress and
    /// log wiring, success on the UI thread, and two failure shapes (an abort says so; anything
    /// else is logged and carries its message).
    /// </summary>
    private void Run<TResult>(
        JobViewModel job,
        Func<IProgress<JobProgress>, IProgress<string>, Task<TResult>> body,
        Action<TResult> complete,
        string what,
        string name,
        string abortNote)
    {
        // Created here on the calling thread, not inside Task.Run, so that Progress<T> captures
        // the caller's context.
        var progress = new Progress<JobProgress>(job.Apply);
        var log = new Progress<string>(job.AddLog);

        _ = Task.Run(async () =>
        {
            try
            {
                // Awaited inside Task.Run, so even a synchronous prefix of the service call runs
                // off the calling thread.
                var result = await body(progress, log);
                // The complete callback runs on the dispatcher thread, so it may change bound
                // state directly.
                _dispatcher.TryEnqueue(() => complete(result));
            }
            catch (OperationCanceledException)
            {
                _dispatcher.TryEnqueue(() =>
                {
                    // The abort message joins the operation label and the caller's note. Example:
                    // "Move aborted. The VM was put back where it was; the originals were not
                    // touched."
                    job.Fail($"{what} aborted. {abortNote}", aborted: true);
                    _inventory.AddActivity("\uE711", $"{what} aborted: {name}", ActivityKind.Warning);
                });
            }
            catch (Exception ex)
            {
                // The operation label is a structured log property alongside the job id.
                _logger.LogError(ex, "{What} job {Job} failed", what, job.Id);
                _dispatcher.TryEnqueue(() =>
                {
                    job.Fail(ex.Message, aborted: false);
                    _inventory.AddActivity("\uEA39", $"{what} failed: {name}: {ex.Message}", ActivityKind.Error);
                });
            }
        });
    }

    /// <summary>
    /// Remove then insert keeps each path in the list once, most recent first. Example: [a, b],
    /// then b is remembered, giving [b, a]. The list has no size limit.
    /// </summary>
    private void RememberPackage(string path)
    {
        RecentPackages.Remove(path);
        RecentPackages.Insert(0, path);
    }

    private void OnJobChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only progress and state changes can alter the sidebar totals, so other property
        // notifications are ignored.
        if (e.PropertyName is nameof(JobViewModel.Overall) or nameof(JobViewModel.State))
        {
            Recount();
        }
    }

    private void Recount()
    {
        // Counts jobs that are not finished, which may differ from IsActive as used by BusyReason.
        // Example: two unfinished jobs with Overall 20 and 60 give ActiveCount 2, HasActive true
        // and ActiveFraction 40. With none, ActiveFraction is 0 because Average would throw on an
        // empty sequence.
        var active = Jobs.Where(j => !j.IsFinished).ToList();
        ActiveCount = active.Count;
        HasActive = active.Count > 0;
        ActiveFraction = active.Count == 0 ? 0 : active.Average(j => j.Overall);
    }
}
