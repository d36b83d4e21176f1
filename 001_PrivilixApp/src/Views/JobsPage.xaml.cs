using CommunityToolkit.WinUI.Animations;
using Privilix.App.Controls.Mission;
using Privilix.App.Helpers;
using Privilix.App.Services;
using Privilix.App.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Windows.Foundation;

namespace Privilix.App.Views;

/// <summary>
/// The jobs page: the job strip, the mission stage with its gauge, data stream and
/// run log, and the completion overlay shown when a run finishes.
/// </summary>
public sealed partial class JobsPage : Page
{
    // Accent colours for the completion card and the stage.
    private static readonly Windows.UI.Color BlueColor = Windows.UI.Color.FromArgb(255, 37, 99, 235);    // #2563EB
    private static readonly Windows.UI.Color IndigoColor = Windows.UI.Color.FromArgb(255, 79, 70, 229); // #4F46E5
    private static readonly Windows.UI.Color RedColor = Windows.UI.Color.FromArgb(255, 220, 38, 38);    // #DC2626

    private JobsViewModel? _vm;

    /// <summary>Alternates indigo/blue on each run completion.</summary>
    private int _runCompletedAccentStep;

    // ---- PAGE ----

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);

        // With any other parameter the page keeps whatever _vm and bindings it already had.
        if (e.Parameter is not JobsViewModel vm)
        {
            return;
        }

        UnsubscribeVm(); // never doubly subscribed
        _vm = vm;
        _vm.RunCompleted += ConfettiOnRunCompleted;
        Bindings.Update();

        // A ListView can show its initial SelectedItem bit before XAML bindings finish.
        DispatcherQueue.TryEnqueue(() => _vm.EnsureSelection());
    }

    protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
    {
        base.OnNavigatingFrom(e);
        // Detach before clearing _vm, because UnsubscribeVm reads _vm and would leave the handler
        // attached once it is null.
        UnsubscribeVm();
        // Stops x:Bind updates while the page is away; the Bindings.Update in OnNavigatedTo
        // resumes them.
        Bindings.StopTracking();
        _vm = null;
    }

    private void UnsubscribeVm()
    {
        if (_vm is not null)
        {
            _vm.RunCompleted -= ConfettiOnRunCompleted;
        }
    }

    // ---- Run completion ----

    private void OnPageSizeChanged(object sender, SizeChangedEventArgs e)
    {
        // Keep the done panel's scale origin at the page centre on resize/DPI change.
        DoneScale.CenterX = PageRoot.ActualWidth / 2;
        DoneScale.CenterY = PageRoot.ActualHeight / 2;
    }

    /// <summary>
    /// Pop the completion panel scaled from the page centre, prepare the confetti layer
    /// before the first frame, and show the summary toast.
    /// </summary>
    private void ConfettiOnRunCompleted(object? sender, EventArgs e)
    {
        // Confetti layer first, before Visible/TriggerBurst.
        Confetti.PrepareForBurst();
        DoneScale.ScaleX = 0.5; // origin recentred in OnPageSizeChanged
        DoneScale.ScaleY = 0.5;

        DoneOverlay.Visibility = Visibility.Visible;
        // The overlay is declared not hit-testable, so this is what lets the card's buttons take
        // clicks.
        DoneOverlay.IsHitTestVisible = true;
        Confetti.TriggerBurst();

        // A fresh brush each run, alternating indigo and blue.
        var nextCyan = (_runCompletedAccentStep++ % 2 == 0 ? IndigoColor : BlueColor);
        // The step counts completions: 0 gives indigo, 1 blue, 2 indigo. On overflow it wraps from
        // odd int.MaxValue to even int.MinValue, so the alternation holds.
        DoneCard.Background = new SolidColorBrush(nextCyan);

        // Held a tick before freezing so at least one confetti frame is drawn first.
        QueueWinUiTimerFirstTick(Confetti.Freeze, focusRestore: false);
        ShowSummaryToast();
    }

    private void OnStageSizeChanged(object sender, SizeChangedEventArgs e)
    {
        FlightDeck.CanvasWidth = Stage.ActualWidth;
        FlightDeck.CanvasHeight = Stage.ActualHeight;
    }

    private void OnOpenFolderClick(object sender, RoutedEventArgs e)
    {
        // Opening is blocked while a run is in progress; with no view model or no selected job the
        // condition is false.
        if (_vm?.IsRunning is not true && _vm?.SelectedJob?.HasOutputFolder == true)
        {
            FileSystem.OpenFolder(_vm.SelectedJob.OutputFolder);
        }
    }

    /// <summary>The REPORT button opens the selected job's report folder.</summary>
    private void OnOpenReportClick(object sender, RoutedEventArgs e)
    {
        // The folder is null when no job is selected.
        RequestOpenFolder(_vm?.SelectedJob?.ReportFolder);
    }
}
