using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Privilix.Core.SystemAtlas;

/// <summary>
/// Answers to the questions the panel asks that Windows does not answer directly,
/// and presentation for values that are not meant to be displayed raw.
/// </summary>
public static partial class AtlasText
{
    /// <summary>
    /// Single, dual, triple or quad channel, from the modules reporting which channel
    /// they sit on. There is no single cmdlet or CIM property for this, so the
    /// fallbacks have to name themselves rather than pretend.
    /// </summary>
    public static string ChannelMode(IReadOnlyList<AtlasMemoryModule> modules)
    {
        ArgumentNullException.ThrowIfNull(modules);

        if (modules.Count == 0) return string.Empty;
        // A lone module is single channel without its labels being read.
        if (modules.Count == 1) return "Single channel";

        // The locator is tried first, and the bank label only when the locator yields no letter.
        // One unresolved module makes the whole answer the fallback, so no count is given from
        // partial data.
        List<string?> channels = modules.Select(m => Channel(m.Locator) ?? Channel(m.Bank)).ToList();
        if (channels.Any(c => c is null))
        {
            return "Multi-module (channels not reported)";
        }

        // Slots on one channel share a letter, so DIMM_A0, DIMM_A1, DIMM_B0 and DIMM_B1 give A, A,
        // B, B: two distinct letters, which is Dual channel.
        int distinct = channels.Distinct().Count();
        return distinct switch
        {
            1 => "Single channel (all modules on one channel)",
            2 => "Dual channel",
            3 => "Triple channel",
            4 => "Quad channel",
            _ => $"{distinct} channels",
        };
    }

    /// <summary>
    /// The channel letter inside a locator, or null if the locator does not carry one.
    /// An explicit "Channel A" label wins; failing that a slot label such as "DIMM_A0"
    /// or "SLOT B1" yields the letter it carries. Anything else is the caller's to
    /// handle, because guessing would present an assumption as a fact.
    /// </summary>
    public static string? Channel(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return null;

        // The explicit word is tried first, so "P0 CHANNEL B" reports B. Upper-casing makes
        // "dimm_a0" and "DIMM_A0" count as the same channel.
        Match named = ChannelWord().Match(text);
        if (named.Success) return named.Groups[1].Value.ToUpperInvariant();

        Match slot = SlotLetter().Match(text);
        return slot.Success ? slot.Groups[1].Value.ToUpperInvariant() : null;
    }

    /// <summary>
    /// A serial or asset tag reduced to its last four characters, everything shorter to
    /// dots. There is no legitimate reason to put the whole string on screen, and the
    /// last four is what a person compares against the label on the machine.
    /// </summary>
    public static string Mask(string? value)
    {
        if (string.IsNullOrWhiteSpace(value)) return string.Empty;

        string trimmed = value.Trim();
        const int keep = 4;
        if (trimmed.Length <= keep)
        {
            return new string('•', trimmed.Length);
        }

        // At most eight dots are shown, so lengths beyond twelve do not show. A 16-character
        // serial ending in "6789" becomes eight dots then "6789". Four characters or fewer become
        // one dot each.
        return new string('•', Math.Min(8, trimmed.Length - keep))
               + trimmed[^keep..];
    }

    /// <summary>A link rate / port speed in the unit a person actually reads.</summary>
    public static string Speed(long bitsPerSecond)
    {
        if (bitsPerSecond <= 0) return "—";
        // Units are decimal: 2,500,000,000 gives "2.5 Gbit/s", and 100,000,000 gives "100 Mbit/s".
        // A rate such as 400,000 shows as "0 Mbit/s". The invariant culture keeps the dot as the
        // decimal separator.
        return bitsPerSecond >= 1_000_000_000
            ? (bitsPerSecond / 1_000_000_000.0).ToString("0.#", CultureInfo.InvariantCulture) + " Gbit/s"
            : (bitsPerSecond / 1_000_000.0).ToString("0", CultureInfo.InvariantCulture) + " Mbit/s";
    }

    // "CHANNEL A", "P0 CHANNEL B". Bank labels typically spell the channel out.
    [GeneratedRegex(@"CHANNEL\s*[-_]?\s*([A-H])\b", RegexOptions.IgnoreCase)]
    private static partial Regex ChannelWord();

    // "DIMM_A0", "SLOT B1", "A1": a channel letter followed by the slot's number.
    [GeneratedRegex(@"(?:DIMM|SLOT|^)[\s_\-]*([A-H])\s*[-_]?\d", RegexOptions.IgnoreCase)]
    private static partial Regex SlotLetter();
}
