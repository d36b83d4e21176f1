namespace Privilix.CopyEngine.Usb;

public sealed record UsbEngineOptions
{
    /// <summary>Size of one read or write, rounded down to whole sectors. Default 4 MiB.</summary>
    public int ChunkBytes { get; init; } = 4 << 20;

    /// <summary>Size of the finer reads that narrow down a failed chunk. Default 64 KiB.</summary>
    public int ProbeBytes { get; init; } = 64 << 10;

    /// <summary>Distance between test blocks in a quick capacity probe. Default 64 MiB.</summary>
    public long QuickStrideBytes { get; init; } = 64L << 20;

    /// <summary>A chunk that reads this many times slower than the running average is suspect. Default 8.</summary>
    public double SlowFactor { get; init; } = 8;

    /// <summary>Least time between two progress reports. Default 100 ms.</summary>
    public TimeSpan ProgressInterval { get; init; } = TimeSpan.FromMilliseconds(100);
}
