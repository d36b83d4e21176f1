using Microsoft.UI.Xaml.Controls;

namespace Privilix.App.Services;

/// <summary>
/// Moves the shell's frame between pages by key. A key may be set before the frame is attached;
/// the shell shows it once loaded.
/// </summary>
public sealed class NavigationService
{
    private static readonly Dictionary<string, Type> Pages = new(StringComparer.OrdinalIgnoreCase)
    {
        ["dashboard"] = typeof(Views.DashboardPage),
        ["vms"] = typeof(Views.VirtualMachinesPage),
        ["jobs"] = typeof(Views.JobsPage),
        ["usblab"] = typeof(Views.UsbLabPage),
        ["updates"] = typeof(Views.UpdatesPage),
        ["settings"] = typeof(Views.SettingsPage),
        ["torrents"] = typeof(Views.TorrentsPage),
        ["storage"] = typeof(Views.StoragePage),
        ["atlas"] = typeof(Views.SystemAtlasPage),
        ["about"] = typeof(Views.AboutPage),
    };

    private Frame? _frame;

    public string CurrentKey { get; private set; } = "dashboard";

    /// <summary>Raised with the key after the frame has shown its page.</summary>
    public event EventHandler<string>? Navigated;

    public void Attach(Frame frame) => _frame = frame;

    public void NavigateTo(string key, object? parameter = null)
    {
        ArgumentException.ThrowIfNullOrEmpty(key);
        if (!Pages.TryGetValue(key, out var page))
            return;
        CurrentKey = key.ToLowerInvariant();
        if (_frame is null)
            return;
        // The page already on screen is not stacked again unless it is handed something new.
        if (_frame.Content?.GetType() != page || parameter is not null)
            _frame.Navigate(page, parameter);
        Navigated?.Invoke(this, CurrentKey);
    }
}
