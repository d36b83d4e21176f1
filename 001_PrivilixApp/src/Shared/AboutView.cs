// Written for this app in place of the maker's shared About library, which is not served: only the
// members AboutPage uses. A plain view built in code: product, version, tagline, what's new,
// licence, device details, an update check, privacy and the components with their links.
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.UI;

namespace BelviRa.Shared;

/// <summary>An outside component the app ships with, its licence and where it lives.</summary>
public sealed record AboutComponent(string Name, string Licence, string Url, string Purpose);

/// <summary>What the About view shows. The delegates are read each time the view shows or refreshes.</summary>
public sealed class AboutInfo
{
    public string Product { get; init; } = string.Empty;
    public string Version { get; init; } = string.Empty;
    public string Tagline { get; init; } = string.Empty;

    /// <summary>Relative to the app folder.</summary>
    public string IconPath { get; init; } = string.Empty;

    public Color Accent { get; init; }
    public Color AccentOnDark { get; init; }
    public IReadOnlyList<string> WhatsNew { get; init; } = [];
    public Func<string>? Licence { get; init; }
    public IReadOnlyList<string> Privacy { get; init; } = [];
    public IReadOnlyList<AboutComponent> Components { get; init; } = [];

    /// <summary>Runs a check and returns the line to show.</summary>
    public Func<Task<string>>? CheckForUpdates { get; init; }

    public Func<IEnumerable<string>>? Details { get; init; }
}

/// <summary>The About screen's content for <see cref="AboutInfo"/>.</summary>
public sealed partial class AboutView : UserControl
{
    private readonly AboutInfo _info;
    private readonly TextBlock _licence = Line(string.Empty);
    private readonly StackPanel _details = new() { Spacing = 2 };
    private readonly TextBlock _updateResult = Line(string.Empty);
    private readonly TextBlock _title;

    public AboutView(AboutInfo info, bool showVersionHistory = false)
    {
        _info = info ?? throw new ArgumentNullException(nameof(info));
        var panel = new StackPanel { Spacing = 8, Padding = new Thickness(24), MaxWidth = 900, HorizontalAlignment = HorizontalAlignment.Left };

        var header = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 16 };
        var icon = Path.Combine(AppContext.BaseDirectory, info.IconPath);
        if (info.IconPath.Length > 0 && File.Exists(icon))
            header.Children.Add(new Image { Source = new BitmapImage(new Uri(icon)), Width = 64, Height = 64 });
        _title = new TextBlock { Text = info.Product, FontSize = 28, FontWeight = FontWeights.SemiBold };
        header.Children.Add(new StackPanel { Children = { _title, Line("Version " + info.Version) } });
        panel.Children.Add(header);
        panel.Children.Add(Line(info.Tagline));

        if (showVersionHistory && info.WhatsNew.Count > 0)
            Section(panel, "What's new", info.WhatsNew);

        panel.Children.Add(Heading("Licence"));
        panel.Children.Add(_licence);
        panel.Children.Add(_details);

        if (info.CheckForUpdates is not null)
        {
            var check = new Button { Content = "Check for updates" };
            check.Click += OnCheckClick;
            panel.Children.Add(new StackPanel { Orientation = Orientation.Horizontal, Spacing = 12, Children = { check, _updateResult } });
        }

        if (info.Privacy.Count > 0)
            Section(panel, "Privacy", info.Privacy);

        if (info.Components.Count > 0)
        {
            panel.Children.Add(Heading("Components"));
            foreach (var component in info.Components)
            {
                var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
                row.Children.Add(Uri.TryCreate(component.Url, UriKind.Absolute, out var uri)
                    ? new HyperlinkButton { Content = component.Name, NavigateUri = uri, Padding = new Thickness(0) }
                    : Line(component.Name));
                row.Children.Add(Line(component.Licence + " · " + component.Purpose));
                panel.Children.Add(row);
            }
        }

        Content = new ScrollViewer { Content = panel };
        Loaded += (_, _) => Refresh();
        ActualThemeChanged += (_, _) => Paint();
    }

    /// <summary>Reads the licence and details again and paints the accent for the current theme.</summary>
    public void Refresh()
    {
        _licence.Text = _info.Licence?.Invoke() ?? string.Empty;
        _details.Children.Clear();
        foreach (var line in _info.Details?.Invoke() ?? [])
            _details.Children.Add(Line(line));
        Paint();
    }

    private void Paint() =>
        _title.Foreground = new SolidColorBrush(ActualTheme == ElementTheme.Dark ? _info.AccentOnDark : _info.Accent);

    private async void OnCheckClick(object sender, RoutedEventArgs e)
    {
        var button = (Button)sender;
        button.IsEnabled = false;
        _updateResult.Text = "Checking…";
        try
        {
            _updateResult.Text = await _info.CheckForUpdates!();
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or IOException)
        {
            _updateResult.Text = "The check failed: " + ex.Message;
        }
        finally
        {
            button.IsEnabled = true;
        }
        Refresh();
    }

    private static void Section(StackPanel panel, string title, IEnumerable<string> lines)
    {
        panel.Children.Add(Heading(title));
        foreach (var line in lines)
            panel.Children.Add(Line("• " + line));
    }

    private static TextBlock Heading(string text) =>
        new() { Text = text, FontSize = 18, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 12, 0, 0) };

    private static TextBlock Line(string text) => new() { Text = text, TextWrapping = TextWrapping.Wrap };
}
