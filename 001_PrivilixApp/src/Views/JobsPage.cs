/*
 * Turns a running job's events into on-screen feedback on this page: each phase change, drive
 * disconnect, pacing start, erase pass, retry and finish shows a timed toast whose colors come
 * from a resource key prefix. When a job succeeds, confetti bursts from the gauge centre and the
 * completion overlay is animated in, with buttons that start, show or open what the job produced.
 * Resize handlers size the gauge and pass three anchor points to the stream control, measured in
 * that control's own coordinate space. Most visual effects are built as storyboards here and
 * played through MotionFx.
 */
using System;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.WinUI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Windows.Foundation;
using Privilix.App.Controls.Mission;
using Privilix.App.Services;
using Privilix.App.ViewModels;
using Privilix.Core.Deletion;
using Privilix.Core.Jobs;

namespace Privilix.App.Views;

/// <summary>One clone / export / delete job: a stream runs between the source and destination
/// cards, and phases/errors are reported as toasts.</summary>
public sealed partial class JobsPage : Page
{
    private void OnPhaseEntered(object? sender, JobPhase phase)
    {
        switch (phase)
        {
            case JobPhase.Setup: ShowToast("SETUP PHASE", "HudBlue"); break;
            case JobPhase.Clone: ShowToast("CLONE PHASE", "HudBlue"); break;
            case JobPhase.Verify: ShowToast("VERIFY PHASE", "HudIndigo"); break;
            case JobPhase.Unregister: ShowToast("UNREGISTERING FROM HYPER-V", "HudIndigo"); break;
            // The eject phase's toast depends on the USB request: it reads as an eject only when
            // EjectWhenDone is set, and otherwise as writing the manifest.
            case JobPhase.Eject: ShowToast(_job?.UsbPlan?.Request.EjectWhenDone == true ? "EJECTING THE DRIVE" : "WRITING MANIFEST", "HudIndigo"); break;
            // If there is no delete plan, the lifted comparison with 0 is false, so the plain
            // "DELETING FILES" toast is shown.
            case JobPhase.Delete: ShowToast(_job?.DeletePlan?.Passes.Count > 0 ? "SHREDDING NAMES · DELETING" : "DELETING FILES", "HudRed"); break;
            case JobPhase.ShrinkDisks: ShowToast("COMPACTING DISKS", "HudIndigo"); break;
            case JobPhase.Compress: ShowToast("COMPRESSING · ALL CORES", "HudBlue"); break;
            case JobPhase.Extract: ShowToast("EXTRACTING · ALL CORES", "HudBlue"); break;
        }
    }

    private void OnDeviceWaitingChanged(object? sender, bool waiting)
        => ShowToast(waiting ? "⚠ DRIVE DISCONNECTED · PLUG IT BACK IN" : "DRIVE IS BACK · RESUMING FROM LAST COMMIT", waiting ? "HudRed" : "HudGreen");

    private void OnPacingChanged(object? sender, bool pacing)
    {
        if (pacing) ShowToast("PACING · PROTECTING THE DRIVE", "HudIndigo");
    }

    /// <summary>Manually eject the job's removable drive (by its root, e.g. "E:\").</summary>
    private async void OnEjectClick(object sender, RoutedEventArgs e)
    {
        var usbDrive = _job?.UsbPlan?.Drive;
        if (usbDrive == null) return;
        // If the result already records an ejection, the eject call is not made again and a green
        // toast is shown instead.
        if (_job!.UsbResult?.Ejected == true)
        {
            ShowToast($"{usbDrive.Letter} IS ALREADY EJECTED · SAFE TO REMOVE", "HudGreen");
            return;
        }
        // The returned message is logged whether or not the eject worked; the log entry's kind and
        // the toast's color follow ok.
        var (ok, message) = await Jobs.EjectUsbAsync(usbDrive.Root);
        _job.AddLog(message, ok ? LogKind.Success : LogKind.Error);
        ShowToast(ok ? $"{usbDrive.Letter} EJECTED · SAFE TO REMOVE" : "COULD NOT EJECT · SEE LOG", ok ? "HudGreen" : "HudRed");
    }

    private void OnPassStarted(object? sender, int pass)
    {
        var plan = _job?.DeletePlan;
        // pass is 1-based, and the guard keeps Passes[pass - 1] in range; for example, pass 2 of 3
        // reads Passes[1] and shows "PASS 2 OF 3 · NAME".
        if (plan == null || pass < 1 || pass > plan.Passes.Count) return;
        var name = DeletePlanner.PatternName(plan.Passes[pass - 1]).ToUpperInvariant();
        // A plan with a single pass drops the count and shows "ERASE PASS · NAME".
        ShowToast(plan.Passes.Count > 1 ? $"PASS {pass} OF {plan.Passes.Count} · {name}" : $"ERASE PASS · {name}", "HudRed");
    }

    private void OnRetry(object? sender, EventArgs e)
    {
        // Delete jobs get different wording, since the retried chunk belongs to an erase rather
        // than a copy.
        ShowToast(_job?.IsDelete == true ? "⚡ TRANSIENT ERROR · CHUNK REWRITTEN" : "⚡ TRANSIENT ERROR · RETRIED · DATA SAFE", "HudRed");
        var flash = new Storyboard();
        // IntegrityFlash's opacity rises from 0 to 1 in 150 ms, then fades back to 0 by 900 ms.
        var a = new DoubleAnimationUsingKeyFrames();
        a.KeyFrames.Add(new LinearDoubleKeyFrame { KeyTime = TimeSpan.Zero, Value = 0 });
        a.KeyFrames.Add(new LinearDoubleKeyFrame { KeyTime = TimeSpan.FromMilliseconds(150), Value = 1 });
        a.KeyFrames.Add(new LinearDoubleKeyFrame { KeyTime = TimeSpan.FromMilliseconds(900), Value = 0 });
        Storyboard.SetTarget(a, IntegrityFlash);
        Storyboard.SetTargetProperty(a, "Opacity");
        flash.Children.Add(a);
        MotionFx.Play(flash);
    }

    private async void OnFinished(object? sender, bool success)
    {
        var isDelete = _job?.IsDelete == true;
        if (!success)
        {
            // When the job was aborted, the wording depends on the job kind (delete, USB, other);
            // any other failure reads as a failed mission.
            ShowToast(_job?.IsAborted == true
                ? (isDelete ? "ABORTED · SEE LOG" : (_job.IsUsb ? "ABORTED · PROGRESS KEPT FOR RESUME" : "ABORTED · ROLLED BACK SAFELY"))
                : "MISSION FAILED · SEE LOG", "HudRed");
            return;
        }
        // Clone jobs use a fixed title, and other jobs use their own DoneTitle.
        ShowToast(_job.IsClone ? "CLONE COMPLETE" : _job.DoneTitle, "HudGreen");
        // Burst from the gauge centre, in PageRoot coords.
        var p = GaugeHost.TransformToVisual(PageRoot).TransformPoint(new Point(GaugeHost.ActualWidth / 2, GaugeHost.ActualHeight / 2));
        Confetti.Burst(new Vector2((float)p.X, (float)p.Y), isDelete);
        // The overlay waits 900 ms so the confetti is seen first; IsCompleted is read again after
        // the await before the overlay is shown.
        await Task.Delay(900);
        if (_job?.IsCompleted == true) ShowOverlay();
    }

    /// <summary>
    /// The overlay fades in over 350 ms while scaling from 0.9 to 1 with a slight overshoot, then
    /// each achievement fades in and rises 14 px.
    /// </summary>
    private void ShowOverlay()
    {
        DoneOverlay.Visibility = Visibility.Visible;
        DoneOverlay.Opacity = 0;
        var sb = new Storyboard();
        Anim(sb, DoneOverlay, "Opacity", 0, 1, 350);
        var back = new BackEase { EasingMode = EasingMode.EaseOut, Amplitude = 0.4 };
        Anim(sb, DoneScale, "ScaleX", 0.9, 1, 600, back);
        Anim(sb, DoneScale, "ScaleY", 0.9, 1, 600, back);
        // Achievements are staggered by 150 ms each: the first starts at 250 ms, the second at 400
        // ms, the third at 550 ms.
        int begin = 250;
        foreach (var child in Achievements.Children.OfType<FrameworkElement>())
        {
            child.Opacity = 0;
            // A fresh TranslateTransform gives the "Y" animation a target and replaces any
            // transform the child had.
            child.RenderTransform = new TranslateTransform();
            Anim(sb, child, "Opacity", 0, 1, 450).BeginTime = TimeSpan.FromMilliseconds(begin);
            Anim(sb, child.RenderTransform, "Y", 14, 0, 450, new CubicEase { EasingMode = EasingMode.EaseOut }).BeginTime = TimeSpan.FromMilliseconds(begin);
            begin += 150;
        }
        MotionFx.Play(sb);
    }

    /// <summary>Colored floating toast that fades in, holds and fades out.</summary>
    private void ShowToast(string text, string colorKey)
    {
        // A new toast overwrites the text and colors of any toast still showing; colorKey "HudRed"
        // resolves to "HudRedBrush" and "HudRedSoftBrush".
        ToastText.Text = text;
        ToastText.Foreground = Res(colorKey + "Brush");
        Toast.Background = Res(colorKey + "SoftBrush");
        Toast.BorderBrush = Res(colorKey + "Brush");
        var sb = new Storyboard();
        // Opacity goes 0 to 1 in 250 ms, holds until 1900 ms, then fades to 0 at 2300 ms.
        var a = new DoubleAnimationUsingKeyFrames();
        a.KeyFrames.Add(new EasingDoubleKeyFrame { KeyTime = TimeSpan.Zero, Value = 0 });
        a.KeyFrames.Add(new EasingDoubleKeyFrame { KeyTime = TimeSpan.FromMilliseconds(250), Value = 1 });
        a.KeyFrames.Add(new EasingDoubleKeyFrame { KeyTime = TimeSpan.FromMilliseconds(1900), Value = 1 });
        a.KeyFrames.Add(new EasingDoubleKeyFrame { KeyTime = TimeSpan.FromMilliseconds(2300), Value = 0 });
        Storyboard.SetTarget(a, Toast);
        Storyboard.SetTargetProperty(a, "Opacity");
        sb.Children.Add(a);
        // At the same time, the toast slides up 16 px with a back ease.
        Anim(sb, ToastMove, "Y", 16, 0, 450, new BackEase { EasingMode = EasingMode.EaseOut, Amplitude = 0.6 });
        MotionFx.Play(sb);
    }

    private void StartArrow()
    {
        // The previous arrow storyboard is stopped first so loops never stack.
        _arrow?.Stop();
        // When looping motion isn't allowed, the arrow is reset to rest and no loop is started.
        if (!MotionFx.LoopsAllowed) { ArrowMove.X = 0; return; }
        _arrow = new Storyboard { RepeatBehavior = RepeatBehavior.Forever, AutoReverse = true };
        // The arrow moves 0 to 6 px in 800 ms and auto-reverses, so each full swing takes 1.6 s,
        // repeated forever.
        Anim(_arrow, ArrowMove, "X", 0, 6, 800, new SineEase { EasingMode = EasingMode.EaseInOut });
        _arrow.Begin();
    }

    private static DoubleAnimation Anim(Storyboard sb, DependencyObject target, string property, double from, double to, int ms, EasingFunctionBase? ease = null)
    {
        // The animation is returned so callers can set extra timing such as BeginTime.
        var a = new DoubleAnimation { From = from, To = to, Duration = TimeSpan.FromMilliseconds(ms), EasingFunction = ease };
        Storyboard.SetTarget(a, target);
        Storyboard.SetTargetProperty(a, property);
        sb.Children.Add(a);
        return a;
    }

    // --- Responsive sizing -------------------------------------------------

    private void OnPageSizeChanged(object sender, SizeChangedEventArgs e)
    {
        // The gauge is 28% of the page width, clamped: 1200 gives 336, 900 gives 252 which becomes
        // 300, and 1600 gives 448 which becomes 420.
        var size = Math.Clamp(e.NewSize.Width * 0.28, 300, 420);
        GaugeHost.Width = size;
        GaugeHost.Height = size;
        // The anchor update is queued so it measures after layout has applied the new gauge size.
        DispatcherQueue.TryEnqueue(UpdateAnchors);
    }

    private void OnStageSizeChanged(object sender, SizeChangedEventArgs e) => UpdateAnchors();

    private void UpdateAnchors()
    {
        // Nothing is measured until the stage and source card have been laid out.
        if (Stage.ActualWidth <= 0 || SrcCard.ActualWidth <= 0) return;
        // Measure in the stream's own coordinate space so the anchors match where it draws.
        var src = SrcCard.TransformToVisual(Stream).TransformPoint(new Point(SrcCard.ActualWidth, SrcCard.ActualHeight / 2));
        // The source anchor is the right-middle edge of the source card, the destination anchor is
        // the left-middle edge of the destination card, and the middle anchor is the gauge centre.
        var dst = DstCard.TransformToVisual(Stream).TransformPoint(new Point(0, DstCard.ActualHeight / 2));
        var gauge = GaugeHost.TransformToVisual(Stream).TransformPoint(new Point(GaugeHost.ActualWidth / 2, GaugeHost.ActualHeight / 2));
        Stream.SetAnchors(new Vector2((float)src.X, (float)src.Y), new Vector2((float)gauge.X, (float)gauge.Y), new Vector2((float)dst.X, (float)dst.Y));
    }

    // --- Completion actions ------------------------------------------------

    private async void OnStartVmClick(object sender, RoutedEventArgs e)
    {
        if (_job == null) return;
        // Hide the overlay before launching the result VM.
        DoneOverlay.Visibility = Visibility.Collapsed;
        // The "starting" toast appears only when the start call returns true.
        if (await Jobs.StartResultVmAsync(_job)) ShowToast($"{_job.DestName.ToUpperInvariant()} IS STARTING", "HudGreen");
    }

    private void OnOpenFolderClick(object sender, RoutedEventArgs e)
    {
        if (_job == null) return;
        Jobs.OpenResultFolder(_job);
    }

    private void OnShowVmClick(object sender, RoutedEventArgs e)
    {
        if (_job == null) return;
        var vms = App.GetService<VirtualMachinesViewModel>();
        var item = Jobs.FindResultVm(_job);
        vms.SearchText = string.Empty;   // make sure the list isn't filtered out
        App.GetService<NavigationService>().NavigateTo("vms");
        // The selection is set after navigating, and only when a matching VM was found.
        if (item != null) vms.Selected = item;
    }

    /// <summary>
    /// Closing only hides the overlay; the job stays as it is.
    /// </summary>
    private void OnCloseOverlayClick(object sender, RoutedEventArgs e) => DoneOverlay.Visibility = Visibility.Collapsed;
    private void OnOpenReportClick(object sender, RoutedEventArgs e) { if (_job != null) Jobs.OpenReport(_job); }
    private void OnGoToVmsClick(object sender, RoutedEventArgs e) => App.GetService<NavigationService>().NavigateTo("vms");
}
