/*
 * Simulates a Hyper-V host entirely in memory. The constructor seeds a fixed set of virtual
 * machines, gives each one a checkpoint chain and starts a two-second timer that drifts CPU,
 * memory and uptime for running machines. Queries return snapshots taken under the single _gate
 * lock. State requests pass through a transitional state and report progress before reaching their
 * final state. Every change replaces a VirtualMachine record through `with` and is then written as
 * a VmStateChange to each channel that WatchChangesAsync has registered. The clone, relocate, add
 * and remove helpers let other code reshape the inventory and its paths.
 */
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Channels;
using Privilix.Core.Abstractions;
using Privilix.Core.Cloning;
using Privilix.Core.Models;

namespace Privilix.HyperV.Demo;

/// <summary>
/// A self-contained simulator of a Hyper-V host; it never touches the real system.
/// </summary>
public sealed class DemoHyperVService : IHyperVService
{
    /// <summary>
    /// Guards _vms, _checkpoints and _subscribers. Monitor locks are reentrant, so SetState and
    /// Publish can lock again while a caller such as RequestStateChangeAsync or Drift already holds
    /// the gate.
    /// </summary>
    private readonly object _gate = new();
    /// <summary>
    /// Keyed by VM id. Entries are never mutated in place; each update stores a `with` copy, so
    /// records already returned to callers keep the values they had.
    /// </summary>
    private readonly Dictionary<Guid, VirtualMachine> _vms;
    /// <summary>
    /// Checkpoints per VM id. GetCheckpointsAsync hands out copies of these lists, and a VM added
    /// or cloned later starts with an empty list.
    /// </summary>
    private readonly Dictionary<Guid, List<Checkpoint>> _checkpoints = [];
    /// <summary>
    /// Holds one unbounded channel per active WatchChangesAsync enumeration. Publish and RemoveVm
    /// copy this list under the lock before writing to the channels.
    /// </summary>
    private readonly List<Channel<VmStateChange>> _subscribers = [];
    /// <summary>
    /// Calls Drift every two seconds, starting two seconds after construction, until Dispose runs.
    /// </summary>
    private readonly Timer _driftTimer;
    /// <summary>
    /// The fixed seed makes the drift noise sequence repeat from run to run. It is only read inside
    /// Drift while the gate is held.
    /// </summary>
    private readonly Random _random = new(42);
    /// <summary>
    /// Total simulated time a state request takes. RequestStateChangeAsync splits it into ten equal
    /// waits.
    /// </summary>
    private readonly TimeSpan _transitionDelay;

    public DemoHyperVService(TimeSpan? transitionDelay = null)
    {
        // With the default of 2.5 s, each of the ten progress steps waits 250 ms.
        _transitionDelay = transitionDelay ?? TimeSpan.FromSeconds(2.5);
        // Ids are derived from names, so seed names must be unique or ToDictionary throws on a
        // duplicate key.
        _vms = Seed().ToDictionary(v => v.Id);
        foreach (var vm in _vms.Values)
        {
            // Only seeded machines get checkpoint chains here; VMs added later receive an empty
            // list in AddClone or AddVirtualMachine.
            _checkpoints[vm.Id] = SeedCheckpoints(vm);
        }

        // The timer starts in the constructor, so drift runs whether or not anyone is watching.
        _driftTimer = new Timer(_ => Drift(), null, TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(2));
    }

    public HostMode Mode => HostMode.Demo;

    public string ProviderName => "Demo host (synthetic data)";

    public Task<IReadOnlyList<VirtualMachine>> GetVirtualMachinesAsync(CancellationToken cancellationToken = default)
    {
        lock (_gate)
        {
            // The list is sorted by name ignoring case and materialised inside the lock, so the
            // caller gets a stable snapshot.
            return Task.FromResult<IReadOnlyList<VirtualMachine>>(_vms.Values.OrderBy(v => v.Name, StringComparer.OrdinalIgnoreCase).ToList());
        }
    }

    public Task<VirtualMachine?> GetVirtualMachineAsync(Guid id, CancellationToken cancellationToken = default)
    {
        lock (_gate)
        {
            // Returns null for an unknown id instead of throwing.
            return Task.FromResult(_vms.GetValueOrDefault(id));
        }
    }

    public Task<IReadOnlyList<VirtualHardDisk>> GetHardDisksAsync(Guid virtualMachineId, CancellationToken cancellationToken = default)
    {
        lock (_gate)
        {
            // An unknown id yields an empty list rather than an exception.
            return Task.FromResult<IReadOnlyList<VirtualHardDisk>>(_vms.TryGetValue(virtualMachineId, out var vm) ? vm.HardDrives : []);
        }
    }

    public Task<IReadOnlyList<Checkpoint>> GetCheckpointsAsync(Guid virtualMachineId, CancellationToken cancellationToken = default)
    {
        lock (_gate)
        {
            // Copies the list so later additions are not seen through the returned value. An
            // unknown id gives an empty list.
            return Task.FromResult<IReadOnlyList<Checkpoint>>(_checkpoints.TryGetValue(virtualMachineId, out var list) ? list.ToList() : []);
        }
    }

    public Task<IReadOnlyList<VirtualSwitch>> GetVirtualSwitchesAsync(CancellationToken cancellationToken = default)
    {
        // Switches are not stored anywhere. Each call builds new instances, which is why no lock
        // is taken here.
        return Task.FromResult<IReadOnlyList<VirtualSwitch>>(
        [
            new VirtualSwitch { Id = Guid.Parse("a1b2c3d4-0000-4000-8000-000000000001"), Name = "vEthernet (External)", Type = SwitchType.External, ExternalAdapterName = "Intel(R) Ethernet I226-V", AllowManagementOs = true },
            new VirtualSwitch { Id = Guid.Parse("a1b2c3d4-0000-4000-8000-000000000002"), Name = "Lab (Internal)", Type = SwitchType.Internal },
            new VirtualSwitch { Id = Guid.Parse("a1b2c3d4-0000-4000-8000-000000000003"), Name = "Isolated (Private)", Type = SwitchType.Private },
            new VirtualSwitch { Id = Guid.Parse("a1b2c3d4-0000-4000-8000-000000000004"), Name = "Default Switch", Type = SwitchType.Internal },
        ]);
    }

    /// <summary>
    /// Each enumeration gets its own channel, so it only sees changes published after it registers.
    /// The finally block unregisters the channel when the consumer stops iterating or the token is
    /// cancelled.
    /// </summary>
    public async IAsyncEnumerable<VmStateChange> WatchChangesAsync([EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        var channel = Channel.CreateUnbounded<VmStateChange>();
        // The body of an async iterator runs lazily, so registration happens on the first
        // MoveNextAsync, not when this method is called.
        lock (_gate) _subscribers.Add(channel);
        try
        {
            // Cancelling the token makes ReadAllAsync throw OperationCanceledException, and the
            // finally block still removes the channel.
            await foreach (var change in channel.Reader.ReadAllAsync(cancellationToken).ConfigureAwait(false))
            {
                yield return change;
            }
        }
        finally
        {
            // After removal, later Publish calls no longer copy this channel. A Publish that
            // copied the list earlier can still write to it, but nothing reads it any more.
            lock (_gate) _subscribers.Remove(channel);
        }
    }

    /// <summary>
    /// The request runs in three phases. First it validates and enters the transitional state under
    /// the lock, which publishes previous→transitional. Then it waits in ten steps while reporting
    /// progress. Finally it writes the final state and publishes transitional→final. For example,
    /// Save on a running VM publishes Running→Saving and later Saving→Saved.
    /// </summary>
    public async Task RequestStateChangeAsync(Guid virtualMachineId, VmStateRequest request, IProgress<int>? progress = null, CancellationToken cancellationToken = default)
    {
        VmState transitional;
        VmState final;
        lock (_gate)
        {
            if (!_vms.TryGetValue(virtualMachineId, out var vm))
            {
                throw new InvalidOperationException($"Virtual machine {virtualMachineId} was not found.");
            }

            (transitional, final) = request switch
            {
                VmStateRequest.TurnOff => (VmState.TurningOff, VmState.Off),
                VmStateRequest.ShutDown => (VmState.ShuttingDown, VmState.Off),
                VmStateRequest.Save => (VmState.Saving, VmState.Saved),
                VmStateRequest.Pause => (VmState.Pausing, VmState.Paused),
                VmStateRequest.Resume => (VmState.Resuming, VmState.Running),
                VmStateRequest.Reset => (VmState.Resetting, VmState.Running),
                VmStateRequest.Start => (VmState.Starting, VmState.Running),
                _ => throw new ArgumentOutOfRangeException(nameof(request)),
            };

            // Runs after the switch, so an undefined request value raises
            // ArgumentOutOfRangeException before any state check happens.
            ValidateTransition(vm.State, request);
            // SetState publishes right away, so watchers see the transitional state for the whole
            // delay.
            SetState(virtualMachineId, transitional);
        }

        // Ten steps yield progress reports of 10, 20, and so on up to 100.
        const int steps = 10;
        for (var step = 1; step <= steps; step++)
        {
            // Dividing the TimeSpan splits the delay evenly; the 2.5 s default gives 250 ms per
            // step.
            await Task.Delay(_transitionDelay / steps, cancellationToken).ConfigureAwait(false);
            // Integer arithmetic gives step * 100 / 10, so step 3 reports 30 and the last step
            // reports exactly 100.
            progress?.Report(step * 100 / steps);
        }

        lock (_gate)
        {
            // Reads the record again because a rename or drift update may have replaced it during
            // the delay.
            var vm = _vms[virtualMachineId];
            // `request is Start or Reset` binds tighter than `&&`, so uptime restarts at zero only
            // for Start and Reset; Resume keeps the old uptime. A running result sets CPU to 5.
            // Running or Paused keeps at least startup memory, while Off and Saved drop assigned
            // memory to 0. The heartbeat follows the final state, so saving DC01 ends with 0 bytes
            // assigned and NoContact.
            _vms[virtualMachineId] = vm with
            {
                State = final,
                Uptime = final == VmState.Running && request is VmStateRequest.Start or VmStateRequest.Reset ? TimeSpan.Zero : vm.Uptime,
                CpuUsagePercent = final == VmState.Running ? 5 : 0,
                MemoryAssignedBytes = final is VmState.Running or VmState.Paused ? Math.Max(vm.MemoryAssignedBytes, vm.MemoryStartupBytes) : 0,
                Heartbeat = final == VmState.Running ? HeartbeatStatus.OkApplicationsHealthy : final == VmState.Paused ? HeartbeatStatus.Paused : HeartbeatStatus.NoContact,
            };
        }

        // This second change goes from the transitional state to the final state.
        Publish(virtualMachineId, transitional, final);
    }

    /// <summary>
    /// Only the name changes, and any non-blank name is accepted, including one another VM already
    /// uses. The published change has equal previous and current states, which tells watchers to
    /// refresh.
    /// </summary>
    public Task RenameAsync(Guid virtualMachineId, string newName, CancellationToken cancellationToken = default)
    {
        // A null name throws ArgumentNullException; an empty or whitespace name throws
        // ArgumentException.
        ArgumentException.ThrowIfNullOrWhiteSpace(newName);
        VmState state;
        lock (_gate)
        {
            if (!_vms.TryGetValue(virtualMachineId, out var vm))
            {
                throw new InvalidOperationException($"Virtual machine {virtualMachineId} was not found.");
            }

            _vms[virtualMachineId] = vm with { Name = newName };
            state = vm.State;
        }

        // Publish reads the stored record, so the change already carries the new name.
        Publish(virtualMachineId, state, state);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Only the drift timer is disposed. Watch enumerations end through their own cancellation
    /// tokens.
    /// </summary>
    public void Dispose() => _driftTimer.Dispose();

    public VirtualHardDisk? FindDisk(string path)
    {
        lock (_gate)
        {
            // Compares full paths ignoring case across every VM's disks and returns the first
            // match, or null when none matches.
            return _vms.Values.SelectMany(v => v.HardDrives).FirstOrDefault(d => string.Equals(d.Path, path, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// Returns true when the folder equals or lies under any VM's ConfigurationLocation, with
    /// trailing backslashes trimmed on both sides. For example, D:\VMs\DC01\Snapshots\ is trimmed
    /// to D:\VMs\DC01\Snapshots and matches D:\VMs\DC01. D:\VMs\DC01-Old does not match, because
    /// the appended backslash is required.
    /// </summary>
    public bool IsVmFolder(string folder)
    {
        var f = folder.TrimEnd('\\');
        lock (_gate)
        {
            return _vms.Values.Any(v => !string.IsNullOrEmpty(v.ConfigurationLocation)
                && (string.Equals(v.ConfigurationLocation.TrimEnd('\\'), f, StringComparison.OrdinalIgnoreCase)
                    || f.StartsWith(v.ConfigurationLocation.TrimEnd('\\') + "\\", StringComparison.OrdinalIgnoreCase)));
        }
    }

    /// <summary>
    /// Registers a copy of the source VM under a new id. The copy starts Off, with runtime figures
    /// zeroed, all three locations set to the target folder, disk paths remapped through the
    /// planned files, a new MAC and no checkpoints.
    /// </summary>
    public Guid AddClone(Guid sourceId, string newName, string folder, IReadOnlyList<PlannedFile> files)
    {
        Guid id;
        lock (_gate)
        {
            if (!_vms.TryGetValue(sourceId, out var src))
            {
                throw new InvalidOperationException("The source virtual machine no longer exists.");
            }

            // The id is random, unlike seeded ids, so clones differ across runs.
            id = Guid.NewGuid();
            // Throws if two planned files share a source path ignoring case. Disks with no planned
            // entry keep their source path.
            var map = files.ToDictionary(f => f.SourcePath, f => f.DestinationPath, StringComparer.OrdinalIgnoreCase);
            // Every adapter of the clone gets the same MAC, built from the fixed prefix plus six
            // hex digits taken from the first three bytes of the new id.
            _vms[id] = src with
            {
                Id = id,
                Name = newName,
                State = VmState.Off,
                CpuUsagePercent = 0,
                MemoryAssignedBytes = 0,
                MemoryDemandBytes = 0,
                Uptime = TimeSpan.Zero,
                Heartbeat = HeartbeatStatus.NoContact,
                CreationTime = DateTimeOffset.Now,
                ConfigurationLocation = folder,
                SnapshotFileLocation = folder,
                SmartPagingFilePath = folder,
                CheckpointCount = 0,
                ReplicationState = ReplicationState.Disabled,
                ReplicationHealth = ReplicationHealth.NotApplicable,
                HardDrives = src.HardDrives.Select(d => d with { Path = map.GetValueOrDefault(d.Path, d.Path) }).ToList(),
                NetworkAdapters = src.NetworkAdapters.Select(a => a with
                {
                    MacAddress = "00155D" + Convert.ToHexString(id.ToByteArray()[..3]),
                    IsDynamicMac = true,
                }).ToList(),
            };
            // This empty list is consistent with the CheckpointCount of 0 set on the clone.
            _checkpoints[id] = [];
        }

        // Other as the previous state marks a VM that did not exist before.
        Publish(id, VmState.Other, VmState.Off);
        return id;
    }

    /// <summary>
    /// Changes the name, the three locations and any disk paths found in diskMap; other disks keep
    /// their paths. Key lookup uses diskMap's own comparer, and the state is left untouched.
    /// </summary>
    public void Relocate(Guid id, string newName, string root, string snapshots, string paging, IReadOnlyDictionary<string, string> diskMap)
    {
        VmState current;
        lock (_gate)
        {
            if (!_vms.TryGetValue(id, out var vm))
            {
                throw new InvalidOperationException("The virtual machine no longer exists.");
            }

            _vms[id] = vm with
            {
                Name = newName,
                ConfigurationLocation = root,
                SnapshotFileLocation = snapshots,
                SmartPagingFilePath = paging,
                HardDrives = vm.HardDrives.Select(d => d with { Path = diskMap.GetValueOrDefault(d.Path, d.Path) }).ToList(),
            };
            current = vm.State;
        }

        // Uses the same state twice because only the name and paths changed.
        Publish(id, current, current);
    }

    /// <summary>
    /// Stores the record exactly as given, keyed by its own Id. An existing entry with that id is
    /// overwritten and its checkpoints are reset to an empty list.
    /// </summary>
    public Guid AddVirtualMachine(VirtualMachine vm)
    {
        ArgumentNullException.ThrowIfNull(vm);
        lock (_gate)
        {
            _vms[vm.Id] = vm;
            _checkpoints[vm.Id] = [];
        }

        // Other as the previous state marks a new VM, as in AddClone.
        Publish(vm.Id, VmState.Other, vm.State);
        return vm.Id;
    }

    /// <summary>
    /// Builds the change itself because Publish reads the record from _vms, which no longer holds
    /// it. Other as the current state marks the removal.
    /// </summary>
    public void RemoveVm(Guid id)
    {
        VirtualMachine vm;
        List<Channel<VmStateChange>> subscribers;
        lock (_gate)
        {
            if (!_vms.Remove(id, out vm!))
            {
                throw new InvalidOperationException("The virtual machine no longer exists.");
            }

            // Removing the entry keeps the checkpoint map free of ids that have no VM.
            _checkpoints.Remove(id);
            // The subscribers are copied under the lock so the writes below can happen outside it.
            subscribers = _subscribers.ToList();
        }

        var change = new VmStateChange(id, vm.Name, vm.State, VmState.Other, vm.Health, DateTimeOffset.Now);
        foreach (var channel in subscribers)
        {
            // Writes to an unbounded channel that nothing here completes, so TryWrite does not
            // block.
            channel.Writer.TryWrite(change);
        }
    }

    /// <summary>
    /// Lists the states each request may start from. TurnOff accepts anything except Off, including
    /// transitional states. Any request not listed is rejected.
    /// </summary>
    private static void ValidateTransition(VmState state, VmStateRequest request)
    {
        bool valid = request switch
        {
            VmStateRequest.Start => state is VmState.Off or VmState.Saved,
            VmStateRequest.Resume => state == VmState.Paused,
            VmStateRequest.Pause => state == VmState.Running,
            VmStateRequest.Save => state is VmState.Running or VmState.Paused,
            VmStateRequest.Reset => state is VmState.Running or VmState.Paused,
            VmStateRequest.ShutDown => state == VmState.Running,
            VmStateRequest.TurnOff => state != VmState.Off,
            _ => false,
        };

        if (!valid)
        {
            // The message names the request and the VM's current state.
            throw new InvalidOperationException($"The operation '{request}' is not valid while the virtual machine is {state.ToDisplayString()}.");
        }
    }

    /// <summary>
    /// Changes only State and then publishes previous→new. It takes the gate itself, so it works
    /// whether or not the caller already holds it.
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
    /// Reads the current record so the change carries the latest name and health. The id must
    /// exist, or the indexer throws.
    /// </summary>
    private void Publish(Guid id, VmState previous, VmState current)
    {
        VirtualMachine vm;
        List<Channel<VmStateChange>> subscribers;
        lock (_gate)
        {
            vm = _vms[id];
            // Copying the subscribers lets channels be added or removed while the writes below are
            // in progress.
            subscribers = _subscribers.ToList();
        }

        var change = new VmStateChange(id, vm.Name, previous, current, vm.Health, DateTimeOffset.Now);
        foreach (var channel in subscribers)
        {
            channel.Writer.TryWrite(change);
        }
    }

    /// <summary>
    /// Runs on a timer thread. It updates every running VM in one locked pass and then publishes an
    /// unchanged-state notification for each one.
    /// </summary>
    private void Drift()
    {
        var runningIds = new List<Guid>();
        lock (_gate)
        {
            // Iterates over a copy so the loop can replace dictionary entries as it goes.
            foreach (var (id, vm) in _vms.ToList())
            {
                if (vm.State != VmState.Running)
                {
                    continue;
                }

                // The CPU target depends on the exact name, so a clone or a renamed VM falls back
                // to 12.
                var targetCpu = vm.Name switch
                {
                    "GPU-RENDER-01" => 90,
                    "APP-TIER-01" or "APP-TIER-02" => 60,
                    "UBUNTU-K8S-01" => 30,
                    _ => 12,
                };
                // Moves a quarter of the gap toward the target, with integer division truncating,
                // then adds noise from -6 to 6 and clamps to 0–100. For GPU-RENDER-01 at 92 with a
                // target of 90, (-2)/4 is 0, so the result is 92 plus noise. For APP-TIER-01 at
                // 64, (60-64)/4 is -1.
                var cpu = Math.Clamp(vm.CpuUsagePercent + (targetCpu - vm.CpuUsagePercent) / 4 + _random.Next(-6, 7), 0, 100);
                // With dynamic memory, demand takes a random step of up to ±128 MiB and is clamped
                // to the VM's minimum and maximum. Static VMs report their startup memory.
                var demand = vm.DynamicMemoryEnabled
                    ? Math.Clamp(vm.MemoryDemandBytes + _random.NextInt64(-128 * 1024 * 1024, 128 * 1024 * 1024), vm.MemoryMinimumBytes, vm.MemoryMaximumBytes)
                    : vm.MemoryStartupBytes;
                // Balloon tracks demand with a little headroom; a VM never shrinks below its startup memory.
                var ballooned = vm.DynamicMemoryEnabled ? Math.Max(demand + 256 * 1024 * 1024, vm.MemoryStartupBytes) : vm.MemoryStartupBytes;
                // Assigned memory is capped at the larger of maximum and startup. For DC01,
                // startup 8 GiB and demand near 6 GiB give max(6.25, 8) = 8 GiB, then min(8, 8) =
                // 8 GiB. Uptime advances by the timer period.
                _vms[id] = vm with
                {
                    CpuUsagePercent = cpu,
                    MemoryDemandBytes = demand,
                    MemoryAssignedBytes = Math.Min(ballooned, Math.Max(vm.MemoryMaximumBytes, vm.MemoryStartupBytes)),
                    Uptime = vm.Uptime + TimeSpan.FromSeconds(2),
                };
                // Publishing is deferred until every running VM has been updated.
                runningIds.Add(id);
            }
        }

        foreach (var id in runningIds)
        {
            lock (_gate)
            {
                // The VM may have been removed since the drift update; skip it then.
                if (_vms.TryGetValue(id, out var current))
                {
                    // The state is read again at this point, so a request that ran in between is
                    // reflected rather than overwritten.
                    Publish(id, current.State, current.State);
                }
            }
        }
    }

    /// <summary>
    /// Builds a linear chain of at most four checkpoints, one per name. Each checkpoint is parented
    /// to the one before it, and the one at index CheckpointCount - 1 is current. Starting 140 days
    /// back, creation times land at -110, -71 and -23 days for indexes 0 to 2. The first checkpoint
    /// is Standard and the rest are Production.
    /// </summary>
    private static List<Checkpoint> SeedCheckpoints(VirtualMachine vm)
    {
        var list = new List<Checkpoint>();
        Guid? parent = null;
        var time = DateTimeOffset.Now.AddDays(-140);
        var names = new[] { "Baseline", "Before IIS 10 upgrade", "Pre-cert rotation", "Pre-patch" };
        for (var i = 0; i < vm.CheckpointCount && i < names.Length; i++)
        {
            // Ids come from the VM id and the index, so checkpoints keep the same ids across
            // restarts.
            var snapshotId = DeterministicGuid($"{vm.Id}:{i}");
            time = time.AddDays(30 + i * 9);
            list.Add(new()
            {
                Id = snapshotId,
                VirtualMachineId = vm.Id,
                Name = names[i],
                ParentId = parent,
                CreationTime = time,
                Type = i == 0 ? CheckpointType.Standard : CheckpointType.Production,
                IsCurrent = i == vm.CheckpointCount - 1,
                Disks = vm.HardDrives.Where(d => d.IsCheckpointDisk).Skip(i).Take(1).ToList(),
            });
            // The next checkpoint is parented to this one.
            parent = snapshotId;
        }

        return list;
    }

    /// <summary>
    /// Takes the first 16 bytes of the SHA-256 hash of the UTF-8 string, so the same seed always
    /// gives the same Guid.
    /// </summary>
    private static Guid DeterministicGuid(string seed) => new(SHA256.HashData(Encoding.UTF8.GetBytes(seed)).AsSpan(0, 16));

    /// <summary>
    /// Lazily yields twelve machines and is consumed once by the constructor. In calls like
    /// `dynamic: true, 2L, 16L, 4`, the unnamed values sit in position and bind to minGb, maxGb and
    /// vcpu.
    /// </summary>
    private static IEnumerable<VirtualMachine> Seed()
    {
        var vmRoot = @"D:\VMs";
        var archive = @"E:\Archive";

        // Disk order matters. The first .avhdx is parented to WebServer01.vhdx, the second to the
        // first .avhdx, and the Data disk gets controller location 1.
        yield return BuildVirtualMachine("WebServer01", VmState.Off, cpu: 0, startupGb: 8, dynamic: true, 2L, 16L, 4, checkpoints: 3, uptime: TimeSpan.Zero, root: vmRoot, cpuPct: 0, rep: ReplicationState.Disabled, disks:
        [
            ("WebServer01.vhdx", 400, 318, VhdType.Dynamic),
            ("WebServer01_8A1F3C2E-5D1B-4F7A-9C2E-1A2B3C4D5E6F.avhdx", 400, 61, VhdType.Differencing),
            ("WebServer01_3D77A9B1-2C3D-4E5F-8A9B-0C1D2E3F4A5B.avhdx", 400, 9, VhdType.Differencing),
            ("WebServer01-Data.vhdx", 24, 24, VhdType.Fixed),
        ]);
        yield return BuildVirtualMachine("DC01", VmState.Running, cpu: 12, startupGb: 8, dynamic: true, 4L, 8L, 2, checkpoints: 1, uptime: TimeSpan.FromDays(41) + TimeSpan.FromHours(3), root: vmRoot, cpuPct: 12, rep: ReplicationState.Primary, disks:
        [
            ("DC01.vhdx", 256, 201, VhdType.Dynamic),
            ("DC01_B1C9D2E3-0000-4000-8000-000000000001.avhdx", 256, 6, VhdType.Differencing),
        ]);
        yield return BuildVirtualMachine("SQL-DEV-OLD", VmState.Saved, cpu: 0, startupGb: 32, dynamic: false, 32L, 32L, 8, checkpoints: 2, uptime: TimeSpan.Zero, root: archive, cpuPct: 0, rep: ReplicationState.Disabled, disks:
        [
            ("SQL-DEV-OLD.vhdx", 500, 388, VhdType.Dynamic),
            ("SQL-DEV-OLD-TempDB.vhdx", 64, 64, VhdType.Fixed),
            ("SQL-DEV-OLD_41D0E1F2-0000-4000-8000-000000000077.avhdx", 500, 22, VhdType.Differencing),
            ("SQL-DEV-OLD_9F2E3A4B-0000-4000-8000-0000000000A3.avhdx", 500, 7, VhdType.Differencing),
        ]);
        yield return BuildVirtualMachine("APP-TIER-01", VmState.Running, cpu: 64, startupGb: 16, dynamic: true, 8L, 16L, 4, checkpoints: 0, uptime: TimeSpan.FromDays(6) + TimeSpan.FromHours(17), root: vmRoot, cpuPct: 64, rep: ReplicationState.Primary, disks: [("APP-TIER-01.vhdx", 200, 142, VhdType.Dynamic)]);
        yield return BuildVirtualMachine("APP-TIER-02", VmState.Running, cpu: 58, startupGb: 16, dynamic: true, 8L, 16L, 4, checkpoints: 1, uptime: TimeSpan.FromDays(6) + TimeSpan.FromHours(17), root: vmRoot, cpuPct: 58, rep: ReplicationState.Primary, disks:
        [
            ("APP-TIER-02.vhdx", 200, 139, VhdType.Dynamic),
            ("APP-TIER-02_7C8D9E0F-0000-4000-8000-000000000002.avhdx", 200, 3, VhdType.Differencing),
        ]);
        yield return BuildVirtualMachine("BUILD-AGENT-3", VmState.Off, cpu: 0, startupGb: 16, dynamic: false, 16L, 16L, 8, checkpoints: 0, uptime: TimeSpan.Zero, root: vmRoot, cpuPct: 0, rep: ReplicationState.Disabled, disks: [("BUILD-AGENT-3.vhdx", 512, 377, VhdType.Dynamic)]);
        yield return BuildVirtualMachine("UBUNTU-K8S-01", VmState.Running, cpu: 31, startupGb: 8, dynamic: true, 4L, 8L, 4, checkpoints: 0, uptime: TimeSpan.FromDays(12) + TimeSpan.FromHours(2), root: vmRoot, cpuPct: 31, rep: ReplicationState.Disabled, disks: [("UBUNTU-K8S-01.vhdx", 128, 61, VhdType.Dynamic)]);
        yield return BuildVirtualMachine("WIN11-GOLD", VmState.Off, cpu: 0, startupGb: 4, dynamic: true, 2L, 8L, 2, checkpoints: 0, uptime: TimeSpan.Zero, root: Path.Combine(vmRoot, "_Templates"), cpuPct: 0, rep: ReplicationState.Disabled, disks: [("WIN11-GOLD.vhdx", 127, 38, VhdType.Dynamic)]);
        // This is the only Generation 1 machine: IDE controllers, configuration version 9.0, no
        // Secure Boot or TPM, and a .vhd file format.
        yield return BuildVirtualMachine("LEGACY-2008R2", VmState.Paused, cpu: 0, startupGb: 2, dynamic: false, 2L, 2L, 2, checkpoints: 4, uptime: TimeSpan.FromDays(88) + TimeSpan.FromHours(11), root: archive, cpuPct: 0, rep: ReplicationState.Disabled, gen2: false, switchName: "vEthernet (External)", disks: [("LEGACY-2008R2.vhd", 127, 96, VhdType.Dynamic)]);
        // Its fixed disk is marked non-sparse, and Drift aims its CPU at 90.
        yield return BuildVirtualMachine("GPU-RENDER-01", VmState.Running, cpu: 92, startupGb: 32, dynamic: false, 32L, 32L, 12, checkpoints: 0, uptime: TimeSpan.FromDays(2) + TimeSpan.FromHours(5), root: vmRoot, cpuPct: 92, rep: ReplicationState.Disabled, disks: [("GPU-RENDER-01.vhdx", 1024, 1024, VhdType.Fixed)]);
        yield return BuildVirtualMachine("FILESRV-2022", VmState.Running, cpu: 8, startupGb: 8, dynamic: true, 4L, 12L, 4, checkpoints: 0, uptime: TimeSpan.FromDays(30), root: vmRoot, cpuPct: 8, rep: ReplicationState.Primary, disks:
        [
            ("FILESRV-2022.vhdx", 128, 70, VhdType.Dynamic),
            ("FILESRV-2022-Data.vhdx", 2048, 1490, VhdType.Dynamic),
        ]);
        yield return BuildVirtualMachine("DEV-WIN11-ZS", VmState.Running, cpu: 22, startupGb: 8, dynamic: true, 4L, 16L, 6, checkpoints: 2, uptime: TimeSpan.FromHours(7), root: vmRoot, cpuPct: 22, rep: ReplicationState.Disabled, gen2: true, switchName: "vEthernet (External)", disks: [("DEV-WIN11-ZS.vhdx", 256, 112, VhdType.Differencing)]);
    }

    /// <summary>
    /// Converts GiB figures to bytes using long arithmetic. It derives the disks, memory figures,
    /// heartbeat and tags from the given state and options.
    /// </summary>
    internal static VirtualMachine BuildVirtualMachine(string name, VmState state, int cpu, long startupGb, bool dynamic, long minGb, long maxGb, int vcpu, int checkpoints, TimeSpan uptime, string root, int cpuPct, ReplicationState rep, bool gen2 = true, string switchName = "vEthernet (External)", (string File, long SizeGb, long FileGb, VhdType Type)[]? disks = null)
    {
        // Deterministic id/mac from name so demo state is stable across restarts.
        var id = DeterministicGuid(name);
        // Disks live under root\name\Virtual Hard Disks.
        var folder = Path.Combine(root, name, "Virtual Hard Disks");
        var list = new List<VirtualHardDisk>();
        // Advances only for non-differencing disks; differencing disks always get location 0.
        var controllerLocation = 0;
        // Tracks the previous disk's path, which becomes the parent of a following differencing
        // disk.
        string? parentPath = null;
        foreach (var disk in disks ?? [])
        {
            var path = Path.Combine(folder, disk.File);
            // A root starting with D: gets ReFS and any other root gets NTFS, so archived VMs on
            // E: report NTFS. Every disk uses a 32 MiB block size with 512-byte logical and
            // 4096-byte physical sectors.
            list.Add(new()
            {
                Path = path,
                Format = VirtualHardDisk.FormatFromPath(path),
                Type = disk.Type,
                ParentPath = disk.Type == VhdType.Differencing ? parentPath : null,
                SizeBytes = disk.SizeGb * 1024 * 1024 * 1024,
                FileSizeBytes = disk.FileGb * 1024 * 1024 * 1024,
                BlockSizeBytes = 32 * 1024 * 1024,
                LogicalSectorSizeBytes = 512,
                PhysicalSectorSizeBytes = 4096,
                IsSparse = disk.Type != VhdType.Fixed,
                FileSystem = root.StartsWith("D:", StringComparison.OrdinalIgnoreCase) ? FileSystemKind.Refs : FileSystemKind.Ntfs,
                ControllerType = gen2 ? "SCSI" : "IDE",
                ControllerLocation = disk.Type == VhdType.Differencing ? 0 : controllerLocation++,
            });
            // Set after every disk, whatever its type, so a differencing disk is always parented
            // to the disk listed just before it.
            parentPath = path;
        }

        // Only Running counts as live. Paused keeps memory and uptime but reports no CPU, demand
        // or application heartbeat.
        var live = state == VmState.Running;
        // Names starting with APP (case-sensitive) or exactly DC01 get the prod tag. Otherwise any
        // name containing DEV gets dev, so SQL-DEV-OLD is tagged dev and BUILD-AGENT-3 gets no
        // tag.
        var isProduction = name.StartsWith("APP", StringComparison.Ordinal) || name == "DC01";
        // For DC01, running with dynamic memory and 8 GiB startup, assigned memory is 9 GiB,
        // demand is 6 GiB, and the minimum and maximum are 4 and 8 GiB. The first drift tick
        // recomputes assigned and demand from these values.
        return new()
        {
            Id = id,
            Name = name,
            State = state,
            Health = VmHealth.Ok,
            Generation = gen2 ? VmGeneration.Two : VmGeneration.One,
            ConfigurationVersion = gen2 ? "12.0" : "9.0",
            ProcessorCount = vcpu,
            CpuUsagePercent = live ? cpuPct : 0,
            MemoryStartupBytes = startupGb * 1024 * 1024 * 1024,
            // Dynamic VMs rest above startup to simulate hot-add headroom.
            MemoryAssignedBytes = live || state == VmState.Paused ? (dynamic ? (startupGb + 1) * 1024 * 1024 * 1024 : startupGb * 1024 * 1024 * 1024) : 0,
            MemoryDemandBytes = live ? startupGb * 1024 * 1024 * 1024 * 3 / 4 : 0,
            MemoryMinimumBytes = dynamic ? minGb * 1024 * 1024 * 1024 : startupGb * 1024 * 1024 * 1024,
            MemoryMaximumBytes = dynamic ? maxGb * 1024 * 1024 * 1024 : startupGb * 1024 * 1024 * 1024,
            DynamicMemoryEnabled = dynamic,
            Uptime = live || state == VmState.Paused ? uptime : TimeSpan.Zero,
            CreationTime = DateTimeOffset.Now.AddDays(-200),
            ConfigurationLocation = Path.Combine(root, name),
            SnapshotFileLocation = Path.Combine(root, name, "Snapshots"),
            SmartPagingFilePath = Path.Combine(root, name),
            SecureBootEnabled = gen2,
            TpmEnabled = gen2,
            CheckpointType = CheckpointType.Standard,
            CheckpointCount = checkpoints,
            ReplicationState = rep,
            ReplicationHealth = rep == ReplicationState.Disabled ? ReplicationHealth.NotApplicable : ReplicationHealth.Normal,
            NetworkAdapters = [new()
            {
                // The MAC uses the first three bytes of the name-derived id, so a given name
                // always produces the same MAC.
                Name = "Network Adapter",
                MacAddress = "00155D" + Convert.ToHexString(id.ToByteArray()[..3]),
                IsDynamicMac = true,
                SwitchName = switchName,
            }],
            HardDrives = list,
            Heartbeat = live ? HeartbeatStatus.OkApplicationsHealthy : state == VmState.Paused ? HeartbeatStatus.Paused : HeartbeatStatus.NoContact,
            Tags = isProduction ? ["prod"] : name.Contains("DEV", StringComparison.Ordinal) ? ["dev"] : [],
        };
    }
}
