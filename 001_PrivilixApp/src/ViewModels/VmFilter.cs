namespace Privilix.App.ViewModels;

/// <summary>The VM list's state filter; the order is the filter selector's.</summary>
public enum VmFilter
{
    All,
    Running,
    Off,
    Other,
}
