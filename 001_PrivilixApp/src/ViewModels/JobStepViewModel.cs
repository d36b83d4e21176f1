using CommunityToolkit.Mvvm.ComponentModel;
using Privilix.Core.Jobs;

namespace Privilix.App.ViewModels;

public enum StepState
{
    Pending,
    Active,
    Done,
    Failed,
}

/// <summary>A line of the job's log; Plain is ordinary output.</summary>
public enum LogKind
{
    Plain,
    Info,
    Ok,
    Warn,
    Error,
    // The jobs page's name for Ok.
    Success = Ok,
}

/// <summary>One numbered step of a job (Preflight, Copy, Verify…) and its state.</summary>
public sealed partial class JobStepViewModel : ObservableObject
{
    public JobStepViewModel(int number, string title, string glyph, JobPhase phase)
    {
        Number = number;
        Title = title;
        Glyph = glyph;
        Phase = phase;
    }

    public int Number { get; }

    public string Title { get; }

    public string Glyph { get; }

    public JobPhase Phase { get; }

    [ObservableProperty]
    public partial StepState State { get; set; }

    /// <summary>How long the step took, once done.</summary>
    [ObservableProperty]
    public partial string TimeText { get; set; } = string.Empty;
}
