/*
 * Keeps a set of virtual machines, their checkpoints and their time-sync flags in memory, so the
 * Hyper-V service interface can run with nothing else behind it. Every read or write of the shared
 * dictionaries and the subscriber list happens under one lock, and machine records are replaced
 * through `with` copies rather than changed in place. Each change is published to watchers as a
 * VmStateChange. Watchers get a notice when a state request starts and when it ends, when a
 * machine is renamed, resized, cloned, moved, added or removed, and on every two-second drift
 * tick. Seeded machines get ids hashed from their names, so the same names give the same ids on
 * every run.
 */
using System.Threading.Channels;
using Privilix.Core.Abstractions;
using Privilix.Core.Cloning;
using Privilix.Core.ClockSync;
using Privilix.Core.Models;

namespace Privilix.HyperV.Demo;

/// <summary>
/// An in-memory stand-in for Hyper-V. Nothing here touches the operating system, so the interface can be
/// shown on a machine with no Hyper-V feature installed.
/// </summary>
public sealed class DemoHyperVService : IHyperVService, IDisposable
{
    /// <summary>
    /// The single lock that guards _vms, _checkpoints, _timeSync, _subscribers and _random; calls
    /// that publish take it only to copy what they need, and write to channels after releasing it.
    /// </summary>
    private readonly object _gate = new();
    /// <summary>
    /// Keyed by machine id. Each record is replaced whole with a `with` copy, so a record already
    /// handed to a caller keeps its old values.
    /// </summary>
    private readonly Dictionary<Guid, VirtualMachine> _vms;
    /// <summary>
    /// Checkpoint chains per machine id, built once at seeding; clones and added machines start
    /// with an empty list.
    /// </summary>
    private readonly Dictionary<Guid, List<Checkpoint>> _checkpoints = new();
    /// <summary>
    /// Total simulated time for a state request, split into ten progress steps; clock sync uses a
    /// fifth of it per step.
    /// </summary>
    private readonly TimeSpan _transitionDelay;
    /// <summary>
    /// One unbounded channel per active WatchChangesAsync enumeration; a writer copies this list
    /// under the lock before writing, so a watcher can subscribe or leave while a change is being
    /// sent.
    /// </summary>
    private readonly List<Channel<VmStateChange>> _subscribers = new();
    /// <summary>
    /// Fixed seed, so one instance always draws the same sequence of drift noise; it is only used
    /// inside Drift under the lock.
    /// </summary>
    private readonly Random _random = new(42);
    /// <summary>
    /// Runs Drift on a thread-pool thread every two seconds until Dispose.
    /// </summary>
    private readonly Timer _driftTimer;
    /// <summary>
    /// Whether each machine's time synchronization service is on; a missing entry is read as on
    /// everywhere it is looked up.
    /// </summary>
    private readonly Dictionary<Guid, bool> _timeSync = new();

    /// <summary>
    /// Seeded machines whose names appear here start with time synchronization off, so clock sync
    /// has machines where it must switch the service on first. The match is case-sensitive.
    /// </summary>
    private static readonly HashSet<string> TimeSyncOffByDefault =
        new(StringComparer.Ordinal) { "SQL-DEV-OLD", "LEGACY-2008R2", "BUILD-AGENT-3", "UBUNTU-K8S-01" };

    /// <summary>
    /// A null delay gives 2.5 seconds per state change. Tests can pass a shorter value to make
    /// requests finish quickly.
    /// </summary>
    public DemoHyperVService(TimeSpan? transitionDelay = null)
    {
        _transitionDelay = transitionDelay ?? TimeSpan.FromSeconds(2.5);
        // Seed yields lazily, and ToDictionary runs it once. Two seeded machines with the same
        // name would hash to the same id and make this throw.
        _vms = Seed().ToDictionary(v => v.Id);
        foreach (var vm in _vms.Values)
        {
            _checkpoints[vm.Id] = SeedCheckpoints(vm);
            _timeSync[vm.Id] = !TimeSyncOffByDefault.Contains(vm.Name);
        }

        // The first drift tick comes two seconds after construction, and the period matches the
        // two seconds Drift adds to each running machine's uptime.
        _driftTimer = new Timer(_ => Drift(), null, TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(2));
    }

    public HostMode Mode => HostMode.Demo;
    public string ProviderName => "Demo host (synthetic data)";

    public Task<IReadOnlyList<VirtualMachine>> GetVirtualMachinesAsync(CancellationToken cancellationToken = default)
    {
        // Sorted by name, ignoring case, into a new list, so the caller gets a stable order and a
        // list that later inserts or removals do not touch.
        lock (_gate) return Task.FromResult<IReadOnlyList<VirtualMachine>>(_vms.Values.OrderBy(v => v.Name, StringComparer.OrdinalIgnoreCase).ToList());
    }

    public Task<VirtualMachine?> GetVirtualMachineAsync(Guid id, CancellationToken cancellationToken = default)
    {
        lock (_gate) return Task.FromResult(_vms.GetValueOrDefault(id));
    }

    public Task<IReadOnlyList<VirtualHardDisk>> GetHardDisksAsync(Guid virtualMachineId, CancellationToken cancellationToken = default)
    {
        // Hands back the record's own disk list. SetDiskSize and Relocate build a new list instead
        // of editing this one, so the caller's copy does not change later. An unknown id gives an
        // empty array, not an error.
        lock (_gate) return Task.FromResult<IReadOnlyList<VirtualHardDisk>>(_vms.TryGetValue(virtualMachineId, out var vm) ? vm.HardDrives : Array.Empty<VirtualHardDisk>());
    }

    public Task<IReadOnlyList<Checkpoint>> GetCheckpointsAsync(Guid virtualMachineId, CancellationToken cancellationToken = default)
    {
        // Copied with ToList so the caller never enumerates the stored list. An unknown id gives
        // an empty list.
        lock (_gate) return Task.FromResult<IReadOnlyList<Checkpoint>>(_checkpoints.TryGetValue(virtualMachineId, out var list) ? list.ToList() : new List<Checkpoint>());
    }

    /// <summary>
    /// A fixed set of switches built new on each call; it touches no shared state, so it takes no
    /// lock.
    /// </summary>
    public Task<IReadOnlyList<VirtualSwitch>> GetVirtualSwitchesAsync(CancellationToken cancellationToken = default) =>
        Task.FromResult<IReadOnlyList<VirtualSwitch>>([
            new VirtualSwitch { Id = Guid.Parse("a1b2c3d4-0000-4000-8000-000000000001"), Name = "vEthernet (External)", Type = SwitchType.External, ExternalAdapterName = "Intel(R) Ethernet I226-V", AllowManagementOs = true },
            new VirtualSwitch { Id = Guid.Parse("a1b2c3d4-0000-4000-8000-000000000002"), Name = "Lab (Internal)", Type = SwitchType.Internal },
            new VirtualSwitch { Id = Guid.Parse("a1b2c3d4-0000-4000-8000-000000000003"), Name = "Isolated (Private)", Type = SwitchType.Private },
            new VirtualSwitch { Id = Guid.Parse("a1b2c3d4-0000-4000-8000-000000000004"), Name = "Default Switch", Type = SwitchType.Internal },
        ]);

    /// <summary>
    /// Each enumeration has its own channel, so every watcher sees every change published while it
    /// is subscribed and nothing from before it subscribed.
    /// </summary>
    public async IAsyncEnumerable<VmStateChange> WatchChangesAsync([System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        var channel = Channel.CreateUnbounded<VmStateChange>();
        // Registered before the first read, so a change published while the caller waits is queued
        // in the channel and not lost.
        lock (_gate) _subscribers.Add(channel);
        try
        {
            // ReadAllAsync ends only when the token is cancelled, because no writer ever completes
            // these channels; cancellation is the normal way to stop watching.
            await foreach (var change in channel.Reader.ReadAllAsync(cancellationToken).ConfigureAwait(false))
                yield return change;
        }
        finally
        {
            // Runs when the consumer cancels or stops enumerating early, so publishers stop
            // writing to a channel that no one reads.
            lock (_gate) _subscribers.Remove(channel);
        }
    }

    /// <summary>
    /// The machine passes through an intermediate state for the configured delay, reporting
    /// progress from 10 to 100 in steps of 10, and then lands in a final state. Both moves are
    /// published. An unknown id or a request that is not allowed in the current state throws before
    /// anything changes.
    /// </summary>
    public async Task RequestStateChangeAsync(Guid virtualMachineId, VmStateRequest request, IProgress<int>? progress = null, CancellationToken cancellationToken = default)
    {
        VirtualMachine vm;
        lock (_gate)
        {
            if (!_vms.TryGetValue(virtualMachineId, out vm!))
                throw new InvalidOperationException($"Virtual machine {virtualMachineId} was not found.");
        }

        // Maps each request to the transitional state shown during the wait and the state it ends
        // in. For example, Save moves Running to Saving and then to Saved.
        var (intermediate, final) = request switch
        {
            VmStateRequest.Start => (VmState.Starting, VmState.Running),
            VmStateRequest.Resume => (VmState.Resuming, VmState.Running),
            VmStateRequest.TurnOff => (VmState.FastSuspending, VmState.Off),
            VmStateRequest.Shutdown => (VmState.ShuttingDown, VmState.Off),
            VmStateRequest.Save => (VmState.Saving, VmState.Saved),
            VmStateRequest.Pause => (VmState.Pausing, VmState.Paused),
            VmStateRequest.Reset => (VmState.Resetting, VmState.Running),
            VmStateRequest.DeleteSavedState => (VmState.Stopping, VmState.Off),
            _ => throw new ArgumentOutOfRangeException(nameof(request)),
        };

        // Checked against the state read under the lock above, before the intermediate state is
        // set and published.
        ValidateTransition(vm.State, request);
        // Publishes the move into the transitional state at once, so watchers see, for example,
        // Starting before the wait begins.
        SetState(virtualMachineId, intermediate);

        const int steps = 10;
        for (var i = 1; i <= steps; i++)
        {
            await Task.Delay(_transitionDelay / steps, cancellationToken).ConfigureAwait(false);
            // With steps = 10, report i gives i * 100 / 10, so 10, 20 and so on up to 100. The
            // division is exact, so no step is rounded.
            progress?.Report(i * 100 / steps);
        }

        // The record is read again here because drift ticks, renames and resizes may have replaced
        // it during the wait; building on the old local copy would undo their changes.
        lock (_gate)
        {
            var current = _vms[virtualMachineId];
            // Uptime goes back to zero only for Start or Reset ending in Running. Resume keeps the
            // old uptime, and any other final state keeps it too. Assigned memory is at least the
            // startup amount when Running or Paused and zero otherwise; heartbeat follows the
            // final state.
            _vms[virtualMachineId] = current with
            {
                State = final,
                Uptime = final == VmState.Running && request is VmStateRequest.Start or VmStateRequest.Reset ? TimeSpan.Zero : current.Uptime,
                CpuUsagePercent = final == VmState.Running ? 5 : 0,
                MemoryAssignedBytes = final is VmState.Running or VmState.Paused ? Math.Max(current.MemoryAssignedBytes, current.MemoryStartupBytes) : 0,
                Heartbeat = final == VmState.Running ? HeartbeatStatus.OkApplicationsHealthy : final == VmState.Paused ? HeartbeatStatus.Paused : HeartbeatStatus.Unknown,
            };
        }

        // Published with the intermediate state as the previous one, so watchers see the two moves
        // as a pair, for example Starting to Running.
        Publish(virtualMachineId, intermediate, final);
    }

    /// <summary>
    /// A blank or null name throws before the lock is taken. An unknown id throws, and no change is
    /// published.
    /// </summary>
    public Task RenameAsync(Guid virtualMachineId, string newName, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(newName);
        VmState state;
        lock (_gate)
        {
            if (!_vms.TryGetValue(virtualMachineId, out var vm)) throw new InvalidOperationException($"Virtual machine {virtualMachineId} was not found.");
            _vms[virtualMachineId] = vm with { Name = newName };
            state = vm.State;
        }
        // Previous and current states are the same, which tells watchers that only the record's
        // details changed.
        Publish(virtualMachineId, state, state);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Reports the flag for every machine present, treating a missing entry as on. The value type
    /// is nullable, but every entry here has a value.
    /// </summary>
    public Task<IReadOnlyDictionary<Guid, bool?>> GetTimeSyncServiceStateAsync(CancellationToken cancellationToken = default)
    {
        lock (_gate)
            return Task.FromResult<IReadOnlyDictionary<Guid, bool?>>(
                _vms.Keys.ToDictionary(id => id, id => (bool?)_timeSync.GetValueOrDefault(id, true)));
    }

    /// <summary>
    /// Turns the guest's time service on, switching it off and on again when the plan calls for it,
    /// and for some plans saves and restarts the machine. It then reports the result. The plan
    /// comes from ClockSyncPlanner, based on the machine's state, whether time sync was on, and the
    /// requested mode.
    /// </summary>
    public async Task<ClockSyncResult> SyncClockToHostAsync(
        Guid virtualMachineId,
        ClockSyncMode mode,
        IProgress<string>? log = null,
        CancellationToken cancellationToken = default)
    {
        VirtualMachine vm;
        bool wasEnabled;
        lock (_gate)
        {
            if (!_vms.TryGetValue(virtualMachineId, out vm!))
                throw new InvalidOperationException($"Virtual machine {virtualMachineId} was not found.");
            // Read together with the lookup, under one lock, so the plan is based on a consistent
            // pair of values.
            wasEnabled = _timeSync.GetValueOrDefault(virtualMachineId, true);
        }

        var sw = System.Diagnostics.Stopwatch.StartNew();
        var action = ClockSyncPlanner.PlanFor(vm.State, wasEnabled, mode);

        // When the plan finds nothing to do in the machine's current state, the call returns
        // Failed with no delay and no change to the time-sync flag.
        if (action == ClockSyncAction.StoppedNothingToDo)
            return new ClockSyncResult
            {
                VmId = vm.Id,
                Name = vm.Name,
                Outcome = ClockSyncOutcome.Failed,
                Action = action,
                Detail = $"{vm.Name} is {vm.State.ToDisplayString().ToLowerInvariant()} right now; try again when it has settled.",
                Elapsed = sw.Elapsed,
            };

        // A real guest notices a service being switched off and on almost immediately, so the pulse
        // is brief: just enough for the "Syncing…" step to be visible rather than flickering past.
        var step = _transitionDelay / 5;
        // A bounce always takes two steps, off and then on. Turning on a service that was off
        // takes one step. With the default 2.5 s delay, each step is 0.5 s.
        if (action == ClockSyncAction.BouncedTimeService)
        {
            log?.Report("Time Synchronization switched off for a moment…");
            await Task.Delay(step, cancellationToken).ConfigureAwait(false);
        }
        if (!wasEnabled || action == ClockSyncAction.BouncedTimeService)
        {
            log?.Report(wasEnabled
                ? "…and on again: the guest takes the host's clock."
                : "Time Synchronization switched on.");
            await Task.Delay(step, cancellationToken).ConfigureAwait(false);
        }
        // Every path past the early return leaves time sync on, whether or not the service was on
        // before.
        lock (_gate) _timeSync[virtualMachineId] = true;

        // The save and the start go through RequestStateChangeAsync, so each one is validated,
        // shows its transitional state and is published like a user request. The whole restore
        // therefore takes at least two full transition delays, or three when the machine is paused
        // again.
        if (ClockSyncPlanner.Restores(action))
        {
            log?.Report("Saving the machine…");
            await RequestStateChangeAsync(virtualMachineId, VmStateRequest.Save, cancellationToken: cancellationToken).ConfigureAwait(false);
            log?.Report("Starting it again: Hyper-V sets its clock from the host as it restores…");
            await RequestStateChangeAsync(virtualMachineId, VmStateRequest.Start, cancellationToken: cancellationToken).ConfigureAwait(false);
            if (action == ClockSyncAction.RestoredPaused)
            {
                log?.Report("Pausing it again, as it was.");
                await RequestStateChangeAsync(virtualMachineId, VmStateRequest.Pause, cancellationToken: cancellationToken).ConfigureAwait(false);
            }
        }

        // Only these three actions report the guest's confirmation. Each one adds a further step
        // of delay before the result.
        var confirmed = action is ClockSyncAction.BouncedTimeService
            or ClockSyncAction.EnabledTimeService or ClockSyncAction.RestoredRunning;
        if (confirmed)
        {
            await Task.Delay(step, cancellationToken).ConfigureAwait(false);
            log?.Report("The guest confirmed its time service is running.");
        }

        // The elapsed time covers every delay above, including any nested state changes.
        return new ClockSyncResult
        {
            VmId = vm.Id,
            Name = vm.Name,
            Outcome = ClockSyncPlanner.SetsNow(action) ? ClockSyncOutcome.Synced : ClockSyncOutcome.Pending,
            Action = action,
            Detail = ClockSyncPlanner.DoneText(action, confirmed),
            Elapsed = sw.Elapsed,
            GuestConfirmed = confirmed,
        };
    }

    /// <summary>
    /// Stops the drift timer. Open watcher channels are not completed here; watchers end by
    /// cancelling.
    /// </summary>
    public void Dispose() => _driftTimer.Dispose();

    /// <summary>
    /// Searches every machine's disks by path, ignoring case, and returns the first match or null.
    /// </summary>
    public VirtualHardDisk? FindDisk(string path)
    {
        lock (_gate)
            return _vms.Values.SelectMany(v => v.HardDrives).FirstOrDefault(d => string.Equals(d.Path, path, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Changes the logical size of the first disk whose path matches, ignoring case, and publishes
    /// a details-only change for its machine. A path that matches no disk does nothing.
    /// </summary>
    public void SetDiskSize(string path, long sizeBytes)
    {
        Guid? id = null;
        var state = VmState.Off;
        lock (_gate)
        {
            // Enumerates a copy so the write back into _vms inside the loop does not disturb the
            // enumeration.
            foreach (var (guid, vm) in _vms.ToList())
            {
                // Example: a dynamic disk holding 61 GiB shrunk to 40 GiB keeps a file size of 40
                // GiB. Grown to 500 GiB, it keeps 61 GiB. A fixed disk's file always equals its
                // new size.
                var index = vm.HardDrives.ToList().FindIndex(d => string.Equals(d.Path, path, StringComparison.OrdinalIgnoreCase));
                if (index < 0) continue;
                var drives = vm.HardDrives.ToList();
                var old = drives[index];
                // An expanded file keeps what it held; a shrink carries the data down with it, so the
                // file is capped at the new size rather than pretending there is room that is not there.
                drives[index] = old with
                {
                    SizeBytes = sizeBytes,
                    FileSizeBytes = old.Type == VhdType.Fixed ? sizeBytes : Math.Min(old.FileSizeBytes, sizeBytes),
                };
                _vms[guid] = vm with { HardDrives = drives };
                id = guid;
                state = vm.State;
                break;
            }
        }
        // Published outside the lock, and only when a disk was found.
        if (id is { } changedId) Publish(changedId, state, state);
    }

    /// <summary>
    /// True when the folder is a machine's configuration folder or lies beneath it, ignoring case
    /// and trailing backslashes.
    /// </summary>
    public bool IsVmFolder(string folder)
    {
        // Example: with D:\VMs\DC01 as a configuration folder, "D:\VMs\DC01\Snapshots\" matches.
        // "D:\VMs\DC010" does not, because the prefix test appends a backslash before comparing.
        var target = folder.TrimEnd('\\');
        lock (_gate)
            return _vms.Values.Any(v => !string.IsNullOrEmpty(v.ConfigurationLocation) &&
                (string.Equals(v.ConfigurationLocation.TrimEnd('\\'), target, StringComparison.OrdinalIgnoreCase) ||
                 target.StartsWith(v.ConfigurationLocation.TrimEnd('\\') + '\\', StringComparison.OrdinalIgnoreCase)));
    }

    /// <summary>
    /// Copies a source machine into a new Off machine with a fresh id. Its runtime figures are
    /// reset, its disk paths are rewritten through the planned files, and its network adapters get
    /// a new MAC. It returns the new id.
    /// </summary>
    public Guid AddClone(Guid sourceId, string newName, string folder, IReadOnlyList<PlannedFile> files)
    {
        Guid id;
        lock (_gate)
        {
            if (!_vms.TryGetValue(sourceId, out var source))
                throw new InvalidOperationException("The source virtual machine no longer exists.");
            id = Guid.NewGuid();
            // Keys ignore case. Two planned files with the same source path make ToDictionary
            // throw before anything is stored, and disks with no entry keep their source path.
            var map = files.ToDictionary(f => f.SourcePath, f => f.DestinationPath, StringComparer.OrdinalIgnoreCase);
            // The MAC is the fixed prefix followed by the hex of the first three bytes of the new
            // id, so the clone does not repeat the source's address. Every adapter in one clone
            // gets the same value.
            _vms[id] = source with
            {
                Id = id,
                Name = newName,
                State = VmState.Off,
                CpuUsagePercent = 0,
                MemoryAssignedBytes = 0,
                MemoryDemandBytes = 0,
                Uptime = TimeSpan.Zero,
                Heartbeat = HeartbeatStatus.Unknown,
                CreationTime = DateTimeOffset.Now,
                ConfigurationLocation = folder,
                SnapshotFileLocation = folder,
                SmartPagingFilePath = folder,
                CheckpointCount = 0,
                ReplicationState = ReplicationState.NotApplicable,
                ReplicationHealth = ReplicationHealth.NotApplicable,
                HardDrives = source.HardDrives
                    .Select(d => d with { Path = map.GetValueOrDefault(d.Path, d.Path) }).ToList(),
                NetworkAdapters = source.NetworkAdapters
                    .Select(a => a with { MacAddress = "00155D" + Convert.ToHexString(id.ToByteArray().AsSpan(0, 3)), IsDynamicMac = true })
                    .ToList(),
            };
            _checkpoints[id] = new List<Checkpoint>();
            // The clone inherits the source's time-sync flag, which counts as on when the source
            // has no entry.
            _timeSync[id] = _timeSync.GetValueOrDefault(sourceId, true);
        }
        // Unknown as the previous state marks this machine as newly arrived for watchers.
        Publish(id, VmState.Unknown, VmState.Off);
        return id;
    }

    /// <summary>
    /// Renames a machine and points its configuration, snapshot and paging locations at new
    /// folders. Disk paths are rewritten through diskMap using the comparer that diskMap carries,
    /// and paths that are not in the map stay the same.
    /// </summary>
    public void Relocate(Guid id, string newName, string root, string snapshots, string paging, IReadOnlyDictionary<string, string> diskMap)
    {
        VmState state;
        lock (_gate)
        {
            if (!_vms.TryGetValue(id, out var vm)) throw new InvalidOperationException("The virtual machine no longer exists.");
            _vms[id] = vm with
            {
                Name = newName,
                ConfigurationLocation = root,
                SnapshotFileLocation = snapshots,
                SmartPagingFilePath = paging,
                HardDrives = vm.HardDrives.Select(d => d with { Path = diskMap.GetValueOrDefault(d.Path, d.Path) }).ToList(),
            };
            state = vm.State;
        }
        Publish(id, state, state);
    }

    /// <summary>
    /// Stores the record under its own id. It replaces any machine with that id, clears its
    /// checkpoints and turns time sync on, then publishes the arrival with Unknown as the previous
    /// state.
    /// </summary>
    public Guid AddVirtualMachine(VirtualMachine vm)
    {
        ArgumentNullException.ThrowIfNull(vm);
        lock (_gate)
        {
            _vms[vm.Id] = vm;
            _checkpoints[vm.Id] = new List<Checkpoint>();
            _timeSync[vm.Id] = true;
        }
        Publish(vm.Id, VmState.Unknown, vm.State);
        return vm.Id;
    }

    /// <summary>
    /// Publish cannot be used here because the record has already left _vms, so the change is built
    /// from the removed record, with Unknown as the new state.
    /// </summary>
    public void RemoveVm(Guid id)
    {
        VirtualMachine vm;
        List<Channel<VmStateChange>> subscribers;
        lock (_gate)
        {
            if (!_vms.Remove(id, out vm!)) throw new InvalidOperationException("The virtual machine no longer exists.");
            _checkpoints.Remove(id);
            _timeSync.Remove(id);
            // Dictionary.Remove with an out value returns the record being removed, which is still
            // needed for the name and health in the change.
            subscribers = _subscribers.ToList();
        }
        var change = new VmStateChange(id, vm.Name, vm.State, VmState.Unknown, vm.Health, DateTimeOffset.Now);
        foreach (var channel in subscribers) channel.Writer.TryWrite(change);
    }

    /// <summary>
    /// The allowed source states for each request. TurnOff is accepted from any state except Off,
    /// including Saved, Paused and transitional states. Any request outside the list is rejected.
    /// </summary>
    private static void ValidateTransition(VmState state, VmStateRequest request)
    {
        var valid = request switch
        {
            VmStateRequest.Start => state is VmState.Off or VmState.Saved,
            VmStateRequest.Resume => state is VmState.Paused,
            VmStateRequest.TurnOff => state is not VmState.Off,
            VmStateRequest.Shutdown => state is VmState.Running,
            VmStateRequest.Save => state is VmState.Running or VmState.Paused,
            VmStateRequest.Pause => state is VmState.Running,
            VmStateRequest.Reset => state is VmState.Running or VmState.Paused,
            VmStateRequest.DeleteSavedState => state is VmState.Saved,
            _ => false,
        };
        if (!valid)
            throw new InvalidOperationException($"The operation '{request}' is not valid while the virtual machine is {state.ToDisplayString()}.");
    }

    /// <summary>
    /// Replaces only the State of the current record and publishes the move from whatever state it
    /// held.
    /// </summary>
    private void SetState(Guid id, VmState state)
    {
        VmState previous;
        lock (_gate)
        {
            var vm = _vms[id];
            previous = vm.State;
            _vms[id] = vm with { State = state };
        }
        Publish(id, previous, state);
    }

    /// <summary>
    /// Takes the name and health from the machine's current record, so a notice always carries the
    /// latest name even when the states passed in were read earlier.
    /// </summary>
    private void Publish(Guid id, VmState previous, VmState current)
    {
        VirtualMachine vm;
        List<Channel<VmStateChange>> subscribers;
        lock (_gate)
        {
            vm = _vms[id];
            // The subscriber list is copied under the lock and written to outside it. TryWrite on
            // these unbounded, never-completed channels does not block.
            subscribers = _subscribers.ToList();
        }
        var change = new VmStateChange(id, vm.Name, previous, current, vm.Health, DateTimeOffset.Now);
        foreach (var channel in subscribers)
            channel.Writer.TryWrite(change);
    }

    // Gentle, continuous movement, so the virtual host looks alive rather than a frozen screenshot.
    private void Drift()
    {
        // Running machines only. Their new records are written under the lock, and the notices are
        // sent afterwards, one machine at a time.
        List<Guid> changed = new();
        lock (_gate)
        {
            foreach (var (id, vm) in _vms.ToList())
            {
                if (vm.State != VmState.Running) continue;
                // Each named machine has a CPU level it drifts toward; any other name drifts
                // toward 12 percent.
                var targetCpu = vm.Name switch { "GPU-RENDER-01" => 90, "APP-TIER-01" or "APP-TIER-02" => 60, "UBUNTU-K8S-01" => 30, _ => 12 };
                // Each tick moves a quarter of the gap toward the target, using integer division,
                // and adds noise from -6 to 6. Example: at 64 with a target of 60, the move is -1,
                // so the result falls between 57 and 69, clamped to 0–100.
                var cpu = Math.Clamp(vm.CpuUsagePercent + (targetCpu - vm.CpuUsagePercent) / 4 + _random.Next(-6, 7), 0, 100);
                // Demand wanders by less than 128 MiB per tick, within the minimum and maximum.
                // Without dynamic memory, demand is simply the startup amount.
                var demand = vm.DynamicMemoryEnabled
                    ? Math.Clamp(vm.MemoryDemandBytes + _random.NextInt64(-128 * 1048576, 128 * 1048576), vm.MemoryMinimumBytes, vm.MemoryMaximumBytes)
                    : vm.MemoryStartupBytes;
                // Assigned memory is demand plus 256 MiB but never less than startup, then capped
                // at the larger of maximum and startup. For DC01, with 8 GiB at startup and
                // maximum, demand of 6 GiB gives 8 GiB.
                var assigned = vm.DynamicMemoryEnabled ? Math.Max(demand + 256 * 1048576, vm.MemoryStartupBytes) : vm.MemoryStartupBytes;
                _vms[id] = vm with
                {
                    CpuUsagePercent = cpu,
                    MemoryDemandBytes = demand,
                    MemoryAssignedBytes = Math.Min(assigned, Math.Max(vm.MemoryMaximumBytes, vm.MemoryStartupBytes)),
                    Uptime = vm.Uptime + TimeSpan.FromSeconds(2),
                };
                changed.Add(id);
            }
        }
        foreach (var id in changed)
        {
            // The machine may have been removed since it was collected, so it is looked up once and
            // skipped if gone; the change is built from that same record.
            VirtualMachine vm;
            List<Channel<VmStateChange>> subscribers;
            lock (_gate)
            {
                if (!_vms.TryGetValue(id, out vm!)) continue;
                subscribers = _subscribers.ToList();
            }
            var change = new VmStateChange(id, vm.Name, vm.State, vm.State, vm.Health, DateTimeOffset.Now);
            foreach (var channel in subscribers)
                channel.Writer.TryWrite(change);
        }
    }

    /// <summary>
    /// Builds a linear chain of up to four checkpoints, each the parent of the next, with the last
    /// marked current. It runs only at seeding, from the machine's CheckpointCount.
    /// </summary>
    private static List<Checkpoint> SeedCheckpoints(VirtualMachine vm)
    {
        var checkpoints = new List<Checkpoint>();
        Guid? parent = null;
        // The gaps grow by 9 days per checkpoint. For three checkpoints the dates fall 110, 71 and
        // 23 days before construction.
        var when = DateTimeOffset.Now.AddDays(-140);
        string[] names = ["Baseline", "Before IIS 10 upgrade", "Pre-cert rotation", "Pre-patch"];
        // Capped by the name list, so a CheckpointCount above four still yields four checkpoints.
        for (var i = 0; i < vm.CheckpointCount && i < names.Length; i++)
        {
            // Hashing the machine id with the index gives each checkpoint the same id on every
            // run.
            var id = DeterministicGuid($"{vm.Id}:{i}");
            when = when.AddDays(30 + i * 9);
            checkpoints.Add(new Checkpoint
            {
                Id = id,
                VirtualMachineId = vm.Id,
                Name = names[i],
                ParentId = parent,
                CreationTime = when,
                Type = i == 0 ? CheckpointType.Standard : CheckpointType.Production,
                IsCurrent = i == vm.CheckpointCount - 1,
                Disks = vm.HardDrives.Where(d => d.IsCheckpointDisk).Skip(i).Take(1).ToList(),
            });
            parent = id;
        }
        return checkpoints;
    }

    /// <summary>
    /// Takes the first 16 bytes of the SHA-256 hash of the UTF-8 seed, so equal seeds always give
    /// equal ids; the version and variant bits are left as hashed.
    /// </summary>
    private static Guid DeterministicGuid(string seed) => new(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(seed)).AsSpan(0, 16));

    /// <summary>
    /// The sizes in the disk tuples are whole GiB for logical size and file size. The first seven
    /// positional arguments are name, state, cpu, startup GiB, dynamic memory, and minimum and
    /// maximum GiB.
    /// </summary>
    private static IEnumerable<VirtualMachine> Seed()
    {
        const string Root = @"D:\VMs";
        const string EArchive = @"E:\Archive";
        const string TemplateRoot = @"D:\VMs\_Templates";

        // The disk order matters: each differencing file takes the file just before it as its
        // parent, so the list here forms base, first .avhdx, then second .avhdx, with the fixed
        // data disk standing alone.
        yield return CreateVirtualMachine("WebServer01", VmState.Off, 0, 8, true, 2, 16, vcpu: 4, checkpoints: 3,
            uptime: TimeSpan.Zero, root: Root, cpuPct: 0, rep: ReplicationState.NotApplicable,
            disks:
            [
                ("WebServer01.vhdx", 400, 318, VhdType.Dynamic),
                ("WebServer01_8A1F3C2E-5D1B-4F7A-9C2E-1A2B3C4D5E6F.avhdx", 400, 61, VhdType.Differencing),
                ("WebServer01_3D77A9B1-2C3D-4E5F-8A9B-0C1D2E3F4A5B.avhdx", 400, 9, VhdType.Differencing),
                ("WebServer01-Data.vhdx", 24, 24, VhdType.Fixed)
            ]);

        yield return CreateVirtualMachine("DC01", VmState.Running, 12, 8, true, 4, 8, vcpu: 2, checkpoints: 1,
            uptime: TimeSpan.FromDays(41).Add(TimeSpan.FromHours(3)), root: Root, cpuPct: 12,
            rep: ReplicationState.Replicating,
            disks:
            [
                ("DC01.vhdx", 256, 201, VhdType.Dynamic),
                ("DC01_B1C9D2E3-0000-4000-8000-000000000001.avhdx", 256, 6, VhdType.Differencing)
            ]);

        yield return CreateVirtualMachine("SQL-DEV-OLD", VmState.Saved, 0, 32, false, 32, 32, vcpu: 8, checkpoints: 2,
            uptime: TimeSpan.Zero, root: EArchive, cpuPct: 0, rep: ReplicationState.NotApplicable,
            disks:
            [
                ("SQL-DEV-OLD.vhdx", 500, 388, VhdType.Dynamic),
                ("SQL-DEV-OLD-TempDB.vhdx", 64, 64, VhdType.Fixed),
                ("SQL-DEV-OLD_41D0E1F2-0000-4000-8000-000000000077.avhdx", 500, 22, VhdType.Differencing),
                ("SQL-DEV-OLD_9F2E3A4B-0000-4000-8000-0000000000A3.avhdx", 500, 7, VhdType.Differencing)
            ]);

        yield return CreateVirtualMachine("APP-TIER-01", VmState.Running, 64, 16, true, 8, 16, vcpu: 4, checkpoints: 0,
            uptime: TimeSpan.FromDays(6).Add(TimeSpan.FromHours(17)), root: Root, cpuPct: 64,
            rep: ReplicationState.Replicating,
            disks: [("APP-TIER-01.vhdx", 200, 142, VhdType.Dynamic)]);

        yield return CreateVirtualMachine("APP-TIER-02", VmState.Running, 58, 16, true, 8, 16, vcpu: 4, checkpoints: 1,
            uptime: TimeSpan.FromDays(6).Add(TimeSpan.FromHours(17)), root: Root, cpuPct: 58,
            rep: ReplicationState.Replicating,
            disks:
            [
                ("APP-TIER-02.vhdx", 200, 139, VhdType.Dynamic),
                ("APP-TIER-02_7C8D9E0F-0000-4000-8000-000000000002.avhdx", 200, 3, VhdType.Differencing)
            ]);

        yield return CreateVirtualMachine("BUILD-AGENT-3", VmState.Off, 0, 16, false, 16, 16, vcpu: 8, checkpoints: 0,
            uptime: TimeSpan.Zero, root: Root, cpuPct: 0, rep: ReplicationState.NotApplicable,
            disks: [("BUILD-AGENT-3.vhdx", 512, 377, VhdType.Dynamic)]);

        yield return CreateVirtualMachine("UBUNTU-K8S-01", VmState.Running, 31, 8, true, 4, 8, vcpu: 4, checkpoints: 0,
            uptime: TimeSpan.FromDays(12).Add(TimeSpan.FromHours(2)), root: Root, cpuPct: 31, rep: ReplicationState.NotApplicable,
            disks: [("UBUNTU-K8S-01.vhdx", 128, 61, VhdType.Dynamic)]);

        yield return CreateVirtualMachine("WIN11-GOLD", VmState.Off, 0, 4, true, 2, 8, vcpu: 2, checkpoints: 0,
            uptime: TimeSpan.Zero, root: TemplateRoot, cpuPct: 0, rep: ReplicationState.NotApplicable,
            disks: [("WIN11-GOLD.vhdx", 127, 38, VhdType.Dynamic)]);

        // The only first-generation machine, so its disk sits on IDE, and the machine gets
        // configuration version 9.0 with Secure Boot and TPM off.
        yield return CreateVirtualMachine("LEGACY-2008R2", VmState.Paused, 0, 2, false, 2, 2, vcpu: 2, checkpoints: 4,
            uptime: TimeSpan.FromDays(88).Add(TimeSpan.FromHours(11)), root: EArchive, cpuPct: 0,
            rep: ReplicationState.NotApplicable, gen2: false,
            disks: [("LEGACY-2008R2.vhd", 127, 96, VhdType.Dynamic)]);

        yield return CreateVirtualMachine("GPU-RENDER-01", VmState.Running, 92, 32, false, 32, 32, vcpu: 12, checkpoints: 0,
            uptime: TimeSpan.FromDays(2).Add(TimeSpan.FromHours(5)), root: Root, cpuPct: 92, rep: ReplicationState.NotApplicable,
            disks: [("GPU-RENDER-01.vhdx", 1024, 1024, VhdType.Fixed)]);

        yield return CreateVirtualMachine("FILESRV-2022", VmState.Running, 8, 8, true, 4, 12, vcpu: 4, checkpoints: 0,
            uptime: TimeSpan.FromDays(30), root: Root, cpuPct: 8, rep: ReplicationState.Replicating,
            disks:
            [
                ("FILESRV-2022.vhdx", 128, 70, VhdType.Dynamic),
                ("FILESRV-2022-Data.vhdx", 2048, 1490, VhdType.Dynamic)
            ]);

        yield return CreateVirtualMachine("DEV-WIN11-ZS", VmState.Running, 22, 8, true, 4, 16, vcpu: 6, checkpoints: 2,
            uptime: TimeSpan.FromHours(7), root: Root, cpuPct: 22, rep: ReplicationState.NotApplicable,
            disks: [("DEV-WIN11-ZS.vhdx", 256, 112, VhdType.Differencing)]);
    }

    /// <summary>
    /// Builds a seeded machine record. It derives its id from the name, lays out its disks under
    /// root\name\Virtual Hard Disks, and sets its runtime figures from its state.
    /// </summary>
    internal static VirtualMachine CreateVirtualMachine(string name, VmState state, int cpu, long startupGb, bool dynamic,
        long minGb, long maxGb, int vcpu, int checkpoints, TimeSpan uptime, string root, int cpuPct,
        ReplicationState rep, bool gen2 = true,
        string switchName = "vEthernet (External)",
        params (string file, long logicalGb, long fileGb, VhdType type)[] disks)
    {
        var id = DeterministicGuid(name);
        // The folder layout here is what IsVmFolder matches against, since ConfigurationLocation
        // is set to root\name below.
        var path = Path.Combine(root, name, "Virtual Hard Disks");

        var drives = new List<VirtualHardDisk>();
        var controllerSlot = 0;
        string? parent = null;
        // A differencing disk's parent is the previous disk in the list, or none when it comes
        // first. Differencing disks report controller location 0 and do not use up a slot, so
        // WebServer01's base disk is at 0 and its data disk is at 1.
        foreach (var (file, logicalGb, fileGb, type) in disks)
        {
            var p = System.IO.Path.Combine(path, file);
            drives.Add(new VirtualHardDisk
            {
                Path = p,
                Format = VirtualHardDisk.FormatFromPath(p),
                Type = type,
                ParentPath = type == VhdType.Differencing ? parent : null,
                SizeBytes = logicalGb * 1024L * 1024 * 1024,
                FileSizeBytes = fileGb * 1024L * 1024 * 1024,
                BlockSizeBytes = 32 * 1048576,
                LogicalSectorSizeBytes = 512,
                PhysicalSectorSizeBytes = 4096,
                IsSparse = type != VhdType.Fixed,
                FileSystem = root.StartsWith("D:", StringComparison.OrdinalIgnoreCase) ? FileSystemKind.Ntfs : FileSystemKind.ReFs,
                ControllerType = gen2 ? "SCSI" : "IDE",
                ControllerLocation = type == VhdType.Differencing ? 0 : controllerSlot++,
            });
            // Updated for every disk, not only differencing ones, so the chain follows list order.
            parent = p;
        }

        // Example: DC01, running with dynamic memory and 8 GiB at startup, gets 9 GiB assigned and
        // 6 GiB demand. A fixed-memory machine uses its startup amount as both minimum and
        // maximum.
        var running = state == VmState.Running;
        // D: roots are given NTFS and other roots ReFS. Names starting with APP, and DC01, are
        // tagged prod; otherwise names containing DEV are tagged dev. Both tests are
        // case-sensitive.
        return new VirtualMachine
        {
            Id = id,
            Name = name,
            State = state,
            Health = VmHealth.Ok,
            Generation = gen2 ? VmGeneration.Generation2 : VmGeneration.Generation1,
            ConfigurationVersion = gen2 ? "12.0" : "9.0",
            ProcessorCount = vcpu,
            CpuUsagePercent = running ? cpuPct : 0,
            MemoryStartupBytes = startupGb * 1024L * 1024 * 1024,
            MemoryAssignedBytes = running || state == VmState.Paused ? (dynamic ? startupGb + 1L : startupGb) * 1024L * 1024 * 1024 : 0,
            MemoryDemandBytes = running ? (startupGb * 1024L * 1024 * 1024) * 3 / 4 : 0,
            MemoryMinimumBytes = dynamic ? minGb * 1024L * 1024 * 1024 : startupGb * 1024L * 1024 * 1024,
            MemoryMaximumBytes = dynamic ? maxGb * 1024L * 1024 * 1024 : startupGb * 1024L * 1024 * 1024,
            DynamicMemoryEnabled = dynamic,
            Uptime = running || state == VmState.Paused ? uptime : TimeSpan.Zero,
            CreationTime = DateTimeOffset.Now.AddDays(-200),
            ConfigurationLocation = Path.Combine(root, name),
            SnapshotFileLocation = Path.Combine(root, name, "Snapshots"),
            SmartPagingFilePath = Path.Combine(root, name),
            SecureBootEnabled = gen2,
            TpmEnabled = gen2,
            CheckpointType = CheckpointType.Standard,
            CheckpointCount = checkpoints,
            ReplicationState = rep,
            ReplicationHealth = rep == ReplicationState.NotApplicable ? ReplicationHealth.NotApplicable : ReplicationHealth.Normal,
            NetworkAdapters =
            [
                new NetworkAdapter { Name = "Network Adapter", MacAddress = "00155D" + Convert.ToHexString(id.ToByteArray().AsSpan(0, 3)), IsDynamicMac = true, SwitchName = switchName }
            ],
            HardDrives = drives,
            Heartbeat = running ? HeartbeatStatus.OkApplicationsHealthy : state == VmState.Paused ? HeartbeatStatus.Paused : HeartbeatStatus.Unknown,
            Tags = name.StartsWith("APP", StringComparison.Ordinal) || name == "DC01"
                ? ["prod"]
                : name.Contains("DEV", StringComparison.Ordinal) ? ["dev"] : [],
        };
    }
}
