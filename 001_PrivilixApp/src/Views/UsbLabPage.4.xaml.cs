/*
 * Runs a page that takes its view model from the app's service container and turns taps, Enter
 * presses and file or folder picks into view-model property changes and async drive operations.
 * Actions that change or erase a drive go through one of two dialogs: ConfirmIntentAsync, a
 * Continue/Cancel prompt, or ConfirmTypedAsync, which wants the selected drive's token typed in.
 * ConfirmTypedAsync reads ViewModel.SelectedDrive, so every caller sets that property first. The
 * More menu is rebuilt from the current drive list each time it opens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privilix.App.ViewModels;
using Privilix.Core.Utilities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Navigation;
using Windows.Storage.Pickers;

namespace Privilix.App.Views;

/// <summary>USB tools — make a bootable drive, back one up / restore one, and spot ones plugged in.</summary>
public sealed partial class UsbLabPage : Page
{
    public UsbLabPageViewModel ViewModel { get; }

    public UsbLabPage()
    {
        // Resolved before InitializeComponent, so ViewModel is already set when the markup is
        // built.
        ViewModel = App.Services.GetRequiredService<UsbLabPageViewModel>();
        InitializeComponent();
    }

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        // The load is started without being awaited, so navigation completes at once and this
        // handler never sees the task's exceptions.
        _ = ViewModel.LoadAsync();
    }

    private async void OnIso(object sender, TappedRoutedEventArgs e)
    {
        var picker = new FileOpenPicker { ViewMode = PickerViewMode.List };
        picker.FileTypeFilter.Add(".iso");
        InitializePicker(picker);
        // The picker returns null on cancel, so the current path stays as it was.
        if ((await picker.PickSingleFileAsync() is { } file))
        {
            ViewModel.IsoPath = file.Path;
        }
    }

    private async void OnSaveBackup(object sender, TappedRoutedEventArgs e)
    {
        var picker = new FileSavePicker();
        picker.FileTypeChoices.Add("Agent Err backup", new List<string> { ".agentbak" });
        // Suggests a name ending in the local date as eight digits, year then month then day.
        picker.SuggestedFileName = $"my-key-{DateTime.Now:yyyyMMdd}";
        InitializePicker(picker);
        if ((await picker.PickSaveFileAsync() is { } file))
        {
            ViewModel.BackupOutputPath = file.Path;
        }
    }

    private async void OnOpenBackup(object sender, TappedRoutedEventArgs e)
    {
        var picker = new FileOpenPicker { ViewMode = PickerViewMode.List };
        picker.FileTypeFilter.Add(".agentbak");
        InitializePicker(picker);
        if ((await picker.PickSingleFileAsync() is { } file))
        {
            ViewModel.RestoreBackupPath = file.Path;
        }
    }

    private async void OnBrowseDest(object sender, TappedRoutedEventArgs e)
    {
        var picker = new FolderPicker();
        // FolderPicker needs at least one filter entry before it can be shown, so a wildcard is
        // added.
        picker.FileTypeFilter.Add("*");
        InitializePicker(picker);
        if ((await picker.PickSingleFolderAsync() is { } folder))
        {
            ViewModel.DestinationFolder = folder.Path;
        }
    }

    private void OnFixFsFormat(object sender, TappedRoutedEventArgs e) =>
        ViewModel.FsFormatDrive = ViewModel.Drives.FirstOrDefault(d => d.HasVolume && !ViewModel.IsSystemVolume(d));

    private async void OnRepairIso(object sender, TappedRoutedEventArgs e)
    {
        // Overwrites any ISO the user picked with the latest installer path before creating the
        // drive.
        ViewModel.IsoPath = ViewModel.LatestInstallerIsoPath;
        await ViewModel.CreateBootableUsbAsync();
    }

    private void OnRepairBackup(object sender, TappedRoutedEventArgs e) =>
        ViewModel.UsbDrivePath = ViewModel.Drives.FirstOrDefault(d => d.HasBackup)?.DriveLetter;

    private void OnRepairFormat(object sender, TappedRoutedEventArgs e) =>
        ViewModel.FsFormatDrive = ViewModel.Drives.FirstOrDefault(d => !d.HasBackup && !ViewModel.IsSystemVolume(d));

    private async void OnCreate(object sender, TappedRoutedEventArgs e)
    {
        // An elevated process skips the prompt. An unelevated one asks first, and a Cancel returns
        // without doing anything.
        if ((!ViewModel.Elevated && !await ConfirmIntentAsync(
                $"Set up {ViewModel.UsbDrivePath}: as the Agent Err key?",
                "relaunches Agent Err as administrator to write the partition and record the drive as your signing key")))
        {
            return;
        }
        await ViewModel.CreateBootableUsbAsync();
    }

    private async void OnNoBackup(object sender, TappedRoutedEventArgs e)
    {
        if ((!ViewModel.Elevated && !await ConfirmIntentAsync(
                $"Put Agent Err on {ViewModel.UsbDrivePath}: without a build backup?",
                "writes the installer to the drive the same way, skipping the encrypted archive — so that drive won't repair an installed key yet (add one any time from Manage your build backup)")))
        {
            return;
        }
        // Passes an explicit null password, unlike OnCreate's default call, so no backup archive
        // is written.
        await ViewModel.CreateBootableUsbAsync(backupPassword: null);
    }

    private async void OnUsbPasswordKeyDown(object sender, Microsoft.UI.Xaml.Input.KeyRoutedEventArgs e)
    {
        // Enter only starts creation while the view model reports creation is possible.
        if (e.Key is Windows.System.VirtualKey.Enter && ViewModel.CanCreateBootableUsb)
        {
            await ViewModel.CreateBootableUsbAsync();
        }
    }

    /// <summary>
    /// These two handlers set ResetState to 1 or 2; the view model decides what each value means.
    /// </summary>
    private void OnResetFormat(object sender, TappedRoutedEventArgs e) => ViewModel.ResetState = 1;
    private void OnResetReinstall(object sender, TappedRoutedEventArgs e) => ViewModel.ResetState = 2;

    private async void OnResetPassword(object sender, TappedRoutedEventArgs e)
    {
        // The unlock is started first, and WaitForUnlockAsync then waits for its result. With no
        // backup, a null result or a null RecoveryKeyHex, the handler returns without showing a
        // dialog.
        _ = ViewModel.UnlockBackupAsync(ViewModel.ResetPlainPassword);
        if (!ViewModel.ResetHasBackup
            || await ViewModel.WaitForUnlockAsync() is not { RecoveryKeyHex: { } key })
        {
            return;
        }
        await new ContentDialog
        {
            XamlRoot = XamlRoot,
            Title = "Your recovery code",
            Content = $"{key}\n\nSet a new password first (Step 2), back up your build, and tap Create the bootable USB — the code changes then.",
            CloseButtonText = "OK",
        }.ShowAsync();
    }

    private void OnUnlockBackup(object sender, TappedRoutedEventArgs e)
    {
        // The password is passed as null, which leaves the choice of password to the view model.
        _ = ViewModel.UnlockBackupAsync(null);
    }

    private async void OnUnlockPasswordKeyDown(object sender, Microsoft.UI.Xaml.Input.KeyRoutedEventArgs e)
    {
        // The Unlocking check stops repeated Enter presses from starting a second unlock while one
        // is running.
        if (e.Key is Windows.System.VirtualKey.Enter && ViewModel.NeedsPassword && !ViewModel.Unlocking)
        {
            await ViewModel.UnlockBackupAsync();
        }
    }

    private async void OnRestore(object sender, TappedRoutedEventArgs e)
    {
        // When a password is needed, the handler waits for the pending unlock, and a null result
        // skips the restore.
        if (ViewModel.NeedsPassword && await ViewModel.WaitForUnlockAsync() is null)
        {
            return;
        }
        await ViewModel.RestoreBackupAsync();
    }

    private async void OnDriveCardTapped(object sender, TappedRoutedEventArgs e)
    {
        // The card's Tag holds the drive it represents. Any other sender, or the system volume,
        // ends the handler.
        if (sender is not FrameworkElement { Tag: Privilix.Core.Packaging.UsbDrive drive }
            || ViewModel.IsSystemVolume(drive))
        {
            return;   // never destroy the system volume the OS itself is on
        }

        string operation;
        string consequence;
        // A drive without a volume goes to the large-drive format prompt instead of the typed
        // confirmation.
        if (!drive.HasVolume)
        {
            Windows.Foundation.Point? point = null;
            // point stays null when no pointer position is available.
            try { point = e.GetPosition(null); } catch { /* pressed via keyboard / automation */ }
            await ViewModel.FormatLargeDrivePromptAsync(drive, point);
            return;
        }
        // When RequestWipeAsync returns true, the label is "Remove backup from" or "Wipe". Both
        // labels reach WipeDriveAsync below, because only the exact string "Format" selects
        // FormatDriveAsync.
        if (await ViewModel.RequestWipeAsync(drive))
        {
            operation = ViewModel.HasBackup && !ViewModel.IsSigningKeyDrive(drive) ? "Remove backup from" : "Wipe";
            consequence = "removes any build backup AND erases every file on it";
        }
        else
        {
            operation = "Format";
            consequence = ViewModel.HasBackup
                ? "erases every file on it — the drive's build backup would come with it"
                : "erases every file on it";
        }
        // Must happen before ConfirmTypedAsync, which reads SelectedDrive to build its dialog.
        ViewModel.SelectedDrive = drive;
        if (!await ConfirmTypedAsync(operation, consequence))
        {
            return;
        }
        if (operation != "Format")
        {
            await ViewModel.WipeDriveAsync(drive);
        }
        else
        {
            await ViewModel.FormatDriveAsync(drive);
        }
    }

    private async void OnCancelFormat(object sender, TappedRoutedEventArgs e)
    {
        // Asks only while a format is running on a known drive. The typed token still comes from
        // SelectedDrive, not FormatDrive.
        if (ViewModel.IsFormatting && ViewModel.FormatDrive is { }
            && await ConfirmTypedAsync("Cancel format",
                "stops formatting and abandons what's on the drive — it counts as unformatted and ready for another go"))
        {
            ViewModel.CancelFormat();
        }
    }

    /// <summary>Gates destructive actions on the selected drive on typing its drive letter or disk number.</summary>
    private async Task<bool> ConfirmTypedAsync(string operation, string consequence)
    {
        // With no selected drive, the method returns false without showing anything, and every
        // caller treats that as a cancel.
        if (ViewModel.SelectedDrive is not { } drive)
        {
            return false;
        }

        // The token comes from ConfirmToken. The prompt calls it a drive letter or a disk number
        // depending on HasVolume.
        var letter = ViewModel.ConfirmToken;
        var hasVolume = drive.HasVolume;
        var box = new TextBox
        {
            PlaceholderText = letter,
            CharacterCasing = CharacterCasing.Upper,
            Width = 120,
            HorizontalAlignment = HorizontalAlignment.Left,
        };

        var dialog = new ContentDialog
        {
            XamlRoot = XamlRoot,
            Title = $"{operation} {drive.DisplayName}?",
            Content = new StackPanel
            {
                Spacing = 10,
                Children =
                {
                    new TextBlock
                    {
                        Text = $"This {consequence}. {drive.DeviceName}, "
                             + $"{Privilix.Core.Utilities.ByteFormatter.Format(drive.TotalBytes, 1)}, {drive.FileSystem}"
                        + $"{(string.IsNullOrWhiteSpace(drive.Label) ? string.Empty : $", label {drive.Label}")}.",
                        TextWrapping = TextWrapping.Wrap,
                        MaxWidth = 460,
                    },
                    new TextBlock
                    {
                        Text = $"Type the {(hasVolume ? "drive letter" : "disk number")} ({letter}) to confirm:",
                        TextWrapping = TextWrapping.Wrap,
                    },
                    box,
                },
            },
            PrimaryButtonText = operation,
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Close,
            IsPrimaryButtonEnabled = false,
        };
        // The text is trimmed and trailing colons are dropped, then it is compared without case.
        // For example, " e: " becomes "e", which matches a token of "E".
        box.TextChanged += (_, _) => dialog.IsPrimaryButtonEnabled =
            string.Equals(box.Text.Trim().TrimEnd(':'), letter, StringComparison.OrdinalIgnoreCase);

        return await dialog.ShowAsync() == ContentDialogResult.Primary;
    }

    private async void OnMore(object sender, TappedRoutedEventArgs e)
    {
        if (sender is not Button { ContextFlyout: MenuFlyout flyout })
        {
            return;
        }

        // Items are cleared on each open so the menu reflects the drives as they are now.
        flyout.Items.Clear();
        if (!ViewModel.Elevated)
        {
            AddIntent(flyout, "Display troubleshooting info",
                () => ViewModel.LaunchInvestigateAsync("usb-tools"),
                "re-sets the drives up as Agent Err keys with fresh signing keys");
        }

        // Each drive that has no volume and is not the system volume gets two format entries. Each
        // drive that has a backup and is not the system volume also gets a backup-removal entry.
        foreach (var drive in ViewModel.Drives)
        {
            if (!drive.HasVolume && !ViewModel.IsSystemVolume(drive))
            {
                AddIntent(flyout, $"Format drive {drive.DriveLetter}",
                    () => ViewModel.FormatLargeDrivePromptAsync(drive),
                    $"erases every file on the unformatted drive, {ByteFormatter.Format(drive.TotalBytes)} — enough space for Test disc images. "
                    + "Still unformatted afterwards in File Explorer? Right-click — Format → exFAT.");
                var backupNote = drive.HasBackup
                    ? "removes the drive's build backup AND erases every file on it"
                    : "erases every file on it";
                AddIntent(flyout, $"Reformat drive {drive.DriveLetter}",
                    () => ViewModel.FormatDriveAsync(drive), backupNote,
                    confirm: () => { ViewModel.SelectedDrive = drive; return ConfirmTypedAsync("Format", backupNote); });
            }

            if (!drive.HasBackup || ViewModel.IsSystemVolume(drive))
            {
                continue;
            }

            var wipeNote = ViewModel.IsSigningKeyDrive(drive)
                ? "removes Agent Err's build backup AND erases every file on it"
                : "removes the build backup AND erases every file on it";
            AddIntent(flyout, $"Remove backup from drive {drive.DriveLetter}",
                () => ViewModel.WipeDriveAsync(drive), wipeNote,
                confirm: () => { ViewModel.SelectedDrive = drive; return ConfirmTypedAsync("Remove backup from", wipeNote); });
        }

        // The rebuilt flyout is opened at the button that was tapped.
        flyout.ShowAt((FrameworkElement)sender);
    }

    private void AddIntent(MenuFlyout flyout, string text, Func<Task> onConfirm, string consequence,
        Func<Task<bool>>? confirm = null)
    {
        var item = new MenuFlyoutItem { Text = text };
        // The click handler awaits the confirmation and runs onConfirm only when it returns true.
        item.Click += async (_, _) =>
        {
            // With no confirm delegate, the default check is ConfirmIntentAsync, using the menu
            // text as its heading.
            if (await (confirm is null
                ? ConfirmIntentAsync(text, consequence)
                : confirm()))
            {
                await onConfirm();
            }
        };
        flyout.Items.Add(item);
    }

    /// <summary>Shows what an unelevated Launch will do and returns the user's answer.</summary>
    private async Task<bool> ConfirmIntentAsync(string heading, string consequence)
    {
        var answer = await new ContentDialog
        {
            XamlRoot = XamlRoot,
            Title = heading,
            Content = $"This {consequence}. You'll see a Windows prompt asking for permission — from the "
                      + $"\"{ViewModel.PublisherName}\" verification. Cancel it to go back: nothing happens without your "
                      + "say-so (exception: Display Troubleshooting Info just saves a report the way Export log does).",
            PrimaryButtonText = "Continue",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Close,
        }.ShowAsync();
        // Both Cancel and dismissing the dialog give a non-Primary result, so they count as a
        // refusal.
        return answer == ContentDialogResult.Primary;
    }
}
