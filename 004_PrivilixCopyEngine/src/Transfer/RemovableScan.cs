namespace Privilix.CopyEngine.Transfer;

/// <summary>The drives a scan found, plus the ones that are present but didn't answer.</summary>
public sealed record RemovableScan(
    IReadOnlyList<RemovableDrive> Drives,
    IReadOnlyList<string> NotResponding);
