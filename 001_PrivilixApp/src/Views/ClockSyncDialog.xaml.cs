/*
 * A WinUI content dialog that shows clock-sync progress from its view model and stays open while
 * work runs. On load it starts a 250 ms timer that calls the view model's Tick, then awaits
 * LoadAsync; closing stops the timer. Both action buttons cancel the default close and, when the
 * view model allows a start, run either a sync or a status refresh. Static helpers map service
 * kinds and row states to theme brushes, glyphs and an info-bar severity.
 */
using Privilix.App.Helpers;
using Privilix.App.ViewModels;
using Privilix.Core.ClockSync;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace Privilix.App.Views;

public sealed partial class ClockSyncDialog : ContentDialog
{
    /// <summary>
    /// Runs from Loaded until Closed, calling ViewModel.Tick every 250 ms on the UI thread.
    /// </summary>
    private readonly DispatcherTimer _clock = new()
    {
        Interval = TimeSpan.FromMilliseconds(250),
    };

    public ClockSyncDialog(ClockSyncDialogViewModel viewModel)
    {
        // Set before InitializeComponent so the property already holds the view model when the
        // markup is initialized.
        ViewModel = viewModel;
        InitializeComponent();
        _clock.Tick += (_, _) => ViewModel.Tick();
        Loaded += async (_, _) =>
        {
            // Started before LoadAsync is awaited, so ticks keep coming while loading.
            _clock.Start();
            await ViewModel.LoadAsync();
        };
    }

    public ClockSyncDialogViewModel ViewModel { get; }

    /// <summary>
    /// "on" and "off" choose success and caution brushes; any other value, null included, falls to
    /// the muted brush.
    /// </summary>
    public static Brush ServiceBrush(string kind)
        => Res(kind switch
        {
            "on" => "AgtSuccessBrush",
            "off" => "AgtCautionBrush",
            _ => "AgtMutedBrush",
        });

    public static Brush ServiceSoftBrush(string kind)
        => Res(kind switch
        {
            "on" => "AgtSuccessSoftBrush",
            "off" => "AgtCautionSoftBrush",
            _ => "AgtMutedSoftBrush",
        });

    public static Brush StepBrush(ClockSyncRowState state)
        => Res(state switch
        {
            ClockSyncRowState.Synced => "AgtSuccessBrush",
            ClockSyncRowState.Scheduled => "AgtInfoBrush",
            ClockSyncRowState.Failed => "AgtCriticalBrush",
            ClockSyncRowState.Active => "AgtInfoBrush",
            _ => "AgtMutedBrush",
        });

    public static Brush StepSoftBrush(ClockSyncRowState state)
        => Res(state switch
        {
            ClockSyncRowState.Synced => "AgtSuccessSoftBrush",
            ClockSyncRowState.Scheduled => "AgtInfoSoftBrush",
            ClockSyncRowState.Failed => "AgtCriticalSoftBrush",
            ClockSyncRowState.Active => "AgtInfoSoftBrush",
            _ => "AgtMutedSoftBrush",
        });

    /// <summary>
    /// Active yields an empty glyph, and any unlisted state reuses the Scheduled glyph.
    /// </summary>
    public static string StepGlyph(ClockSyncRowState state)
        => state switch
        {
            ClockSyncRowState.Synced => "\uE73E",
            ClockSyncRowState.Scheduled => "\uE823",
            ClockSyncRowState.Failed => "\uE711",
            ClockSyncRowState.Active => string.Empty,
            _ => "\uE823",
        };

    public static bool IsActive(ClockSyncRowState state)
        => state == ClockSyncRowState.Active;

    public static InfoBarSeverity ResultSeverity(bool succeeded)
        => succeeded ? InfoBarSeverity.Success : InfoBarSeverity.Warning;

    private void OnPrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        Run(args, ClockSyncMode.Sync);
    }

    private void OnSecondaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        Run(args, ClockSyncMode.RefreshStatus);
    }

    private async void Run(ContentDialogButtonClickEventArgs args, ClockSyncMode mode)
    {
        // Cancelled first, so the dialog stays open after either button, even when CanStart is
        // false and nothing runs.
        args.Cancel = true;
        if (!ViewModel.CanStart)
        {
            return;
        }

        CloseButtonText = "Close";
        await ViewModel.RunAsync(mode);
    }

    private void OnClosing(ContentDialog sender, ContentDialogClosingEventArgs args)
    {
        // Blocks every close, the Close button included, while a run is in progress.
        if (ViewModel.IsRunning)
        {
            args.Cancel = true;
        }
    }

    private void OnClosed(ContentDialog sender, ContentDialogClosedEventArgs args)
    {
        _clock.Stop();
    }

    /// <summary>
    /// A missing key or a non-brush resource falls back to a new gray solid brush.
    /// </summary>
    private static Brush Res(string key)
        => Application.Current.Resources[key] as Brush ?? new SolidColorBrush(Microsoft.UI.Colors.Gray);
}
