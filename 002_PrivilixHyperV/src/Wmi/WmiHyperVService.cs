/*
 * Exposes the Hyper-V host as the IHyperVService contract by running WQL queries and Msvm_* method
 * calls through one shared ManagementScope. Read joins machine, settings, memory, processor,
 * summary, network and checkpoint queries into VirtualMachine records. Disks walks from each
 * storage allocation up to its drive and controller and asks VhdImage for the file's facts. State
 * changes, renames and time-sync toggles submit a method call and then wait on the returned job
 * through VmImporter.WaitForJob. SyncClockToHostAsync chains these operations in an order that
 * ClockSyncPlanner picks, and WatchChangesAsync turns three WMI event watchers into one async
 * stream.
 */
using System.Management;
using System.Runtime.CompilerServices;
using System.Threading.Channels;
using Privilix.Core.Abstractions;
using Privilix.Core.ClockSync;
using Privilix.Core.Models;
using Privilix.HyperV.Resize;
using Microsoft.Extensions.Logging;

namespace Privilix.HyperV.Wmi;

/// <summary>
/// The Hyper-V provider over WMI (<c>root\virtualization\v2</c>): machines, disks, checkpoints and
/// switches from the Msvm_* classes, state changes through <c>RequestStateChange</c>, and change
/// events from the WMI event queries. Every call runs off the caller's thread.
/// </summary>
public sealed class WmiHyperVService : IHyperVService
{
    /// <summary>
    /// VirtualSystemType values that tell a machine's live settings apart from a checkpoint's
    /// settings in Msvm_VirtualSystemSettingData.
    /// </summary>
    private const string Realized = "Microsoft:Hyper-V:System:Realized";
    private const string SnapshotRealized = "Microsoft:Hyper-V:Snapshot:Realized";
    private const string VhdSubType = "Microsoft:Hyper-V:Virtual Hard Disk";

    /// <summary>
    /// VmImporter and VhdImage are both built over _scope, so every query and method call here goes
    /// to the same host and namespace.
    /// </summary>
    private readonly ILogger<WmiHyperVService> _logger;
    private readonly ManagementScope _scope;
    private readonly VmImporter _wmi;
    private readonly VhdImage _vhd;

    public WmiHyperVService(ILogger<WmiHyperVService> logger, HostMode mode, string? host)
    {
        _logger = logger;
        Mode = mode;
        // A null or blank host yields a scope created with null; the provider name below then
        // shows the local machine name instead of the host.
        _scope = WmiHelpers.CreateScope(string.IsNullOrWhiteSpace(host) ? null : host);
        _wmi = new VmImporter(_scope, logger);
        _vhd = new VhdImage(_scope);
        ProviderName = $"Hyper-V on {(string.IsNullOrWhiteSpace(host) ? Environment.MachineName : host)} (WMI, {mode})";
    }

    public HostMode Mode { get; }

    public string ProviderName { get; }

    /// <summary>
    /// Task.Run's token only stops the work from starting once it is cancelled; a read already
    /// under way runs to the end.
    /// </summary>
    public Task<IReadOnlyList<VirtualMachine>> GetVirtualMachinesAsync(CancellationToken cancellationToken = default) =>
        Task.Run<IReadOnlyList<VirtualMachine>>(() => Read(null).OrderBy(v => v.Name, StringComparer.OrdinalIgnoreCase).ToList(), cancellationToken);

    /// <summary>
    /// Gives null when no machine has that id, because Read filters by it and FirstOrDefault finds
    /// nothing.
    /// </summary>
    public Task<VirtualMachine?> GetVirtualMachineAsync(Guid id, CancellationToken cancellationToken = default) =>
        Task.Run(() => Read(id).FirstOrDefault(), cancellationToken);

    /// <summary>
    /// The owner key and the generation come from separate lookups; Generation2 runs its own
    /// settings query, and the generation sets the fallback controller type.
    /// </summary>
    public Task<IReadOnlyList<VirtualHardDisk>> GetHardDisksAsync(Guid virtualMachineId, CancellationToken cancellationToken = default) =>
        Task.Run<IReadOnlyList<VirtualHardDisk>>(() => Disks(Key(virtualMachineId), Generation2(virtualMachineId)), cancellationToken);

    public Task<IReadOnlyList<Checkpoint>> GetCheckpointsAsync(Guid virtualMachineId, CancellationToken cancellationToken = default) =>
        Task.Run<IReadOnlyList<Checkpoint>>(() =>
        {
            var id = Id(virtualMachineId);
            // The instance id taken from the realized settings' Parent reference is compared with
            // each checkpoint's InstanceID to mark the current checkpoint; it is null when there
            // are no settings or no Parent.
            var current = WmiHelpers.InstanceIdFromPath(Settings(virtualMachineId)?.GetString("Parent"));
            var list = new List<Checkpoint>();
            foreach (var s in _wmi.QueryAll($"SELECT * FROM Msvm_VirtualSystemSettingData WHERE VirtualSystemType = '{SnapshotRealized}' AND VirtualSystemIdentifier = '{id}'"))
            {
                // Each result object is disposed once its values have been copied into the
                // Checkpoint.
                using (s)
                {
                    var instance = s.GetString("InstanceID");
                    var parent = WmiHelpers.InstanceIdFromPath(s.GetString("Parent"));
                    list.Add(new Checkpoint
                    {
                        Id = GuidOf(instance),
                        VirtualMachineId = virtualMachineId,
                        Name = s.GetString("ElementName"),
                        ParentId = parent is null ? null : GuidOf(parent),
                        CreationTime = s.GetDateTime("CreationTime") ?? DateTimeOffset.MinValue,
                        Type = s.GetString("VirtualSystemSubType").Contains("Recovery", StringComparison.OrdinalIgnoreCase) ? CheckpointType.Production : CheckpointType.Standard,
                        IsCurrent = string.Equals(instance, current, StringComparison.OrdinalIgnoreCase),
                        Disks = Disks(WmiHelpers.OwnerKey(instance), Generation2(virtualMachineId)),
                    });
                }
            }
            // Checkpoints with no CreationTime carry DateTimeOffset.MinValue and so sort first.
            return list.OrderBy(c => c.CreationTime).ToList();
        }, cancellationToken);

    public Task<IReadOnlyList<VirtualSwitch>> GetVirtualSwitchesAsync(CancellationToken cancellationToken = default) =>
        Task.Run<IReadOnlyList<VirtualSwitch>>(() =>
        {
            // Each switch port allocation names what its port connects to: an external adapter or the host itself.
            var ports = _wmi.QueryAll("SELECT InstanceID, HostResource FROM Msvm_EthernetPortAllocationSettingData")
                .Select(p => (Owner: WmiHelpers.OwnerKey(p.GetString("InstanceID")), Resource: p.GetStringArray("HostResource").FirstOrDefault() ?? string.Empty))
                .ToList();
            // A switch counts as External when any of its ports has an external adapter resource,
            // otherwise Internal when a port reaches the host, otherwise Private.
            var list = new List<VirtualSwitch>();
            foreach (var s in _wmi.QueryAll("SELECT Name, ElementName FROM Msvm_VirtualEthernetSwitch"))
            {
                var name = s.GetString("Name");
                // A port belongs to a switch when its owner key ends with the switch Name,
                // compared without regard to case.
                var mine = ports.Where(p => p.Owner.EndsWith(name, StringComparison.OrdinalIgnoreCase)).ToList();
                // FirstOrDefault on a value tuple returns the default tuple when nothing matches,
                // whose Resource is null, so a null external means the switch has no external
                // adapter.
                var external = mine.FirstOrDefault(p => p.Resource.Contains("Msvm_ExternalEthernetPort", StringComparison.OrdinalIgnoreCase)).Resource;
                var host = mine.Any(p => p.Resource.Contains("Msvm_ComputerSystem", StringComparison.OrdinalIgnoreCase));
                list.Add(new VirtualSwitch
                {
                    Id = Guid.TryParse(name, out var g) ? g : Guid.Empty,
                    Name = s.GetString("ElementName"),
                    Type = external is not null ? SwitchType.External : host ? SwitchType.Internal : SwitchType.Private,
                    ExternalAdapterName = external is null ? null : ElementName(external),
                    AllowManagementOs = host,
                });
            }
            return list;
        }, cancellationToken);

    public async IAsyncEnumerable<VmStateChange> WatchChangesAsync([EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // An unbounded channel lets the event callbacks, which run on WMI threads, hand changes
        // over with TryWrite without ever waiting for the reader.
        var channel = Channel.CreateUnbounded<VmStateChange>();
        var watchers = new List<ManagementEventWatcher>();
        void Watch(string kind)
        {
            var watcher = new ManagementEventWatcher(_scope, new WqlEventQuery(
                $"SELECT * FROM {kind} WITHIN 2 WHERE TargetInstance ISA 'Msvm_ComputerSystem' AND TargetInstance.Caption = 'Virtual Machine'"));
            watcher.EventArrived += (_, e) =>
            {
                var target = e.NewEvent["TargetInstance"] as ManagementBaseObject;
                // PreviousInstance is only read when the event carries that property, so the
                // indexer is never asked for a property the event class lacks.
                var previous = e.NewEvent.Properties.Cast<PropertyData>().Any(p => p.Name == "PreviousInstance") ? e.NewEvent["PreviousInstance"] as ManagementBaseObject : null;
                if (target is null) return;
                var state = (VmState)target.GetUInt16("EnabledState");
                var before = previous is null ? VmState.Unknown : (VmState)previous.GetUInt16("EnabledState");
                // Creation events report the old state as Unknown, and deletion events report the
                // new state as Unknown, whatever the instances hold.
                channel.Writer.TryWrite(new VmStateChange(
                    target.GetGuid("Name"), target.GetString("ElementName"),
                    kind == "__InstanceCreationEvent" ? VmState.Unknown : before,
                    kind == "__InstanceDeletionEvent" ? VmState.Unknown : state,
                    (VmHealth)target.GetUInt16("HealthState"), DateTimeOffset.Now));
            };
            watcher.Start();
            watchers.Add(watcher);
        }

        try
        {
            // The channel is never completed, so the stream ends only by cancellation; the finally
            // block then stops and disposes every watcher that was started.
            Watch("__InstanceModificationEvent");
            Watch("__InstanceCreationEvent");
            Watch("__InstanceDeletionEvent");
            await foreach (var change in channel.Reader.ReadAllAsync(cancellationToken).ConfigureAwait(false))
                yield return change;
        }
        finally
        {
            foreach (var watcher in watchers)
            {
                // A failing Stop is logged and the loop continues, so the remaining watchers are
                // still stopped and disposed.
                try { watcher.Stop(); }
                catch (ManagementException ex) { _logger.LogDebug(ex, "Could not stop a WMI event watcher"); }
                watcher.Dispose();
            }
        }
    }

    public Task RequestStateChangeAsync(Guid virtualMachineId, VmStateRequest request, IProgress<int>? progress = null, CancellationToken cancellationToken = default) =>
        Task.Run(() =>
        {
            using var vm = Computer(virtualMachineId);
            // A shutdown request goes to the shutdown component with Force set to true and returns
            // early, so RequestStateChange is never called for it.
            if (request == VmStateRequest.ShutDown)
            {
                // A clean shutdown goes through the guest's shutdown integration service.
                using var shutdown = _wmi.QueryFirst($"SELECT * FROM Msvm_ShutdownComponent WHERE SystemName = '{Id(virtualMachineId)}'")
                    ?? throw new InvalidOperationException("The guest's shutdown service is not running; turn the machine off instead.");
                using var parameters = shutdown.GetMethodParameters("InitiateShutdown");
                parameters["Force"] = true;
                parameters["Reason"] = "Shut down from Privilix";
                using var result = shutdown.InvokeMethod("InitiateShutdown", parameters, null);
                _wmi.WaitForJob(result, "Shut down", cancellationToken, progress);
                return;
            }

            // The requested states are the EnabledState codes: 2 on, 3 off, 6 saved, 9 paused, 11 reset.
            ushort state = request switch
            {
                VmStateRequest.Start or VmStateRequest.Resume => 2,
                VmStateRequest.TurnOff or VmStateRequest.DeleteSavedState => 3,
                VmStateRequest.Save => 6,
                VmStateRequest.Pause => 9,
                VmStateRequest.Reset => 11,
                _ => throw new ArgumentOutOfRangeException(nameof(request)),
            };
            // The code from the switch above is passed as RequestedState; for example
            // DeleteSavedState sends 3, the same request as TurnOff.
            using var inParameters = vm.GetMethodParameters("RequestStateChange");
            inParameters["RequestedState"] = state;
            using var outParameters = vm.InvokeMethod("RequestStateChange", inParameters, null);
            // The job label combines the request and the machine's display name, for example
            // "Save" followed by the name.
            _wmi.WaitForJob(outParameters, $"{request} {vm.GetString("ElementName")}", cancellationToken, progress);
        }, cancellationToken);

    public Task RenameAsync(Guid virtualMachineId, string newName, CancellationToken cancellationToken = default)
    {
        // The name is checked before Task.Run, so a null or blank name throws to the caller at
        // once and not from inside the returned task.
        ArgumentException.ThrowIfNullOrWhiteSpace(newName);
        return Task.Run(() =>
        {
            // Changing ElementName only alters the local copy; the rename takes effect when that
            // copy is sent back as CIM-DTD 2.0 text to ModifySystemSettings.
            using var settings = Settings(virtualMachineId) ?? throw new InvalidOperationException("The VM's settings were not found.");
            settings["ElementName"] = newName;
            using var service = _wmi.ManagementService();
            using var parameters = service.GetMethodParameters("ModifySystemSettings");
            parameters["SystemSettings"] = settings.GetText(TextFormat.CimDtd20);
            using var result = service.InvokeMethod("ModifySystemSettings", parameters, null);
            _wmi.WaitForJob(result, "Rename virtual machine", cancellationToken);
        }, cancellationToken);
    }

    public Task<IReadOnlyDictionary<Guid, bool?>> GetTimeSyncServiceStateAsync(CancellationToken cancellationToken = default) =>
        Task.Run<IReadOnlyDictionary<Guid, bool?>>(() =>
        {
            // Every machine starts with null, which remains the result for a machine that has no
            // time-sync setting.
            var states = new Dictionary<Guid, bool?>();
            foreach (var vm in _wmi.QueryAll("SELECT Name FROM Msvm_ComputerSystem WHERE Caption = 'Virtual Machine'"))
                states[vm.GetGuid("Name")] = null;
            foreach (var s in _wmi.QueryAll("SELECT InstanceID, EnabledState FROM Msvm_TimeSyncComponentSettingData"))
            {
                // Only the realized machine's setting counts, not a checkpoint's copy of it.
                var owner = WmiHelpers.OwnerKey(s.GetString("InstanceID"));
                // The owner key, stripped of its "Microsoft:" prefix, must parse as a GUID and
                // name a listed machine; any other key is skipped. EnabledState 2 becomes true and
                // any other value false.
                if (Guid.TryParse(owner.Replace("Microsoft:", string.Empty, StringComparison.OrdinalIgnoreCase), out var id) && states.ContainsKey(id))
                    states[id] = s.GetUInt16("EnabledState") == 2;
            }
            return states;
        }, cancellationToken);

    public async Task<ClockSyncResult> SyncClockToHostAsync(Guid virtualMachineId, ClockSyncMode mode, IProgress<string>? log = null, CancellationToken cancellationToken = default)
    {
        // The stopwatch measures the whole operation, including the machine and service lookups,
        // and its reading goes into whichever result is returned.
        var sw = System.Diagnostics.Stopwatch.StartNew();
        var vm = await GetVirtualMachineAsync(virtualMachineId, cancellationToken).ConfigureAwait(false)
            ?? throw new InvalidOperationException($"Virtual machine {virtualMachineId} was not found.");
        var states = await GetTimeSyncServiceStateAsync(cancellationToken).ConfigureAwait(false);
        // Null when the machine has no time-sync setting; ClockSyncPlanner receives that value as
        // it is.
        var enabled = states.GetValueOrDefault(virtualMachineId);
        var action = ClockSyncPlanner.PlanFor(vm.State, enabled, mode);
        // For Wait nothing on the machine is changed; the result reports Failed with a message
        // built from the current state.
        if (action == ClockSyncAction.Wait)
        {
            return new ClockSyncResult
            {
                VmId = vm.Id, Name = vm.Name, Outcome = ClockSyncOutcome.Failed, Action = action, Elapsed = sw.Elapsed,
                Detail = $"{vm.Name} is {vm.State.ToDisplayString().ToLowerInvariant()} right now; try again when it has settled.",
            };
        }

        // Switching the service off and on again makes the guest take the host's time at once.
        if (action == ClockSyncAction.SetNow)
        {
            log?.Report("Time Synchronization switched off for a moment…");
            await Task.Run(() => SetTimeSync(virtualMachineId, false, cancellationToken), cancellationToken).ConfigureAwait(false);
        }
        // Turns the service on when it was not on, or after it was switched off above; with
        // enabled false and EnableAndSetNow it is switched on once, and with enabled true and
        // SetNow it goes off and then on.
        if (enabled != true || action == ClockSyncAction.SetNow)
        {
            await Task.Run(() => SetTimeSync(virtualMachineId, true, cancellationToken), cancellationToken).ConfigureAwait(false);
            log?.Report(enabled == true ? "…and on again: the guest takes the host's clock." : "Time Synchronization switched on.");
        }

        // Save and then Start must run in this order, since it is the restore from the saved state
        // that sets the clock; SaveStartPause then pauses the machine again.
        if (ClockSyncPlanner.Restores(action))
        {
            log?.Report("Saving the machine…");
            await RequestStateChangeAsync(virtualMachineId, VmStateRequest.Save, cancellationToken: cancellationToken).ConfigureAwait(false);
            log?.Report("Starting it again: Hyper-V sets its clock from the host as it restores…");
            await RequestStateChangeAsync(virtualMachineId, VmStateRequest.Start, cancellationToken: cancellationToken).ConfigureAwait(false);
            if (action == ClockSyncAction.SaveStartPause)
            {
                log?.Report("Pausing it again, as it was.");
                await RequestStateChangeAsync(virtualMachineId, VmStateRequest.Pause, cancellationToken: cancellationToken).ConfigureAwait(false);
            }
        }

        // The guest confirms through the realized time-sync component's operational status (2 = OK).
        var confirmed = action is ClockSyncAction.SetNow or ClockSyncAction.EnableAndSetNow or ClockSyncAction.SaveAndStart
            && await Task.Run(() => _wmi.QueryAll($"SELECT OperationalStatus FROM Msvm_TimeSyncComponent WHERE SystemName = '{Id(virtualMachineId)}'")
                .Any(c => c["OperationalStatus"] is ushort[] { Length: > 0 } status && status[0] == 2), cancellationToken).ConfigureAwait(false);
        if (confirmed) log?.Report("The guest confirmed its time service is running.");

        // Outcome is Synced when ClockSyncPlanner.SetsNow accepts the action and Scheduled
        // otherwise, independent of whether the guest confirmed.
        return new ClockSyncResult
        {
            VmId = vm.Id, Name = vm.Name, Action = action, Elapsed = sw.Elapsed, GuestConfirmed = confirmed,
            Outcome = ClockSyncPlanner.SetsNow(action) ? ClockSyncOutcome.Synced : ClockSyncOutcome.Scheduled,
            Detail = ClockSyncPlanner.DoneText(action, confirmed),
        };
    }

    // --- reading -------------------------------------------------------------------

    /// <summary>Reads every machine, or the one with <paramref name="only"/>, with its settings, memory, disks and adapters.</summary>
    private List<VirtualMachine> Read(Guid? only)
    {
        // With an id the filter limits the query to that machine; without one every virtual
        // machine is read.
        var filter = only is { } one ? $" AND Name = '{Id(one)}'" : string.Empty;
        var computers = _wmi.QueryAll($"SELECT * FROM Msvm_ComputerSystem WHERE Caption = 'Virtual Machine'{filter}");
        // Returning early skips every other query when there are no machines.
        if (computers.Count == 0) return [];

        // Settings are keyed by machine id; memory and processor settings are keyed by the owner
        // key of their InstanceID, which is why the loop looks them up with "Microsoft:" plus the
        // name.
        var settings = WmiHelpers.IndexFirst(_wmi.QueryAll($"SELECT * FROM Msvm_VirtualSystemSettingData WHERE VirtualSystemType = '{Realized}'"), s => s.GetString("VirtualSystemIdentifier"));
        var memory = WmiHelpers.IndexFirst(_wmi.QueryAll("SELECT * FROM Msvm_MemorySettingData"), m => WmiHelpers.OwnerKey(m.GetString("InstanceID")));
        var processors = WmiHelpers.IndexFirst(_wmi.QueryAll("SELECT InstanceID, VirtualQuantity FROM Msvm_ProcessorSettingData"), p => WmiHelpers.OwnerKey(p.GetString("InstanceID")));
        // Summary information may be empty, so the fields taken from it below fall back to 0 or
        // Unknown.
        var summaries = SummaryIndex();
        var switches = _wmi.QueryAll("SELECT Name, ElementName FROM Msvm_VirtualEthernetSwitch").Select(s => (Name: s.GetString("Name"), Label: s.GetString("ElementName"))).ToList();
        // Each connection pairs the instance id of the adapter port it hangs from with its first
        // host resource; Adapters uses these to find each adapter's switch.
        var connections = _wmi.QueryAll("SELECT Parent, HostResource FROM Msvm_EthernetPortAllocationSettingData")
            .Select(c => (Port: WmiHelpers.InstanceIdFromPath(c.GetString("Parent")) ?? string.Empty, Resource: c.GetStringArray("HostResource").FirstOrDefault() ?? string.Empty)).ToList();
        // Synthetic and emulated adapters are merged into one list, so both kinds show up among a
        // machine's adapters.
        var ports = _wmi.QueryAll("SELECT * FROM Msvm_SyntheticEthernetPortSettingData").Concat(_wmi.QueryAll("SELECT * FROM Msvm_EmulatedEthernetPortSettingData")).ToList();
        // Counts realized checkpoints per machine id without regard to case; a machine with none
        // gets 0 from GetValueOrDefault.
        var checkpointCounts = _wmi.QueryAll($"SELECT VirtualSystemIdentifier FROM Msvm_VirtualSystemSettingData WHERE VirtualSystemType = '{SnapshotRealized}'")
            .GroupBy(s => s.GetString("VirtualSystemIdentifier"), StringComparer.OrdinalIgnoreCase).ToDictionary(g => g.Key, g => g.Count(), StringComparer.OrdinalIgnoreCase);

        var list = new List<VirtualMachine>();
        foreach (var c in computers)
        {
            var name = c.GetString("Name");
            var key = "Microsoft:" + name;
            settings.TryGetValue(name, out var s);
            memory.TryGetValue(key, out var m);
            processors.TryGetValue(key, out var p);
            summaries.TryGetValue(name, out var summary);
            // Generation 2 is recognised by a VirtualSystemSubType ending in ":2"; missing
            // settings give false here and Unknown for Generation below.
            var gen2 = s?.GetString("VirtualSystemSubType").EndsWith(":2", StringComparison.Ordinal) == true;
            var state = (VmState)c.GetUInt16("EnabledState");
            var dynamic = m?.GetBool("DynamicMemoryEnabled") == true;
            // Turns a value in megabytes into bytes, with 0 when the object is missing; 4096
            // becomes 4096 × 1024 × 1024 = 4,294,967,296.
            long Mb(ManagementBaseObject? o, string property) => (long)(o?.GetUInt64(property) ?? 0) * 1024 * 1024;
            var startup = Mb(m, "VirtualQuantity");

            // With dynamic memory off, the minimum and maximum both equal the startup size; an
            // absent UserSnapshotType defaults to 5 and maps to Standard.
            list.Add(new VirtualMachine
            {
                Id = Guid.TryParse(name, out var id) ? id : Guid.Empty,
                Name = c.GetString("ElementName"),
                State = state,
                Health = (VmHealth)c.GetUInt16("HealthState"),
                Generation = s is null ? VmGeneration.Unknown : gen2 ? VmGeneration.Generation2 : VmGeneration.Generation1,
                ConfigurationVersion = s?.GetString("Version") ?? string.Empty,
                ProcessorCount = (int)(p?.GetUInt64("VirtualQuantity") ?? 0),
                CpuUsagePercent = summary?.GetUInt16("ProcessorLoad") ?? 0,
                MemoryStartupBytes = startup,
                MemoryAssignedBytes = summary is null ? 0 : (long)summary.GetUInt64("MemoryUsage") * 1024 * 1024,
                MemoryDemandBytes = summary is null ? 0 : (long)summary.GetUInt64("MemoryDemand") * 1024 * 1024,
                MemoryMinimumBytes = dynamic ? Mb(m, "Reservation") : startup,
                MemoryMaximumBytes = dynamic ? Mb(m, "Limit") : startup,
                DynamicMemoryEnabled = dynamic,
                Uptime = TimeSpan.FromMilliseconds(c.GetUInt64("OnTimeInMilliseconds")),
                CreationTime = s?.GetDateTime("CreationTime") ?? c.GetDateTime("InstallDate"),
                ConfigurationLocation = s?.GetString("ConfigurationDataRoot") ?? string.Empty,
                SnapshotFileLocation = s?.GetString("SnapshotDataRoot") ?? string.Empty,
                SmartPagingFilePath = s?.GetString("SwapFileDataRoot") ?? string.Empty,
                SecureBootEnabled = s?.GetBool("SecureBootEnabled") == true,
                CheckpointType = s is null ? CheckpointType.Standard : s.GetUInt16("UserSnapshotType", 5) switch { 2 => CheckpointType.Disabled, 3 => CheckpointType.Production, 4 => CheckpointType.ProductionOnly, _ => CheckpointType.Standard },
                CheckpointCount = checkpointCounts.GetValueOrDefault(name),
                ReplicationState = (ReplicationState)c.GetUInt16("ReplicationState"),
                ReplicationHealth = (ReplicationHealth)c.GetUInt16("ReplicationHealth"),
                Heartbeat = summary is null ? HeartbeatStatus.Unknown : summary.GetUInt16("Heartbeat") switch
                {
                    2 => HeartbeatStatus.Ok, 6 => HeartbeatStatus.Error, 12 => HeartbeatStatus.NoContact, 13 => HeartbeatStatus.LostCommunication, 15 => HeartbeatStatus.Paused, _ => HeartbeatStatus.Unknown,
                },
                NetworkAdapters = Adapters(key, ports, switches, connections),
                HardDrives = Disks(key, gen2),
            });
        }
        return list;
    }

    /// <summary>The summary information of every machine, by its id; empty where the host does not offer the class.</summary>
    private Dictionary<string, ManagementBaseObject> SummaryIndex()
    {
        try
        {
            // A ManagementException here, such as when the host does not offer the class, is
            // logged and yields an empty case-insensitive index, so reading machines continues
            // without summaries.
            return WmiHelpers.IndexFirst(_wmi.QueryAll("SELECT * FROM Msvm_SummaryInformation"), s => s.GetString("Name"));
        }
        catch (ManagementException ex)
        {
            _logger.LogDebug(ex, "Msvm_SummaryInformation is not available");
            return new Dictionary<string, ManagementBaseObject>(StringComparer.OrdinalIgnoreCase);
        }
    }

    /// <summary>The virtual hard disks whose settings belong to <paramref name="owner"/> (a machine or checkpoint setting id).</summary>
    private List<VirtualHardDisk> Disks(string owner, bool gen2)
    {
        // Every resource allocation setting is indexed by InstanceID once per call, so the drive
        // and its controller can each be found with one lookup.
        var drives = WmiHelpers.IndexFirst(_wmi.QueryAll("SELECT InstanceID, Parent, AddressOnParent, ResourceSubType FROM Msvm_ResourceAllocationSettingData"), r => r.GetString("InstanceID"));
        var disks = new List<VirtualHardDisk>();
        foreach (var a in _wmi.QueryAll($"SELECT * FROM Msvm_StorageAllocationSettingData WHERE ResourceSubType = '{VhdSubType}'"))
        {
            // Only storage settings whose owner key matches the machine or checkpoint key are
            // kept; the query itself returns the disks of every owner.
            if (!string.Equals(WmiHelpers.OwnerKey(a.GetString("InstanceID")), owner, StringComparison.OrdinalIgnoreCase)) continue;
            var path = a.GetStringArray("HostResource").FirstOrDefault();
            // Storage settings with no file path are skipped.
            if (string.IsNullOrWhiteSpace(path)) continue;

            // Two hops: the disk's Parent names its drive, and the drive's Parent names its
            // controller; either lookup may find nothing.
            drives.TryGetValue(WmiHelpers.InstanceIdFromPath(a.GetString("Parent")) ?? string.Empty, out var drive);
            drives.TryGetValue(WmiHelpers.InstanceIdFromPath(drive?.GetString("Parent")) ?? string.Empty, out var controller);
            // A controller subtype that contains "SCSI" gives SCSI and any other gives IDE; when
            // no controller is found, generation 2 machines default to SCSI and the rest to IDE.
            var controllerType = controller?.GetString("ResourceSubType") is { Length: > 0 } sub
                ? sub.Contains("SCSI", StringComparison.OrdinalIgnoreCase) ? "SCSI" : "IDE"
                : gen2 ? "SCSI" : "IDE";
            // A missing or unparsable AddressOnParent leaves the location at 0.
            int.TryParse(drive?.GetString("AddressOnParent"), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var location);

            var disk = new VirtualHardDisk { Path = path, Format = VirtualHardDisk.FormatFromPath(path), ControllerType = controllerType, ControllerLocation = location };
            // When VhdImage cannot read the file, the disk keeps its path-based format and takes
            // its file size from the local file system, or 0 if this process cannot see the path.
            try
            {
                var facts = _vhd.Read(path);
                // IsSparse is true for every type except Fixed, which includes Dynamic,
                // Differencing and Unknown.
                disk = disk with
                {
                    Format = facts.Format, Type = facts.Type, ParentPath = facts.ParentPath, SizeBytes = facts.MaxInternalSize,
                    FileSizeBytes = facts.FileSize, LogicalSectorSizeBytes = facts.LogicalSectorSize, IsSparse = facts.Type != VhdType.Fixed,
                };
            }
            catch (Exception ex) when (ex is ManagementException or InvalidOperationException or System.Xml.XmlException)
            {
                _logger.LogDebug(ex, "Could not read the settings of {Path}", path);
                disk = disk with { FileSizeBytes = File.Exists(path) ? new FileInfo(path).Length : 0 };
            }
            disks.Add(disk);
        }
        return disks;
    }

    /// <summary>The machine's network adapters, each with the switch its port connects to.</summary>
    private static List<NetworkAdapter> Adapters(string owner, List<ManagementBaseObject> ports, List<(string Name, string Label)> switches, List<(string Port, string Resource)> connections) =>
        ports.Where(p => string.Equals(WmiHelpers.OwnerKey(p.GetString("InstanceID")), owner, StringComparison.OrdinalIgnoreCase))
            .Select(p =>
            {
                // No matching connection gives the default tuple, whose null Resource leaves
                // SwitchName null.
                var resource = connections.FirstOrDefault(c => string.Equals(c.Port, p.GetString("InstanceID"), StringComparison.OrdinalIgnoreCase)).Resource;
                // A switch is chosen when its Name appears within the connection's resource text;
                // no match gives a null Label.
                var connected = resource is null ? null : switches.FirstOrDefault(s => resource.Contains(s.Name, StringComparison.OrdinalIgnoreCase)).Label;
                return new NetworkAdapter
                {
                    Name = p.GetString("ElementName"),
                    MacAddress = p.GetString("Address"),
                    IsDynamicMac = !p.GetBool("StaticMacAddress"),
                    SwitchName = connected,
                };
            }).ToList();

    /// <summary>
    /// Uses the same ":2" rule as Read, but through its own settings query; a machine without
    /// settings counts as generation 1 here.
    /// </summary>
    private bool Generation2(Guid id) => Settings(id)?.GetString("VirtualSystemSubType").EndsWith(":2", StringComparison.Ordinal) == true;

    /// <summary>
    /// Null when the machine has no realized settings, for example when the id is unknown.
    /// </summary>
    private ManagementObject? Settings(Guid id) =>
        _wmi.QueryFirst($"SELECT * FROM Msvm_VirtualSystemSettingData WHERE VirtualSystemType = '{Realized}' AND VirtualSystemIdentifier = '{Id(id)}'");

    private ManagementObject Computer(Guid id) =>
        _wmi.QueryFirst($"SELECT * FROM Msvm_ComputerSystem WHERE Name = '{Id(id)}'")
        ?? throw new InvalidOperationException($"Virtual machine {id} was not found.");

    /// <summary>
    /// Picks the time-sync setting whose owner key is the machine's own key, sets EnabledState to 2
    /// for on or 3 for off, and sends it as a one-item text array to ModifyGuestServiceSettings,
    /// waiting for the job.
    /// </summary>
    private void SetTimeSync(Guid id, bool on, CancellationToken ct)
    {
        using var setting = _wmi.QueryAll("SELECT * FROM Msvm_TimeSyncComponentSettingData").OfType<ManagementObject>()
            .FirstOrDefault(s => string.Equals(WmiHelpers.OwnerKey(s.GetString("InstanceID")), Key(id), StringComparison.OrdinalIgnoreCase))
            ?? throw new InvalidOperationException("The machine has no Time Synchronization integration service.");
        setting["EnabledState"] = (ushort)(on ? 2 : 3);
        using var service = _wmi.ManagementService();
        using var parameters = service.GetMethodParameters("ModifyGuestServiceSettings");
        parameters["GuestServiceSettings"] = new[] { setting.GetText(TextFormat.CimDtd20) };
        using var result = service.InvokeMethod("ModifyGuestServiceSettings", parameters, null);
        _wmi.WaitForJob(result, on ? "Switch Time Synchronization on" : "Switch Time Synchronization off", ct);
    }

    /// <summary>
    /// Binds to the object at the given WMI path and reads its display name; a ManagementException,
    /// for example when the object no longer exists, gives null.
    /// </summary>
    private string? ElementName(string path)
    {
        try
        {
            using var o = new ManagementObject(_scope, new ManagementPath(path), null);
            o.Get();
            return o.GetString("ElementName");
        }
        catch (ManagementException)
        {
            return null;
        }
    }

    /// <summary>Hyper-V stores machine ids upper-case.</summary>
    private static string Id(Guid id) => id.ToString().ToUpperInvariant();

    /// <summary>The owner part of the machine's own setting ids.</summary>
    private static string Key(Guid id) => "Microsoft:" + Id(id);

    /// <summary>
    /// Strips the "Microsoft:" prefix from the owner key and parses the remainder; anything that is
    /// not a GUID gives Guid.Empty.
    /// </summary>
    private static Guid GuidOf(string instanceId) =>
        Guid.TryParse(WmiHelpers.OwnerKey(instanceId).Replace("Microsoft:", string.Empty, StringComparison.OrdinalIgnoreCase), out var g) ? g : Guid.Empty;
}
