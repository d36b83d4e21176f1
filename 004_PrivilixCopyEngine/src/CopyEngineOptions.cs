namespace Privilix.CopyEngine;

public sealed record CopyEngineOptions
{
    /// <summary>Read buffer size. Default 8 MiB.</summary>
    public int ChunkBytes { get; init; } = 8 * 1024 * 1024;

    /// <summary>How many chunks may be in flight at once. Default 6.</summary>
    public int BufferCount { get; init; } = 6;

    /// <summary>
    /// When true, transfers use unbuffered I/O, which needs the aligned buffers.
    /// </summary>
    public bool Unbuffered { get; init; } = true;

    /// <summary>
    /// When true, each copied file is checked after writing.
    /// </summary>
    public bool Verify { get; init; } = true;

    /// <summary>Retries per file before giving up. Default 5.</summary>
    public int MaxRetries { get; init; } = 5;

    /// <summary>Throttle for the progress callback. Default 100 ms.</summary>
    public TimeSpan ProgressInterval { get; init; } = TimeSpan.FromMilliseconds(100);

    /// <summary>
    /// Defaults allow up to 6 × 8 MiB = 48 MiB of chunks in flight.
    /// </summary>
    public CopyEngineOptions() { }
}
