using System.IO;
using Privilix.App.Helpers;
using Privilix.App.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Privilix.App.Views;

public sealed partial class CloneDialog : ContentDialog
{
    public CloneDialog(CloneDialogViewModel viewModel)
    {
        ViewModel = viewModel;
        InitializeComponent();

        // Plans once on opening, so sizes, free space and problems show before the user changes
        // anything.
        Opened += async (_, _) => await ViewModel.ReplanAsync(immediate: true);
    }

    public CloneDialogViewModel ViewModel { get; }

    /// <summary>"Clone {name}" — the item being cloned is named in the heading.</summary>
    public string TitleText => "Clone " + ViewModel.Source.Name;

    private async void OnPrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        // The deferral holds the dialog open across the await; without it the handler returns at
        // the first await and a Cancel set afterwards is ignored.
        var deferral = args.GetDeferral();
        try
        {
            // Re-plan with the options included: a stale plan mustn't start a
            // clone, and neither should a plan that found something wrong.
            await ViewModel.ReplanAsync(immediate: true);

            if (!ViewModel.CanStart)
                args.Cancel = true; // keep the dialog open on their way to fixing whatever's wrong
        }
        finally
        {
            deferral.Complete();
        }
    }

    private void OnBrowseClick(object sender, RoutedEventArgs e)
    {
        var window = App.Current.MainWindow;
        var owner = window is null ? nint.Zero : WinRT.Interop.WindowNative.GetWindowHandle(window);

        // Suggest the folder the current destination sits in.
        var suggestion = Path.GetDirectoryName(ViewModel.Destination?.TrimEnd('\\') ?? string.Empty);

        var folder = FolderPicker.Pick(owner, "Choose where to create the clone's folder", suggestion);
        // An empty result means the picker was dismissed, so the destination stays as it was.
        if (!string.IsNullOrEmpty(folder))
            ViewModel.Destination = Path.Combine(folder, ViewModel.NewName?.Trim() ?? "clone");
    }
}
