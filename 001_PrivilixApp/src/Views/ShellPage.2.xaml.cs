using System;
using System.Linq;
using System.Threading.Tasks;
using Privilix.App.Helpers;
using Privilix.App.Services;
using Privilix.App.ViewModels;
using Privilix.Core.Models;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;

namespace Privilix.App.Views;

/// <summary>
/// The application shell: fixed title bar, left navigation, top bar (VM count,
/// search, jobs) and the content frame. Navigation within the content frame is
/// owned by <see cref="NavigationService"/>.
/// </summary>
public sealed partial class ShellPage : Page
{
    private readonly NavigationService _navigation;

    /// <summary>Background jobs surfaced by the top-bar progress indicator.</summary>
    public JobService Jobs { get; } = App.GetService<JobService>();

    /// <summary>Hypervisor platform — health chip, update banner and activation source.</summary>
    public PlatformService Platform { get; } = App.GetService<PlatformService>();

    public ShellPage()
    {
        ViewModel = App.GetService<ShellViewModel>();
        _navigation = App.GetService<NavigationService>();
        InitializeComponent();

        // Atlas supplies its own themed host column, so drop the stock pane
        // header/footer chrome but keep the collapse control.
        if (App.GetService<ThemeService>().IsAtlas)
        {
            Nav.PaneDisplayMode = NavigationViewPaneDisplayMode.LeftCompact;
            Nav.PaneHeader = null;
            Nav.PaneFooter = null;
            Nav.IsPaneToggleButtonVisible = true;
        }

        _navigation.Attach(ContentFrame);
        _navigation.Navigated += OnNavigated;
        // The frame is attached and OnNavigated subscribed first, so this initial NavigateTo lands
        // in ContentFrame and also syncs the pane selection.
        Loaded += (_, _) => _navigation.NavigateTo(_navigation.CurrentKey);
        Unloaded += (_, _) => _navigation.Navigated -= OnNavigated;

        // Destructive-confirm delegate: the view owns the XamlRoot, the service doesn't.
        App.GetService<VmInventoryService>().ConfirmAsync = ConfirmDestructiveAsync;
    }

    /// <summary>A standard destructive-action confirm dialog (Remove / Detach / Revert).</summary>
    private async Task<bool> ConfirmDestructiveAsync(string title, string message, string confirmText)
    {
        // Without a XamlRoot the page is not in a visual tree and no dialog can be shown, so the
        // action counts as declined.
        if (XamlRoot is null) return false;
        // Close is the default button, so pressing Enter cancels; confirming takes a deliberate
        // click on the primary button.
        var dialog = new ContentDialog
        {
            XamlRoot = XamlRoot,
            Title = title,
            Content = new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, MaxWidth = 420 },
            PrimaryButtonText = confirmText,
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Close,
        };
        // Only the primary button confirms; Cancel, Escape or any other dismissal returns false.
        return await dialog.ShowAsync() == ContentDialogResult.Primary;
    }

    public ShellViewModel ViewModel { get; }

    private void OnLicenseChipClick(object sender, RoutedEventArgs e)
        => App.GetService<NavigationService>().NavigateTo("settings");

    public UIElement? TitleBarDragRegionElement => TitleBarDragRegion;

    /// <summary>Initials shown in the custom sidebar's host tile.</summary>
    public string HostInitials
    {
        get
        {
            var name = ViewModel.HostName;
            // Examples: "hv01" gives "HV", "a" gives "A", and an empty name gives an empty tile.
            return name.Length < 2 ? name.ToUpperInvariant() : name[..2].ToUpperInvariant();
        }
    }

    private void OnNavSelectionChanged(NavigationView sender, NavigationViewSelectionChangedEventArgs args)
    {
        if (args.IsSettingsSelected)
        {
            _navigation.NavigateTo("settings");
            return;
        }
        if (args.SelectedItem is NavigationViewItem item && item.Tag is string key)
            _navigation.NavigateTo(key);
    }

    private void OnNavigated(object? sender, string key)
    {
        // The update banner is hidden on Settings.
        UpdateBanner.Visibility = key == "settings" ? Visibility.Collapsed : Visibility.Visible;
        if (key == "settings")
        {
            // Keeps the pane highlight in step when Settings is reached from elsewhere, such as
            // the license or update chip.
            Nav.SelectedItem = Nav.SettingsItem;
        }
        else
        {
            var item = Nav.MenuItems.OfType<NavigationViewItem>()
                .FirstOrDefault(i => string.Equals(i.Tag as string, key, StringComparison.OrdinalIgnoreCase));
            // Matching is case-insensitive, and an unmatched key leaves the selection alone.
            // Assigning only on change avoids a redundant SelectionChanged and the NavigateTo it
            // would trigger.
            if (item is not null && !ReferenceEquals(Nav.SelectedItem, item))
                Nav.SelectedItem = item;
        }
    }

    private void OnJobsClick(object sender, RoutedEventArgs e) => _navigation.NavigateTo("jobs");

    /// <summary>Global search jumps to the VMs page with the query applied.</summary>
    private void OnSearchSubmitted(AutoSuggestBox sender, AutoSuggestBoxQuerySubmittedEventArgs args)
    {
        var q = args.QueryText?.Trim();
        // A null, empty or whitespace-only query changes neither the VM search text nor the page.
        if (string.IsNullOrEmpty(q)) return;
        App.GetService<VirtualMachinesViewModel>().SearchText = q;
        _navigation.NavigateTo("vms");
    }

    private async void OnInstallUpdateClick(object sender, RoutedEventArgs e)
        => await Platform.PromptInstallAsync(XamlRoot);
}
