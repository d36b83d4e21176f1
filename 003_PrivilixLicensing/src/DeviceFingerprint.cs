using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Serialization;

namespace Privilix.Licensing;

/// <summary>
/// A stable fingerprint of a machine, built from pieces that survive reboot, reinstall and network changes.
/// </summary>
public sealed record DeviceFingerprint
{
    /// <summary>A device matches a licence when at least this many pieces agree (§4.3).</summary>
    /// <remarks>With six pieces collected, four agreeing is a genuine machine rather than noise from one changed part.</remarks>
    public const int MinimumMatches = 4;

    /// <summary>The named pieces collected for a machine, each already reduced to a non-identifying value.</summary>
    public IReadOnlyDictionary<string, string> Parts { get; init; } = new Dictionary<string, string>();

    /// <summary>The Device ID used for enforcement and support: stable across trivial changes, different for different machines.</summary>
    [JsonIgnore]
    public string DeviceId => ComputeId(Parts);

    /// <summary>The piece names, in the order they are hashed so the Device ID is reproducible.</summary>
    public static readonly string[] PartNames = ["machine", "system", "bios", "cpu", "disk", "mac"];

    /// <summary>Reduces a raw identifier to a stable hex value, or an empty string when there is none. The raw value never leaves the collector.</summary>
    public static string Hash(string raw) =>
        string.IsNullOrWhiteSpace(raw)
            ? string.Empty
            : Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(raw.Trim().ToUpperInvariant()))).Substring(0, 24).ToLowerInvariant();

    /// <summary>Computes the Device ID from the collected pieces, so it can be verified rather than trusted from the client.</summary>
    public static string ComputeId(IReadOnlyDictionary<string, string> parts)
    {
        ArgumentNullException.ThrowIfNull(parts);
        // A missing piece hashes as an empty slot rather than being skipped, so every part keeps
        // its position and the joined string always has five separators. Keys not in PartNames are
        // ignored, and extra pieces never change the ID.
        var joined = string.Join('|', PartNames.Select(n => parts.TryGetValue(n, out var v) ? v : string.Empty));
        // Fifteen bytes are 120 bits, which is exactly 24 base32 characters with no leftover bits.
        // Pretty then prints that as six groups of four.
        return Base32(SHA256.HashData(Encoding.UTF8.GetBytes(joined)).AsSpan(0, 15));
    }

    /// <summary>How many pieces agree between this fingerprint and another previously seen one.</summary>
    public int MatchCount(DeviceFingerprint other)
    {
        // Throws on null rather than counting zero matches, so a missing previous fingerprint is
        // never silently treated as a different machine.
        ArgumentNullException.ThrowIfNull(other);
        // An empty value on both sides is not counted as agreement. Otherwise two machines that
        // both lack a piece would look alike. A missing key on either side also counts as
        // disagreement.
        return PartNames.Count(n =>
            Parts.TryGetValue(n, out var a) && other.Parts.TryGetValue(n, out var b) && a.Length > 0 && a == b);
    }

    /// <summary>True when enough pieces agree that this is the same machine with normal drift (a replaced NIC, say).</summary>
    public bool Matches(DeviceFingerprint other) => MatchCount(other) >= MinimumMatches || DeviceId == other.DeviceId;

    /// <summary>
    /// Where a machine falls in the 0-99 canary rollout (§13.7). Deterministic from the Device ID, so an operator can target
    /// "rollout from 0 to 10" and get the same machines every time instead of a fresh sample each time.
    /// </summary>
    public static int RolloutBucket(string deviceId)
    {
        ArgumentNullException.ThrowIfNull(deviceId);
        var d = SHA256.HashData(Encoding.UTF8.GetBytes("rollout:" + deviceId));
        // The two leading bytes form a value from 0 to 65535. Reducing it modulo 100 gives 0-99,
        // with the lowest 36 buckets very slightly more likely. The "rollout:" prefix keeps the
        // bucket from being readable off the Device ID's own hash.
        return ((d[0] << 8) | d[1]) % 100;
    }

    /// <summary>The Device ID in groups of four, the way a support agent reads it aloud (§5.6).</summary>
    public static string Pretty(string deviceId) =>
        string.Join('-', Enumerable.Range(0, deviceId.Length / 4).Select(i => deviceId.Substring(i * 4, 4)));

    // Crockford-style base32 without letters that are easy to misread when read aloud on a support call.
    private static string Base32(ReadOnlySpan<byte> data)
    {
        // The alphabet must stay exactly 32 characters, because the index is masked with 31.
        // Changing any character changes every Device ID already issued.
        const string Alphabet = "ABCDEFGHJKMNPQRSTVWXYZ23456789AB";
        var sb = new StringBuilder();
        int buffer = 0, bits = 0;
        foreach (var b in data)
        {
            // Only the low bits still pending matter, because each read masks with 31. Bits
            // shifted past the int's width are never read.
            buffer = (buffer << 8) | b;
            bits += 8;
            while (bits >= 5)
            {
                sb.Append(Alphabet[(buffer >> (bits - 5)) & 31]);
                bits -= 5;
            }
        }
        // Leftover bits are padded with zeros on the right. For fifteen bytes this never happens,
        // but other lengths would end in one partial character.
        if (bits > 0) sb.Append(Alphabet[(buffer << (5 - bits)) & 31]);
        return sb.ToString();
    }
}
