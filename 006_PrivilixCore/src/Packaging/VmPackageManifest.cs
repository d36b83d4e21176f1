/*
 * Describes a package: the tool that made it, the source machine's settings, and one ManifestFile
 * entry per packaged file with its length and hash.
 */
using System.Text.Json;

namespace Privilix.Core.Packaging;

public sealed record VmPackageManifest
{
    public const string FileName = "privilix-vm.json";

    public int Version { get; init; } = 1;
    public string Tool { get; init; } = "XeroGent";
    public string ToolVersion { get; init; } = "";
    public string Kind { get; init; } = "archive";
    /// <summary>
    /// Takes the local time, with its offset, at construction unless set during initialization.
    /// </summary>
    public DateTimeOffset Created { get; init; } = DateTimeOffset.Now;

    public string Host { get; init; } = "";
    public Guid VmId { get; init; }
    public string VmName { get; init; } = "";
    public int Generation { get; init; }
    public string ConfigurationVersion { get; init; } = "";
    public int ProcessorCount { get; init; }
    public long MemoryStartupBytes { get; init; }
    public string ConfigurationFile { get; init; } = "";
    public IReadOnlyList<ManifestFile> Files { get; init; } = [];

    /// <summary>
    /// Summed again on every read. An empty Files list gives 0, and a total past long's range
    /// throws OverflowException.
    /// </summary>
    public long TotalBytes => Files.Sum(f => f.Length);
}

/// <summary>
/// OriginalPath is empty unless a source location is passed.
/// </summary>
public sealed record ManifestFile(
    string Path,
    PackageFileKind Kind,
    long Length,
    string Hash,
    string OriginalPath = "");
