/*
 * Holds the inputs for one archive run: VmId and DestinationPath must be set on creation, and the
 * other settings fall back to defaults.
 */
using System.Security.Cryptography;
using System.Text.Json;

namespace Privilix.Core.Packaging;

public sealed record ArchiveRequest
{
    public required Guid VmId { get; init; }
    public required string DestinationPath { get; init; }
    public ArchiveLevel Level { get; init; } = ArchiveLevel.Balanced;
    /// <summary>
    /// Both flags default to true, so callers must opt out explicitly.
    /// </summary>
    public bool CompactFirst { get; init; } = true;
    public bool Verify { get; init; } = true;
}
