/*
 * Runs the dialog for choosing where a stored VM's files move, with MoveDialogViewModel holding
 * all state. The view model loads when the dialog opens. Target clicks and the folder picker set
 * its choice and Destination. The primary button makes it re-plan before the dialog may close.
 * Static helpers turn selection, usability and recommendation flags into theme brushes.
 */
using System;
using Privilix.App.Helpers;
using Privilix.App.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using WinRT.Interop;

namespace Privilix.App.Views;

/// <summary>"Move" — where this stored VM's files go.</summary>
public sealed partial class MoveDialog : ContentDialog
{
    public MoveDialog(MoveDialogViewModel viewModel)
    {
        // ViewModel is assigned before InitializeComponent so it is already set when the markup is
        // built.
        ViewModel = viewModel;
        InitializeComponent();
        // Loading happens on every open, not at construction.
        Opened += async (_, _) => await ViewModel.LoadAsync();
    }

    public MoveDialogViewModel ViewModel { get; }

    /// <summary>The title says which VM this dialog is about.</summary>
    public string TitleText => "Move " + ViewModel.Vm.Name;

    public static Brush ChoiceBrush(bool selected) => selected ? Formatters.KindSoftBrush("g") : Res("AgtCardBrush");
    public static Brush ChoiceStroke(bool selected) => selected ? Formatters.KindBrush("g") : Res("AgtCardStrokeBrush");

    /// <summary>Recommended drives get the success brush so they stand out
    /// from a plain usable drive.</summary>
    public static Brush DriveTile(bool usable, bool recommended) =>
        Res(!usable ? "AgtMutedBrush" : recommended ? "AgtSuccessBrush" : "AgtBrandBrush");

    public static Brush TagBrush(bool current, bool recommended) =>
        Res(current ? "AgtMaroonBrush" : recommended ? "AgtSuccessBrush" : "AgtMutedBrush");

    public static Brush NoteBrush(bool usable) => Res(usable ? "TextFillColorSecondaryBrush" : "AgtMaroonBrush");

    private void OnTargetClick(object sender, RoutedEventArgs e)
    {
        // Only elements whose Tag holds a MoveTargetItem change the choice; other clicks are
        // ignored.
        if ((sender as FrameworkElement)?.Tag is MoveTargetItem item) ViewModel.ChooseTarget(item);
    }

    private async void OnPrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        // The deferral holds the dialog open until the re-plan finishes; finally releases it even
        // if ReplanAsync throws.
        var deferral = args.GetDeferral();
        try
        {
            await ViewModel.ReplanAsync(true);
            // Cancelling keeps the dialog open when the fresh plan cannot start.
            if (!ViewModel.CanStart) args.Cancel = true;
        }
        finally
        {
            deferral.Complete();
        }
    }

    private void OnBrowseClick(object sender, RoutedEventArgs e)
    {
        var window = App.Current.MainWindow;
        var handle = window is null ? IntPtr.Zero : WindowNative.GetWindowHandle(window);

        // Start the picker where the destination already is — one level above the VM's own
        // folder, so the name isn't doubled.
        var raw = ViewModel.Destination?.Trim().TrimEnd('\\') ?? string.Empty;
        // A drive root like "D:\" trims to "D:" (length 2), so there is no parent; "D:\VMs\Win11"
        // gives "D:\VMs".
        var parent = raw.Length > 3 ? System.IO.Path.GetDirectoryName(raw) : null;

        var folder = FolderPicker.Pick(handle, "Choose where " + ViewModel.Vm.Name + "'s folder will go", parent);
        if (string.IsNullOrEmpty(folder)) return;

        // Picking "E:\Store" for a VM named Win11 sets "E:\Store\Win11".
        ViewModel.Destination = System.IO.Path.Combine(folder, ViewModel.Vm.Name);
    }

    /// <summary>
    /// A missing key or non-brush resource falls back to gray instead of null.
    /// </summary>
    private static Brush Res(string key) =>
        Application.Current.Resources[key] as Brush ?? new SolidColorBrush(Microsoft.UI.Colors.Gray);
}
