using Privilix.Core.Renaming;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Privilix.App.ViewModels;

/// <summary>One line of the rename's live checklist: a step, a status and how far it got.</summary>
public sealed partial class RenameStepRow : ObservableObject
{
    /// <param name="step">The step, or <see langword="null"/> for a line that is not a step.</param>
    /// <param name="title">The line text.</param>
    public RenameStepRow(RenameStep? step, string title)
    {
        // A null step is a line that is not a step, so a handler matching steps skips it.
        Step = step;
        Title = title;
    }

    /// <summary>The step itself, so a handler can recognise one.</summary>
    public RenameStep? Step { get; }

    /// <summary>The line text the user sees.</summary>
    public string Title { get; }

    /// <summary>Where this step was at or how it came out.</summary>
    [ObservableProperty]
    private RenameStepState _state;

    /// <summary>The second line under each step: the path being worked on, or the error.</summary>
    [ObservableProperty]
    private string _detail = string.Empty;

    /// <summary>How far this step has got.</summary>
    [ObservableProperty]
    private double _fraction;
}
