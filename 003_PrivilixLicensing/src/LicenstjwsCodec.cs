using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Privilix.Licensing;

/// <summary>A token was not produced by us, was signed with a key we do not trust, or failed verification (§4.4, §6.3 decision 8).</summary>
public sealed class TokenException : Exception
{
    /// <inheritdoc cref="TokenException"/>
    public TokenException(string message) : base(message) { }
}

/// <summary>Signs and verifies compact tokens.</summary>
/// <remarks>
/// JWS Compact (RFC 7515): <c>base64url(header) . base64url(payload) . base64url(signature)</c>, with the signature computed over the two encoded
/// parts joined by a dot exactly as carried.
/// </remarks>
public static class JwsCodec
{
    /// <summary>
    /// Web defaults mean camelCase names and case-insensitive reading. Nulls are dropped when
    /// writing, so an absent optional field and a null one produce the same signed bytes.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web) { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull };

    /// <summary>Signs a payload with a trusted key and returns the three-part compact token.</summary>
    public static string Sign<T>(T payload, ECDsa privateKey, string kid)
    {
        ArgumentNullException.ThrowIfNull(privateKey);

        // Explicit options, so the signed bytes do not depend on any serializer configuration elsewhere.
        var header = Base64Url(JsonSerializer.SerializeToUtf8Bytes(new JwsCodec.Header("ES256", kid, "JWT"), Json));
        var body = Base64Url(JsonSerializer.SerializeToUtf8Bytes(payload, Json));
        // The signature covers the encoded text exactly as it is carried, not the re-serialised
        // JSON. The verifier must therefore hash parts[0] and parts[1] without decoding them
        // first.
        var signingInput = Encoding.ASCII.GetBytes(header + "." + body);
        // The raw r||s form of 64 bytes for P-256 is what JWS ES256 expects. The verifier must use
        // the same format, or every check fails.
        var signature = privateKey.SignData(signingInput, HashAlgorithmName.SHA256, DSASignatureFormat.IeeeP1363FixedFieldConcatenation);

        return header + "." + body + "." + Base64Url(signature);
    }

    /// <summary>Verifies a token against the trusted keys and returns its payload. Throws <see cref="TokenException"/> on any failure.</summary>
    public static T? Verify<T>(string token, IReadOnlyCollection<TrustedKey> trustedKeys)
    {
        ArgumentNullException.ThrowIfNull(trustedKeys);

        // A null token is handled as an empty string, so it fails the three-part check with a
        // TokenException rather than throwing ArgumentNullException.
        var parts = (token ?? string.Empty).Split('.');
        if (parts.Length != 3) throw new TokenException("The token is not in the expected format.");

        JwsCodec.Header header;
        try { header = JsonSerializer.Deserialize<JwsCodec.Header>(FromBase64Url(parts[0]), Json) ?? throw new TokenException("The token header is empty."); }
        catch (JsonException) { throw new TokenException("The token header is damaged."); }

        // The algorithm is pinned before any key is looked up. A header naming another algorithm
        // is rejected outright and never steers the check.
        if (header.Alg != "ES256")
            throw new TokenException($"Unsupported token algorithm '{header.Alg}'.");

        // The kid only selects among keys the caller already trusts. A missing or unknown kid is
        // rejected, and it never supplies a key of its own.
        var key = trustedKeys.FirstOrDefault(k => k.Kid == header.Kid)
            ?? throw new TokenException("The token was signed with a key this version of Privilix does not trust. Update Privilix or contact support.");

        using var ecdsa = System.Security.Cryptography.ECDsa.Create();
        ecdsa.ImportFromPem(key.PublicKeyPem);

        var signingInput = Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]);
        var signature = FromBase64Url(parts[2]);
        // The payload is not decoded until this check passes, so malformed content in an unsigned
        // token can only ever produce a header or format error.
        if (!ecdsa.VerifyData(signingInput, signature, HashAlgorithmName.SHA256, DSASignatureFormat.IeeeP1363FixedFieldConcatenation))
            throw new TokenException("The token signature is invalid.");

        // A signed payload of literal JSON null is still rejected as empty, so callers never
        // receive null from a token that verified.
        try { return JsonSerializer.Deserialize<T>(FromBase64Url(parts[1]), Json) ?? throw new TokenException("The token payload is empty."); }
        catch (JsonException) { throw new TokenException("The token payload is damaged."); }
    }

    /// <summary>The payload of a token that has not been verified. Only for routing (choosing which key to try); never for a decision.</summary>
    public static T? Peek<T>(string token)
    {
        try
        {
            var parts = token.Split('.');
            // Unlike Verify, a token that is not in three parts or has damaged JSON gives default
            // instead of throwing. A bad base64 payload surfaces as a TokenException from
            // FromBase64Url, which is not caught here.
            return parts.Length == 3 ? JsonSerializer.Deserialize<T>(FromBase64Url(parts[1]), Json) : default;
        }
        catch (Exception ex) when (ex is JsonException or FormatException) { return default; }
    }

    public static string Base64Url(byte[] bytes) =>
        Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    public static byte[] FromBase64Url(string s)
    {
        var padded = s.Replace('-', '+').Replace('_', '/');
        // This restores padding to a multiple of four. Example: 22 characters get 2 '=' added, and
        // 24 characters get none because of the outer modulo.
        padded = padded.PadRight(padded.Length + (4 - padded.Length % 4) % 4, '=');
        try { return Convert.FromBase64String(padded); }
        catch (FormatException) { throw new TokenException("The token is not valid base64."); }
    }

    /// <summary>The <c>alg</c>, <c>kid</c> and <c>typ</c> header of a compact token.</summary>
    private sealed record Header(
        [property: JsonPropertyName("alg")] string Alg,
        [property: JsonPropertyName("kid")] string? Kid,
        [property: JsonPropertyName("typ")] string Typ);
}
