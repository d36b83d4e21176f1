/*
 * Code-behind for a dashboard page that supplies static formatting helpers for its markup and
 * reflows its card grids to fit the page width. ApplyLayout runs on Loaded and on size changes and
 * remembers the last width it applied, so repeated calls at about the same width do nothing. Below
 * 1320 pixels the resource cards fold from one row into two, and below 900 pixels the second row
 * stacks its cards vertically.
 */
using Privilix.App.Helpers;
using Privilix.App.ViewModels;
using Privilix.Core.Models;
using Privilix.Core.Utilities;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.UI;

namespace Privilix.App.Views;

public sealed partial class DashboardPage : Page
{
    public DashboardViewModel ViewModel { get; }

    public DashboardPage()
    {
        // Assigned before InitializeComponent so the get-only ViewModel already holds a value
        // while the page's markup is being built.
        ViewModel = App.GetService<DashboardViewModel>();
        InitializeComponent();

        SizeChanged += (_, e) => ApplyLayout(e.NewSize.Width);
        Loaded += (_, _) => ApplyLayout(ActualWidth);
    }

    /// <summary>
    /// Converts a percentage to a 0–1 fraction: 45 gives 0.45, 150 clamps to 1 and -5 clamps to 0.
    /// </summary>
    public static double Fraction(double percent) => Math.Clamp(percent / 100, 0, 1);

    /// <summary>
    /// Zero or a negative count gives "No running VM".
    /// </summary>
    public static string VcpuText(int vcpus) => vcpus > 0
        ? $"{vcpus} vCPU assigned to running VMs"
        : "No running VM";

    public static string OfTotal(long total) => total > 0
        ? "of " + ByteFormatter.Format(total, 0) + " in use"
        : "in use";

    public static string AssignedText(long bytes) => bytes > 0
        ? ByteFormatter.Format(bytes, 1) + " assigned to VMs"
        : "Nothing assigned to VMs";

    public static string GpuDetail(bool virtualAdapter, long memory) =>
        virtualAdapter ? "Virtual display adapter (this OS is a guest)" :
        memory > 0 ? ByteFormatter.Format(memory, 0) + " dedicated · renders UI" :
        "renders UI";

    public static string MemoryAndUptime(long memory, TimeSpan uptime) =>
        ByteFormatter.Format(memory, 0) + " · up " + ByteFormatter.FormatUptime(uptime);

    public static InfoBarSeverity Severity(bool warning) =>
        warning ? InfoBarSeverity.Warning : InfoBarSeverity.Informational;

    /// <summary>
    /// Uses the info brush for ReFS and the muted brush for any other kind, and falls back to a
    /// transparent brush if the resource is missing or is not a Brush.
    /// </summary>
    public static Microsoft.UI.Xaml.Media.Brush FsBrush(FileSystemKind kind) =>
        Microsoft.UI.Xaml.Application.Current.Resources[
            kind == FileSystemKind.ReFs
                ? "AgtInfoSoftBrush"
                : "AgtMutedSoftBrush"] as Microsoft.UI.Xaml.Media.Brush
        ?? new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.Colors.Transparent);

    private void OnAllVmsClick(object sender, RoutedEventArgs e) =>
        App.GetService<Privilix.App.Services.NavigationService>().NavigateTo("vms");

    private void OnRestartElevatedClick(object sender, RoutedEventArgs e) => App.RestartElevated();

    private void OnPageSizeChanged(object sender, SizeChangedEventArgs e) => ApplyLayout(e.NewSize.Width);

    /// <summary>
    /// Starts at -1 so the first positive width always passes the guard in ApplyLayout.
    /// </summary>
    private double _lastLayoutWidth = -1;

    private void ApplyLayout(double width)
    {
        // Zero or negative widths come before the page is measured. Changes under half a pixel are
        // skipped, so 1000.2 followed by 1000.6 applies only once.
        if (width <= 0 || Math.Abs(width - _lastLayoutWidth) < 0.5)
        {
            return;
        }

        _lastLayoutWidth = width;

        Serilog.Log.Debug("Dashboard layout for width {Width:F0}", width);

        const double FiveCards = 1d;
        const double TwoCards = 1d;
        const double Single = 0d;
        const double Gutter = 7d;

        // Both thresholds are checked on each call, so widths below 900 trigger both reflows.
        bool resources5 = width < 1320;
        bool splitRow = width < 900;

        // In the two-column layout the spacing is replaced by margins: 7 on the inner side of each
        // card adds up to the same 14-pixel gap the wide layout gets from ColumnSpacing.
        ResourceRow.ColumnSpacing = resources5 ? 0 : 14;
        var edge = resources5 ? new Microsoft.UI.Xaml.Thickness(0, 0, Gutter, 0) : new Microsoft.UI.Xaml.Thickness(0);
        var edge2 = resources5 ? new Microsoft.UI.Xaml.Thickness(Gutter, 0, 0, 0) : new Microsoft.UI.Xaml.Thickness(0);
        CpuCard.Margin = edge;
        StorageCard.Margin = edge;
        MemoryCard.Margin = edge2;
        AcceleratorCard.Margin = edge2;

        // Zero-width columns 3 and 4 hide the right side of the grid while Storage and Accelerator
        // move into row 1 under columns 0 and 1.
        ResourceColumn3.Width = resources5 ? new Microsoft.UI.Xaml.GridLength(Single) : new Microsoft.UI.Xaml.GridLength(FiveCards, Microsoft.UI.Xaml.GridUnitType.Star);
        ResourceColumn4.Width = resources5 ? new Microsoft.UI.Xaml.GridLength(Single) : new Microsoft.UI.Xaml.GridLength(FiveCards, Microsoft.UI.Xaml.GridUnitType.Star);
        Microsoft.UI.Xaml.Controls.Grid.SetColumn(StorageCard, resources5 ? 0 : 2);
        Microsoft.UI.Xaml.Controls.Grid.SetRow(StorageCard, resources5 ? 1 : 0);
        Microsoft.UI.Xaml.Controls.Grid.SetColumn(AcceleratorCard, resources5 ? 1 : 3);
        Microsoft.UI.Xaml.Controls.Grid.SetRow(AcceleratorCard, resources5 ? 1 : 0);

        SecondRow.ColumnSpacing = splitRow ? 0 : 14;
        // Below 900 pixels, columns 2 and 3 collapse and Summary and Activity move to rows 1 and 2
        // of column 0.
        SecondColumn2.Width = splitRow ? new Microsoft.UI.Xaml.GridLength(Single) : new Microsoft.UI.Xaml.GridLength(TwoCards, Microsoft.UI.Xaml.GridUnitType.Star);
        SecondColumn3.Width = splitRow ? new Microsoft.UI.Xaml.GridLength(Single) : new Microsoft.UI.Xaml.GridLength(TwoCards, Microsoft.UI.Xaml.GridUnitType.Star);
        Microsoft.UI.Xaml.Controls.Grid.SetColumn(SummaryCard, splitRow ? 0 : 1);
        Microsoft.UI.Xaml.Controls.Grid.SetRow(SummaryCard, splitRow ? 1 : 0);
        Microsoft.UI.Xaml.Controls.Grid.SetColumn(ActivityCard, splitRow ? 0 : 2);
        Microsoft.UI.Xaml.Controls.Grid.SetRow(ActivityCard, splitRow ? 2 : 0);
    }
}
