/*
 * Defines a daily quiet window that can be disabled, and tests whether a time falls inside it.
 */
namespace Privilix.Alerts;

public sealed record QuietHours(bool Enabled, TimeOnly Start, TimeOnly End)
{
    public static QuietHours Default { get; } = new(
        Enabled: false,
        Start: new TimeOnly(22, 0),
        End: new TimeOnly(7, 0));

    public bool Contains(TimeOnly time)
    {
        if (!Enabled || Start == End)
        {
            return false;
        }

        // When Start is after End, the window wraps midnight: 22:00 to 07:00 contains 23:00 and
        // 06:59 but not 07:00.
        return Start < End
            ? time >= Start && time < End
            : time >= Start || time < End;
    }
}
