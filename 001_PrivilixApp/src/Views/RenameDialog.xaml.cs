/*
 * Runs a rename through its view model and keeps the dialog open while it works. On load it starts
 * the view model, then focuses the name box and selects its text. The primary button runs the
 * rename once, and closing is refused while a run is in progress. Static helpers turn step states
 * and outcomes into theme brushes, glyphs and info bar severity for the markup to bind.
 */
using System.Diagnostics;
using System.IO;
using Privilix.App.ViewModels;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace Privilix.App.Views
{
    public sealed partial class RenameDialog : ContentDialog
    {
        public RenameDialog(RenameDialogViewModel viewModel)
        {
            ViewModel = viewModel;
            InitializeComponent();
            Loaded += (_, _) =>
            {
                ViewModel.Start();
                NameBox.Focus(FocusState.Programmatic);
                NameBox.SelectAll();
            };
        }

        public RenameDialogViewModel ViewModel { get; }

        public string TitleText => "Rename " + ViewModel.Vm.Name;

        public static Brush TileBrush(bool changes) => Res(changes ? "AgtInfoSoftBrush" : "AgtMutedSoftBrush");

        public static Brush IconBrush(bool changes) => Res(changes ? "AgtInfoBrush" : "AgtMutedBrush");

        public static Brush StepBrush(RenameStepState state) => Res(state switch
        {
            RenameStepState.Done => "AgtSuccessBrush",
            RenameStepState.Failed => "AgtCriticalBrush",
            RenameStepState.Active => "AgtInfoBrush",
            _ => "AgtMutedBrush",
        });

        public static Brush StepSoftBrush(RenameStepState state) => Res(state switch
        {
            RenameStepState.Done => "AgtSuccessSoftBrush",
            RenameStepState.Failed => "AgtCriticalSoftBrush",
            RenameStepState.Active => "AgtInfoSoftBrush",
            _ => "AgtMutedSoftBrush",
        });

        public static string StepGlyph(RenameStepState state) => state switch
        {
            RenameStepState.Done => "\uE73E",
            RenameStepState.Failed => "\uE711",
            RenameStepState.Active => string.Empty,
            _ => "\uE915",
        };

        public static bool IsActive(RenameStepState state) => state == RenameStepState.Active;

        public static InfoBarSeverity ResultSeverity(bool succeeded) =>
            succeeded ? InfoBarSeverity.Success : InfoBarSeverity.Error;

        private async void OnPrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            // Cancelling the click keeps the dialog open, so the steps and result stay on screen
            // after the primary button is pressed.
            args.Cancel = true;
            if (ViewModel.IsFinished)
            {
                return;
            }

            IsPrimaryButtonEnabled = false;
            CloseButtonText = "Close";
            await ViewModel.RunAsync();
            // An empty primary text hides that button after the run, which leaves Close as the
            // only way out.
            PrimaryButtonText = string.Empty;
        }

        private void OnClosing(ContentDialog sender, ContentDialogClosingEventArgs args)
        {
            if (ViewModel.IsRunning)
            {
                // This refuses every close while the rename runs, including the Close button.
                args.Cancel = true;
            }
        }

        private void OnShowUndoClick(object sender, RoutedEventArgs e)
        {
            var path = ViewModel.UndoScriptPath;
            if (path != null && File.Exists(path))
            {
                // The /select switch opens Explorer with the undo script highlighted. The quotes
                // keep a path that contains spaces as one argument.
                Process.Start(new ProcessStartInfo("explorer.exe", "/select,\"" + path + "\"") { UseShellExecute = true });
            }
        }

        private static Brush Res(string key)
        {
            // A value that is null or is not a Brush gives a gray brush instead.
            return Application.Current.Resources[key] as Brush ?? new SolidColorBrush(Colors.Gray);
        }
    }
}
