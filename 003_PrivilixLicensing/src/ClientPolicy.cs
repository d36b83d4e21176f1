using System.Text.Json.Serialization;

namespace Privilix.Licensing;

/// <summary>
/// The presentation policy (<i>product edition</i>): how the client looks and moves. It is part of the
/// token's customer payload, so a purchase or a renewal changes the presentation without touching the app.
/// </summary>
/// <remarks>
/// <para>
/// This is the <b>second, independent</b> dimension next to the <see cref="Features"/> gates and deliberately its own
/// record rather than <c>Token.Features</c>: <c>Features</c> is an unordered capability <i>set</i>,
/// whereas this is an exact-fit struct where an <b>absent</b> field falls back to <see cref="Default"/> — Showcase,
/// the user's own motion choice, honouring the OS switch. So a token minted before this
/// field existed, and the unsigned fallback, both keep today's behaviour exactly.
/// </para>
/// <para>
/// <see cref="Effective"/> is the rule that makes it <i>policy, not decoration</i>: the operating system's
/// reduced-motion setting and the signed customer policy are an AND, and the customer's floor wins when neither lowers
/// the bar. An imposed visual language therefore still steps down when the person should not see it.
/// </para>
/// </remarks>
public sealed record ClientPolicy
{
    /// <inheritdoc cref="ClientPolicy"/>
    public ClientPolicy() { }

    /// <summary>The policy that applies when a token makes no statement about presentation.</summary>
    public static ClientPolicy Default { get; } = new();

    /// <summary>The ceiling of material motion. Never the hard UI-thread rule, which no policy can ask to break.</summary>
    [JsonPropertyName("motion"), JsonConverter(typeof(JsonStringEnumConverter<MotionLevel>))]
    public MotionLevel Motion { get; init; } = MotionLevel.Showcase;

    /// <summary>The visual language, for an organisation that standardises one.</summary>
    [JsonPropertyName("theme"), JsonConverter(typeof(JsonStringEnumConverter<VisualTheme>))]
    public VisualTheme Theme { get; init; }

    /// <summary>
    /// Whether the person using the app may set their own motion level within <see cref="Motion"/>. Even when
    /// <b>false</b> the operating system's reduced-motion preference and corporate lock-down always win downwards.
    /// </summary>
    [JsonPropertyName("lower")]
    public bool UserMayLower { get; init; } = true;

    /// <summary>
    /// Whether the operating system's reduced-motion preference and the system switch for animations are honoured,
    /// which is an accessibility duty.
    /// </summary>
    [JsonPropertyName("os")]
    public bool HonourOsReducedMotion { get; init; } = true;

    /// <summary>
    /// Schema version of the policy inside the token, so the presentation contract can evolve without changing the
    /// token format. Zero means the token predates this field.
    /// </summary>
    [JsonPropertyName("v")]
    public int Version { get; init; }

    /// <summary>The clock of a superseding policy issue — unix seconds — <b>in policy use only</b>.</summary>
    /// <remarks>
    /// Zero means an issue minted before this field existed, and is dominated by any issue that names one. Nothing in it is secret.
    /// </remarks>
    [JsonPropertyName("iat")]
    public long IssuedAt { get; init; }

    /// <summary>The motion that actually applies, given the user's own choice and the operating system's setting.</summary>
    /// <param name="userChoice">The level the person picked, or <b>null</b> if they have not expressed one.</param>
    /// <param name="osAnimationsEnabled">Whether the operating system allows animations at all.</param>
    /// <returns>The least ambitious of the three, so an imposed look never exceeds what the person consented to.</returns>
    public MotionLevel Effective(MotionLevel? userChoice, bool osAnimationsEnabled)
    {
        // Start from the customer's ceiling; a token that says nothing about motion gets Showcase
        // here, the highest level, so a user's choice can only ever lower it.
        var level = Motion;

        // The customer's ceiling wins, and the user's choice cannot exceed it.
        if (UserMayLower && userChoice is { } chosen && chosen < level) level = chosen;

        // Accessibility is policy's floor too: a motion-averse person keeps curation whatever was purchased.
        if (HonourOsReducedMotion && !osAnimationsEnabled) level = MotionLevel.Minimal;

        // The result never exceeds Motion. When the OS switch is honoured and animations are off,
        // the result is always Minimal, whatever the user picked or UserMayLower says. Example:
        // Motion Showcase, user Professional, OS animations off gives Minimal.
        return level;
    }

    /// <summary>
    /// The settings labels every client reaches the levels through, so the Settings pages and the margin tray draw
    /// the same names from one place rather than each carrying a copy of the mapping.
    /// </summary>
    public static string Describe(VisualTheme theme) => theme == VisualTheme.Atlas ? "Atlas — enterprise" : "Mission Control — HUD";

    /// <inheritdoc cref="Describe(VisualTheme)"/>
    public static string Describe(MotionLevel level) => level switch
    {
        MotionLevel.Professional => "Professional — subtle",
        MotionLevel.Showcase => "Showcase — full effects",
        _ => "Minimal — no motion"
    };
}
