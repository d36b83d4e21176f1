/*
 * Runs clone, erasure, archive, USB-copy and restore jobs in the background and shows each one to
 * the UI as a JobViewModel. Each Start method registers its job at the front of Jobs, selects it
 * and recounts. It then wires Progress objects to the job's Apply and AddLog and runs the core
 * service call through Task.Run with the job's pause object and cancellation token. Outcomes are
 * posted back through the DispatcherQueue, where the job is completed or failed and an activity
 * entry is added to the inventory. Every Start method takes the plan returned by the matching Plan
 * method. BusyReason lets planning refuse a VM that an active job is touching.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Privilix.App.ViewModels;
using Privilix.Core.Abstractions;
using Privilix.Core.Cloning;
using Privilix.Core.Deletion;
using Privilix.Core.Jobs;
using Privilix.Core.Models;
using Privilix.Core.Packaging;
using Privilix.Core.Utilities;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;
using Microsoft.UI.Dispatching;

namespace Privilix.App.Services;

/// <summary>
/// Owns the clone, archive and USB jobs and keeps them alive while the user navigates
/// around the application. Copying happens on a pooled thread; the observable
/// collections and the button states are only ever mutated on the UI thread — the same
/// rule the inventory service follows.
/// </summary>
public sealed partial class JobService : ObservableObject
{
    private readonly ICloneService _clone;
    private readonly IDeleteService _delete;
    private readonly IArchiveService _archive;
    private readonly IUsbService _usb;
    private readonly VmInventoryService _inventory;
    private readonly DispatcherQueue _dispatcher;
    private readonly ILogger<JobService> _logger;

    // A clone inherits the deletion that removed its source.
    private readonly Dictionary<Guid, Guid> _cloneSources = [];

    /// <summary>
    /// Newest job first, because every Start path inserts at index 0.
    /// </summary>
    public ObservableCollection<JobViewModel> Jobs { get; } = [];

    /// <summary>Archive files the user produced this session, newest first.</summary>
    public ObservableCollection<string> RecentPackages { get; } = [];

    /// <summary>
    /// ActiveCount, ActiveFraction and HasActive are written only by Recount.
    /// </summary>
    [ObservableProperty]
    public partial int ActiveCount { get; private set; }

    [ObservableProperty]
    public partial double ActiveFraction { get; private set; }

    [ObservableProperty]
    public partial bool HasActive { get; private set; }

    /// <summary>
    /// Set to each newly started job, so starting a job moves the selection to it.
    /// </summary>
    [ObservableProperty]
    public partial JobViewModel? Selected { get; set; }

    public JobService(
        ICloneService clone,
        IDeleteService delete,
        IArchiveService archive,
        IUsbService usb,
        VmInventoryService inventory,
        DispatcherQueue dispatcher,
        ILogger<JobService> logger)
    {
        _clone = clone;
        _delete = delete;
        _archive = archive;
        _usb = usb;
        _inventory = inventory;
        _dispatcher = dispatcher;
        _logger = logger;
    }

    public Task<ClonePlan> PlanCloneAsync(CloneRequest request, CancellationToken cancellationToken = default)
        => _clone.PlanAsync(request, cancellationToken);

    public JobViewModel StartClone(ClonePlan plan)
    {
        ArgumentNullException.ThrowIfNull(plan);
        var job = new JobViewModel(Guid.NewGuid(), plan);
        // Recorded before the job starts running, so a delete planned immediately afterwards
        // already sees the clone as busy.
        _cloneSources[job.Id] = plan.Request.SourceVmId;
        job.PropertyChanged += OnJobChanged;

        Jobs.Insert(0, job);
        Selected = job;
        // Recount runs after the insert so the new, unfinished job is already counted.
        Recount();

        // Progress<T> captures the synchronization context current when it is built, so if
        // StartClone is called on the UI thread, Apply and AddLog run there even though CloneAsync
        // reports from a pooled thread.
        var progress = new Progress<JobProgress>(job.Apply);
        var log = new Progress<string>(job.AddLog);
        job.AddLog($"Clone of {plan.SourceName} to {plan.Request.DestinationFolder} started.");
        _inventory.AddActivity("\uE8C8", $"Clone started: {plan.SourceName} → {plan.Request.NewName}", ActivityKind.Info);

        // Fire-and-forget: the job view model, not the returned task, carries the outcome. Every
        // exception is caught inside the lambda, so none is left unobserved on the discarded task.
        _ = Task.Run(async () =>
        {
            try
            {
                var result = await _clone.CloneAsync(job.Id, plan, progress, log, job.Pause, job.Cancellation.Token);
                // The success handling is posted to the UI thread because Complete and AddActivity
                // change state the UI binds to.
                _dispatcher.TryEnqueue(() =>
                {
                    job.Complete(result);
                    _inventory.AddActivity("\uE73E",
                        $"Clone finished: {result.NewName} ({ByteFormatter.Format(result.BytesCopied)} in {ByteFormatter.FormatDuration(result.Elapsed)})",
                        ActivityKind.Success);
                    // The new VM is registered before pre-flight probes it, so it is
                    // normally already in the inventory — this just picks up its state.
                    _ = _inventory.RefreshAsync();
                });
            }
            catch (OperationCanceledException)
            {
                _dispatcher.TryEnqueue(() =>
                {
                    // The second argument marks the failure as a cancellation; the general catch
                    // below passes false.
                    job.Fail("The clone was cancelled. Files it had created were removed; the original VM was not changed.", true);
                    _inventory.AddActivity("\uE711", $"Clone cancelled: {plan.Request.NewName}", ActivityKind.Warning);
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Clone job {Job} failed", job.Id);
                _dispatcher.TryEnqueue(() =>
                {
                    job.Fail(ex.Message, false);
                    _inventory.AddActivity("\uEA39", $"Clone failed: {plan.Request.NewName}: {ex.Message}", ActivityKind.Error);
                });
            }
        });

        return job;
    }

    /// <summary>The signed erasure reports are kept with the rest of the application's data.</summary>
    public static string ReportFolder
        => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Privilix", "Reports");

    public Task<DeletePlan> PlanDeleteAsync(DeleteRequest request, CancellationToken cancellationToken = default)
        => _delete.PlanAsync(request, BusyReason(request.VmId), cancellationToken);

    /// <summary>
    /// Why a job is still running against this virtual machine, or <c>null</c>. Archiving
    /// or copying it while files are being removed would hand out a truncated VHDX.
    /// </summary>
    public string? BusyReason(Guid vmId)
    {
        // Jobs are newest first, so when several active jobs touch the same VM, the message comes
        // from the most recent one. The checks run in the order delete, clone source, then archive
        // or USB. Restore jobs are not checked.
        foreach (var job in Jobs.Where(j => j.IsActive))
        {
            if (job.IsDelete && job.DeletePlan?.Request.VmId == vmId)
            {
                return "This virtual machine is already being deleted.";
            }

            // Clone jobs are matched through _cloneSources rather than their plan, keyed by the
            // job id recorded in StartClone.
            if (job.IsClone && _cloneSources.TryGetValue(job.Id, out var source) && source == vmId)
            {
                return $"A clone of this virtual machine is running ({job.DestName}). Wait for it to finish or abort it first.";
            }

            bool collides = (job.IsArchive && job.ArchivePlan?.Request.VmId == vmId)
                         || (job.IsUsb && job.UsbPlan?.Request.VmId == vmId);
            if (collides)
            {
                return $"{job.Title} is running. Wait for it to finish or abort it first.";
            }
        }

        return null;
    }

    /// <summary>
    /// Erases on a pooled thread.
    /// </summary>
    public JobViewModel StartDelete(DeletePlan plan)
    {
        ArgumentNullException.ThrowIfNull(plan);
        var job = new JobViewModel(Guid.NewGuid(), plan);
        job.PropertyChanged += OnJobChanged;

        Jobs.Insert(0, job);
        Selected = job;
        Recount();

        var progress = new Progress<JobProgress>(job.Apply);
        var log = new Progress<string>(job.AddLog);
        job.AddLog($"{DeletePlanner.ShortName(plan.Method)} of {plan.VmName} started · {DeletePlanner.Standard(plan.Method)}.", LogKind.Info);
        _inventory.AddActivity("\uE74D", $"{DeletePlanner.ShortName(plan.Method)} started: {plan.VmName}", ActivityKind.Warning);

        _ = Task.Run(async () =>
        {
            try
            {
                var result = await _delete.DeleteAsync(job.Id, plan, progress, log, job.Pause, job.Cancellation.Token);
                // The report is written on the pooled thread, before anything is posted to the UI.
                // Only IOException and UnauthorizedAccessException are absorbed by SaveReport. Any
                // other exception it throws reaches the general catch below and fails the job.
                var report = SaveReport(result);
                _dispatcher.TryEnqueue(() =>
                {
                    // ReportPath is assigned before Complete, so anything reacting to completion
                    // already finds the path. It stays null when the report could not be saved.
                    job.ReportPath = report;
                    job.Complete(result);
                    if (report is not null)
                    {
                        job.AddLog($"Erasure report saved: {report}", LogKind.Info);
                    }
                    _inventory.AddActivity("\uE73E",
                        $"{plan.VmName}: {DeletePlanner.ShortName(plan.Method).ToLowerInvariant()} finished ({result.RemovedCount} file(s), {ByteFormatter.Format(result.RemovedBytes)})",
                        ActivityKind.Success);
                    // Unlike a clone, a delete refreshes the inventory on every outcome, because
                    // the VM may already be unregistered even after an abort or failure.
                    _ = _inventory.RefreshAsync();
                });
            }
            catch (OperationCanceledException ex)
            {
                // A DeleteAbortedException carries its own message. Any other cancellation gets a
                // generic note, because the VM may have been unregistered before the token fired.
                var message = ex is DeleteAbortedException
                    ? ex.Message
                    : $"Aborted. {plan.VmName} may already be unregistered; see the log.";
                _dispatcher.TryEnqueue(() =>
                {
                    job.Fail(message, true);
                    _inventory.AddActivity("\uE711", $"Delete aborted: {plan.VmName}", ActivityKind.Warning);
                    _ = _inventory.RefreshAsync();
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Delete job {Job} failed", job.Id);
                _dispatcher.TryEnqueue(() =>
                {
                    job.Fail(ex.Message, false);
                    _inventory.AddActivity("\uEA39", $"Delete failed: {plan.VmName}: {ex.Message}", ActivityKind.Error);
                    _ = _inventory.RefreshAsync();
                });
            }
        });

        return job;
    }

    /// <summary>Opens the signed erasure report the erasure produced.</summary>
    public void OpenReport(JobViewModel job)
    {
        var path = job.ReportPath;
        // A missing path or a file deleted since the job finished is skipped without any message.
        if (path is null || !File.Exists(path))
        {
            return;
        }

        try
        {
            // UseShellExecute opens the report with whatever program the shell associates with its
            // extension.
            _ = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(path) { UseShellExecute = true });
        }
        catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or InvalidOperationException)
        {
            _logger.LogWarning(ex, "Could not open {Report}", path);
        }
    }

    /// <summary>
    /// Writes the signed erasure report. A report that cannot be written is logged, never
    /// shown as an error: the erasure itself — the thing the user asked for — succeeded.
    /// </summary>
    private string? SaveReport(DeleteResult result)
    {
        try
        {
            // CreateDirectory does nothing when the folder already exists, so this step can run on
            // every erasure.
            _ = Directory.CreateDirectory(ReportFolder);
            var path = Path.Combine(ReportFolder, ErasureReport.FileName(result));
            var json = ErasureReport.Build(result, Environment.MachineName, $"{Environment.UserDomainName}\\{Environment.UserName}");
            File.WriteAllText(path, json);
            return path;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _logger.LogWarning(ex, "Could not save the erasure report");
            return null;
        }
    }

    /// <summary>
    /// Starts the virtual machine that was restored from a package. The package knows its
    /// name, not the inventory id, and the guest may have been renamed by Hyper-V, so this
    /// refreshes once before giving up rather than failing silently.
    /// </summary>
    public async Task<bool> StartResultVmAsync(JobViewModel job)
    {
        // The lookup tries the inventory's current items first. Only if nothing matches does it
        // refresh once and retry. A second miss is reported as an activity warning and returns
        // false.
        var vm = FindResultVm(job);
        if (vm is null)
        {
            // The restore re-scans, so the guest usually already exists; one refresh
            // covers the case where it was renamed.
            await _inventory.RefreshAsync();
            vm = FindResultVm(job);
        }

        if (vm is null)
        {
            _inventory.AddActivity("\uE7BA", $"Could not find {job.DestName} in the inventory yet. Try again in a moment.", ActivityKind.Warning);
            return false;
        }

        return await _inventory.RequestStateChangeAsync(vm, VmStateRequest.Start);
    }

    /// <summary>Opens the folder a restored guest was extracted into.</summary>
    public void OpenResultFolder(JobViewModel job)
    {
        // When the job produced an archive file that still exists, Explorer opens its folder with
        // the file selected. If Explorer cannot be started, the code falls through and opens the
        // result folder instead.
        var archive = job.ArchiveResult;
        if (archive is not null && File.Exists(archive.Path))
        {
            try
            {
                _ = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("explorer.exe", $"/select,\"{archive.Path}\"") { UseShellExecute = true });
                return;
            }
            catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or InvalidOperationException)
            {
                _logger.LogWarning(ex, "Could not show {Archive}", archive.Path);
            }
        }

        // A result location set by the job wins; otherwise the destination root chosen in the plan
        // is opened.
        var folder = job.ResultLocation ?? job.DestinationRoot;
        try
        {
            if (Directory.Exists(folder))
            {
                _ = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("explorer.exe", $"\"{folder}\"") { UseShellExecute = true });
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

    public VmItemViewModel? FindResultVm(JobViewModel job)
    {
        if (job.ResultVmId is { } id)
        {
            // The id is tried first and the name second, ignoring case. With no ResultVmId only
            // the name is tried.
            var byId = _inventory.Items.FirstOrDefault(i => i.Id == id);
            if (byId is not null)
            {
                return byId;
            }
        }

        // Reached when there is no id or the id is not in the inventory.
        return _inventory.Items.FirstOrDefault(i => i.Name.Equals(job.ResultVmName, StringComparison.OrdinalIgnoreCase));
    }

    // --- Archive -------------------------------------------------------------

    public Task<ArchivePlan> PlanArchiveAsync(ArchiveRequest request, CancellationToken cancellationToken = default)
        => _archive.PlanArchiveAsync(request, cancellationToken);

    /// <summary>
    /// The Plan, Inspect, List, Format and Eject members below forward straight to the archive and
    /// USB services, without tracking a job.
    /// </summary>
    public Task<UsbCopyPlan> PlanUsbAsync(UsbCopyRequest request, CancellationToken cancellationToken = default)
        => _usb.PlanAsync(request, cancellationToken);

    public Task<RestorePlan> PlanRestoreAsync(RestoreRequest request, CancellationToken cancellationToken = default)
        => _archive.PlanRestoreAsync(request, cancellationToken);

    public Task<Privilix.Core.Packaging.VmPackageManifest?> InspectPackageAsync(string path, CancellationToken cancellationToken = default)
        => _archive.InspectAsync(path, cancellationToken);

    public IReadOnlyList<UsbDrive> ListUsbDrives()
        => _usb.ListDrives();

    public Task FormatUsbAsync(string root, string fileSystem, string? label)
        => _usb.FormatAsync(root, fileSystem, label);

    /// <summary>Safe-removes a drive and reports whether it can be unplugged.</summary>
    public (bool Ok, string Result) EjectUsb(string root)
        => _usb.Eject(root);

    public JobViewModel StartArchive(ArchivePlan plan)
    {
        ArgumentNullException.ThrowIfNull(plan);
        // Track does the same setup that StartClone and StartDelete do inline: subscribe, insert
        // at the front, select and recount.
        var job = Track(new JobViewModel(Guid.NewGuid(), plan));
        job.AddLog($"Archive of {plan.VmName} to {plan.Request.DestinationPath} started.", LogKind.Info);
        _inventory.AddActivity("\uE898", $"Archive started: {plan.VmName}", ActivityKind.Info);

        // The completion lambda runs on the UI thread through Run's dispatcher call, so it may
        // change RecentPackages and the job directly.
        Run(job,
            (p, l) => _archive.ArchiveAsync(job.Id, plan, p, l, job.Pause, job.Cancellation.Token),
            result =>
            {
                job.Complete(result);
                RememberPackage(result.Path);
                _inventory.AddActivity("\uE73E",
                    $"Archive ready: {Path.GetFileName(result.Path)} ({ByteFormatter.Format(result.ArchiveBytes)}, {result.Ratio:P0})",
                    ActivityKind.Success);
            },
            "Archive", plan.VmName, "The partial archive was deleted; the VM was not changed.");

        return job;
    }

    public JobViewModel StartUsbCopy(UsbCopyPlan plan)
    {
        ArgumentNullException.ThrowIfNull(plan);
        var job = Track(new JobViewModel(Guid.NewGuid(), plan));
        job.AddLog($"Copy of {plan.VmName} to {plan.Drive?.DisplayName} started.", LogKind.Info);
        _inventory.AddActivity("\uE88C", $"USB copy started: {plan.VmName} → {plan.Drive?.Letter}", ActivityKind.Info);

        Run(job,
            (p, l) => _usb.CopyAsync(job.Id, plan, p, l, job.Pause, job.Cancellation.Token),
            result =>
            {
                job.Complete(result);
                RememberPackage(result.Destination);
                _inventory.AddActivity("\uE73E",
                    $"USB copy finished: {result.VmName} on {plan.Drive?.Letter}{(result.Reconnects > 0 ? $" ({result.Reconnects} disconnect(s) survived)" : string.Empty)}",
                    ActivityKind.Success);
            },
            "USB copy", plan.VmName, "Start the same copy again to resume: the journal on the drive keeps every verified segment.");

        return job;
    }

    public JobViewModel StartRestore(RestorePlan plan)
    {
        ArgumentNullException.ThrowIfNull(plan);
        var job = Track(new JobViewModel(Guid.NewGuid(), plan));
        job.AddLog($"Restore of {plan.Manifest?.VmName} as {plan.Request.NewName} started.", LogKind.Info);
        _inventory.AddActivity("\uE7D3", $"Restore started: {plan.Request.NewName}", ActivityKind.Info);

        Run(job,
            (p, l) => _archive.RestoreAsync(job.Id, plan, p, l, job.Pause, job.Cancellation.Token),
            result =>
            {
                job.Complete(result);
                _inventory.AddActivity("\uE73E", $"Restored {result.NewName} ({ByteFormatter.Format(result.Bytes)})", ActivityKind.Success);
                // Restore refreshes the inventory so the newly registered VM appears, which
                // StartResultVmAsync and FindResultVm depend on.
                _ = _inventory.RefreshAsync();
            },
            "Restore", plan.Request.NewName, "Extracted files were removed; nothing was registered.");

        return job;
    }

    private JobViewModel Track(JobViewModel job)
    {
        job.PropertyChanged += OnJobChanged;
        Jobs.Insert(0, job);
        Selected = job;
        Recount();
        return job;
    }

    /// <summary>
    /// Shared runner for the archive, USB and restore jobs. Like StartClone, it must be called on
    /// the UI thread so the Progress objects capture that context. The what and name arguments only
    /// shape the log and activity text.
    /// </summary>
    private void Run<TResult>(
        JobViewModel job,
        Func<IProgress<JobProgress>, IProgress<string>, Task<TResult>> body,
        Action<TResult> complete,
        string what,
        string name,
        string abortNote)
    {
        var progress = new Progress<JobProgress>(job.Apply);
        var log = new Progress<string>(job.AddLog);

        _ = Task.Run(async () =>
        {
            try
            {
                var result = await body(progress, log);
                // Only the completion callback is posted. Run itself does not call Complete, so
                // each caller's callback must do that.
                _dispatcher.TryEnqueue(() => complete(result));
            }
            catch (OperationCanceledException)
            {
                _dispatcher.TryEnqueue(() =>
                {
                    // For example, what set to "Restore" gives "Restore aborted. Extracted files
                    // were removed; nothing was registered."
                    job.Fail($"{what} aborted. {abortNote}", true);
                    _inventory.AddActivity("\uE711", $"{what} aborted: {name}", ActivityKind.Warning);
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "{What} job {Job} failed", what, job.Id);
                _dispatcher.TryEnqueue(() =>
                {
                    job.Fail(ex.Message, false);
                    _inventory.AddActivity("\uEA39", $"{what} failed: {name}: {ex.Message}", ActivityKind.Error);
                });
            }
        });
    }

    private void RememberPackage(string path)
    {
        // Removing first keeps each path listed once: re-adding a path already in the list moves
        // it to the front instead of duplicating it.
        RecentPackages.Remove(path);
        RecentPackages.Insert(0, path);
    }

    private void OnJobChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only overall progress and state changes affect the aggregate counters, so other property
        // changes skip the recount.
        if (e.PropertyName == nameof(JobViewModel.Overall) || e.PropertyName == nameof(JobViewModel.State))
        {
            Recount();
        }
    }

    private void Recount()
    {
        // Counts jobs that are not finished, which includes paused ones if they are not marked
        // finished. ToList keeps the filter from being evaluated three times.
        var active = Jobs.Where(j => !j.IsFinished).ToList();
        ActiveCount = active.Count;
        HasActive = active.Count > 0;
        // Enumerable.Average throws on an empty sequence, so zero is used when no job is active.
        // For example, two active jobs at 0.2 and 0.6 give 0.4.
        ActiveFraction = active.Count == 0 ? 0 : active.Average(j => j.Overall);
    }
}
