/*
 * Pushes the view model's current state onto the virtual machine page's detail controls, taking
 * visibility and text from Formatters and from helper methods of this partial class. It reads
 * ViewModel once and changes nothing if that is null. The snapshot-based fields are set on every
 * call. The checkpoint hint, error bar and storage caption are set only when their source is
 * non-null, so otherwise they keep their earlier values.
 */
using Privilix.App.Helpers;
using Microsoft.UI.Xaml.Controls;

namespace Privilix.App.Views;

public sealed partial class VirtualMachinesPage : Page
{
    // Applies the page's function bindings for the selection placeholder, the detail panel and
    // the actions offered for running machines.
    private void UpdateDetailBindings()
    {
        // Holding ViewModel in a local means the null check and every later read use the same
        // instance.
        var viewModel = ViewModel;
        if (viewModel is null)
        {
            return;
        }

        NoSelectionPanel.Visibility = Formatters.VisibleIfNot(viewModel.HasSelection);
        DetailGrid.Visibility = Formatters.VisibleIf(viewModel.HasSelection);

        if (viewModel.Checkpoints is { } checkpoints)
        {
            NoCheckpointsText.Visibility = NoCheckpoints(checkpoints.Count, viewModel.IsLoadingDetails);
        }

        // One computed value drives the border, the button and all four bar buttons, so they
        // appear and disappear together.
        var runningActions = Formatters.VisibleIf(viewModel.ShowRunningActions);
        RunningActionsBorder.Visibility = runningActions;
        RunningActionButton.Visibility = runningActions;
        RunningActionBarButton1.Visibility = runningActions;
        RunningActionBarButton2.Visibility = runningActions;
        RunningActionBarButton3.Visibility = runningActions;
        RunningActionBarButton4.Visibility = runningActions;

        if (viewModel.Selected is { } selected)
        {
            ErrorInfoBar.IsOpen = HasText(selected.LastError);
        }

        var snapshot = viewModel.SelectedSnapshot;
        CheckpointText.Text = CheckpointLine(snapshot);
        ReplicaText.Text = ReplicaLine(snapshot);
        CreatedText.Text = CreatedLine(snapshot);
        SecureBootBadge.Visibility = SecureBootVisible(snapshot);
        TpmBadge.Visibility = TpmVisible(snapshot);
        SecurityText.Text = SecurityLine(snapshot);
        SecurityText.Visibility = NoSecurityVisible(snapshot);

        MemoryBar.Value = MemoryPercent(snapshot);
        // The bar and MemoryBarText share one visibility, while MemoryText gets the same string
        // with its own visibility.
        var memoryBarVisibility = MemoryBarVisible(snapshot);
        MemoryBar.Visibility = memoryBarVisibility;
        MemoryBarText.Visibility = memoryBarVisibility;
        var memoryText = MemoryLiveText(snapshot);
        MemoryText.Text = memoryText;
        MemoryBarText.Text = memoryText;
        MemoryText.Visibility = MemoryTextOnlyVisible(snapshot);

        NetworkValueText.Text = NetworkValue(snapshot);
        NetworkCaptionText.Text = NetworkCaption(snapshot);

        // This value comes from SelectedDiskBytes, not from the snapshot.
        StorageValueText.Text = StorageValue(viewModel.SelectedDiskBytes);
        if (viewModel.Disks is { } disks)
        {
            StorageCaptionText.Text = StorageCaption(disks.Count);
        }
    }
}
