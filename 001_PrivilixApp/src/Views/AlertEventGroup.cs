using System.ComponentModel;
using Microsoft.UI.Xaml.Media;
using Privilix.Alerts;

namespace Privilix.App.Views;

/// <summary>One category of the alert catalogue in the alerts panel: its caption and its events.</summary>
public sealed record AlertEventGroup(string Caption, IReadOnlyList<AlertEventToggle> Items);

/// <summary>
/// One event's check box in the alerts panel. A change of <see cref="IsOn"/> is saved through
/// <c>onChanged</c>; setting the value it already has saves nothing.
/// </summary>
public sealed class AlertEventToggle(AlertEventDefinition definition, bool isOn, Action<string, bool> onChanged)
    : INotifyPropertyChanged
{
    private bool _isOn = isOn;

    public event PropertyChangedEventHandler? PropertyChanged;

    public AlertEventDefinition Definition { get; } = definition;

    /// <summary>The event's severity colour, the same as the panel's chat badges.</summary>
    public Brush Mark => AlertsPanel.SeverityBrush(Definition.Severity);

    public bool IsOn
    {
        get => _isOn;
        set
        {
            if (_isOn == value)
                return;
            _isOn = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsOn)));
            onChanged(Definition.Key, value);
        }
    }
}
