namespace Privilix.App.Controls.Mission;

/// <summary>What the reactor gauge shows: the kind of work in progress, or that it stopped or completed.</summary>
public enum GaugeMode
{
    Stopped,
    Copy,
    Verify,
    Erase,
    Complete,
}
