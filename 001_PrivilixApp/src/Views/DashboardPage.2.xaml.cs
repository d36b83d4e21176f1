/*
 * Builds the dashboard page's visual tree in code and rearranges it as the page is resized. The
 * constructor builds the controls, starts the view model's load without waiting for it, and sets
 * the legacy-VPN notice and the responsive layout. Each SizeChanged event reruns
 * ApplyResponsiveLayout, which redistributes cards across columns with SetMaxColumns and hides
 * cards by vertical headroom. Click handlers route the system shortcuts and indicator actions to
 * shell pages or proxied web UIs. ActivityRowFactory builds the rows of the recent activity list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privilix.App.Controls;
using Privilix.App.Controls.Mission;
using Privilix.App.Helpers;
using Privilix.App.Services;
using Privilix.App.ViewModels;
using Privilix.Core.Models;
using Privilix.Core.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.Win32;
using Windows.UI;
using WinRT.Interop;

namespace Privilix.App.Views;

public sealed partial class DashboardPage : Page
{
    public DashboardPageViewModel ViewModel { get; }

    public DashboardPage(DashboardPageViewModel viewModel)
    {
        ViewModel = viewModel;
        InitializeComponent();

        // The returned task is discarded, so the load runs on while the notice and layout are set
        // up.
        _ = ViewModel.LoadCommand.ExecuteAsync(null);
        UpdateLegacyVpnBarVisibility();
        // Before the page is measured its width is zero, so this returns early and the first real
        // pass comes from SizeChanged.
        ApplyResponsiveLayout();
    }

    public void OnMailboxReady()
    {
        UpdateLegacyVpnBarVisibility();
    }

    private void UpdateLegacyVpnBarVisibility()
    {
        // GetService returns null when the service isn't registered, and the comparison with true
        // then collapses the bar.
        var mailbox = App.Services.GetService(typeof(IMailboxIpService)) as IMailboxIpService;
        LegacyVpnBar.Visibility = mailbox?.HasLegacyVpnRoute == true
            ? Visibility.Visible
            : Visibility.Collapsed;
    }

    private void OnPageSizeChanged(object sender, SizeChangedEventArgs e)
    {
        ApplyResponsiveLayout();
    }

    private void ApplyResponsiveLayout()
    {
        // Falls back to the page's own width if the root grid hasn't been created.
        var w = PageRoot?.ActualWidth ?? ActualWidth;
        // Without this return, a zero height would also make headroom negative and collapse all
        // three optional cards.
        if (w <= 0)
        {
            return;
        }

        // Column counts by width. At w = 1000 the hero row gets 4, the KPI row 4 (<1100), the
        // third row 1 and the cards value 2.
        double hero = w switch { < 700 => 6, < 1050 => 4, _ => 3 };
        // With six KPI tiles, 3 columns give two full rows, 4 give rows of 4 and 2, and 6 give a
        // single row.
        double kpi = w switch { < 700 => 4, < 900 => 3, < 1100 => 4, < 1400 => 3, _ => 6 };
        double third = w switch { < 700 => 2, < 1050 => 1, _ => 2 };
        double cards = w < 800 ? 1 : 2;

        SetMaxColumns(HeroRow, (int)hero);
        SetMaxColumns(KpiRow, (int)kpi);
        SetMaxColumns(ThirdRow, (int)third);
        SetMaxColumns(FourthRow, (int)cards);

        // Stack systems strip (2 columns vs 5) on narrow windows; wrap its buttons.
        SystemsGrid.ColumnDefinitions.Clear();
        SystemsGrid.RowDefinitions.Clear();
        var cols = SystemsGrid.ColumnDefinitions;
        bool narrow = w < 640;
        int need = narrow ? 2 : 5;
        while (cols.Count < need) cols.Add(new ColumnDefinition());
        // Snapshot of the buttons, taken so their order can be mapped to cells.
        var children = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.OfType<FrameworkElement>(SystemsGrid.Children));
        // Ceiling division: six buttons in two columns need (6 + 1) / 2 = 3 rows.
        int rowsNeeded = narrow ? (children.Length + 1) / 2 : 1;
        while (SystemsGrid.RowDefinitions.Count < rowsNeeded) SystemsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        if (narrow)
        {
            for (int i = 0; i < children.Length; i++)
            {
                Grid.SetRow(children[i], i / 2);
                Grid.SetColumn(children[i], i % 2);
            }
        }
        else
        {
            for (int i = 0; i < children.Length; i++)
            {
                Grid.SetRow(children[i], 0);
                Grid.SetColumn(children[i], i);
            }
        }

        // page-height headroom: ~48px chrome + page 24 padding cost before anything else,
        // so trim non-essential cards first. Order of concession:
        //   1) Recent activity (waterfall is the busiest - its cards eat an extra row)
        //   2) System health strip (advisories still surface via KPI tinting)
        //   3) Fleet state card (donut + lists, heaviest single block)
        // VM telemetry card always stays. KPI row stays even where tall - tucked at top
        double waterfallH = PageRoot.RowDefinitions[7].ActualHeight;
        // Example: an actual height of 900 with a 300px bottom row gives 900 - 48 - 24 - 300 =
        // 528, so nothing is collapsed.
        double headroom = PageRoot.ActualHeight - 48 - 24 - waterfallH;

        // At headroom 200 the activity card stays (>= 140), while the systems card (< 240) and the
        // fleet state card (< 360) are hidden.
        SetCollapsed(ActivityCard, headroom < 140);
        SetCollapsed(SystemsCard, headroom < 240);
        SetCollapsed(FleetStateCard, headroom < 360);
        // Row 5 is set to zero height whenever the activity card is hidden.
        PageRoot.RowDefinitions[5].Height =
            headroom < 140 ? new GridLength(0) : new GridLength(1, GridUnitType.Auto);
        // row spacing follows the content it separates, or it leaves a void above it
        var rspace = PageRoot.RowSpacing;
        PageRoot.RowSpacing = rspace; // invalidates measure
        PageRoot.RowDefinitions[5].Height =
            headroom < 140 ? new GridLength(0) : new GridLength(1, GridUnitType.Auto);

        // Fourth row: 2-wide only when the telemetry card keeps >=520px there. With the
        // sparkline card gone the fleet state card runs at its 340px floor - below this
        // the 280px VM list wraps unusably, so the telemetry card takes the full width
        SetMaxColumns(FourthRow, (FleetStateCard.Visibility != Visibility.Collapsed && w < 900) ? 1 : 2);
    }

    /// <summary>
    /// Rebuilds the row's grid from scratch and fills it left to right, top to bottom. With 6 items
    /// and 4 columns, rows = (6 + 3) / 4 = 2, and item 5 lands in row 1, column 1. Math.Max keeps a
    /// zero or negative count at one column.
    /// </summary>
    private static void SetMaxColumns(Grid row, int maxColumns)
    {
        var items = row.Children.OfType<FrameworkElement>().ToArray();
        int columns = Math.Max(1, maxColumns);
        row.ColumnDefinitions.Clear();
        row.RowDefinitions.Clear();
        for (int i = 0; i < columns; i++)
        {
            row.ColumnDefinitions.Add(new ColumnDefinition());
        }
        int rows = (items.Length + columns - 1) / columns;
        for (int i = 0; i < rows; i++)
        {
            row.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        }
        for (int i = 0; i < items.Length; i++)
        {
            Grid.SetRow(items[i], i / columns);
            Grid.SetColumn(items[i], i % columns);
        }
    }

    private static void SetCollapsed(FrameworkElement element, bool collapsed)
    {
        // Parsed as (Visibility == Collapsed) == collapsed, so the property is written only when
        // the state actually changes.
        if (element.Visibility == Visibility.Collapsed == collapsed)
        {
            return;
        }
        element.Visibility = collapsed ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>
    /// Layer 1 actions:
    ///   • Click the Systems card   → 5levels /system (full system health detail)
    ///   • Click Jackett card       → open its WebUI in the registry web client
    ///   • Click Whisparr / MediaMTX → open the Missions page
    /// </summary>
    private void OnSystemClick(object sender, RoutedEventArgs e)
    {
        // Buttons created with a null tag match no case and do nothing.
        switch (((FrameworkElement)sender).Tag as string)
        {
            case "system":
                NavigationService.Open5LevelsUrl("/system");
                break;

            case "jackett":
                // Prefer the mailbox /state indicator set; legacy fallback covers
                // older mailboxes until they redeploy.
                var jackett = ViewModel.IndicatorSets()
                    .FirstOrDefault(i => string.Equals(i.Indicator.VmName, "privilix-jackett", StringComparison.OrdinalIgnoreCase))
                    ?? ViewModel.IndicatorSets().FirstOrDefault(i =>
                        string.Equals(i.Indicator.Kind, IndicatorKinds.HttpWebUi, StringComparison.OrdinalIgnoreCase)
                        && (ViewModel.IndicatorEndpoint(i.Indicator)?.Contains("9117", StringComparison.Ordinal) == true));
                if (jackett is not null)
                {
                    OpenIndicatorWebUi(jackett.Indicator);
                }
                else
                {
                    // With no matching indicator, the user is sent to the registry page.
                    Shell.Current.Navigate("registry");
                }
                break;

            case "whisparr":
            case "mediamtx":
                Shell.Current.Navigate("missions");
                break;
        }
    }

    private void OnAllVmsClick(object sender, RoutedEventArgs e)
    {
        Shell.Current.Navigate("registry");
    }

    private void OnRemoveLegacyVpnClick(object sender, RoutedEventArgs e)
    {
        var services = App.Services;
        var window = new LegacyVpnCleanupWindow();
        // GetRequiredService throws if the service isn't registered, so this handler depends on
        // that registration.
        new LegacyVpnCleanupController(window, services.GetRequiredService<ILegacyVpnService>())
            .TryAttachToOwner(this);
        window.Activate();
    }

    private async void OnRestartElevatedClick(object sender, RoutedEventArgs e)
    {
        // If the elevated restart isn't started, the current instance keeps running.
        if (!ElevationHelper.RestartAsAdministrator())
        {
            return;
        }

        // Exits only after the elevated process has been launched.
        await LifecycleHandoff.ExitForElevationRestartAsync();
    }

    public void ClearLegacyVpnAction()
    {
        // Re-reads HasLegacyVpnRoute, so the bar hides once the mailbox no longer reports the
        // route.
        OnMailboxReady();
    }

    private void HandleIndicatorWebUiAction(FleetIndicatorItemTemplateSelector.FleetIndicatorSet? set)
    {
        if (set is not null)
        {
            OpenIndicatorWebUi(set.Indicator);
        }
    }

    private void OpenIndicatorWebUi(MonitorIndicator indicator)
    {
        // An indicator without a VM name has no proxy target, so it is ignored.
        if (string.IsNullOrWhiteSpace(indicator.VmName))
        {
            return;
        }

        // MediaMTX indicators, by kind or by an endpoint containing :9997, open the missions page
        // instead of a proxied web UI.
        if (string.Equals(indicator.Kind, IndicatorKinds.MediaMtxWebUi, StringComparison.OrdinalIgnoreCase)
            || ViewModel.IndicatorEndpoint(indicator)?.Contains(":9997", StringComparison.Ordinal) == true)
        {
            Shell.Current.CurrentPage = "missions";
            return;
        }

        // Every other indicator opens the root path of its VM through the proxy URL.
        NavigationService.Open5LevelsProxyUrl(indicator.VmName, "/");
    }

    /// <summary>
    /// These fields are set in InitializeComponent. ApplyResponsiveLayout reads the root grid, the
    /// card rows, SystemsGrid and the optional cards.
    /// </summary>
    private Grid PageRoot;
    private InfoBar LegacyVpnBar;
    private Grid HeroRow;
    private Grid KpiRow;
    private Grid ThirdRow;
    private Grid FourthRow;
    private Border SystemsCard;
    private Border ActivityCard;
    private Grid SystemsGrid;
    private Border RunningCard;
    private Border FleetStateCard;
    private Border StorageCard;
    private StateDonut Donut;
    private Border KpiCpu;
    private Border KpiMemory;
    private Border KpiRatio;
    private Border KpiVmMemory;
    private Border KpiDisk;
    private Border KpiNetwork;
    private Border FleetCard;
    private Border TelemetryCard;
    private LiveTelemetry Telemetry;
    private Ellipse TelemetryDot;
    private FleetOrbit Orbit;
    private TextBlock ClockText;
    private TextBlock DateText;
    private TextBlock UptimeText;
    private Ellipse LiveDot;

    /// <summary>
    /// Builds eight auto rows, with row 7 as the star row whose height the layout subtracts as the
    /// bottom area. Sections fill rows 0 to 5, and the systems grid gets six buttons, two of them
    /// untagged. SizeChanged is hooked before Content is assigned, so the first resize reaches
    /// ApplyResponsiveLayout.
    /// </summary>
    private void InitializeComponent()
    {
        PageRoot = new Grid { Padding = new Thickness(24), RowSpacing = 16 };
        for (int i = 0; i < 8; i++)
        {
            PageRoot.RowDefinitions.Add(new RowDefinition
            {
                Height = i == 7 ? new GridLength(1, GridUnitType.Star) : GridLength.Auto
            });
        }
        PageRoot.SizeChanged += OnPageSizeChanged;

        void AddToPage(UIElement element, int row)
        {
            Grid.SetRow(element, row);
            PageRoot.Children.Add(element);
        }

        // Top bar: live indicator, clock, date, uptime and the fleet shortcut.
        LiveDot = new Ellipse { Width = 8, Height = 8, VerticalAlignment = VerticalAlignment.Center };
        ClockText = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        DateText = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        UptimeText = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        var allVmsButton = new Button();
        allVmsButton.Click += OnAllVmsClick;
        var topBar = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 12 };
        topBar.Children.Add(LiveDot);
        topBar.Children.Add(ClockText);
        topBar.Children.Add(DateText);
        topBar.Children.Add(UptimeText);
        topBar.Children.Add(allVmsButton);
        AddToPage(topBar, 0);

        // Legacy VPN route notice with its cleanup and elevation actions.
        var removeLegacyVpnButton = new Button();
        removeLegacyVpnButton.Click += OnRemoveLegacyVpnClick;
        var restartElevatedButton = new Button();
        restartElevatedButton.Click += OnRestartElevatedClick;
        var legacyVpnActions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        legacyVpnActions.Children.Add(removeLegacyVpnButton);
        legacyVpnActions.Children.Add(restartElevatedButton);
        LegacyVpnBar = new InfoBar { Content = legacyVpnActions };
        AddToPage(LegacyVpnBar, 1);

        // Hero cards.
        Donut = new StateDonut();
        var allVmsLink = new HyperlinkButton();
        allVmsLink.Click += OnAllVmsClick;
        var fleetStatePanel = new StackPanel { Spacing = 8 };
        fleetStatePanel.Children.Add(Donut);
        fleetStatePanel.Children.Add(allVmsLink);
        RunningCard = new Border();
        FleetStateCard = new Border { Child = fleetStatePanel };
        StorageCard = new Border();
        HeroRow = CreateCardRow(RunningCard, FleetStateCard, StorageCard);
        AddToPage(HeroRow, 2);

        // KPI tiles.
        KpiCpu = new Border();
        KpiMemory = new Border();
        KpiRatio = new Border();
        KpiVmMemory = new Border();
        KpiDisk = new Border();
        KpiNetwork = new Border();
        KpiRow = CreateCardRow(KpiCpu, KpiMemory, KpiRatio, KpiVmMemory, KpiDisk, KpiNetwork);
        AddToPage(KpiRow, 3);

        // Fleet overview and live telemetry.
        Orbit = new FleetOrbit();
        FleetCard = new Border { Child = Orbit };
        TelemetryDot = new Ellipse { Width = 8, Height = 8 };
        Telemetry = new LiveTelemetry();
        var telemetryPanel = new StackPanel { Spacing = 8 };
        telemetryPanel.Children.Add(TelemetryDot);
        telemetryPanel.Children.Add(Telemetry);
        TelemetryCard = new Border { Child = telemetryPanel };
        ThirdRow = CreateCardRow(FleetCard, TelemetryCard);
        AddToPage(ThirdRow, 4);

        // System shortcuts and recent activity.
        SystemsGrid = new Grid { ColumnSpacing = 8, RowSpacing = 8 };
        void AddSystemButton(string? tag)
        {
            var button = new Button { Tag = tag, HorizontalAlignment = HorizontalAlignment.Stretch };
            button.Click += OnSystemClick;
            SystemsGrid.Children.Add(button);
        }
        AddSystemButton("system");
        AddSystemButton("jackett");
        AddSystemButton("whisparr");
        AddSystemButton("mediamtx");
        AddSystemButton(null);
        AddSystemButton(null);
        SystemsCard = new Border { Child = SystemsGrid };
        ActivityCard = new Border { Child = new ItemsRepeater { ItemTemplate = new ActivityRowFactory() } };
        FourthRow = CreateCardRow(SystemsCard, ActivityCard);
        AddToPage(FourthRow, 5);

        Content = PageRoot;
    }

    private static Grid CreateCardRow(params FrameworkElement[] cards)
    {
        // The 16px spacing here matches the spacing of the root grid.
        var row = new Grid { ColumnSpacing = 16, RowSpacing = 16 };
        foreach (var card in cards)
        {
            row.Children.Add(card);
        }
        // One column per card, so a new row starts as a single line until the layout pass changes
        // it.
        SetMaxColumns(row, cards.Length);
        return row;
    }

    /// <summary>
    /// One line of the recent activity list: tinted background by kind, the entry text,
    /// its time and a kind-coloured icon.
    /// </summary>
    private sealed class ActivityRowFactory : IElementFactory
    {
        /// <summary>
        /// Builds a new three-column row on every call. The icon sits in the default column 0, and
        /// the background spans all three columns and is added first so it draws behind the text.
        /// </summary>
        public UIElement GetElement(ElementFactoryGetArgs args)
        {
            var row = new Grid { ColumnSpacing = 8 };
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var background = new Border { CornerRadius = new CornerRadius(4) };
            Grid.SetColumnSpan(background, 3);

            var display = new TextBlock
            {
                TextTrimming = TextTrimming.CharacterEllipsis,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(display, 1);

            var time = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(time, 2);

            var icon = new FontIcon { VerticalAlignment = VerticalAlignment.Center };

            row.Children.Add(background);
            row.Children.Add(display);
            row.Children.Add(time);
            row.Children.Add(icon);

            // For data that isn't an ActivityEntry, the row is returned empty. Null text fields
            // become empty strings.
            if (args.Data is ActivityEntry entry)
            {
                background.Background = ActivityFormatters.SoftBrush(entry.Kind);
                display.Text = entry.Display ?? string.Empty;
                time.Text = Formatters.Time(entry.Timestamp) ?? string.Empty;
                icon.Glyph = entry.Icon ?? string.Empty;
                icon.Foreground = ActivityFormatters.Brush(entry.Kind);
            }

            return row;
        }

        /// <summary>
        /// Nothing is kept for reuse, so every element comes from a fresh GetElement call.
        /// </summary>
        public void RecycleElement(ElementFactoryRecycleArgs args)
        {
        }
    }
}
