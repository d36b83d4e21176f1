/*
 * Records one virtual machine's move between states, with its health and time.
 */
using System;

namespace Privilix.Core.Models;

public sealed record VmStateChange(
    Guid VirtualMachineId,
    string Name,
    VmState PreviousState,
    VmState NewState,
    VmHealth Health,
    DateTimeOffset Timestamp)
{
    /// <summary>
    /// False when both states are equal.
    /// </summary>
    public bool StateChanged => PreviousState != NewState;
}
