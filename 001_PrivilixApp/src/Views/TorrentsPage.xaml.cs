namespace Privilix.App.Views;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using Privilix.App.Helpers;
using Privilix.App.Services;
using Privilix.App.ViewModels;
using Windows.ApplicationModel.DataTransfer;

/// <summary>Torrents — the manager. Left: list. Right: THIS torrent's MISSION CONTROL (live rate,
/// peers, completion) with peers, files and trackers tabs.</summary>
public sealed partial class TorrentsPage : Page
{
    /// <summary>
    /// Static, so every page instance shares it; changing its Color changes it everywhere.
    /// </summary>
    private static readonly Microsoft.UI.Xaml.Media.SolidColorBrush Maroon = new(Windows.UI.Color.FromArgb(0xFF, 0x8A, 0x15, 0x38));
    /// <summary>
    /// Same hue as Maroon at alpha 0x14, about 8% opacity (20 of 255).
    /// </summary>
    private static readonly Microsoft.UI.Xaml.Media.SolidColorBrush MaroonSoft = new(Windows.UI.Color.FromArgb(0x14, 0x8A, 0x15, 0x38));

    private bool _takingRequests;

    public TorrentsPage()
    {
        // Set before InitializeComponent: x:Bind reads it once, without change notification.
        ViewModel = App.GetService<TorrentsViewModel>();
        InitializeComponent();
        // The view model is shared; the page is kept too, so its list keeps its place.
        NavigationCacheMode = NavigationCacheMode.Enabled;
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }

    public TorrentsViewModel ViewModel { get; }

    /// <summary>The label of the selected torrent's pause button.</summary>
    public static string PauseLabel(bool paused) => paused ? "Resume" : "Pause";

    private static string StateGlyph(string kind, bool paused) => paused ? "\uE769" : kind switch
    {
        "g" => "\uE73E",
        "b" => "\uE896",
        "r" => "\uE783",
        "a" => "\uE916",
        _ => "\uE895",
    };

    private static nint Owner => App.Current.MainWindow is { } window ? WinRT.Interop.WindowNative.GetWindowHandle(window) : nint.Zero;

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        ViewModel.OrbitChanged += OnOrbitChanged;
        ViewModel.OverviewChanged += OnOverviewChanged;
        ViewModel.MapChanged += OnMapChanged;
        OnMapChanged(null, EventArgs.Empty);
        OpenWithService.Arrived += OnOpenWithArrived;
        // Files and links the app was opened with, queued before this page existed.
        TakeOpenWithRequests();
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        ViewModel.OrbitChanged -= OnOrbitChanged;
        ViewModel.OverviewChanged -= OnOverviewChanged;
        ViewModel.MapChanged -= OnMapChanged;
        OpenWithService.Arrived -= OnOpenWithArrived;
    }

    private void OnOrbitChanged(object? sender, EventArgs e) => Orbit.SetFleet(ViewModel.OrbitNodes, ViewModel.OrbitCore);

    private void OnOverviewChanged(object? sender, EventArgs e) => Orbit.SetFleet(ViewModel.OverviewNodes, ViewModel.OverviewCore);

    /// <summary>Shows the selected torrent's pieces.</summary>
    private void OnMapChanged(object? sender, EventArgs e)
    {
        if (ViewModel.Map is { } map)
            MapCanvas.SetMap(map);
    }

    private void OnOpenWithArrived() => DispatcherQueue.TryEnqueue(TakeOpenWithRequests);

    /// <summary>Adds, one dialog after another, every file or link the app has been handed.</summary>
    private async void TakeOpenWithRequests()
    {
        if (_takingRequests) return;
        _takingRequests = true;
        try
        {
            while (OpenWithService.TryTake(out var request))
                await AddThroughDialogAsync(request);
        }
        finally { _takingRequests = false; }
    }

    /// <summary>Reads the .torrent, link or magnet, shows what it holds, and adds it as the dialog says.</summary>
    private async Task AddThroughDialogAsync(string text)
    {
        // A null answer has its reason in LastError.
        var pending = await ViewModel.PrepareAddAsync(text);
        if (pending is null) return;
        var dialog = new AddTorrentDialog(pending.Meta, ViewModel.CurrentSettings) { XamlRoot = XamlRoot };
        if (await dialog.ShowAsync() == ContentDialogResult.Primary)
            await ViewModel.CompleteAddAsync(pending, dialog.Options);
    }

    private void Drop_DragOver(object sender, DragEventArgs e)
    {
        if (e.DataView.Contains(StandardDataFormats.StorageItems) || e.DataView.Contains(StandardDataFormats.Text))
            e.AcceptedOperation = DataPackageOperation.Copy;
    }

    /// <summary>Builds a row's layout once per container; a recycled container follows its new item.</summary>
    private void Rows_ContainerContentChanging(ListViewBase sender, ContainerContentChangingEventArgs args)
    {
        if (args.ItemContainer.ContentTemplateRoot is ContentControl { Content: null } host)
            host.Content = (sender.Tag as string) switch
            {
                "peers" => CreatePeerRow(),
                "events" => CreateEventRow(),
                _ => CreateTorrentRow(),
            };
    }

    private void TorrentList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // A row moving in the list drops the selection for a moment; only a chosen row is passed on.
        if (((ListView)sender).SelectedItem is TorrentItemViewModel item)
            ViewModel.Selected = item;
    }

    private void Filter_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (((ComboBox)sender).SelectedItem is ComboBoxItem { Tag: string filter })
            ViewModel.Filter = filter;
    }

    private void DetailTabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (((Pivot)sender).SelectedItem is PivotItem { Tag: string tab })
            ViewModel.DetailTab = tab;
    }

    private async void Add_Click(object sender, RoutedEventArgs e) => await AddThroughDialogAsync(ViewModel.MagnetText);

    private async void OpenFile_Click(object sender, RoutedEventArgs e)
    {
        var path = FolderPicker.PickFile(Owner, "Torrent file", ViewModel.CurrentSettings.DownloadFolder, "Torrent files", "*.torrent");
        if (path is not null) await AddThroughDialogAsync(path);
    }

    private async void Create_Click(object sender, RoutedEventArgs e)
        => await new CreateTorrentDialog(ViewModel.CreateTorrentAsync) { XamlRoot = XamlRoot }.ShowAsync();

    private async void PauseResume_Click(object sender, RoutedEventArgs e) => await ViewModel.PauseResumeAsync();

    private void Recheck_Click(object sender, RoutedEventArgs e) => ViewModel.Recheck();

    private void QueueUp_Click(object sender, RoutedEventArgs e) => ViewModel.MoveSelected(-1);

    private void QueueDown_Click(object sender, RoutedEventArgs e) => ViewModel.MoveSelected(1);

    private void ApplyLimits_Click(object sender, RoutedEventArgs e) => ViewModel.ApplySelectedLimits();

    private void FileSkip_Click(object sender, RoutedEventArgs e) => SetFilePriority(sender, 0);

    private void FileNormal_Click(object sender, RoutedEventArgs e) => SetFilePriority(sender, 1);

    private void FileHigh_Click(object sender, RoutedEventArgs e) => SetFilePriority(sender, 2);

    private void SetFilePriority(object sender, int priority)
    {
        if ((sender as Button)?.Tag is FileRow row) ViewModel.SetFilePriority(row, priority);
    }

    private async void LeakTest_Click(object sender, RoutedEventArgs e)
        => await ViewModel.RunLeakTestAsync(App.GetService<PlatformService>().License);

    private void MakeDefault_Click(object sender, RoutedEventArgs e)
    {
        // Windows lets an app offer itself only; the user confirms the choice in Settings.
        TorrentAssociation.Register();
        TorrentAssociation.OpenDefaultApps();
        ViewModel.RefreshDefaultApp();
    }

    private void BrowseFolder_Click(object sender, RoutedEventArgs e)
    {
        var chosen = FolderPicker.Pick(Owner, "Download folder", ViewModel.DownloadFolder);
        if (chosen is not null) ViewModel.DownloadFolder = chosen;
    }

    private async void ApplySettings_Click(object sender, RoutedEventArgs e) => await ViewModel.ApplySettingsAsync();

    private void Recommended_Click(object sender, RoutedEventArgs e) => ViewModel.UseRecommended();
}
