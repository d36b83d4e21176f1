namespace Privilix.Core.Abstractions;

/// <summary>
/// Reports details about the Windows host.
/// </summary>
public interface IHostInfoService
{
    /// <summary>Returns one snapshot of the host's details.</summary>
    Task<Models.HostInfo> GetHostInfoAsync(CancellationToken cancellationToken = default);

    /// <summary>Samples host metrics at (roughly) <paramref name="interval"/> until cancelled.</summary>
    System.Collections.Generic.IAsyncEnumerable<Models.HostMetrics> WatchMetricsAsync(
        TimeSpan interval,
        CancellationToken cancellationToken = default);
}
