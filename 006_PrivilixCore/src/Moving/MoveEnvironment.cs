namespace Privilix.Core.Moving;

/// <summary>
/// What the mover needs from the machine it is standing on, kept behind delegates so it can be
/// injected and tested without filesystem access.
/// </summary>
/// <remarks>
/// <para>
/// Every delegate has a default, so the type is usable as constructed.
/// </para>
/// <para>
/// <see cref="ProbeVolume"/> takes a <b>path</b>, not a drive letter: a destination need not be a
/// drive root.
/// </para>
/// </remarks>
public sealed record MoveEnvironment
{
    /// <summary>Folders belonging to other VMs.</summary>
    public IReadOnlyCollection<string> OtherVmRoots { get; init; } = [];

    /// <summary>
    /// Disk files used by other VMs.
    /// </summary>
    public IReadOnlyCollection<string> OtherVmDisks { get; init; } = [];

    /// <summary>
    /// Free bytes and file-system name for the volume holding a path, or <c>-1</c> and empty when
    /// they could not be read.
    /// </summary>
    public Func<string, (long FreeBytes, string FileSystem)> ProbeVolume { get; init; } = static _ => (-1, string.Empty);

    /// <summary>True when the folder holds files.</summary>
    public Func<string, bool> FolderHasFiles { get; init; } = static _ => false;

    /// <summary>
    /// Volume root, for the same-volume test. Defaults to <see cref="Path.GetPathRoot(string?)"/>
    /// on the full path, upper-cased.
    /// </summary>
    public Func<string, string?> VolumeOf { get; init; } = DefaultVolumeOf;

    /// <summary>
    /// Used as the default for VolumeOf. Returns null instead of throwing when the path cannot be
    /// resolved.
    /// </summary>
    public static string? DefaultVolumeOf(string path)
    {
        try
        {
            // The path is made full first so relative paths get a root. Upper-casing lets
            // "c:\vms\a" and "C:\other" both give "C:\" and compare as one volume.
            return Path.GetPathRoot(Path.GetFullPath(path))?.ToUpperInvariant();
        }
        catch (Exception ex) when (ex is ArgumentException or NotSupportedException or PathTooLongException)
        {
            // Malformed, unsupported or over-long paths give null, meaning the volume is unknown.
            return null;
        }
    }
}
