namespace Privilix.Core.SystemAtlas;

/// <summary>
/// The portable, hardware-only fingerprint of a machine. Everything an LLM or a recycle planner needs to identify,
/// repair or re-image the box later, and everything a Templater needs to capture a backup before an OS install.
///
/// Deliberately host-free: it names the *hosts* this machine consumes, it does not run on
/// them. That is what lets one snapshot message drive an Archonmagus restore across a hardware generation.
/// </summary>
public sealed record AtlasSnapshot
{
    /// <summary>The shape of this record. A consumer built against a different version degrades instead of guessing.</summary>
    public int SchemaVersion { get; init; } = 1;

    /// <summary>When the host-side probe ran.</summary>
    public DateTimeOffset TakenAt { get; init; } = DateTimeOffset.UtcNow;

    /// <summary>Machine this snapshot describes. Named for humans; <see cref="AtlasSystem.SerialNumber"/> is the join key.</summary>
    public string MachineName { get; init; } = string.Empty;

    /// <summary>Operator-supplied label ("Templater", "Archonmagus", …) threaded through from <c>--label</c>.</summary>
    public string Label { get; init; } = string.Empty;

    /// <summary>The machine's identity.</summary>
    public AtlasSystem System { get; init; } = new();

    /// <summary>The processor, one socket per entry.</summary>
    public AtlasCpu Cpu { get; init; } = new();

    /// <summary>System RAM (Archonmagus's HALT boundary).</summary>
    public AtlasMemory Memory { get; init; } = new();

    /// <summary>Graphics adapters.</summary>
    public IReadOnlyList<AtlasGpu> Gpus { get; init; } = Array.Empty<AtlasGpu>();

    /// <summary>ML accelerators other than GPUs.</summary>
    public IReadOnlyList<AtlasAccelerator> Accelerators { get; init; } = Array.Empty<AtlasAccelerator>();

    /// <summary>Physical disks (the Templater backup payload is derived from these).</summary>
    public IReadOnlyList<AtlasDisk> Disks { get; init; } = Array.Empty<AtlasDisk>();

    /// <summary>Physical adapters, with role and LAN/WAN plane.</summary>
    public IReadOnlyList<AtlasNetworkAdapter> Network { get; init; } = Array.Empty<AtlasNetworkAdapter>();

    /// <summary>L2 switching fabric: learned bridge topology, VLAN map, STP port states. Empty if no bridge.</summary>
    public IReadOnlyList<AtlasSwitch> Switches { get; init; } = Array.Empty<AtlasSwitch>();

    /// <summary>The machine's embedded firmware.</summary>
    public AtlasFirmware Firmware { get; init; } = new();

    /// <summary>Security posture: boot chain, attested roots, platform class.</summary>
    public AtlasSecurity Security { get; init; } = new();

    /// <summary>
    /// Defaults to an empty instance rather than null, like the other single-valued dimensions, so
    /// readers can reach its members without a null check. A default instance looks the same as one
    /// that was never read. Only Gaps records a dimension that could not be read, so check Gaps
    /// before treating these values as real.
    /// </summary>
    public AtlasHyperV HyperV { get; init; } = new();

    /// <summary>
    /// Dimensions that could not be read (missing driver, truncated fixture, elevation). Empty on a full read.
    /// The resource map is incomplete where this is non-empty, by design.
    /// </summary>
    public IReadOnlyList<string> Gaps { get; init; } = Array.Empty<string>();
}
