/*
 * Runs the dialog for copying a VM to a USB drive, passing drive work and copy planning to
 * UsbCopyDialogViewModel. The plan is rebuilt when the dialog opens and again when the primary
 * button is clicked, and that second result decides whether the dialog closes. Static helpers turn
 * filesystem flags and byte counts into brushes, text and a used fraction. Formatting a drive
 * needs its letter typed into a flyout first.
 */
using Privilix.App.Helpers;
using Privilix.App.ViewModels;
using Privilix.Core.Packaging;
using Privilix.Core.Utilities;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

#nullable enable
namespace Privilix.App.Views
{
    /// <summary>
    /// UsbCopyDialog.
    /// </summary>
    public sealed partial class UsbCopyDialog : ContentDialog
    {
        public UsbCopyDialog(UsbCopyDialogViewModel viewModel)
        {
            ViewModel = viewModel;
            InitializeComponent();

            // Plan whenever the dialog opens.
            Opened += async (_, _) => await ViewModel.ReplanAsync(true);
        }

        public UsbCopyDialogViewModel ViewModel { get; }

        public string TitleText => "Copy " + ViewModel.Vm.Name + " to USB";

        public static Brush FsBrush(bool fat32) => Res(fat32 ? "AgtCriticalBrush" : "AgtSuccessBrush");

        public static Brush FsSoftBrush(bool fat32) => Res(fat32 ? "AgtCriticalSoftBrush" : "AgtSuccessSoftBrush");

        public static string DeviceLine(string device, string bus) => device + " · " + bus;

        public static string SpaceLine(long free, long total) =>
            ByteFormatter.Format(free, 1) + " free of " + ByteFormatter.Format(total, 1);

        /// <summary>
        /// Gives the used share of the drive. For example, free 25 and total 100 gives 0.75. A
        /// total of zero or less returns 0, and the clamp keeps the result between 0 and 1 even if
        /// free is larger than total.
        /// </summary>
        public static double Used(long free, long total) =>
            total > 0 ? Math.Clamp(1.0 - (double)free / total, 0.0, 1.0) : 0.0;

        /// <summary>
        /// Falls back to gray when the key is missing or its value is not a Brush.
        /// </summary>
        private static Brush Res(string key) =>
            (Application.Current.Resources[key] as Brush) ?? new SolidColorBrush(Microsoft.UI.Colors.Gray);

        private async void OnPrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            // The deferral holds the dialog open while the async replan runs. Without it, the
            // click would finish before CanStart is refreshed.
            var deferral = args.GetDeferral();
            try
            {
                await ViewModel.ReplanAsync(true);
                // Cancelling keeps the dialog open when the fresh plan cannot start.
                args.Cancel = !ViewModel.CanStart;
            }
            finally
            {
                deferral.Complete();
            }
        }

        private async void OnRescanClick(object sender, RoutedEventArgs e) =>
            await ViewModel.RefreshDrivesAsync();

        private void OnFormatClick(object sender, RoutedEventArgs e)
        {
            // Needs both a selected drive and a FrameworkElement to anchor the flyout.
            if (ViewModel.SelectedDrive is not { } drive || sender is not FrameworkElement anchor)
            {
                return;
            }
            var box = new TextBox { PlaceholderText = drive.Letter, Width = 120 };
            var go = new Button
            {
                Content = "Erase and format " + drive.Letter,
                IsEnabled = false,
                Style = (Style)Application.Current.Resources["AccentButtonStyle"],
            };
            // The confirm button is enabled only when the typed text, trimmed and without a
            // trailing backslash, matches the drive letter, ignoring case.
            box.TextChanged += (_, _) => go.IsEnabled = string.Equals(
                box.Text.Trim().TrimEnd('\\'), drive.Letter, StringComparison.OrdinalIgnoreCase);
            var flyout = new Flyout
            {
                Content = new StackPanel { Spacing = 10, MaxWidth = 340, Children =
                {
                    new TextBlock { Text =
                        "Everything on " + drive.DisplayName + " (" + drive.DeviceName +
                        ") will be erased. Type " + drive.Letter + " to confirm.",
                        TextWrapping = TextWrapping.Wrap },
                    box,
                    go,
                }},
            };
            go.Click += async (_, _) =>
            {
                // Hides the flyout before the format starts, so it is not left open during the
                // await.
                flyout.Hide();
                await ViewModel.FormatSelectedAsync("PRIVILIX");
            };
            flyout.ShowAt(anchor);
        }
    }
}
