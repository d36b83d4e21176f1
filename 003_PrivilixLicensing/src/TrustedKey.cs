using System.Security.Cryptography;

namespace Privilix.Licensing;

/// <summary>
/// A signing public key named by its key ID, which is carried in every signed token (§4.4, §6.3 decision 8).
/// </summary>
/// <remarks>
/// When the signer moves to an independent signing authority the token format does not change: the new signer simply signs with a key whose
/// <see cref="Kid"/> those already issued names, and will accept the old ones. That lets signing move from the customer server to a more
/// resilient signing service (technical spec §6.3) without reissuing licences produced before the move.
/// </remarks>
public sealed record TrustedKey(string Kid, string PublicKeyPem)
{
    /// <summary>
    /// The key ID of a signing key, from its public half alone: the first twelve hex characters, lower-cased, of the
    /// SHA-256 of its SubjectPublicKeyInfo.
    /// </summary>
    /// <remarks>
    /// Deliberately a fingerprint rather than an invented number, so the verifier needs no central directory to consult: any
    /// party holding a public key can work out which one it is, which is the whole point of naming keys in a token at all.
    /// </remarks>
    public static string KidOf(ECDsa key)
    {
        ArgumentNullException.ThrowIfNull(key);
        // Twelve hex characters are 48 bits of the hash. The same public key always yields the
        // same kid, whether it is computed from the private or the public half.
        return Convert.ToHexString(SHA256.HashData(key.ExportSubjectPublicKeyInfo())).Substring(0, 12).ToLowerInvariant();
    }

    /// <summary>
    /// Parses a PEM public key into a trusted entry, named by its key ID.
    /// </summary>
    public static TrustedKey FromPem(string publicKeyPem)
    {
        using var ecdsa = ECDsa.Create();
        // The kid is derived from the imported key, not taken from the PEM text. Two different PEM
        // encodings of one key therefore get the same kid.
        ecdsa.ImportFromPem(publicKeyPem);
        return new TrustedKey(KidOf(ecdsa), publicKeyPem);
    }
}
