using System.Collections.ObjectModel;
using Privilix.Core.Abstractions;
using Privilix.Core.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;
using Microsoft.UI.Dispatching;

namespace Privilix.App.Services;

public sealed partial class HostMetricsService : ObservableObject, IDisposable
{
    private const int HistoryLength = 90;

    private readonly IHostInfoService _hostInfo;
    private readonly DispatcherQueue _dispatcher;
    private readonly ILogger<HostMetricsService> _logger;
    private readonly CancellationTokenSource _cts = new();
    private bool _started;

    [ObservableProperty]
    public partial HostInfo? Host { get; set; }

    [ObservableProperty]
    public partial double CpuPercent { get; set; }

    [ObservableProperty]
    public partial double MemoryFraction { get; set; }

    [ObservableProperty]
    public partial long MemoryInUseBytes { get; set; }

    [ObservableProperty]
    public partial long MemoryTotalBytes { get; set; }

    [ObservableProperty]
    public partial double DiskQueueLength { get; set; }

    [ObservableProperty]
    public partial long DiskBytesPerSecond { get; set; }

    public ObservableCollection<double> CpuHistory { get; } = new();

    public ObservableCollection<double> DiskHistory { get; } = new();

    public HostMetricsService(IHostInfoService hostInfo, DispatcherQueue dispatcher, ILogger<HostMetricsService> logger)
    {
        _hostInfo = hostInfo;
        _dispatcher = dispatcher;
        _logger = logger;
    }

    public void Start()
    {
        // Repeated calls start no second stream; the flag is never reset, so a stopped service
        // cannot restart.
        if (_started)
        {
            return;
        }

        _started = true;
        _ = RunAsync(_cts.Token);
    }

    public void Dispose()
    {
        _cts.Cancel();
        _cts.Dispose();
    }

    private async Task RunAsync(CancellationToken ct)
    {
        try
        {
            var info = await _hostInfo.GetHostInfoAsync(ct);
            _dispatcher.TryEnqueue(() =>
            {
                Host = info;
                // Seeds the total before the first sample arrives; each sample then overwrites it.
                MemoryTotalBytes = info.TotalMemoryBytes;
            });

            await foreach (var m in _hostInfo.WatchMetricsAsync(TimeSpan.FromSeconds(1), ct))
            {
                // Each sample is applied on the UI thread; TryEnqueue's result is ignored, so a
                // sample that cannot be queued is dropped.
                _dispatcher.TryEnqueue(() =>
                {
                    CpuPercent = m.CpuUtilizationPercent;
                    MemoryInUseBytes = m.MemoryUsedBytes;
                    MemoryTotalBytes = m.MemoryTotalBytes;
                    MemoryFraction = m.MemoryFraction;
                    DiskQueueLength = m.DiskQueueLength;
                    // Read back from the property just set, so the history point matches the
                    // displayed total; the sum is a long, converted to double by Push.
                    DiskBytesPerSecond = m.DiskReadBytesPerSecond + m.DiskWriteBytesPerSecond;

                    Push(CpuHistory, m.CpuUtilizationPercent);
                    Push(DiskHistory, DiskBytesPerSecond);
                });
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Host metrics stream failed");
        }
    }

    private static void Push(ObservableCollection<double> history, double value)
    {
        history.Add(value);
        // Trims from the front after each add, so the chart holds at most the newest 90 samples,
        // oldest first; the loop also shrinks a collection that already held more.
        while (history.Count > HistoryLength)
        {
            history.RemoveAt(0);
        }
    }
}
