/*
 * Checks that a sustained-threshold alert fires once, only after readings stay at or above the
 * upper line for the full hold time, then stays latched until a reading falls below the lower
 * line.
 */
using Privilix.Alerts;

namespace Privilix.Tests.Alerts;

public sealed class SustainedThresholdTests
{
    [Fact]
    public void FiresOnceAfterTheBreachHoldsAndRearmsOnlyBelowTheLowerLine()
    {
        var cpu = new SustainedThreshold(90, 80, TimeSpan.FromMinutes(5));
        var t = new DateTimeOffset(2026, 5, 19, 12, 0, 0, TimeSpan.Zero);

        Assert.False(cpu.Observe(95, t));
        Assert.False(cpu.Observe(70, t.AddMinutes(3)));            // a dip breaks continuity
        Assert.False(cpu.Observe(91, t.AddMinutes(4)));
        Assert.False(cpu.Observe(97, t.AddMinutes(8)));
        // Trace: the run restarts at minute 4 because the 70 at minute 3 broke it. The 93 at
        // minute 9 is five minutes in, so it fires. Peak reports 97, the highest reading of that
        // run.
        Assert.True(cpu.Observe(93, t.AddMinutes(9)));
        Assert.Equal(97, cpu.Peak);
        Assert.False(cpu.Observe(99, t.AddMinutes(20)));           // latched
        Assert.False(cpu.Observe(85, t.AddMinutes(21)));           // not below rearm
        Assert.False(cpu.Observe(95, t.AddMinutes(22)));
        Assert.False(cpu.Observe(79, t.AddMinutes(23)));           // rearmed
        Assert.False(cpu.Observe(95, t.AddMinutes(24)));
        // The reading at minute 24 starts a fresh run after the rearm, and minute 29 completes its
        // five minutes.
        Assert.True(cpu.Observe(95, t.AddMinutes(29)));
    }
}
