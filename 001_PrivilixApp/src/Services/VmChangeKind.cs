namespace Privilix.App.Services;

/// <summary>What a <see cref="VmChangeNotice"/> reports: a VM appeared, was removed, changed state or health.</summary>
public enum VmChangeKind
{
    Created,
    Removed,
    State,
    Health,
}
