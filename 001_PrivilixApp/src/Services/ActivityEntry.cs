namespace Privilix.App.Services;

public enum ActivityKind
{
    Info,
    Success,
    Warning,
    Error,
}

/// <summary>One line of the activity feed; Repeat counts coalesced repeats of the same event.</summary>
public sealed record ActivityEntry(DateTimeOffset Timestamp, string Icon, string Text, ActivityKind Kind, int Repeat);
