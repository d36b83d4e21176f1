using System;
using System.Collections.Generic;
using System.Linq;
using Privilix.Core.Models;

namespace Privilix.Core.ClockSync;

/// <summary>
/// Chooses what to do and describes it. Kept free of any WMI call and any call to
/// the host clock, so the decision and the words can be tested without a Hyper-V
/// host. Nothing here touches a machine.
/// </summary>
public static class ClockSyncPlanner
{
    /// <summary>
    /// What to do about one machine, given what it is doing and whether its time
    /// synchronization switch is on.
    ///
    /// <paramref name="mode"/> matters only for a machine that is running or paused:
    /// <see cref="ClockSyncMode.Rearm"/> (plain "sync now") sets the clock while it
    /// runs and leaves it running; <see cref="ClockSyncMode.SaveAndStart"/> saves and
    /// starts it, pausing a paused machine again.
    ///
    /// <paramref name="serviceEnabled"/> is null when it could not be read; the
    /// sensible fallback then is to try the set-value path and say what happened.
    /// </summary>
    public static ClockSyncAction PlanFor(VmState state, bool? serviceEnabled, ClockSyncMode mode = ClockSyncMode.Rearm)
    {
        // This is tested before anything else, so mode and the service flag are ignored for a
        // machine that is changing state.
        if (state.IsTransitional())
            return ClockSyncAction.Wait;

        // Only an explicit false counts as off. Null, meaning unreadable, is treated as on, so a
        // running machine gets SetNow rather than EnableAndSetNow.
        var off = serviceEnabled == false;
        var save = mode == ClockSyncMode.SaveAndStart;
        // The arms are tried in order. Save comes before off, so a running machine in SaveAndStart
        // mode ignores the service flag, and a paused machine ignores it in both modes. Off, Saved
        // and other settled states fall to the last two arms, where mode has no effect.
        return state switch
        {
            VmState.Running when save        => ClockSyncAction.SaveAndStart,
            VmState.Running when off         => ClockSyncAction.EnableAndSetNow,
            VmState.Running                  => ClockSyncAction.SetNow,
            VmState.Paused when save         => ClockSyncAction.SaveStartPause,
            VmState.Paused                   => ClockSyncAction.OnResume,
            _ when off                       => ClockSyncAction.EnableForNextStart,
            _                                => ClockSyncAction.NextStart,
        };
    }

    /// <summary>
    /// Whether the clock is set now, or only at the next start or restore.
    /// </summary>
    public static bool SetsNow(this ClockSyncAction action) =>
        action is ClockSyncAction.SetNow or ClockSyncAction.EnableAndSetNow
               or ClockSyncAction.SaveAndStart or ClockSyncAction.SaveStartPause;

    /// <summary>
    /// Whether the action ends by bringing the machine back up, with the clock set
    /// from the host as it does.
    /// </summary>
    public static bool Restores(this ClockSyncAction action) =>
        action is ClockSyncAction.SaveAndStart or ClockSyncAction.SaveStartPause;

    /// <summary>
    /// The row's future-tense description of what will happen, before anything is
    /// done. Kept separate from the past-tense outcome messages so a confirmation
    /// step can say what will happen and then the progress step can say what happened.
    /// </summary>
    public static string Describe(ClockSyncAction action) => action switch
    {
        ClockSyncAction.SetNow => "Set from the host now",
        ClockSyncAction.EnableAndSetNow => "Switch time sync on and set from the host now",
        ClockSyncAction.EnableForNextStart => "Switch time sync on; set when it next starts",
        ClockSyncAction.NextStart => "Set when it next starts",
        ClockSyncAction.OnResume => "Set when it is next restored",
        ClockSyncAction.Wait => "Changing state — try again when it has settled",
        ClockSyncAction.SaveAndStart => "Save and start: set for certain as it restores",
        ClockSyncAction.SaveStartPause => "Save, start and pause again: set for certain",
        _ => action.ToString(),
    };

    /// <summary>
    /// The two-part version of a machine's description: the exact path
    /// (save-and-start) and the quick re-arm, for a machine whose two would do
    /// different things, for a page that needs to tell them apart.
    /// </summary>
    public static string DescribeBoth(VmState state, bool? serviceEnabled)
    {
        // For a machine that is not running or paused, both plans come out the same and one
        // description is shown. A running machine with the service on gives "Save and start: set
        // for certain as it restores  ·  Quick: set from the host now".
        var save = PlanFor(state, serviceEnabled, ClockSyncMode.SaveAndStart);
        var rearm = PlanFor(state, serviceEnabled, ClockSyncMode.Rearm);
        if (save == rearm)
            return Describe(save);
        // The whole second description is lowercased so it reads mid-sentence after "Quick:".
        return Describe(save) + "  ·  Quick: " + Describe(rearm).ToLowerInvariant();
    }

    /// <summary>
    /// What each finished machine's outcome line should say, after the action has
    /// run. Written out here rather than assembled in a dialog so the wording is
    /// one decision and can be tested.
    /// </summary>
    public static string DoneText(ClockSyncAction action, bool guestConfirmed) => action switch
    {
        ClockSyncAction.SetNow =>
            guestConfirmed
                ? "Time Synchronization re-armed; the guest confirmed its time service. A Windows guest applies the host's time on its own schedule — use Save and start if it has not moved."
                : "Time Synchronization re-armed; the guest has not confirmed its time service — without integration services its clock stays as it was.",
        ClockSyncAction.EnableAndSetNow =>
            guestConfirmed
                ? "Time Synchronization switched on; the guest confirmed its time service. A Windows guest applies the host's time on its own schedule — use Save and start if it has not moved."
                : "Time Synchronization switched on; the guest has not confirmed its time service yet.",
        ClockSyncAction.EnableForNextStart => "Time Synchronization switched on; the clock is set from the host when the VM next starts.",
        ClockSyncAction.NextStart => "Time Synchronization is on; the clock is set from the host when the VM next starts.",
        ClockSyncAction.OnResume => "Time Synchronization is on; the clock is set from the host when the VM is next restored.",
        ClockSyncAction.SaveAndStart =>
            guestConfirmed
                ? "Saved and started again: Hyper-V set the clock from the host as it restored; the guest confirmed its time service."
                : "Saved and started again: Hyper-V set the clock from the host as it restored.",
        ClockSyncAction.SaveStartPause => "Saved, started and paused again: Hyper-V set the clock from the host as it restored; the machine is paused as it was.",
        _ => string.Empty,
    };

    /// <summary>
    /// A recommendation line for the top of the machine list: what we would do, and
    /// why that is not always the same as what a button suggests.
    /// </summary>
    public static string Recommendation(int total, int running)
    {
        // Returning here means the wording below never says "all 0 virtual machines".
        if (total == 0) return "There are no virtual machines on this host.";
        var plural = total == 1 ? "the one virtual machine" : $"all {total} virtual machines";
        // When every machine is running, the arm testing n == total comes before the arm for 1.
        // That is how a single running machine of one gets "it is running" instead of "the running
        // one".
        var how = running switch
        {
            0 => "none is running, so each takes it when it next starts",
            var n when n == total => total == 1 ? "it is running and takes it now" : "every one is running and takes it now",
            1 => "the running one takes it now, the others when they next start",
            _ => $"the {running} running take it now, the others when they next start",
        };
        return $"Recommended: {plural}, with Save and start — the host's clock is the one reference; {how}.";
    }

    /// <summary>
    /// A sentence about a finished run, grouped by outcome rather than repeated
    /// per machine.
    /// </summary>
    public static string Summarize(IReadOnlyCollection<ClockSyncResult> results)
    {
        // An empty collection is allowed and gives "Nothing was selected."
        ArgumentNullException.ThrowIfNull(results);
        var synced = results.Count(r => r.Outcome == ClockSyncOutcome.Synced);
        var scheduled = results.Count(r => r.Outcome == ClockSyncOutcome.Scheduled);
        var failed = results.Count(r => r.Outcome == ClockSyncOutcome.Failed);

        var parts = new List<string>();
        if (synced > 0)
            parts.Add(Count(synced, "clock", "clocks") + " set from the host now");
        if (scheduled > 0)
            parts.Add(Count(scheduled, "machine", "machines") + " will take it when next started");
        if (failed > 0)
            parts.Add(Count(failed, "machine", "machines") + " could not be changed");

        if (parts.Count == 0)
            return "Nothing was selected.";
        var joined = string.Join("; ", parts) + ".";
        // parts is non-empty here, so joined has a first character. For 2 synced and 1 failed,
        // this gives "2 clocks set from the host now; 1 machine could not be changed."
        return char.ToUpperInvariant(joined[0]) + joined[1..];
    }

    /// <summary>
    /// Only exactly 1 is singular. Zero never gets here because every caller first checks for a
    /// count above 0.
    /// </summary>
    private static string Count(int n, string singular, string plural) =>
        n == 1 ? "1 " + singular : $"{n} {plural}";
}
