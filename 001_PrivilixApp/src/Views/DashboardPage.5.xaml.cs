/*
 * Backs the dashboard page's bindings with a view model, a torrents view model, singleton services
 * and formatting helpers. Static helpers take their inputs as arguments, so one value can drive
 * both a text and its brushes. Computed instance properties read Metrics and ViewModel each time
 * they are evaluated. The page subscribes to metric changes only while it is loaded, and each
 * change triggers a full re-evaluation of the compiled bindings on the UI thread.
 */
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Privilix.App.Helpers;
using Privilix.App.ViewModels;
using Privilix.Core.Models;

namespace Privilix.App.Views;

public sealed partial class DashboardPage : Page
{
    public DashboardViewModel ViewModel { get; }
    /// <summary>
    /// Each of these returns the service's shared Instance on every read, so the page holds no copy
    /// of their state.
    /// </summary>
    public Privilix.App.Services.HostMetricsService Metrics => Privilix.App.Services.HostMetricsService.Instance;
    public Privilix.App.Services.JobService Jobs => Privilix.App.Services.JobService.Instance;
    public Privilix.App.Services.AlertService Alerts => Privilix.App.Services.AlertService.Instance;
    public TorrentsViewModel Torrents { get; }
    public Privilix.App.Services.PlatformService Platform => Privilix.App.Services.PlatformService.Instance;

    /// <summary>
    /// Static, so the value is shared by every DashboardPage instance and survives page reloads.
    /// </summary>
    public static bool LegacyVpnPending { get; set; }
    public static string LegacyVpnMessage { get; set; } = "";

    /// <summary>
    /// The text is the GPU count followed directly by whatever Countable returns for that count.
    /// </summary>
    public string AcceleratorText => $"{ViewModel.Gpus.Count} GPU" + Formatters.Countable(ViewModel.Gpus.Count, "chip", "chips");

    /// <summary>
    /// Zero and negative counts both read "Idle". A count of 3 reads "3 running".
    /// </summary>
    public static string JobsText(int activeCount) => activeCount <= 0 ? "Idle" : $"{activeCount} running";
    /// <summary>
    /// The strong and soft brush for a value are chosen by the same test, so they always switch
    /// together.
    /// </summary>
    public static SolidColorBrush JobBrush(int activeCount) => activeCount > 0 ? Formatters.Brush(0xFFC9A227) : Formatters.Brush(0xFF272A2F);
    public static SolidColorBrush JobSoftBrush(int activeCount) => activeCount > 0 ? Formatters.Brush(0xFF332A12) : Formatters.Brush(0xFF171A1E);

    public static string OnOff(bool isReady) => isReady ? "On" : "Off";
    public static SolidColorBrush OnBrush(bool isReady) => isReady ? Formatters.Brush(0xFF4CCB6A) : Formatters.Brush(0xFFB6BBC3);
    public static SolidColorBrush OnSoftBrush(bool isReady) => isReady ? Formatters.Brush(0xFF0F2416) : Formatters.Brush(0xFF171A1E);

    /// <summary>
    /// Any heroKind other than "ok" or "warn", including null, falls through to the default brush.
    /// </summary>
    public static SolidColorBrush TorrentBrush(string heroKind) => heroKind switch
    {
        "ok" => Formatters.Brush(0xFF4CCB6A),
        "warn" => Formatters.Brush(0xFFF0B429),
        _ => Formatters.Brush(0xFFB6BBC3)
    };
    public static SolidColorBrush TorrentSoftBrush(string heroKind) => heroKind switch
    {
        "ok" => Formatters.Brush(0xFF0F2416),
        "warn" => Formatters.Brush(0xFF2B1E0C),
        _ => Formatters.Brush(0xFF171A1E)
    };

    /// <summary>
    /// True with "2.1" gives "Update available · v2.1", and a null version drops the suffix. False
    /// gives an empty string whatever the version is.
    /// </summary>
    public static string UpdateText(bool hasNewUpdate, string? newVersion) => hasNewUpdate ? $"Update available{(newVersion is null ? "" : $" · v{newVersion}")}" : "";
    public static SolidColorBrush UpdateBrush(bool hasNewUpdate) => hasNewUpdate ? Formatters.Brush(0xFFD98958) : Formatters.Brush(0xFF8F959E);
    public static SolidColorBrush UpdateSoftBrush(bool hasNewUpdate) => hasNewUpdate ? Formatters.Brush(0xFF271208) : Formatters.Brush(0xFF171A1E);

    /// <summary>
    /// One volume reads "1 share" and three read "3 shares".
    /// </summary>
    public string StorageSummary => ViewModel.Volumes.Count == 0
        ? "No shares configured"
        : $"{ViewModel.Volumes.Count} share{(ViewModel.Volumes.Count == 1 ? "" : "s")}";

    /// <summary>
    /// Inbound and outbound rates are summed before formatting, so 1000 and 500 are formatted as
    /// 1500 bytes per second.
    /// </summary>
    public static string TotalRateText(long inBytesPerSecond, long outBytesPerSecond) => Formatters.Bytes(inBytesPerSecond + outBytesPerSecond) + "/s";
    public static string InOutText(long inBytesPerSecond, long outBytesPerSecond) => $"In {Formatters.Bytes(inBytesPerSecond)}/s   Out {Formatters.Bytes(outBytesPerSecond)}/s";
    public static string RateText(long diskBytesPerSecond) => Formatters.Bytes(diskBytesPerSecond) + "/s";
    /// <summary>
    /// A queue length of 2.345 shows as "Queue 2.3".
    /// </summary>
    public static string QueueText(double diskQueueLength) => $"Queue {diskQueueLength:0.0}";
    /// <summary>
    /// P0 scales the fraction by 100 with no decimals, so 0.42 shows as 42 percent.
    /// </summary>
    public string ShareText => $"{Metrics.MemoryFraction:P0} Committed or Used memory assigned to VMs";
    public string AssignedText => $"{Formatters.Bytes((long)ViewModel.AssignedMemoryBytes)} across {ViewModel.RunningCount} running VMs";
    public double Share => Metrics.MemoryFraction;
    public Microsoft.UI.Xaml.Visibility VcpuRatio => ViewModel.AssignedVcpus == 0 ? Microsoft.UI.Xaml.Visibility.Collapsed : Microsoft.UI.Xaml.Visibility.Visible;
    /// <summary>
    /// Unlike VcpuRatio, this also stays collapsed until host metrics exist.
    /// </summary>
    public Microsoft.UI.Xaml.Visibility RatioMeter => ViewModel.AssignedVcpus == 0 || Metrics.Host is null ? Microsoft.UI.Xaml.Visibility.Collapsed : Microsoft.UI.Xaml.Visibility.Visible;
    public string BytesText => Formatters.Bytes((long)Metrics.MemoryTotalBytes);
    /// <summary>
    /// Stays empty until a provider name is known.
    /// </summary>
    public string MemoryCaption => Metrics.ProviderName is null ? "" : $"{Formatters.Bytes((long)Metrics.MemoryInUseBytes)} used · {Metrics.ProviderName}";
    public string PercentText => $"{Metrics.CpuPercent:F0}%";

    /// <summary>
    /// The running-VM share is appended only when some vCPUs are assigned.
    /// </summary>
    public string CpuCaption => Metrics.Host is null
        ? "hyper-v metrics not yet connected"
        : $"host active {Metrics.Host.ProcessorsActivePercent}% of {Formatters.CoreCount(Metrics.Host.LogicalProcessorCount)}" + (ViewModel.AssignedVcpus == 0 ? "" : $" · running VMs use {Formatters.ToCpuPercent(ViewModel.AssignedPercent)}%");
    public static string NetworkText(long inBytesPerSecond, long outBytesPerSecond) => $"down {Formatters.Bytes(inBytesPerSecond)}/s   up {Formatters.Bytes(outBytesPerSecond)}/s";
    public string FractionText => Metrics.MemoryFraction.ToString("P0");

    /// <summary>
    /// When elevation is unavailable, the mode is suffixed with " · read-only".
    /// </summary>
    public string ModeText => ViewModel.Mode + (ViewModel.CanElevate ? "" : " · read-only");
    public static string CpuChip(HostInfo? host) => host is null ? "CPU" : $"{host.ProcessorsActivePercent}% used";
    public static InfoBarSeverity Severity(bool isWarning) => isWarning ? InfoBarSeverity.Warning : InfoBarSeverity.Informational;

    public DashboardPage()
    {
        // Both view models are created before InitializeComponent, so the bindings never see null
        // sources.
        ViewModel = new DashboardViewModel(Privilix.App.Data.FighterRepository.Instance);
        Torrents = new TorrentsViewModel(Privilix.App.Data.FighterRepository.Instance);
        InitializeComponent();
        // Subscribing only while loaded stops the singleton's event from holding this page after
        // it unloads.
        Loaded += (_, _) => Metrics.PropertyChanged += OnMetricsChanged;
        Unloaded += (_, _) => Metrics.PropertyChanged -= OnMetricsChanged;
    }

    /// <summary>
    /// Bindings.Update re-evaluates every compiled binding, which refreshes computed properties
    /// such as ShareText. TryEnqueue runs it on the page's UI thread whichever thread raised the
    /// event.
    /// </summary>
    private void OnMetricsChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e) => DispatcherQueue.TryEnqueue(() => Bindings.Update());
}
