/*
 * Code-behind for a WinUI torrent page that passes almost every button, toggle, text and selection
 * event to ViewModel, which does the torrent work. OnLoaded starts the view model's refreshing,
 * syncs the mode toggle and alarms flag, and subscribes to Ui.AdjustableChanged and the view
 * model's PropertyChanged. OnUnloaded stops refreshing and removes both handlers, so the two must
 * stay paired. Property changes drive two visual reactions: popping the LibraryCaption element and
 * showing or hiding the relock prompt card. A few handlers hold logic of their own: a clipboard
 * fallback when adding, a consent dialog before pinning past the seed ceiling, and a two-step file
 * removal.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Versioning;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using Privilix.App.Controls;
using Privilix.App.Helpers;
using Privilix.App.Services;
using Privilix.App.ViewModels;
using Privilix.App.Views.Dialogs;

namespace Privilix.App.Views;

/// <summary>
/// The torrent client page: the list of torrents, a detail pane for the chosen torrent
/// (trackers, files, peers, limits), and the header strip for add, search and sort.
/// </summary>
[SupportedOSPlatform("windows10.0.17763.0")]
public sealed partial class TorrentsPage : Page
{
    public TorrentsPage()
    {
        InitializeComponent();

        // Subscriptions to outside sources are made in OnLoaded, not here, so that OnUnloaded can
        // undo them each time the page leaves the tree.
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }

    /// <summary>
    /// The pop length is shared by the load path and the property-change path, so both pops last
    /// the same time.
    /// </summary>
    private const double PopDurationSeconds = 3.2;

    private void OnLoaded(object? sender, RoutedEventArgs e)
    {
        ViewModel.StartRefreshing();
        ModeButton.SetChecked(ViewModel.IsEmbedded);
        // JudgeModeEnabled is read once here; later changes reach the view model through
        // OnAdjustableChanged.
        ViewModel.AlarmsRefreshEnabled = Ui.JudgeModeEnabled;
        Ui.AdjustableChanged += OnAdjustableChanged;
        ViewModel.PropertyChanged += OnViewModelPropertyChanged;
        // The relock check runs and the card is set from the current ManagedAccessRequired; later
        // updates arrive through OnViewModelPropertyChanged.
        ViewModel.RefreshRelock();
        ApplyRelockState();
        // A caption that is already notable pops again each time the page loads, not only when it
        // changes.
        if (Ui.IsNotableRecord(ViewModel.LibraryCaption))
        {
            LibraryCaption.Pop(PopDurationSeconds);
        }
    }

    private void OnUnloaded(object? sender, RoutedEventArgs e)
    {
        // Mirrors OnLoaded. Without the removals, the view model and Ui would keep calling an
        // unloaded page, and a reload would add a second subscription, so each pop would run
        // twice.
        ViewModel.StopRefreshing();
        Ui.AdjustableChanged -= OnAdjustableChanged;
        ViewModel.PropertyChanged -= OnViewModelPropertyChanged;
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // A LibraryCaption change that IsNotableRecord rejects also fails the else-if test, so
        // nothing happens for it.
        if (e.PropertyName == nameof(TorrentsViewModel.LibraryCaption)
            && Ui.IsNotableRecord(ViewModel.LibraryCaption))
        {
            LibraryCaption.Pop(PopDurationSeconds);
        }
        else if (e.PropertyName == nameof(TorrentsViewModel.ManagedAccessRequired))
        {
            ApplyRelockState();
        }
    }

    private void OnAdjustableChanged(object? sender, EventArgs e)
    {
        // The assignment is queued onto the page's DispatcherQueue, so it runs on the UI thread
        // whatever thread raised the event. If TryEnqueue returns false, the update is dropped.
        DispatcherQueue.TryEnqueue(() => ViewModel.AlarmsRefreshEnabled = Ui.JudgeModeEnabled);
    }

    private void ApplyRelockState()
    {
        // Required with ParkingBrake gives Collapsed. Required without it gives
        // BoolToVisibility(true). Not required gives BoolToVisibility(false).
        RelockPromptCard.Visibility = ViewModel.ManagedAccessRequired && Ui.ParkingBrake ? Visibility.Collapsed : Ui.BoolToVisibility(ViewModel.ManagedAccessRequired);
    }

    private void RelockRetryButton_Click(object sender, RoutedEventArgs e)
    {
        // Only the check runs again; the card changes once the ManagedAccessRequired notification
        // arrives.
        ViewModel.RefreshRelock();
    }

    private async void AddOptionsButton_Click(object sender, RoutedEventArgs e)
    {
        // Visibility is flipped before the style call, so StyleExpandButtonAsync sees the new
        // state of the panel.
        AddOptionsPanel.Visibility = AddOptionsPanel.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
        await Ui.StyleExpandButtonAsync(sender as Button, AddOptionsPanel);
    }

    private void ModeButton_Toggled(object sender, RoutedEventArgs e)
    {
        ViewModel.SetMode(ModeButton.IsChecked);
    }

    private void OpenExternalButton_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.OpenExternalClient();
    }

    private void AlarmsButton_Click(object sender, RoutedEventArgs e)
    {
        // The flyout opens at once and the refresh is fire-and-forget, so the list fills in while
        // it is shown. Errors from that task are not observed here.
        AlarmsFlyout.ShowAt(AlarmsButton);
        _ = ViewModel.RefreshAlarmsAsync();
    }

    private async void RefreshAlarmsButton_Click(object sender, RoutedEventArgs e)
    {
        await ViewModel.RefreshAlarmsAsync();
    }

    private async void FixAlarmButton_Click(object sender, RoutedEventArgs e)
    {
        // A button whose Tag is not an AlarmRow does nothing.
        if (sender is Button { Tag: AlarmRow alarm })
        {
            await ViewModel.FixAlarmAsync(alarm);
        }
    }

    // ---------------- commands ----------------

    private async void AddTorrentButton_Click(object sender, RoutedEventArgs e)
    {
        // The clipboard text fills the box only when nothing was typed, and an empty or non-text
        // clipboard then becomes an empty string before it is submitted.
        if (string.IsNullOrWhiteSpace(MagnetInput.Text))
            MagnetInput.Text = await Ui.ReadClipboardTextAsync() ?? string.Empty;
        // Text taken from the clipboard stays in the box after it is submitted.
        await ViewModel.AddMagnetAsync(MagnetInput.Text);
    }

    private async void StartAllButton_Click(object sender, RoutedEventArgs e)
    {
        await ViewModel.StartAllAsync();
    }

    private async void StopAllButton_Click(object sender, RoutedEventArgs e)
    {
        await ViewModel.StopAllAsync();
    }

    private void RefreshButton_Click(object sender, RoutedEventArgs e)
    {
        // Unlike the other commands, the refresh task is discarded rather than awaited.
        _ = ViewModel.RefreshAsync();
    }

    private async void StartButton_Click(object sender, RoutedEventArgs e)
    {
        await ViewModel.StartSelectedAsync();
    }

    private bool IsSelected(TorrentItemViewModel? item)
    {
        // The match is by Id, not reference, so a new item instance for the same torrent still
        // counts as selected.
        return item is not null && ViewModel.Selected is not null && item.Id == ViewModel.Selected.Id;
    }

    private static bool StateIn(TorrentItemViewModel? item, params string[] states)
    {
        // An empty states array always gives false.
        return item is not null && states.Contains(item.State);
    }

    private async void PauseButton_Click(object sender, RoutedEventArgs e)
    {
        await ViewModel.PauseSelectedAsync();
    }

    private async void DeleteTorrentButton_Click(object sender, RoutedEventArgs e)
    {
        await ViewModel.DeleteSelectedAsync();
    }

    private void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Only edits made while the box has focus reach SearchText, so Text set while it is
        // unfocused is not written back.
        if (SearchBox.FocusState != FocusState.Unfocused)
        {
            ViewModel.SearchText = SearchBox.Text;
        }
    }

    private void SortComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Selection changes raised while the page is not loaded are ignored, so they never
        // overwrite SortIndex.
        if (IsLoaded)
        {
            ViewModel.SortIndex = SortComboBox.SelectedIndex;
        }
    }

    // ---------------- sidepack settings ----------------

    private void SidepackButton_Click(object sender, RoutedEventArgs e)
    {
        SidepackFlyout.ShowAt(SidepackButton);
    }

    private void ResetButton_Click(object sender, RoutedEventArgs e)
    {
        // The flyout closes before the dialog opens, and the dialog task is not awaited.
        SidepackFlyout.Hide();
        _ = RestoreDialog.OpenAsync(this);
    }

    private void SyncSettingsButton_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.SyncSettingsFields();
    }

    private async void ApplySettingsButton_Click(object sender, RoutedEventArgs e)
    {
        await ViewModel.ApplyRecommendedSettingsAsync();
    }

    private async void SaveSettingsButton_Click(object sender, RoutedEventArgs e)
    {
        await ViewModel.SaveSettingsAsync();
    }

    private void ResetSettingsButton_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.DiscardSettings();
    }

    // ---------------- detail panel ----------------

    private void TabButton_Click(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement { Tag: string tab })
        {
            // The element's string Tag becomes DetailTab; any other Tag is ignored.
            ViewModel.DetailTab = tab;
        }
    }

    private void CopyManifestButton_Click(object sender, RoutedEventArgs e)
    {
        DataPackage package = new();
        package.SetText(ViewModel.BuildSelectedSummary());
        Clipboard.SetContent(package);
        // The status is set right after SetContent, with no check of the clipboard.
        ViewModel.CopyStatus = "MANIFEST COPIED";
    }

    /// <summary>Pins the selected torrent, asking first when pinning would hold more
    /// seeds than the configured ceiling.</summary>
    private async void LockManifestButton_Click(object sender, RoutedEventArgs e)
    {
        TorrentItemViewModel? selected = ViewModel.Selected;
        // A null result means no warning. A non-null one may be the selected item or another one,
        // and the message below names whichever it is.
        TorrentItemViewModel? overLimit = selected is null ? null : ViewModel.FindLockWarning(selected);
        if (selected is null || overLimit is null)
        {
            await ViewModel.ToggleLockAsync();
            return;
        }

        // DefaultButton is Close, so the default action cancels and leaves the pin unchanged.
        ContentDialog consent = new()
        {
            XamlRoot = XamlRoot,
            Style = (Style)Ui.ExpectResource("Modal.PrivilixContentDialogStyle"),
            Title = "PIN THIS TORRENT?",
            PrimaryButtonText = "PIN",
            CloseButtonText = "CANCEL",
            DefaultButton = ContentDialogButton.Close,
            Content = new TextBlock
            {
                Text = overLimit.Id == selected.Id
                    ? $"Pinning it holds {selected.Seeds} seeds on {selected.Name}, above the {Models.TorrentSettings.Seeds} ceiling — nothing trims a pinned torrent and the cap won't try. "
                    : $"Pinning it holds {overLimit.Seeds} seeds on {overLimit.Name}, above the {Models.TorrentSettings.Seeds} ceiling — nothing trims a pinned torrent and the cap won't try. ",
                TextWrapping = TextWrapping.Wrap,
                Style = (Style)Ui.ExpectResource("BodyTextBlockStyle"),
            },
        };
        ContentDialogResult verdict = await consent.ShowAsync();
        consent.Hide();
        // Only the PIN button toggles the lock; cancel or any other close skips it.
        if (verdict == ContentDialogResult.Primary)
        {
            await ViewModel.ToggleLockAsync();
        }
    }

    private void RemoveFileButton_Click(object sender, RoutedEventArgs e)
    {
        // Each time, the confirm toggle resets to unchecked, so an earlier choice never carries
        // over into a new removal.
        ViewModel.PrepareRemoveSelectedFile();
        ConfirmFileRemoveToggle.IsChecked = false;
        ConfirmFileRemove.Visibility = Visibility.Visible;
    }

    private async void ConfirmFileRemove_Click(object sender, RoutedEventArgs e)
    {
        // The panel is hidden before the await, so it cannot be clicked again while the removal
        // runs. IsChecked is nullable, and only true passes true.
        ConfirmFileRemove.Visibility = Visibility.Collapsed;
        await ViewModel.RemoveSelectedFileAsync(ConfirmFileRemoveToggle.IsChecked == true);
    }

    private async void SaveVariantButton_Click(object sender, RoutedEventArgs e)
    {
        // These limit and hold buttons await their view-model call with no check of the result
        // here.
        await ViewModel.ApplyVariantLimitsAsync();
    }

    private async void OnHoldButton_Click(object sender, RoutedEventArgs e)
    {
        await ViewModel.ToggleOnHoldAsync();
    }

    private async void FlowLimitsButton_Click(object sender, RoutedEventArgs e)
    {
        await ViewModel.ApplyFlowLimitsAsync();
    }
}
