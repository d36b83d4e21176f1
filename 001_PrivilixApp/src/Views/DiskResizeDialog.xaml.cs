/*
 * Code-behind for a dialog that lets the user pick a disk, runs a resize through its view model,
 * then stays open as the progress and result view. The constructor stores the view model and, once
 * the dialog has loaded, inspects the disk if one is present. Static helpers map booleans and step
 * states to brushes, glyphs, visibility and severity, and every brush lookup falls back to gray.
 * Button handlers pass disk choice, start and elevation on to the view model or the app, and the
 * closing handler uses IsRunning to keep the dialog open while a resize runs.
 */
namespace Privilix.App.Views
{
    public sealed partial class DiskResizeDialog : global::Microsoft.UI.Xaml.Controls.ContentDialog
    {
        public DiskResizeDialog(Privilix.App.ViewModels.DiskResizeDialogViewModel viewModel)
        {
            // Assigned before InitializeComponent so that ViewModel is already set when the
            // component setup runs.
            this.ViewModel = viewModel;
            this.InitializeComponent();
    
            // Inspection waits until the dialog has loaded and is skipped when the view model has
            // no disk, so opening with no disk does no inspection work.
            this.Loaded += async (_, _) =>
            {
                if (this.ViewModel.HasDisk)
                {
                    await this.ViewModel.InspectAsync();
                }
            };
        }
    
        public Privilix.App.ViewModels.DiskResizeDialogViewModel ViewModel { get; }
    
        /// <summary>
        /// A selected choice gets the soft brush for kind "g" as its fill, and ChoiceStroke gives
        /// it the matching stroke; an unselected choice uses the card resource brushes.
        /// </summary>
        public static global::Microsoft.UI.Xaml.Media.Brush ChoiceBrush(bool selected)
            => selected ? Privilix.App.Helpers.Formatters.KindSoftBrush("g") : Res("AgtCardBrush");
    
        public static global::Microsoft.UI.Xaml.Media.Brush ChoiceStroke(bool selected)
            => selected ? Privilix.App.Helpers.Formatters.KindBrush("g") : Res("AgtCardStrokeBrush");
    
        /// <summary>
        /// Both flags must be true. For example, editing true and hasInfo false gives Collapsed.
        /// </summary>
        public static global::Microsoft.UI.Xaml.Visibility EditingVisible(bool editing, bool hasInfo)
            => editing && hasInfo ? global::Microsoft.UI.Xaml.Visibility.Visible : global::Microsoft.UI.Xaml.Visibility.Collapsed;
    
        /// <summary>
        /// OpenWhen returns the same condition as VisibleWhen, as a bool rather than a Visibility.
        /// </summary>
        public static bool OpenWhen(bool has, bool editing) => has && editing;
    
        public static global::Microsoft.UI.Xaml.Visibility VisibleWhen(bool has, bool editing)
            => has && editing ? global::Microsoft.UI.Xaml.Visibility.Visible : global::Microsoft.UI.Xaml.Visibility.Collapsed;
    
        public static global::Microsoft.UI.Xaml.Controls.InfoBarSeverity ResultSeverity(bool succeeded)
            => succeeded ? global::Microsoft.UI.Xaml.Controls.InfoBarSeverity.Success : global::Microsoft.UI.Xaml.Controls.InfoBarSeverity.Warning;
    
        /// <summary>
        /// Only Done, Failed and Active get their own colors. Every other state, Skipped included,
        /// falls to the muted brush.
        /// </summary>
        public static global::Microsoft.UI.Xaml.Media.Brush StepBrush(Privilix.Core.DiskResize.DiskResizeStepState state)
            => state switch
            {
                Privilix.Core.DiskResize.DiskResizeStepState.Done => Res("AgtSuccessBrush"),
                Privilix.Core.DiskResize.DiskResizeStepState.Failed => Res("AgtCriticalBrush"),
                Privilix.Core.DiskResize.DiskResizeStepState.Active => Res("AgtInfoBrush"),
                _ => Res("AgtMutedBrush"),
            };
    
        public static global::Microsoft.UI.Xaml.Media.Brush StepSoftBrush(Privilix.Core.DiskResize.DiskResizeStepState state)
            => state switch
            {
                Privilix.Core.DiskResize.DiskResizeStepState.Done => Res("AgtSuccessSoftBrush"),
                Privilix.Core.DiskResize.DiskResizeStepState.Failed => Res("AgtCriticalSoftBrush"),
                Privilix.Core.DiskResize.DiskResizeStepState.Active => Res("AgtInfoSoftBrush"),
                _ => Res("AgtMutedSoftBrush"),
            };
    
        /// <summary>
        /// Unlike the brushes, Skipped gets its own glyph here. Active returns an empty string, and
        /// IsActive reports that state as a bool.
        /// </summary>
        public static string StepGlyph(Privilix.Core.DiskResize.DiskResizeStepState state)
            => state switch
            {
                Privilix.Core.DiskResize.DiskResizeStepState.Done => "\uE73E",
                Privilix.Core.DiskResize.DiskResizeStepState.Failed => "\uE711",
                Privilix.Core.DiskResize.DiskResizeStepState.Skipped => "\uE738",
                Privilix.Core.DiskResize.DiskResizeStepState.Active => "",
                _ => "\uE91F",
            };
    
        public static bool IsActive(Privilix.Core.DiskResize.DiskResizeStepState state)
            => state == Privilix.Core.DiskResize.DiskResizeStepState.Active;
    
        private async void OnDiskClick(object sender, global::Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            // Only elements whose Tag holds a DiskChoice trigger a selection; clicks from any
            // other sender do nothing.
            if (sender is global::Microsoft.UI.Xaml.FrameworkElement { Tag: Privilix.App.ViewModels.DiskChoice disk })
            {
                await this.ViewModel.SelectDiskAsync(disk);
            }
        }
    
        private async void OnPrimaryButtonClick(global::Microsoft.UI.Xaml.Controls.ContentDialog sender, global::Microsoft.UI.Xaml.Controls.ContentDialogButtonClickEventArgs args)
        {
            // Keep the dialog open: it becomes the progress / result view.
            args.Cancel = true;
            // When the view model can't start, the click does nothing and the dialog stays as it
            // is, because the close was already cancelled above.
            if (!this.ViewModel.CanStart)
            {
                return;
            }

            // The close button is relabelled before the run starts, so it reads "Close" while
            // progress and the result are shown.
            this.CloseButtonText = "Close";
            await this.ViewModel.RunAsync();
        }

        private async void OnElevateClick(object sender, global::Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            // Elevation is refused while a resize runs, which keeps the dialog from being hidden
            // mid-run.
            if (this.ViewModel.IsRunning)
            {
                return;
            }

            this.Hide();
            Privilix.App.Services.ElevationResult result = await App.RestartElevatedAsync("vms");
            // A Restarting outcome logs nothing. A declined prompt logs fixed text, and any other
            // outcome logs the returned message as a warning activity.
            if (result.Outcome != Privilix.App.Services.ElevationOutcome.Restarting)
            {
                App.GetService<Privilix.App.Services.VmInventoryService>().AddActivity(
                    "\uE7EF",
                    result.Outcome == Privilix.App.Services.ElevationOutcome.Declined
                        ? "Restart as administrator: permission not given"
                        : "Could not restart as administrator: " + result.Message,
                    Privilix.App.Services.ActivityKind.Warning);
            }
        }

        private void OnClosing(global::Microsoft.UI.Xaml.Controls.ContentDialog sender, global::Microsoft.UI.Xaml.Controls.ContentDialogClosingEventArgs args)
        {
            // A running resize cannot be dismissed half-way.
            if (this.ViewModel.IsRunning)
            {
                args.Cancel = true;
            }
        }
    
        /// <summary>
        /// Returns gray when the key is missing or its value is not a Brush, so callers never get
        /// null.
        /// </summary>
        private static global::Microsoft.UI.Xaml.Media.Brush Res(string key)
            => global::Microsoft.UI.Xaml.Application.Current.Resources[key] as global::Microsoft.UI.Xaml.Media.Brush
                ?? new global::Microsoft.UI.Xaml.Media.SolidColorBrush(global::Microsoft.UI.Colors.Gray);
    }
}
