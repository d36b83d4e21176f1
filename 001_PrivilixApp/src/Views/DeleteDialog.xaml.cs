/*
 * Code-behind for a delete confirmation dialog. It recomputes the view model's deletion plan when
 * the dialog opens and again when the primary button is pressed, and it closes only if the view
 * model then reports that it can start. Public static helpers map each deletion action and file
 * kind to a label, glyph or theme brush for display. Enum values they don't list get neutral
 * fallbacks.
 */
using System;
using Privilix.App.Helpers;
using Privilix.App.Services;
using Privilix.App.ViewModels;
using Privilix.Core.Deletion;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace Privilix.App.Views;

public sealed partial class DeleteDialog : ContentDialog
{
    public DeleteDialog(DeleteDialogViewModel viewModel)
    {
        ViewModel = viewModel;
        InitializeComponent();
        // Replanning runs on each opening, so a reopened dialog shows a current plan; focus moves
        // to ConfirmBox only after the await finishes.
        Opened += async (_, _) =>
        {
            await ViewModel.ReplanAsync();
            ConfirmBox.Focus(FocusState.Programmatic);
        };
    }

    public DeleteDialogViewModel ViewModel { get; }
    public string TitleText => "Delete " + ViewModel.Vm.Name;

    public static string ActionText(DeletionAction action) => action switch
    {
        DeletionAction.Erase => "ERASE",
        DeletionAction.Delete => "DELETE",
        DeletionAction.Keep => "KEEP",
        _ => "MISSING"
    };

    public static Brush ActionBrush(DeletionAction action) => Res(action switch
    {
        DeletionAction.Erase => "AgtCriticalBrush",
        DeletionAction.Delete => "AgtCautionBrush",
        DeletionAction.Keep => "AgtSuccessBrush",
        _ => "AgtMutedBrush"
    });

    public static Brush ActionSoftBrush(DeletionAction action) => Res(action switch
    {
        DeletionAction.Erase => "AgtCriticalSoftBrush",
        DeletionAction.Delete => "AgtCautionSoftBrush",
        DeletionAction.Keep => "AgtSuccessSoftBrush",
        _ => "AgtMutedSoftBrush"
    });

    public static string KindGlyph(DeletionFileKind kind) => kind switch
    {
        DeletionFileKind.Disk => "\uEDA2",      // HardDrive
        DeletionFileKind.Checkpoint => "\uE81C",// History
        DeletionFileKind.Parent => "\uE8F1",    // Library
        DeletionFileKind.Config => "\uE713",    // Setting
        DeletionFileKind.Runtime => "\uE945",   // Lightning
        DeletionFileKind.State => "\uE72E",     // Lock
        _ => "\uE8A5"                           // Document
    };

    public static string KindText(DeletionFileKind kind) => kind switch
    {
        DeletionFileKind.Disk => "virtual disk",
        DeletionFileKind.Checkpoint => "checkpoint disk",
        DeletionFileKind.Parent => "parent disk",
        DeletionFileKind.Config => "configuration",
        DeletionFileKind.Runtime => "runtime / saved state",
        DeletionFileKind.State => "guest state · vTPM",
        _ => "file"
    };

    // Path line: location note + path.
    public static string PathLine(string path, string note) => string.IsNullOrEmpty(note) ? path : $"{note} · {path}";

    /// <summary>
    /// Looks up the key in the application resources; a resource that isn't a Brush yields a gray
    /// SolidColorBrush instead of null.
    /// </summary>
    private static Brush Res(string key) =>
        Application.Current.Resources[key] as Brush ?? new SolidColorBrush(Colors.Gray);

    private async void OnPrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        // The deferral makes the dialog wait while the plan is recomputed. Setting Cancel keeps it
        // open when the fresh plan can't start, and completing the deferral in finally releases
        // the click even if ReplanAsync throws.
        var deferral = args.GetDeferral();
        try
        {
            await ViewModel.ReplanAsync();
            if (!ViewModel.CanStart) args.Cancel = true;
        }
        finally
        {
            deferral.Complete();
        }
    }
}
