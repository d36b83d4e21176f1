namespace Privilix.HyperV;

/// <summary>Startup configuration for the Hyper-V provider.</summary>
public sealed class HyperVOptions
{
    /// <summary>Force the demo provider even when Hyper-V is available.</summary>
    public bool ForceDemo { get; set; }

    /// <summary>Optional target host for the WMI provider. Null/empty means local management.</summary>
    public string? Host { get; set; }
}
