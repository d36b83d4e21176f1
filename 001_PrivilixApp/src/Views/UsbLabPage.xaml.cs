/*
 * Code-behind for a page that runs drive operations (scan, quick check, capacity probe, benchmark,
 * format, image backup and write, partition table restore, secure erase, eject) through
 * UsbLabViewModel and mirrors its state into the chart, map canvas and gauge controls. The
 * constructor connects the view model's events to those controls, and the static converters turn
 * flags, counts and stages into brushes, glyphs, text and visibility for the markup's function
 * bindings. Gated handlers first await AllowedAsync, the platform check for the "usb" feature.
 * Destructive ones then show ConfirmDestructiveAsync, which names the target disk, and call the
 * view model only if the user confirms. When an operation completes, OnCompleted plays a
 * celebration unless ResultKind is "r".
 */
using Privilix.App.Services;
using Privilix.App.ViewModels;
using Privilix.Core.Usb;
using Privilix.Core.Utilities;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using System.Numerics;
using Point = Windows.Foundation.Point;

namespace Privilix.App.Views;

/// <summary>USB toolkit: list, sanity-check and erase removable drives/sticks.</summary>
public sealed partial class UsbLabPage : Page
{
    public UsbLabViewModel ViewModel { get; }

    public UsbLabPage()
    {
        // The view model is resolved before InitializeComponent, so the markup's bindings find
        // ViewModel already set.
        ViewModel = App.GetService<UsbLabViewModel>();
        InitializeComponent();
        ViewModel.PropertyChanged += OnViewModelChanged;
        // Each batch of samples is passed on whole, together with the current running flag, so the
        // chart redraws from the view model's data rather than adding to its own.
        ViewModel.SamplesChanged += (_, _) =>
            Chart.SetData(ViewModel.Samples, ViewModel.Spans, ViewModel.ChartDomainSeconds, ViewModel.IsRunning);
        ViewModel.Completed += OnCompleted;
        // PropertyChanged reports only later changes, so the map and gauge mode that already exist
        // are applied once the page is loaded.
        Loaded += (_, _) =>
        {
            MapCanvas.SetMap(ViewModel.Map);
            Gauge.Mode = ViewModel.GaugeMode;
            // The banner pulses only when it shows, that is when drives can't be reached without elevation.
            if (ViewModel.NeedsElevation) ((Storyboard)AdminBanner.Resources["AdminPulse"]).Begin();
        };
        // Stopping the storyboard here ends the banner pulse when the page leaves the visual tree.
        Unloaded += (_, _) => ((Storyboard)AdminBanner.Resources["AdminPulse"]).Stop();
    }

    /// <summary>
    /// Only three properties are handled. When IsRunning turns false, the chart is redrawn with
    /// running set to false, so the final state shows even if no further samples arrive.
    /// </summary>
    void OnViewModelChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName is nameof(UsbLabViewModel.Map))
            MapCanvas.SetMap(ViewModel.Map);
        else if (e.PropertyName is nameof(UsbLabViewModel.GaugeMode))
            Gauge.Mode = ViewModel.GaugeMode;
        else if (e.PropertyName is nameof(UsbLabViewModel.IsRunning) && !ViewModel.IsRunning)
            Chart.SetData(ViewModel.Samples, ViewModel.Spans, ViewModel.ChartDomainSeconds, false);
    }

    #region Value converters

    /// <summary>
    /// Red when the drive is FAT32 or has no volume, green otherwise; for example fat32 false and
    /// hasVolume true gives HudGreenBrush.
    /// </summary>
    public static Brush FsBrush(bool fat32, bool hasVolume) => Res(fat32 || !hasVolume ? "HudRedBrush" : "HudGreenBrush");
    public static Brush FsSoftBrush(bool fat32, bool hasVolume) =>
        Res(fat32 || !hasVolume ? "HudRedSoftBrush" : "HudGreenSoftBrush");

    /// <summary>
    /// The total size is formatted to one decimal place by ByteFormatter.
    /// </summary>
    public static string DeviceLine(string device, string bus, long total) =>
        $"{device} · {bus} · {ByteFormatter.Format(total, 1)}";

    /// <summary>Used fraction of a drive, from free space and capacity.</summary>
    public static double Used(long free, long total) => total > 0 ? Math.Clamp(1.0 - (double)free / total, 0.0, 1.0) : 0.0;

    /// <summary>Converter-style conjunction for function bindings (Multibinding is not supported).</summary>
    public static bool Both(bool a, bool b) => a && b;

    /// <summary>
    /// A count of zero or below collapses the element.
    /// </summary>
    public static Visibility VisibleIfAny(int count) => count > 0 ? Visibility.Visible : Visibility.Collapsed;
    /// <summary>
    /// Any kind other than "r", "a" or "b" falls through to the default glyph.
    /// </summary>
    public static string ResultGlyph(string kind) => kind switch { "r" => "\uEA39", "a" => "\uE7BA", "b" => "\uE9D9", _ => "\uE73E" };

    /// <summary>
    /// Scanning, benchmark and probe stages are blue, Done is green, Failed is red, and every other
    /// stage is indigo.
    /// </summary>
    public static Brush StageBrush(UsbToolStage stage) => Res(stage switch
    {
        UsbToolStage.Done => "HudGreenBrush",
        UsbToolStage.Failed => "HudRedBrush",
        UsbToolStage.Scanning or UsbToolStage.BenchmarkWrite or UsbToolStage.BenchmarkRead or UsbToolStage.Probe => "HudBlueBrush",
        _ => "HudIndigoBrush"
    });

    /// <summary>
    /// A missing key, or a resource that is not a Brush, falls back to gray, so a binding never
    /// receives null.
    /// </summary>
    static Brush Res(string key) => Application.Current.Resources[key] as Brush ?? new SolidColorBrush(Microsoft.UI.Colors.Gray);

    #endregion

    #region Outcomes

    void OnCompleted(object? sender, EventArgs e)
    {
        // A result of kind "r" ends here with no map celebration and no confetti.
        if (ViewModel.ResultKind == "r") return;
        MapCanvas.Celebrate();
        // The centre of the map canvas is converted into this page's coordinates, and that point
        // is where the confetti burst starts.
        var point = MapCanvas.TransformToVisual(this).TransformPoint(
            new Point(MapCanvas.ActualWidth / 2, MapCanvas.ActualHeight / 2));
        Confetti.Burst(new Vector2((float)point.X, (float)point.Y));
    }

    #endregion

    #region Tabs

    void OnTabChanged(SelectorBar sender, SelectorBarSelectionChangedEventArgs args)
    {
        // A missing selection or tag counts as "test". Any other unknown tag hides all four tabs.
        var tag = (sender.SelectedItem as FrameworkElement)?.Tag as string ?? "test";
        TestTab.Visibility = tag == "test" ? Visibility.Visible : Visibility.Collapsed;
        FormatTab.Visibility = tag == "format" ? Visibility.Visible : Visibility.Collapsed;
        EraseTab.Visibility = tag == "erase" ? Visibility.Visible : Visibility.Collapsed;
        ImageTab.Visibility = tag == "image" ? Visibility.Visible : Visibility.Collapsed;
    }

    #endregion

    #region Commands

    async void OnRescanClick(object sender, RoutedEventArgs e) => await ViewModel.RefreshDrivesAsync();

    /// <summary>
    /// This handler is not gated by AllowedAsync, because elevation is what makes the drives
    /// reachable.
    /// </summary>
    async void OnElevateClick(object sender, RoutedEventArgs e)
    {
        if (ViewModel.IsRunning)
        {
            // Restarting kills the process, so anything still running would die mid-operation.
            await Say("Wait for the current operation", "Restarting now would stop it. Stop it first, or wait until it finishes.");
            return;
        }

        // When the outcome is Restarting nothing more is shown; a declined prompt and any other
        // failure get different dialog titles.
        var result = await App.RestartElevatedAsync("usblab");
        if (result.Outcome != ElevationOutcome.Restarting)
        {
            await Say(result.Outcome == ElevationOutcome.Declined
                ? "Permission not given" : "Could not restart as administrator", result.Message);
        }
    }

    void OnCancelClick(object sender, RoutedEventArgs e) => ViewModel.Cancel();

    async void OnScanClick(object sender, RoutedEventArgs e)
    {
        if (await AllowedAsync()) await ViewModel.ScanAsync();
    }

    async void OnQuickCheckClick(object sender, RoutedEventArgs e)
    {
        if (await AllowedAsync()) await ViewModel.QuickCheckAsync();
    }

    async void OnProbeClick(object sender, RoutedEventArgs e)
    {
        if (await AllowedAsync() && await ConfirmDestructiveAsync(
                "Capacity test", "writes test data over the whole drive"))
            await ViewModel.ProbeCapacityAsync();
    }

    async void OnBenchmarkClick(object sender, RoutedEventArgs e)
    {
        if (!await AllowedAsync()) return;
        // A confirmation is asked for only when BenchmarkWrites is set; a read-only benchmark
        // starts without one.
        if (!ViewModel.BenchmarkWrites
            || await ConfirmDestructiveAsync("Benchmark with writes", "overwrites the first 256 MB of the drive"))
            await ViewModel.BenchmarkAsync();
    }

    async void OnFormatClick(object sender, RoutedEventArgs e) => await FormatAsync();

    async void OnQuickFormatClick(object sender, RoutedEventArgs e)
    {
        // Preset 0 is selected and the Format tab is shown, then the same checks as the Format
        // button run.
        ViewModel.PresetIndex = 0;
        Tabs.SelectedItem = FormatTabItem;
        await FormatAsync();
    }

    void OnShowFormatClick(object sender, RoutedEventArgs e) => Tabs.SelectedItem = FormatTabItem;

    async Task FormatAsync()
    {
        // A non-null FormatProblem stops here, before the feature check or any confirmation
        // dialog.
        var problem = ViewModel.FormatProblem;
        if (problem != null)
        {
            await Say("Change the format options", problem);
            return;
        }

        if (await AllowedAsync()
            && await ConfirmDestructiveAsync("Format", "erases everything and formats it as " + ViewModel.FormatSummary))
            await ViewModel.FormatAsync();
    }

    /// <summary>
    /// With no main window the handle is zero, and the pickers are given no owner window.
    /// </summary>
    static System.IntPtr Owner =>
        App.Current.MainWindow is { } window ? WinRT.Interop.WindowNative.GetWindowHandle(window) : System.IntPtr.Zero;

    async void OnBackupImageClick(object sender, RoutedEventArgs e)
    {
        if (!await AllowedAsync()) return;
        var destination = Helpers.FolderPicker.Pick(Owner, "Choose where to save the image (on another drive)",
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
        // A null or empty path means the picker was cancelled.
        if (!string.IsNullOrEmpty(destination))
            await ViewModel.BackupImageAsync(destination);
    }

    async void OnWriteImageClick(object sender, RoutedEventArgs e)
    {
        if (!await AllowedAsync()) return;
        // Start somewhere an image is likely to be: the user's Downloads folder, if it exists.
        var downloads = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
        var source = Helpers.FolderPicker.PickFile(Owner, "Choose a disk image to write",
            Directory.Exists(downloads) ? downloads : null,
            "Disk images (*.img, *.iso, *.bin, *.raw, *.dd)", "*.img;*.iso;*.bin;*.raw;*.dd");
        if (string.IsNullOrEmpty(source)) return;

        DiskImageInfo info;
        // Only I/O and access errors are shown to the user; any other exception from Describe
        // propagates out of the handler.
        try { info = DiskImages.Describe(source); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            await Say("The image could not be read", ex.Message);
            return;
        }
        // A problem reported in the image description blocks writing outright, before the size
        // check or any confirmation.
        if (info.Problem is { } problem)
        {
            await Say("This file cannot be written", problem);
            return;
        }
        // A drive size of 0 means it is not known right now; do not reject the image on that alone.
        if (ViewModel.DiskBytes > 0 && info.Bytes > ViewModel.DiskBytes)
        {
            await Say("The drive is too small", $"{Path.GetFileName(source)} is {ByteFormatter.Format(info.Bytes, 2)}; the drive holds {ByteFormatter.Format(ViewModel.DiskBytes, 2)}. Use a larger drive.");
            return;
        }

        // A warning, if present, is appended to the prompt with a leading space so it reads as a
        // separate sentence.
        var note = info.Warning is { } w ? " " + w : string.Empty;
        if (await ConfirmDestructiveAsync("Write image",
                $"overwrites the whole drive with {Path.GetFileName(source)} ({info.Description}, {ByteFormatter.Format(info.Bytes, 1)}).{note} Everything on the drive is lost"))
            await ViewModel.WriteImageAsync(source);
    }

    async void OnRestoreClick(object sender, RoutedEventArgs e)
    {
        if (!await AllowedAsync()) return;
        var source = Helpers.FolderPicker.PickFile(Owner, "Choose a partition table backup",
            Directory.Exists(UsbLabViewModel.ReportFolder) ? UsbLabViewModel.ReportFolder : null,
            "VM GEM partition table backup (*.ptbak)", "*.ptbak");
        if (string.IsNullOrEmpty(source)) return;

        // Describe the backup before asking, so the prompt names the drive size it came from and when it was taken.
        string from;
        try
        {
            var (bytes, _) = PartitionBackupFile.Describe(source);
            // The prompt names the drive size stored in the backup and the file's last write time,
            // for example "on 5 Mar 2024, 14:30".
            from = $"a {ByteFormatter.Format(bytes, 1)} drive on {File.GetLastWriteTime(source):d MMM yyyy, HH:mm}";
        }
        catch (Exception ex) when (ex is IOException or InvalidDataException or UnauthorizedAccessException)
        {
            await Say("Not a partition table backup", ex.Message);
            return;
        }

        if (await ConfirmDestructiveAsync("Restore partition table",
                "replaces the drive's partition table with the backup taken from " + from + ". Partitions created since then disappear"))
            await ViewModel.RestorePartitionTableAsync(source);
    }

    async void OnEraseClick(object sender, RoutedEventArgs e)
    {
        // Secure erase passes the same two gates as the other destructive commands: the feature
        // check, then the disk confirmation.
        if (await AllowedAsync()
            && await ConfirmDestructiveAsync("Secure erase", "overwrites every block; nothing can be recovered afterwards"))
            await ViewModel.EraseAsync();
    }

    async void OnEjectClick(object sender, RoutedEventArgs e)
    {
        // Eject is not gated by AllowedAsync or a confirmation. The drive list is refreshed only
        // after a successful eject.
        var (ok, message) = await ViewModel.EjectAsync();
        await Say(ok ? "Safe to remove" : "Could not eject", message);
        if (ok) await ViewModel.RefreshDrivesAsync();
    }

    void OnOpenReportClick(object sender, RoutedEventArgs e)
    {
        // The report opens with its shell-associated application, and only if the path is set and
        // the file still exists.
        if (ViewModel.ReportPath is { } path && File.Exists(path))
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(path) { UseShellExecute = true });
    }

    /// <summary>
    /// Every gated command awaits this first and stops when it returns false.
    /// </summary>
    Task<bool> AllowedAsync() => App.GetService<PlatformService>().EnsureFeatureAsync("usb", XamlRoot);

    /// <summary>Name the target disk and the consequence, and require an explicit confirmation.</summary>
    async Task<bool> ConfirmDestructiveAsync(string operation, string consequence)
    {
        // Close is the default button, so pressing Enter cancels. The disk is named by its model
        // with the device name in parentheses, or by the name alone when the model is empty.
        var dialog = new ContentDialog
        {
            XamlRoot = XamlRoot,
            Title = operation,
            Content = new TextBlock
            {
                Text = $"The disk you are about to use is: {(string.IsNullOrEmpty(ViewModel.DiskModel) ? ViewModel.DiskName : ViewModel.DiskModel + " (" + ViewModel.DiskName + ")")} - {ByteFormatter.Format(ViewModel.DiskBytes)}, on {ViewModel.DiskBus}.\n\nAll of its contents will be permanently ERASED - {consequence}.\n\nIf that is not the disk you wanted, press Cancel now.",
                TextWrapping = TextWrapping.Wrap,
                MaxWidth = 460
            },
            PrimaryButtonText = operation,
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Close
        };
        // Only the primary button counts as consent; closing the dialog any other way returns
        // false.
        return await dialog.ShowAsync() == ContentDialogResult.Primary;
    }

    /// <summary>
    /// The returned task completes when the user dismisses the dialog, so awaiting callers continue
    /// only after that.
    /// </summary>
    Task Say(string title, string text) => new ContentDialog
    {
        XamlRoot = XamlRoot,
        Title = title,
        Content = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, MaxWidth = 460 },
        CloseButtonText = "OK"
    }.ShowAsync().AsTask();

    #endregion
}
