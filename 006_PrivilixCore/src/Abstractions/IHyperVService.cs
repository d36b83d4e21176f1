using Privilix.Core.Models;

namespace Privilix.Core.Abstractions;

/// <summary>
/// One implementation per host mode. The application depends on this contract only.
/// </summary>
public interface IHyperVService
{
    /// <summary>Which host mode this instance serves. Fixed for the lifetime of the instance.</summary>
    HostMode Mode { get; }

    /// <summary>Display name of the driver, shown in diagnostics and job logs.</summary>
    string ProviderName { get; }

    /// <summary>
    /// Lists the virtual machines the host knows about.
    /// </summary>
    Task<IReadOnlyList<VirtualMachine>> GetVirtualMachinesAsync(CancellationToken cancellationToken = default);

    /// <summary>Returns one machine by <see cref="VirtualMachine.Id"/>, or <see langword="null"/> when no machine has that id.</summary>
    Task<VirtualMachine?> GetVirtualMachineAsync(Guid id, CancellationToken cancellationToken = default);

    /// <summary>Virtual hard disks for one machine, on demand.</summary>
    Task<IReadOnlyList<VirtualHardDisk>> GetHardDisksAsync(Guid virtualMachineId, CancellationToken cancellationToken = default);

    /// <summary>Checkpoints (snapshots) for one machine, on demand.</summary>
    Task<IReadOnlyList<Checkpoint>> GetCheckpointsAsync(Guid virtualMachineId, CancellationToken cancellationToken = default);

    /// <summary>The host's virtual switches, on demand.</summary>
    Task<IReadOnlyList<VirtualSwitch>> GetVirtualSwitchesAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Emits state changes until cancelled.
    /// </summary>
    IAsyncEnumerable<VmStateChange> WatchChangesAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Issues a VM state operation through the driver, reporting progress where the driver can supply it.
    /// </summary>
    Task RequestStateChangeAsync(Guid virtualMachineId, VmStateRequest request, IProgress<int>? progress = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Renames a virtual machine.
    /// </summary>
    Task RenameAsync(Guid virtualMachineId, string newName, CancellationToken cancellationToken = default);

    /// <summary>Whether each machine's Time Synchronization service is on; null where it cannot be read.</summary>
    Task<IReadOnlyDictionary<Guid, bool?>> GetTimeSyncServiceStateAsync(CancellationToken cancellationToken = default);

    /// <summary>Sets one machine's clock from the host, the way <see cref="ClockSync.ClockSyncPlanner.PlanFor"/> chooses.</summary>
    Task<ClockSync.ClockSyncResult> SyncClockToHostAsync(
        Guid virtualMachineId,
        ClockSync.ClockSyncMode mode,
        IProgress<string>? log = null,
        CancellationToken cancellationToken = default);
}
