using Microsoft.UI.Xaml.Controls;

namespace Privilix.App.Services;

/// <summary>
/// Moves the shell's frame between pages by key. A key may be set before the frame is attached;
/// the shell shows it once loaded. A key whose page is not in this build is kept but not shown.
/// </summary>
public sealed class NavigationService
{
    private static readonly Dictionary<string, string> Pages = new(StringComparer.OrdinalIgnoreCase)
    {
        ["dashboard"] = "DashboardPage",
        ["vms"] = "VirtualMachinesPage",
        ["jobs"] = "JobsPage",
        ["usblab"] = "UsbLabPage",
        ["updates"] = "UpdatesPage",
        ["settings"] = "SettingsPage",
        ["torrents"] = "TorrentsPage",
        ["storage"] = "StoragePage",
        ["atlas"] = "SystemAtlasPage",
        ["about"] = "AboutPage",
    };

    private Frame? _frame;

    public string CurrentKey { get; private set; } = "dashboard";

    /// <summary>Raised with the key after the frame has shown its page.</summary>
    public event EventHandler<string>? Navigated;

    public void Attach(Frame frame) => _frame = frame;

    public void NavigateTo(string key, object? parameter = null)
    {
        ArgumentException.ThrowIfNullOrEmpty(key);
        if (!Pages.TryGetValue(key, out var name))
            return;
        CurrentKey = key.ToLowerInvariant();
        var page = typeof(NavigationService).Assembly.GetType("Privilix.App.Views." + name);
        if (_frame is null || page is null)
            return;
        // The page already on screen is not stacked again unless it is handed something new.
        if (_frame.Content?.GetType() != page || parameter is not null)
            _frame.Navigate(page, parameter);
        Navigated?.Invoke(this, CurrentKey);
    }
}
