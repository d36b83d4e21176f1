/*
 * Names the checkpoint settings a virtual machine can have, including Disabled.
 */
namespace Privilix.Core.Models;

public enum CheckpointType
{
    Disabled,
    Production,
    ProductionOnly,
    Standard,
}
