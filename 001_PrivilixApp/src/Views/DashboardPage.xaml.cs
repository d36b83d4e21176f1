/*
 * Runs a dashboard page that picks its card layout by width, redraws its charts on each metric
 * sample and updates a clock every second. On load it lays out the card grids, subscribes to the
 * metrics Sampled event, starts the timer and fills everything once. Unloaded reverses the
 * subscription and the timer, so the two handlers must stay paired. Feed pushes fleet nodes,
 * history series and state counts into three controls. The public static helpers turn host,
 * memory, rate, job and update values into captions and brushes, falling back to a dash or a
 * default phrase when data is absent.
 */
using System;
using System.Globalization;
using System.Linq;
using Privilix.App.Controls.Mission;
using Privilix.App.Helpers;
using Privilix.App.Services;
using Privilix.App.ViewModels;
using Privilix.Core.Models;
using Privilix.Core.Utilities;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using WinRT.Interop;

namespace Privilix.App.Views;

/// <summary>
/// Control room. The page reads as four bands: the fleet and the live telemetry beside each other, six host
/// gauges, the running estate with its fleet state and storage, and the host systems with the recent activity.
/// The band arrangement follows <see cref="ApplyLayout"/>, so the page never scrolls sideways.
/// </summary>
public sealed partial class DashboardPage : Page
{
    /// <summary>
    /// Runs only between Loaded and Unloaded, so the clock does not keep ticking while the page is
    /// off screen.
    /// </summary>
    private readonly DispatcherTimer _clock = new() { Interval = TimeSpan.FromSeconds(1) };
    /// <summary>
    /// Starts at -1 so the first positive width always differs by at least half a pixel and passes
    /// the check in ApplyLayout.
    /// </summary>
    private double _lastLayoutWidth = -1;

    public PlatformService Platform { get; } = App.GetService<PlatformService>();

    public TorrentsViewModel Torrents { get; } = App.GetService<TorrentsViewModel>();

    public AlertService Alerts { get; } = App.GetService<AlertService>();

    public JobService Jobs { get; } = App.GetService<JobService>();

    public DashboardPage()
    {
        ViewModel = App.GetService<DashboardViewModel>();
        InitializeComponent();

        _clock.Tick += (_, _) => Tick();

        // Tick and Feed run once here so the clock and charts show values at once, not after the
        // first timer tick or metric sample.
        Loaded += (_, _) =>
        {
            ApplyLayout(ActualWidth);
            ViewModel.Metrics.Sampled += OnSampled;
            _clock.Start();
            Tick();
            Feed();
        };

        // Removing the same handler that Loaded added keeps repeated load and unload cycles from
        // stacking Feed calls on the metrics source.
        Unloaded += (_, _) =>
        {
            ViewModel.Metrics.Sampled -= OnSampled;
            _clock.Stop();
        };
    }

    public DashboardViewModel ViewModel { get; }

    private void OnSampled(object? sender, EventArgs e)
    {
        Feed();
    }

    private void Feed()
    {
        // Running VMs sort first, then by assigned memory, largest first. The state code is 0 for
        // running, 2 for saved and 1 for every other state. CPU is reported only for running VMs.
        // For example, a saved VM with 4 GB assigned becomes code 2 with CPU 0.
        var nodes = ViewModel.Items
            .OrderByDescending(i => i.IsRunning)
            .ThenByDescending(i => i.MemoryAssignedBytes)
            .Select(i => new FleetNode(
                i.Name,
                i.IsRunning ? 0 : i.State == VmState.Saved ? 2 : 1,
                i.IsRunning ? i.CpuUsagePercent : 0,
                i.MemoryAssignedBytes));

        // nodes is a deferred LINQ query, so ViewModel.Items is read when SetFleet enumerates it,
        // not when the query is built.
        Orbit.SetFleet(nodes, ViewModel.Metrics.CpuPercent);
        Telemetry.SetSeries(
            ViewModel.Metrics.CpuHistory,
            ViewModel.Metrics.MemoryHistory,
            ViewModel.Metrics.DiskHistory,
            ViewModel.Metrics.NetworkHistory);
        Donut.SetCounts(ViewModel.RunningCount, ViewModel.SavedCount, ViewModel.PausedCount, ViewModel.OffCount);
    }

    private void Tick()
    {
        var now = DateTime.Now;
        ClockText.Text = now.ToString("HH:mm:ss", CultureInfo.CurrentCulture);
        DateText.Text = now.ToString("dddd d MMMM yyyy", CultureInfo.CurrentCulture);
        UptimeText.Text = "up " + ByteFormatter.FormatUptime(HostMetricsService.HostUptime);

        // Even seconds give full opacity and odd seconds give 0.35, so both dots blink on a
        // two-second cycle.
        var bright = now.Second % 2 == 0;
        LiveDot.Opacity = bright ? 1 : 0.35;
        TelemetryDot.Opacity = bright ? 1 : 0.35;
    }

    /// <summary>The page text for a host mode.</summary>
    public static string ModeText(HostMode mode) => mode switch
    {
        HostMode.Limited => "Live · limited rights",
        HostMode.Demo => "Demo host",
        _ => "Live",
    };

    public static string CpuChip(HostInfo? host) =>
        host is not null ? $"{host.ProcessorName} · {host.LogicalProcessors} logical" : "—";

    /// <summary>
    /// Math.Round rounds half to even, so 12.5 shows as 12% and 13.5 as 14%.
    /// </summary>
    public static string PercentText(double percent) => $"{Math.Round(percent)}%";

    /// <summary>
    /// Takes a 0 to 1 fraction. For example, 0.456 becomes 46%.
    /// </summary>
    public static string FractionText(double fraction) => $"{Math.Round(fraction * 100)}%";

    public static string RateText(long bytesPerSecond) => ByteFormatter.FormatRate(bytesPerSecond, 1);

    public static string TotalRateText(long inPerSecond, long outPerSecond) =>
        ByteFormatter.FormatRate(inPerSecond + outPerSecond, 1);

    public static string NetworkText(long inPerSecond, long outPerSecond) =>
        ByteFormatter.FormatRate(inPerSecond + outPerSecond, 1);

    public static string InOutText(long inPerSecond, long outPerSecond) =>
        $"↓ {ByteFormatter.FormatRate(inPerSecond, 1)} in · ↑ {ByteFormatter.FormatRate(outPerSecond, 1)} out";

    /// <summary>
    /// Formats with the current culture, so the decimal separator may be a comma.
    /// </summary>
    public static string QueueText(double queue) =>
        "disk queue " + queue.ToString("0.0", CultureInfo.CurrentCulture) + " · reads and writes";

    /// <summary>
    /// Zero or negative byte counts show a dash instead of a size.
    /// </summary>
    public static string BytesText(long bytes) => bytes > 0 ? ByteFormatter.Format(bytes, 1) : "—";

    /// <summary>
    /// A fraction of 0.25 with a positive total gives "25% of", then the total formatted with no
    /// decimals, then "in use".
    /// </summary>
    public static string MemoryCaption(long total, double fraction) =>
        total <= 0
            ? "in use"
            : $"{Math.Round(fraction * 100)}% of {ByteFormatter.Format(total, 0)} in use";

    public static string CpuCaption(HostInfo? host, int vcpus) =>
        host is not null
            ? $"{host.LogicalProcessors} logical · {(vcpus > 0 ? $"{vcpus} vCPU on running VMs" : "no running VM")}"
            : "—";

    /// <summary>
    /// The logical-processor check avoids dividing by zero. For example, 12 vCPUs on 8 logical
    /// processors gives 1.50 : 1.
    /// </summary>
    public static string VcpuRatio(int vcpus, HostInfo? host) =>
        host is not null && host.LogicalProcessors > 0
            ? ((double)vcpus / host.LogicalProcessors).ToString("0.00", CultureInfo.CurrentCulture) + " : 1"
            : "—";

    /// <summary>
    /// The same 12 on 8 gives 150, which is capped at 100. A missing host or zero processors gives
    /// 0.
    /// </summary>
    public static double RatioMeter(int vcpus, HostInfo? host) =>
        host is not null && host.LogicalProcessors > 0
            ? Math.Min(100, vcpus * 100.0 / host.LogicalProcessors)
            : 0;

    /// <summary>
    /// Clamps to the 0 to 1 range, so over-assignment reads as 1. A zero or negative total gives 0.
    /// </summary>
    public static double Share(long assigned, long total) =>
        total > 0 ? Math.Clamp((double)assigned / total, 0, 1) : 0;

    public static string ShareText(long assigned, long total) =>
        total > 0 ? $"{Math.Round(Share(assigned, total) * 100)}%" : "—";

    public static string AssignedText(long bytes) =>
        bytes <= 0 ? "Nothing assigned to VMs" : ByteFormatter.Format(bytes, 1) + " of host memory given to VMs";

    /// <summary>
    /// Sums free and total space across all volumes. A missing host or an empty volume list returns
    /// an empty string.
    /// </summary>
    public static string StorageSummary(HostInfo? host)
    {
        if (host is null || host.Volumes.Count == 0)
        {
            return string.Empty;
        }

        var free = host.Volumes.Sum(v => v.FreeBytes);
        var total = host.Volumes.Sum(v => v.TotalBytes);
        return ByteFormatter.Format(free, 1) + " free of " + ByteFormatter.Format(total, 1);
    }

    public static string FreeText(long free) => ByteFormatter.Format(free, 1) + " free";

    /// <summary>
    /// A virtual adapter reports that phrase even when it has memory. Otherwise zero or negative
    /// memory yields an empty string.
    /// </summary>
    public static string GpuDetail(bool virtualAdapter, long memory)
    {
        if (virtualAdapter)
        {
            return "virtual adapter";
        }

        return memory <= 0 ? string.Empty : ByteFormatter.Format(memory, 0) + " dedicated";
    }

    public static string AcceleratorText(HostInfo? host) =>
        host is not null
            ? Formatters.Count(host.Gpus.Count, "GPU", "GPUs") + " · " + Formatters.Count(host.Npus.Count, "NPU", "NPUs")
            : "—";

    public static string MemoryAndUptime(long memory, TimeSpan uptime) =>
        ByteFormatter.Format(memory, 0) + " · up " + ByteFormatter.FormatUptime(uptime);

    public static InfoBarSeverity Severity(bool warning) =>
        warning ? InfoBarSeverity.Warning : InfoBarSeverity.Informational;

    /// <summary>
    /// ReFS gets one resource brush and every other kind gets the other. A missing or non-brush
    /// resource falls back to transparent.
    /// </summary>
    public static Brush FsBrush(FileSystemKind kind) =>
        Application.Current.Resources[kind == FileSystemKind.ReFs ? "AgtInfoSoftBrush" : "AgtMutedSoftBrush"] as Brush
        ?? new SolidColorBrush(Colors.Transparent);

    public static string UpdateText(bool hasNew, string version) => hasNew ? version + " available" : "Up to date";

    public static Brush UpdateBrush(bool hasNew) => Formatters.KindBrush(hasNew ? "b" : "g");

    public static Brush UpdateSoftBrush(bool hasNew) => Formatters.KindSoftBrush(hasNew ? "b" : "g");

    /// <summary>
    /// Kind "w" is looked up as "q". Every other kind passes through unchanged, in the soft variant
    /// below too.
    /// </summary>
    public static Brush TorrentBrush(string kind) => Formatters.KindBrush(kind == "w" ? "q" : kind);

    public static Brush TorrentSoftBrush(string kind) => Formatters.KindSoftBrush(kind == "w" ? "q" : kind);

    public static bool LegacyVpnPending => LegacyTunnelCleanup.ServiceInstalled;

    /// <summary>
    /// Uses the cleanup report when there is one, else a default sentence. The fixed explanation is
    /// always appended.
    /// </summary>
    public static string LegacyVpnMessage =>
        (LegacyTunnelCleanup.Report ?? "The old VPN tunnel is off.")
        + " One Windows service of that tunnel is still registered; removing it takes one permission prompt. For a VPN on this PC, install the BelviRa VPN app.";

    public static string OnOff(bool on) => on ? "On" : "Off";

    public static Brush OnBrush(bool on) => Formatters.KindBrush(on ? "g" : "m");

    public static Brush OnSoftBrush(bool on) => Formatters.KindSoftBrush(on ? "g" : "m");

    /// <summary>
    /// Any count other than 0 or 1, including a negative one, falls to the "{n} running" form.
    /// </summary>
    public static string JobsText(int active) => active switch
    {
        0 => "Idle",
        1 => "1 running",
        _ => $"{active} running",
    };

    public static Brush JobBrush(int active) => Formatters.KindBrush(active > 0 ? "b" : "m");

    public static Brush JobSoftBrush(int active) => Formatters.KindSoftBrush(active > 0 ? "b" : "m");

    private void OnAllVmsClick(object sender, RoutedEventArgs e)
    {
        App.GetService<NavigationService>().NavigateTo("vms", null);
    }

    private void OnSystemClick(object sender, RoutedEventArgs e)
    {
        // Only senders whose Tag is a string navigate, and that string is the navigation key.
        // Other senders are ignored.
        if (sender is FrameworkElement { Tag: string key })
        {
            App.GetService<NavigationService>().NavigateTo(key, null);
        }
    }

    private async void OnRemoveLegacyVpnClick(object sender, RoutedEventArgs e)
    {
        // The button is disabled before the await so the removal cannot start twice while the
        // prompt is open.
        var button = sender as Button;
        if (button is not null)
        {
            button.IsEnabled = false;
        }

        var window = App.Current.MainWindow;
        // The main window handle is passed when a main window exists, otherwise IntPtr.Zero.
        var result = await LegacyTunnelCleanup.RemoveServiceAsync(
            window is not null ? WindowNative.GetWindowHandle(window) : IntPtr.Zero);

        // Success requires both a Succeeded outcome and the service no longer being installed. A
        // successful outcome with the service still registered is shown as a warning with the
        // returned message.
        var removed = result.Outcome == ElevationOutcome.Succeeded && !LegacyTunnelCleanup.ServiceInstalled;
        LegacyVpnBar.Severity = removed ? InfoBarSeverity.Success : InfoBarSeverity.Warning;
        LegacyVpnBar.Message = removed
            ? "The leftover tunnel service is gone. Nothing of the old VPN remains on this PC."
            : result.Message;

        if (button is not null)
        {
            // The button comes back only when removal did not happen, so the user can retry.
            button.IsEnabled = !removed;
        }
    }

    private void OnPageSizeChanged(object sender, SizeChangedEventArgs e)
    {
        ApplyLayout(e.NewSize.Width);
    }

    private void ApplyLayout(double width)
    {
        // A zero width, seen before measurement, is ignored. So are changes under half a pixel,
        // which avoids rebuilding every grid on tiny resizes.
        if (width <= 0 || Math.Abs(width - _lastLayoutWidth) < 0.5)
        {
            return;
        }

        _lastLayoutWidth = width;

        // At 1000 pixels wide, the hero band takes one column, the gauges three, the third band
        // two and the fourth band one.
        Arrange(HeroRow, new FrameworkElement[] { FleetCard, TelemetryCard },
            width >= 1180 ? new[] { 1.2, 1 } : new[] { 1.0 });

        Arrange(KpiRow, new FrameworkElement[] { KpiCpu, KpiMemory, KpiRatio, KpiVmMemory, KpiDisk, KpiNetwork },
            width >= 1500 ? new[] { 1.0, 1, 1, 1, 1, 1 }
            : width >= 900 ? new[] { 1.0, 1, 1 }
            : new[] { 1.0, 1 });

        Arrange(ThirdRow, new FrameworkElement[] { RunningCard, FleetStateCard, StorageCard },
            width >= 1320 ? new[] { 1.3, 1, 1 }
            : width >= 900 ? new[] { 1.0, 1 }
            : new[] { 1.0 });

        Arrange(FourthRow, new FrameworkElement[] { SystemsCard, ActivityCard },
            width >= 1100 ? new[] { 1.3, 1 } : new[] { 1.0 });
    }

    /// <summary>
    /// Rebuilds a grid's columns from the star weights, then places cards left to right, wrapping
    /// to new auto-height rows. weights must not be empty, or the division below fails.
    /// </summary>
    private static void Arrange(Grid grid, FrameworkElement[] cards, double[] weights)
    {
        grid.ColumnDefinitions.Clear();
        foreach (var weight in weights)
        {
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(weight, GridUnitType.Star) });
        }

        grid.RowDefinitions.Clear();
        // Ceiling of cards divided by columns. Six gauges in three columns give (6+2)/3 = 2 rows,
        // and three cards in two columns give (3+1)/2 = 2 rows.
        var rows = (cards.Length + weights.Length - 1) / weights.Length;
        for (var r = 0; r < rows; r++)
        {
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        }

        for (var i = 0; i < cards.Length; i++)
        {
            // With two columns, the third card lands at column 0 of row 1, so a partial last row
            // fills from the left.
            Grid.SetColumn(cards[i], i % weights.Length);
            Grid.SetRow(cards[i], i / weights.Length);
        }
    }
}
