using Privilix.App.Services;
using Privilix.App.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media.Imaging;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Privilix.App.Views;

/// <summary>
/// Frames child pages with a command shelf and navigation: brand mark, global search,
/// mode, license and update chips, the jobs button and the host avatar.
/// </summary>
public sealed partial class ShellPage : Page
{
    public JobService Jobs { get; } = App.GetService<JobService>();
    public PlatformService Platform { get; } = App.GetService<PlatformService>();
    private readonly NavigationService _navigation;
    private bool _updatePopupOpen;

    public ShellPage()
    {
        ViewModel = App.GetService<ShellViewModel>();
        _navigation = App.GetService<NavigationService>();
        InitializeComponent();

        var icoPath = Path.Combine(AppContext.BaseDirectory, "Assets", "Privilix-256.png");
        // If the asset is missing, the brand image stays empty instead of failing.
        if (File.Exists(icoPath))
        {
            BrandMark.Source = new BitmapImage(new Uri(icoPath));
        }

        // Atlas collapses the pane to a compact rail without pane header or footer.
        if (App.GetService<ThemeService>().IsAtlas)
        {
            Nav.PaneDisplayMode = NavigationViewPaneDisplayMode.LeftCompact;
            Nav.PaneHeader = null;
            Nav.PaneFooter = null;
            Nav.IsPaneToggleButtonVisible = true;
        }

        _navigation.Attach(ContentFrame);
        _navigation.Navigated += OnNavigated;
        Loaded += (_, _) =>
        {
            // Shows the page already current in the navigation service once the frame is attached
            // and on screen.
            _navigation.NavigateTo(_navigation.CurrentKey);
            // The Platform handler is added on Loaded and removed on Unloaded, so it only runs
            // while the shell is in the tree.
            Platform.PropertyChanged += OnPlatformChanged;
            ShowUpdatePopupIfNew();
        };
        Unloaded += (_, _) =>
        {
            _navigation.Navigated -= OnNavigated;
            Platform.PropertyChanged -= OnPlatformChanged;
        };

        // VM inventory deletes confirm through a dialog on the shell's XamlRoot.
        App.GetService<VmInventoryService>().ConfirmAsync = ConfirmDestructiveAsync;
    }

    /// <summary>Asks before a destructive action; false when there is no XamlRoot to show the dialog on.</summary>
    private async Task<bool> ConfirmDestructiveAsync(string title, string message, string confirmText)
    {
        // With no surface to ask on, the answer is treated as a refusal, so nothing is deleted.
        if (XamlRoot is null)
        {
            return false;
        }
        // Close is the default button, so pressing Enter cancels rather than confirms.
        var dialog = new ContentDialog
        {
            XamlRoot = XamlRoot,
            Title = title,
            Content = new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, MaxWidth = 420 },
            PrimaryButtonText = confirmText,
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Close,
        };
        return await dialog.ShowAsync() == ContentDialogResult.Primary;
    }

    public ShellViewModel ViewModel { get; }

    /// <summary>Profile chip opens Settings.</summary>
    private void OnLicenseChipClick(object sender, RoutedEventArgs e) =>
        App.GetService<NavigationService>().NavigateTo("settings");

    public UIElement TitleBarDragRegionElement => TitleBarDragRegion;

    /// <summary>The first two letters of the host name for the profile avatar ("Admin" -> "AD").</summary>
    public string HostInitials
    {
        get
        {
            var name = ViewModel.HostName;
            // "Admin" gives "AD", "x" gives "X", and an empty name gives "".
            return name.Length >= 2 ? name[..2].ToUpperInvariant() : name.ToUpperInvariant();
        }
    }

    /// <summary>Navigates to the page behind the selected nav entry.</summary>
    private void OnNavSelectionChanged(NavigationView sender, NavigationViewSelectionChangedEventArgs args)
    {
        if (args.IsSettingsSelected)
        {
            _navigation.NavigateTo("settings");
            return;
        }
        if (args.SelectedItem is NavigationViewItem { Tag: string key })
        {
            _navigation.NavigateTo(key);
        }
    }

    /// <summary>Reflects the navigated page: highlight its nav entry, hide the updates banner on Settings and Updates.</summary>
    private void OnNavigated(object? sender, string key)
    {
        // These pages carry their own update controls.
        UpdateBanner.Visibility = key is "settings" or "updates" ? Visibility.Collapsed : Visibility.Visible;

        if (key == "settings")
        {
            Nav.SelectedItem = Nav.SettingsItem;
            return;
        }
        var match = Nav.MenuItems.Concat(Nav.FooterMenuItems)
            .OfType<NavigationViewItem>()
            .FirstOrDefault(i => string.Equals(i.Tag as string, key, StringComparison.OrdinalIgnoreCase));
        // Setting SelectedItem raises SelectionChanged, which navigates again. Assigning only on a
        // change stops the loop. A page without an entry clears the selection, so any entry can be
        // clicked again.
        if (Nav.SelectedItem != match)
        {
            Nav.SelectedItem = match;
        }
    }

    /// <summary>Opens the Jobs page.</summary>
    private void OnJobsClick(object sender, RoutedEventArgs e) =>
        _navigation.NavigateTo("jobs");

    /// <summary>Updates-shelf tooltip: the call to action when a download waits, plain help otherwise.</summary>
    public static string UpdatesTip(bool hasNew, string version)
        => hasNew ? $"VM GEM {version} is available" : "Check for, download and install VM GEM updates";

    private void OnPlatformChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "UpdateState")
        {
            ShowUpdatePopupIfNew();
        }
    }

    /// <summary>A newer build was found: offer it once per version.</summary>
    private async void ShowUpdatePopupIfNew()
    {
        // Without a XamlRoot, nothing is shown or marked, so the offer is retried on the next
        // UpdateState change or Loaded.
        if (_updatePopupOpen || !Platform.HasNewUpdate || XamlRoot is null)
        {
            return;
        }
        var version = Platform.NewVersion;
        if (UpdatePopupMemory.WasShown(version))
        {
            return;    // answered before: the sidebar mark and Settings still carry it
        }
        // Blocks a second dialog when UpdateState changes while this one is open. WinUI allows
        // only one ContentDialog open at a time.
        _updatePopupOpen = true;
        try
        {
            // ShowAsync is started before MarkShown, so the version is recorded as soon as the
            // dialog is up. Closing the app without answering still counts as shown. If ShowAsync
            // throws here, the version is never marked and the offer can come again.
            var showing = new UpdateDialog { XamlRoot = XamlRoot }.ShowAsync();
            UpdatePopupMemory.MarkShown(version);
            var result = await showing;
            if (result == ContentDialogResult.Primary)
            {
                await Platform.PromptInstallAsync(XamlRoot, false);
            }
            else if (result == ContentDialogResult.Secondary)
            {
                _navigation.NavigateTo("updates");
            }
        }
        catch (COMException)
        {
            // XamlRoot lost during navigation: the offer is dropped
        }
        finally
        {
            _updatePopupOpen = false;
        }
    }

    /// <summary>Global search: go to the VMs catalog with the query applied.</summary>
    private void OnSearchSubmitted(AutoSuggestBox sender, AutoSuggestBoxQuerySubmittedEventArgs args)
    {
        var q = args.QueryText?.Trim();
        // A query of only spaces trims to empty and does nothing.
        if (string.IsNullOrEmpty(q))
        {
            return;
        }
        App.GetService<VirtualMachinesViewModel>().SearchText = q;
        _navigation.NavigateTo("vms");
    }

    /// <summary>Install the downloaded update.</summary>
    private async void OnInstallUpdateClick(object sender, RoutedEventArgs e)
    {
        await Platform.PromptInstallAsync(XamlRoot, true);
    }
}
