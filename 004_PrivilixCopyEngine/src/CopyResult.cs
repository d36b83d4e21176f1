/*
 * Records describing the outcome of a copy run, both per file and overall, plus an IOException
 * subtype for failed verification.
 */
namespace Privilix.CopyEngine;

public sealed record CopiedFile(string Source, string Destination, long Length, string Hash, bool Verified);
public sealed record CopyResult(IReadOnlyList<CopiedFile> Files, TimeSpan Elapsed, long Bytes, int Retries);

public sealed class CopyVerificationException(string message) : IOException(message);
