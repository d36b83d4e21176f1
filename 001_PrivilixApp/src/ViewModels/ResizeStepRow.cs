using Privilix.Core.DiskResize;

using CommunityToolkit.Mvvm.ComponentModel;

namespace Privilix.App.ViewModels;

/// <summary>One step of the "Extend <c>/data</c> on the target VM" plan in the
/// resize dialog.</summary>
public sealed partial class ResizeStepRow : ObservableObject
{
    public ResizeStepRow(DiskResizeStep step, string text)
    {
        Step = step;
        Text = text;
    }

    public DiskResizeStep Step { get; }
    public string Text { get; }

    /// <summary>
    /// State also notifies HasPercent, so a finished or failed step drops its bar.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasPercent))]
    private DiskResizeStepState _state = DiskResizeStepState.Pending;

    [ObservableProperty]
    private string _detail = string.Empty;

    /// <summary>Live progress 0..100 for streaming steps. <c>-1</c> means "no
    /// progress reported yet".</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasPercent))]
    private int _percent = -1;

    /// <summary>
    /// The bar hides once the step leaves Running, even though Percent keeps its last value.
    /// </summary>
    public bool HasPercent => Percent >= 0 && State == DiskResizeStepState.Running;
}
