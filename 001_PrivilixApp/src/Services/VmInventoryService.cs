using System.Collections.ObjectModel;
using Privilix.App.ViewModels;
using Privilix.Core.Abstractions;
using Privilix.Core.Models;
using Microsoft.Extensions.Logging;
using Microsoft.UI.Dispatching;

namespace Privilix.App.Services;

/// <summary>
/// Owns the observable VM list and activity feed for the UI; every mutation of Items, Activity and
/// the id map is meant to run on the dispatcher thread.
/// </summary>
public sealed class VmInventoryService : IDisposable
{
	private readonly IHyperVService _hyperV;
	private readonly DispatcherQueue _dispatcher;
	private readonly ILogger<VmInventoryService> _logger;
	private readonly CancellationTokenSource _cts = new();
	/// <summary>
	/// Mirrors Items by VM id so change events and snapshots find the existing row without scanning
	/// the collection.
	/// </summary>
	private readonly Dictionary<Guid, VmItemViewModel> _byId = [];
	private readonly SemaphoreSlim _refreshGate = new(1, 1);
	public ObservableCollection<VmItemViewModel> Items { get; } = [];
	public ObservableCollection<ActivityEntry> Activity { get; } = [];
	public bool IsLoading { get; private set; } = true;
	/// <summary>
	/// Maps a VM id to the time until which its change notices count as requested; entries are
	/// overwritten on each request, never removed.
	/// </summary>
	private readonly Dictionary<Guid, DateTimeOffset> _requestedUntil = [];

	public VmInventoryService(IHyperVService hyperV, DispatcherQueue dispatcher, ILogger<VmInventoryService> logger)
	{
		_hyperV = hyperV;
		_dispatcher = dispatcher;
		_logger = logger;
	}

	/// <summary>A failed refresh reads exactly like a machine with no VMs, so
	/// the empty page says why inventory is unavailable when it is.</summary>
	public string? LoadError { get; private set; }

	/// <summary>The first refresh has finished, whatever its outcome. Distinct
	/// from LoadError so the status page knows to render rather than spin.</summary>
	public event EventHandler? Loaded;
	public event EventHandler? Changed;

	/// <summary>Raised when a VM appears, is removed, changes state or turns
	/// critical.</summary>
	public event EventHandler<VmChangeNotice>? VmChanged;

	/// <summary>Records the VM as one of this app's own, so its change
	/// notifications are tagged as requested. Stamps are time-bounded:
	/// operations can fail without reaching the caller — the host may signal
	/// completion before the transition actually lands, the window closing
	/// cancels the awaiting continuation, or an external operator acts first —
	/// and a flag that outlived its operation would suppress the very
	/// notification the user asked for later.</summary>
	public void MarkRequested(Guid id) => _requestedUntil[id] = DateTimeOffset.UtcNow.AddMinutes(RequestWindowMinutes);
	private const double RequestWindowMinutes = 3;
	/// <summary>
	/// Returns true only while the stamp lies in the future, so a stamp set at 10:00 stops tagging
	/// notices after 10:03.
	/// </summary>
	private bool WasRequested(Guid id) => _requestedUntil.TryGetValue(id, out var until) && until > DateTimeOffset.UtcNow;
	public string ProviderName => _hyperV.ProviderName;

	public HostMode Mode => _hyperV.Mode;

	/// <summary>Asks whether a destructive action may proceed; returns true to proceed.
	/// Wired to a dialog in the shell.</summary>
	public Func<string, string, string, Task<bool>> ConfirmAsync { get; set; }

	public void Start()
	{
		// Repeat calls are ignored, so only one watch loop and one poll loop ever run per
		// instance.
		if (_started)
			return;
		_started = true;
		_ = RunAsync(_cts.Token);
	}
	private bool _started;

	/// <summary>Reconciles the observable collection with a fresh snapshot.</summary>
	public async Task RefreshAsync(CancellationToken cancellationToken = default)
	{
		// A zero timeout means an overlapping refresh returns at once instead of queueing; the one
		// already running brings the list up to date.
		if (!await _refreshGate.WaitAsync(0, cancellationToken))
			return;
		try
		{
			var vms = await _hyperV.GetVirtualMachinesAsync(cancellationToken);
			await EnqueueAsync(() => ApplySnapshot(vms));
		}
		catch (OperationCanceledException) { }
		catch (Exception ex)
		{
			_logger.LogError(ex, "Inventory refresh failed");
			await EnqueueAsync(() =>
			{
				// Set only on failure; the next successful snapshot clears it in ApplySnapshot.
				LoadError = ex.Message;
				AddActivity("\uE7BA", $"Inventory refresh failed: {ex.Message}", ActivityKind.Error);
			});
			// Raised from the calling thread, not through the dispatcher.
			ConnectionProblem?.Invoke(this, ex.Message);
		}
		finally
		{
			_refreshGate.Release();
		}
	}
	public event EventHandler<string>? ConnectionProblem;

	/// <summary>Adds an entry, coalescing repeats of the same event.</summary>
	public void AddActivity(string icon, string text, ActivityKind kind)
	{
		// Only the newest entry is compared, so a repeat is merged only when nothing else was
		// logged in between.
		if (Activity.Count > 0 && Activity[0].Kind == kind && string.Equals(Activity[0].Text, text, StringComparison.Ordinal))
		{
			Activity[0] = Activity[0] with { Timestamp = DateTimeOffset.Now, Repeat = Activity[0].Repeat + 1 };
			return;
		}
		Activity.Insert(0, new ActivityEntry(DateTimeOffset.Now, icon, text, kind, 1));
		// Caps the feed at 60 entries, dropping the oldest from the end.
		while (Activity.Count > 60)
			Activity.RemoveAt(Activity.Count - 1);
	}

	public async Task<bool> RequestStateChangeAsync(VmItemViewModel item, VmStateRequest request)
	{
		item.IsBusy = true;
		// Stamped before the call so the change event that the operation itself triggers is
		// already tagged as requested.
		MarkRequested(item.Id);
		try
		{
			AddActivity("\uE768", $"{request} requested for {item.Name}", ActivityKind.Info);
			await _hyperV.RequestStateChangeAsync(item.Id, request,
				new Progress<int>(p => item.OperationProgress = p), _cts.Token);
			// The most recent state change event can lag the operation, so the
			// row is brought in line with a single-VM read rather than left
			// waiting for it: the refresh gate would turn a refresh into a
			// silent no-op while another refresh was in flight, so this goes
			// and gets the VM itself.
			var after = await _hyperV.GetVirtualMachineAsync(item.Id, _cts.Token);
			if (after is not null)
				item.Update(after);
			AddActivity("\uE73E", $"{item.Name} is now {item.State.ToDisplayString()}", ActivityKind.Success);
			return true;
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "{Request} failed for {Vm}", request, item.Name);
			AddActivity("\uEA39", $"{request} failed for {item.Name}: {ex.Message}", ActivityKind.Error);
			item.LastError = ex.Message;
			return false;
		}
		finally
		{
			// Runs on success and failure alike, so the row never stays busy or shows stale
			// progress.
			item.IsBusy = false;
			item.OperationProgress = 0;
			Changed?.Invoke(this, EventArgs.Empty);
		}
	}

	public async Task<bool> RenameAsync(VmItemViewModel item, string newName)
	{
		try
		{
			await _hyperV.RenameAsync(item.Id, newName, _cts.Token);
			var after = await _hyperV.GetVirtualMachineAsync(item.Id, _cts.Token);
			if (after is not null)
				item.Update(after);
			AddActivity("\uE8AC", $"Renamed to {newName}", ActivityKind.Success);
			return true;
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Rename failed for {Vm}", item.Name);
			AddActivity("\uEA39", $"Rename failed: {ex.Message}", ActivityKind.Error);
			item.LastError = ex.Message;
			return false;
		}
	}

	public Task<IReadOnlyList<Checkpoint>> GetCheckpointsAsync(Guid id) => _hyperV.GetCheckpointsAsync(id, _cts.Token);

	public Task<IReadOnlyList<VirtualHardDisk>> GetDisksAsync(Guid id) => _hyperV.GetHardDisksAsync(id, _cts.Token);

	/// <summary>Whether each machine's Time Synchronization service is on; null where unknown.</summary>
	public Task<IReadOnlyDictionary<Guid, bool?>> GetTimeSyncServiceStateAsync() => _hyperV.GetTimeSyncServiceStateAsync(_cts.Token);

	/// <summary>Sets one machine's clock from the host the way the chosen mode plans it.</summary>
	public Task<Core.ClockSync.ClockSyncResult> SyncClockAsync(VmItemViewModel vm, Core.ClockSync.ClockSyncMode mode, IProgress<string>? log = null) =>
		_hyperV.SyncClockToHostAsync(vm.Id, mode, log, _cts.Token);

	public void Dispose()
	{
		// Cancelling stops the watch and poll loops and aborts any in-flight host calls that were
		// given this token.
		_cts.Cancel();
		_cts.Dispose();
		_refreshGate.Dispose();
	}

	#region Internals

	private async Task RunAsync(CancellationToken ct)
	{
		// The first refresh completes before the watchers start, so Loaded fires after the initial
		// list, or LoadError, is in place.
		await RefreshAsync(ct);
		await EnqueueAsync(() =>
		{
			IsLoading = false;
			AddActivity("\uE946", $"Connected to {_hyperV.ProviderName}",
				_hyperV.Mode == HostMode.Sample ? ActivityKind.Warning : ActivityKind.Info);
			Loaded?.Invoke(this, EventArgs.Empty);
		});
		var watch = WatchAsync(ct);
		var poll = PollAsync(ct);
		await Task.WhenAll(watch, poll);
	}

	private async Task WatchAsync(CancellationToken ct)
	{
		while (!ct.IsCancellationRequested)
		{
			try
			{
				await foreach (var change in _hyperV.WatchChangesAsync(ct))
				{
					// Each event is answered with a fresh read; a null result is taken to mean the
					// VM no longer exists.
					var snapshot = await _hyperV.GetVirtualMachineAsync(change.VirtualMachineId, ct);
					await EnqueueAsync(() =>
					{
						if (snapshot is null)
						{
							if (_byId.Remove(change.VirtualMachineId, out var gone))
							{
								Items.Remove(gone);
								AddActivity("\uE74D", $"{gone.Name} was removed", ActivityKind.Warning);
								VmChanged?.Invoke(this, new VmChangeNotice(gone.Id, gone.Name, VmChangeKind.Removed,
									gone.State, VmState.Unknown, gone.Snapshot.Health,
									WasRequested(gone.Id), gone.Snapshot.ConfigurationLocation));
							}
							return;
						}
						if (_byId.TryGetValue(change.VirtualMachineId, out var existing))
						{
							// Captured before Update overwrites them, to detect a rename and a
							// newly critical condition.
							var oldName = existing.Name; var wasCritical = existing.Snapshot.IsCritical;
							existing.Update(snapshot);
							if (change.StateChanged)
							{
								AddActivity("\uE945", $"{existing.Name}: {change.PreviousState.ToDisplayString()} → {change.NewState.ToDisplayString()}",
									change.NewState == VmState.Critical ? ActivityKind.Error : ActivityKind.Info);
								VmChanged?.Invoke(this, new VmChangeNotice(existing.Id, existing.Name, VmChangeKind.State,
									change.PreviousState, change.NewState, snapshot.Health, WasRequested(existing.Id),
									snapshot.ConfigurationLocation));
							}
							else if (!string.Equals(oldName, snapshot.Name, StringComparison.Ordinal))
								AddActivity("\uE8AC", $"{oldName} renamed to {snapshot.Name}", ActivityKind.Info);
							// A condition can land with the running state
							// unchanged; without this it would reach nobody
							// until the next state change.
							if (snapshot.IsCritical && !wasCritical)
								VmChanged?.Invoke(this, new VmChangeNotice(existing.Id, existing.Name, VmChangeKind.Health,
									change.PreviousState, change.NewState, snapshot.Health, false,
									snapshot.ConfigurationLocation));
						}
						else
						{
							var item = new VmItemViewModel(snapshot, this);
							_byId[item.Id] = item;
							InsertSorted(item);
							AddActivity("\uE710", $"{item.Name} appeared", ActivityKind.Info);
							VmChanged?.Invoke(this, new VmChangeNotice(item.Id, item.Name, VmChangeKind.Created,
								VmState.Unknown, item.State, snapshot.Health, false,
								snapshot.ConfigurationLocation));
						}
						// Raised for every event, including updates that produced no activity
						// entry.
						Changed?.Invoke(this, EventArgs.Empty);
					});
				}
			}
			catch (OperationCanceledException)
			{
				// Cancellation ends the loop; any other failure waits 5 s and reopens the change
				// stream.
				break;
			}
			catch (Exception ex)
			{
				_logger.LogWarning(ex, "Change watcher stopped; retrying in 5 s");
				ConnectionProblem?.Invoke(this, ex.Message);
				try { await Task.Delay(TimeSpan.FromSeconds(5), ct); }
				catch (OperationCanceledException) { break; }
			}
		}
	}

	private async Task PollAsync(CancellationToken ct)
	{
		// The mock's own timers drive change events, so it is polled only
		// slowly. Live hosts get a quicker reconciliation poll as a backstop
		// for dropped notifications.
		using var timer = new PeriodicTimer(TimeSpan.FromSeconds(_hyperV.Mode == HostMode.Mock ? 30 : 6));
		try
		{
			// Each tick goes through the refresh gate, so a tick landing during another refresh is
			// skipped rather than stacked.
			while (await timer.WaitForNextTickAsync(ct))
				await RefreshAsync(ct);
		}
		catch (OperationCanceledException) { }
	}

	private void ApplySnapshot(IReadOnlyList<VirtualMachine> vms)
	{
		// A successful snapshot clears any earlier error.
		LoadError = null;
		var seen = new HashSet<Guid>();
		foreach (var vm in vms)
		{
			seen.Add(vm.Id);
			if (_byId.TryGetValue(vm.Id, out var existing))
				existing.Update(vm);
			else
			{
				var item = new VmItemViewModel(vm, this);
				_byId[vm.Id] = item;
				InsertSorted(item);
			}
		}
		// ToList materialises the missing ids first, since removing from the dictionary while
		// enumerating its keys would throw.
		foreach (var gone in _byId.Keys.Where(id => !seen.Contains(id)).ToList())
		{
			// Snapshot removals add no activity entry and raise no VmChanged, unlike removals seen
			// through the change stream.
			Items.Remove(_byId[gone]);
			_byId.Remove(gone);
		}
		Changed?.Invoke(this, EventArgs.Empty);
	}

	private void InsertSorted(VmItemViewModel item)
	{
		var index = 0;
		// Linear scan for the first name not sorting before the new one, case-insensitively; equal
		// names go ahead of existing ones. Later renames do not re-sort.
		while (index < Items.Count && string.Compare(Items[index].Name, item.Name, StringComparison.OrdinalIgnoreCase) < 0)
			index++;
		Items.Insert(index, item);
	}

	private Task EnqueueAsync(Action action)
	{
		// Observable collections must be touched on the UI thread, so every
		// mutation above is routed through the dispatcher.
		if (_dispatcher.HasThreadAccess)
		{
			// Already on the UI thread: run inline so the caller sees the effect immediately.
			action();
			return Task.CompletedTask;
		}
		var tcs = new TaskCompletionSource();
		if (!_dispatcher.TryEnqueue(() =>
		{
			try
			{
				action();
				tcs.SetResult();
			}
			catch (Exception ex)
			{
				tcs.SetException(ex);
			}
		}))
		{
			// TryEnqueue fails once the dispatcher is shutting down; the task is cancelled and
			// awaiting callers see OperationCanceledException.
			tcs.SetCanceled();
		}
		return tcs.Task;
	}

	#endregion
}
