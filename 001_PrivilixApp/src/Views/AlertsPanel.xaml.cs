/*
 * A WinUI control that edits this host's Telegram alert settings through the shared AlertService.
 * It checks and submits a bot token, lists the chats the bot has seen, and adds or removes
 * destinations with a minimum severity. It also switches alerts, quiet hours and individual events
 * on or off, and can retry or forget. Status text flows through Say into MessageText and
 * MessageBrush, which raise PropertyChanged so the bindings refresh. The static helpers are
 * binding functions used by the XAML template.
 */
using System.Runtime.InteropServices;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml;
using static System.Environment;
using Windows.UI.ApplicationSettings;
using System.Linq.Expressions;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.UI.Xaml.Markup;
using Privilix.Alerts;
using Privilix.App.Controls;
using Privilix.App.Services;
using Privilix.Core;

namespace Privilix.App.Views;

/// <summary>
/// Telegram alerts for this host: connect a bot, pick the chats, choose which
/// events send a message, and send a test.
/// </summary>
public sealed partial class AlertsPanel : UserControl, INotifyPropertyChanged
{
    /// <summary>
    /// Resolved from the app's service container by a field initializer, which runs before the
    /// constructor body, so Groups can already read Alerts.Settings.
    /// </summary>
    public AlertService Alerts { get; } = App.GetService<AlertService>();

    /// <summary>
    /// Stable-ordered groups for the template. The list never changes after construction.
    /// </summary>
    public IReadOnlyList<AlertEventGroup> Groups { get; }

    /// <summary>
    /// Chats from the last successful detection, in the same order as the ChatsBox items, so
    /// OnAddChatClick can map the selected index straight into this list.
    /// </summary>
    private IReadOnlyList<TelegramChat> _detected = Array.Empty<TelegramChat>();
    private string _messageText = string.Empty;
    /// <summary>
    /// Resolved from application resources at construction; Res falls back to a gray brush if the
    /// key is missing or is not a Brush.
    /// </summary>
    private Brush _messageBrush = Res("AgtMutedBrush");
    /// <summary>
    /// True while OnLoaded pushes saved values into the controls, so SaveQuietHours ignores the
    /// change events those assignments raise.
    /// </summary>
    private bool _loading;

    public event PropertyChangedEventHandler? PropertyChanged;

    public AlertsPanel()
    {
        // GroupBy keeps the catalog's first-appearance order for both categories and items, so the
        // layout follows AlertCatalog.Host. Each toggle starts from the saved state and writes
        // changes back through SetEvent.
        Groups =
        [
            .. AlertCatalog.Host
                .GroupBy(d => d.Category)
                .Select(g => new AlertEventGroup(
                    g.Key.ToUpperInvariant(),
                    [
                        .. g.Select(d => new AlertEventToggle(
                            d,
                            Alerts.Settings.IsEventEnabled(d),
                            (key, on) => Alerts.SetEvent(key, on))),
                    ])),
        ];
        InitializeComponent();
        // Loaded can fire again when the control re-enters the visual tree, and each time OnLoaded
        // re-reads the saved settings.
        Loaded += OnLoaded;
    }

    public string PreviewFooter => MachineName + " · VM GEM · 16:42";

    public string MessageText
    {
        get => _messageText;
        // The private setter means only Say changes the message, and Set notifies only when the
        // value differs, so repeating the same text raises no event.
        private set => Set(ref _messageText, value);
    }

    public Brush MessageBrush
    {
        get => _messageBrush;
        private set => Set(ref _messageBrush, value);
    }

    // Bindings ----------------------------------------------------------

    public static Uri? ToUri(string link) =>
        Uri.TryCreate(link, UriKind.Absolute, out Uri? uri) ? uri : null;

    public static Visibility VisibleIfText(string? text) =>
        string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible;

    public static Visibility VisibleIfAny(int count) =>
        count > 0 ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// Info and any other value fall through to "Every alert".
    /// </summary>
    public static string ReceivesText(AlertSeverity min) => min switch
    {
        AlertSeverity.Critical => "Critical only",
        AlertSeverity.Warning  => "Warning and critical",
        _                      => "Every alert",
    };

    /// <summary>
    /// Info and any unlisted severity use the info brushes; SeveritySoftBrush below follows the
    /// same mapping.
    /// </summary>
    public static Brush SeverityBrush(AlertSeverity severity) => Res(severity switch
    {
        AlertSeverity.Critical => "AgtCriticalBrush",
        AlertSeverity.Warning  => "AgtCautionBrush",
        AlertSeverity.Ok       => "AgtSuccessBrush",
        _                      => "AgtInfoBrush",
    });

    public static Brush SeveritySoftBrush(AlertSeverity severity) => Res(severity switch
    {
        AlertSeverity.Critical => "AgtCriticalSoftBrush",
        AlertSeverity.Warning  => "AgtCautionSoftBrush",
        AlertSeverity.Ok       => "AgtSuccessSoftBrush",
        _                      => "AgtInfoSoftBrush",
    });

    /// <summary>
    /// Builds a one-line summary in which the pending, failed and error segments appear only when
    /// non-zero or non-empty. For example, 3 sent, no LastSentAt and 2 pending gives "3 sent in the
    /// last 24 hours · nothing sent yet · 2 waiting".
    /// </summary>
    public static string DeliveryLine(AlertDeliveryStatus status)
    {
        ArgumentNullException.ThrowIfNull(status);
        // "g" gives the short date and time in the current culture, after conversion to local
        // time.
        string sent = status.LastSentAt is { } when
            ? "last sent " + when.LocalDateTime.ToString("g")
            : "nothing sent yet";
        string line = status.SentLast24Hours + " sent in the last 24 hours · " + sent;
        if (status.Pending > 0)
        {
            line += " · " + status.Pending + " waiting";
        }
        if (status.Failed > 0)
        {
            line += " · " + status.Failed + " failed";
        }
        if (!string.IsNullOrEmpty(status.LastError))
        {
            line += " · last problem: " + status.LastError;
        }
        return line;
    }

    // Lifecycle ---------------------------------------------------------

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Set before any control assignment, because setting IsOn or SelectedTime raises the
        // toggle and picker handlers.
        _loading = true;
        QuietHours quiet = Alerts.Settings.QuietHours;
        QuietSwitch.IsOn = quiet.Enabled;
        QuietStart.SelectedTime = quiet.Start.ToTimeSpan();
        QuietEnd.SelectedTime = quiet.End.ToTimeSpan();
        // Refreshes each event toggle in case the settings changed after construction.
        foreach (AlertEventToggle toggle in Groups.SelectMany(g => g.Items))
        {
            toggle.IsOn = Alerts.Settings.IsEventEnabled(toggle.Definition);
        }
        _loading = false;
    }

    // Connecting a bot --------------------------------------------------

    private async void OnConnectClick(object sender, RoutedEventArgs e)
    {
        // Trim drops whitespace picked up when pasting, and the plausibility check rejects a
        // malformed token before any network call.
        string token = TokenBox.Password.Trim();
        if (!TelegramClient.IsPlausibleToken(token))
        {
            Say("That does not look like a bot token. It looks like 123456789:AAE…, as sent by @BotFather.", error: true);
            return;
        }

        // Disabled during the await to block a second concurrent connect; the finally block
        // re-enables the button even if ConnectAsync throws.
        ConnectButton.IsEnabled = false;
        Say("Checking the token with Telegram…");
        try
        {
            TelegramResult<TelegramBot> result = await Alerts.ConnectAsync(token);
            if (result.Ok)
            {
                // Cleared only on success, so a rejected token stays in the box for correction.
                TokenBox.Password = string.Empty;
                Say("Connected to @" + result.Value!.Username + ". Now open the bot, press Start, and click Detect chats.");
            }
            else
            {
                Say(result.Error ?? "Telegram did not accept the token.", error: true);
            }
        }
        finally
        {
            ConnectButton.IsEnabled = true;
        }
    }

    private async void OnDetectClick(object sender, RoutedEventArgs e)
    {
        Say("Asking Telegram which chats wrote to the bot…");
        TelegramResult<IReadOnlyList<TelegramChat>> result = await Alerts.DetectChatsAsync();
        if (!result.Ok)
        {
            Say(result.Error ?? "Could not read the bot's chats.", error: true);
            return;
        }

        // Replaced only on success; after a failure the previous list and the ChatsBox items stay
        // as they were.
        _detected = result.Value!;
        // Rebuilt in _detected order to keep the indexes aligned.
        ChatsBox.Items.Clear();
        foreach (TelegramChat chat in _detected)
        {
            ChatsBox.Items.Add(chat.Display);
        }
        if (_detected.Count == 0)
        {
            Say("No chats yet. Open the bot in Telegram and press Start (or write in the group where you added it), then detect again.", error: true);
            return;
        }
        // Preselects the first chat so Add works without another click.
        ChatsBox.SelectedIndex = 0;
        Say($"Found {_detected.Count} chat(s). Pick one and click Add.");
    }

    private void OnAddChatClick(object sender, RoutedEventArgs e)
    {
        // Rejects both no selection (-1) and an index beyond the current list.
        if (ChatsBox.SelectedIndex < 0 || ChatsBox.SelectedIndex >= _detected.Count)
        {
            Say("Detect chats first, then pick one.", error: true);
            return;
        }

        TelegramChat chat = _detected[ChatsBox.SelectedIndex];
        // Index 1 maps to Warning, 2 to Critical, and 0 or any other value, including -1, to Info.
        AlertSeverity min = SeverityBox.SelectedIndex switch { 1 => AlertSeverity.Warning, 2 => AlertSeverity.Critical, _ => AlertSeverity.Info };
        Alerts.AddDestination(new AlertDestination { ChatId = chat.Id, Title = chat.Title, MinSeverity = min });
        // Adding a destination also switches alerts on if they were off.
        if (!Alerts.Settings.Enabled)
        {
            Alerts.SetEnabled(true);
        }
        Say(chat.Title + " will receive alerts. Click Send test to check.");
    }

    private async void OnTestClick(object sender, RoutedEventArgs e)
    {
        // The button's Tag carries the destination's chat id; a missing tag or an unknown id
        // returns silently.
        if ((sender as FrameworkElement)?.Tag is not string chatId)
        {
            return;
        }
        AlertDestination? destination = Alerts.Settings.Destinations.FirstOrDefault(d => d.ChatId == chatId);
        if (destination is null)
        {
            return;
        }

        Say("Sending a test to " + destination.Title + "…");
        TelegramResult<long> result = await Alerts.SendTestAsync(destination);
        if (result.Ok)
        {
            Say("Test sent to " + destination.Title + ". Check Telegram.");
        }
        else
        {
            Say(result.Error ?? "Telegram did not accept the message.", error: true);
        }
    }

    private void OnRemoveClick(object sender, RoutedEventArgs e)
    {
        if ((sender as FrameworkElement)?.Tag is string chatId)
        {
            Alerts.RemoveDestination(chatId);
            Say("Chat removed.");
        }
    }

    // Switches ----------------------------------------------------------

    private void OnEnabledToggled(object sender, RoutedEventArgs e)
    {
        // Acts only when the switch differs from the saved setting, so an event that leaves them
        // equal saves nothing and shows no message.
        if (EnabledSwitch.IsOn != Alerts.Settings.Enabled)
        {
            Alerts.SetEnabled(EnabledSwitch.IsOn);
            Say(EnabledSwitch.IsOn ? "Alerts are on." : "Alerts are paused. Nothing is queued while they are off.");
        }
    }

    private void OnQuietToggled(object sender, RoutedEventArgs e) => SaveQuietHours();

    private void OnQuietChanged(TimePicker sender, TimePickerSelectedValueChangedEventArgs args) => SaveQuietHours();

    private void SaveQuietHours()
    {
        if (_loading)
        {
            return;
        }
        // A cleared picker falls back to 22:00 for the start and 07:00 for the end.
        TimeOnly start = TimeOnly.FromTimeSpan(QuietStart.SelectedTime ?? TimeSpan.FromHours(22));
        TimeOnly end = TimeOnly.FromTimeSpan(QuietEnd.SelectedTime ?? TimeSpan.FromHours(7));
        // Every change saves the whole QuietHours record, with the current switch and both times.
        Alerts.SetQuietHours(new QuietHours(QuietSwitch.IsOn, start, end));
    }

    private async void OnRetryClick(object sender, RoutedEventArgs e)
    {
        int requeued = await Alerts.RetryAsync();
        // Zero requeued alerts gets its own message instead of "0 alert(s)".
        Say(requeued == 0 ? "Nothing to retry." : requeued + " alert(s) queued again.");
    }

    private async void OnForgetClick(object sender, RoutedEventArgs e)
    {
        // XamlRoot must be set for a ContentDialog in WinUI 3. Close is the default button, so
        // pressing Enter cancels.
        ContentDialog dialog = new()
        {
            XamlRoot = XamlRoot,
            Title = "Disconnect the Telegram bot?",
            Content = "The token and chats are removed from this host. Alerts already queued are dropped when they expire. The bot itself keeps existing in Telegram.",
            PrimaryButtonText = "Disconnect",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Close,
        };
        if (await dialog.ShowAsync() == ContentDialogResult.Primary)
        {
            // Runs only on the Primary button; Cancel or dismissing the dialog leaves the settings
            // as they were.
            Alerts.Forget();
            Say("Disconnected.");
        }
    }

    // Small helpers -----------------------------------------------------

    private void Say(string text, bool error = false)
    {
        MessageText = text;
        // Errors use the critical brush and everything else uses the muted one.
        MessageBrush = Res(error ? "AgtCriticalBrush" : "AgtMutedBrush");
    }

    private void Set<T>(ref T field, T value, [CallerMemberName] string? name = null)
    {
        if (!EqualityComparer<T>.Default.Equals(field, value))
        {
            field = value;
            // CallerMemberName supplies the calling property's name, MessageText or MessageBrush,
            // so the binding for that property refreshes.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    private static Brush Res(string key) =>
        Application.Current.Resources[key] as Brush ?? new SolidColorBrush(Microsoft.UI.Colors.Gray);
}
