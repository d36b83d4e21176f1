using System.IO;

using Privilix.Core.Models;

namespace Privilix.Core.Moving;

/// <summary>
/// VHD metadata of a disk image.
/// </summary>
/// <param name="Path">Path of the VHD/VHDX image.</param>
/// <param name="Bytes">Size in bytes, or null when unknown.</param>
/// <param name="ParentPath">Parent image path, or null for disks without a parent.</param>
/// <param name="Attached">True when the image is attached.</param>
/// <param name="Format">VHD/VHDX format.</param>
/// <param name="Type">Disk type.</param>
public sealed record MoveDiskInfo(
    string Path,
    long? Bytes,
    string? ParentPath,
    bool Attached,
    VhdFormat Format,
    VhdType Type);

/// <summary>
/// A logical drive that can receive moved VM files. <see cref="IsSystem"/>
/// flags the OS volume.
/// </summary>
public sealed record MoveTarget
{
    /// <summary>
    /// Drive root such as "E:\"; Letter strips every trailing backslash from it.
    /// </summary>
    public required string Root { get; init; }
    public string Label { get; init; } = string.Empty;
    public string FileSystem { get; init; } = string.Empty;
    public long FreeBytes { get; init; }
    public long TotalBytes { get; init; }
    public bool IsSystem { get; init; }

    /// <summary>
    /// Drive without the trailing backslash, like "E:".
    /// </summary>
    public string Letter => Root.TrimEnd('\\');

    /// <summary>
    /// "Label (E:)", or "Local Disk (E:)" when the volume has no label.
    /// </summary>
    public string DisplayName
        => string.IsNullOrWhiteSpace(Label) ? $"Local Disk ({Letter})" : $"{Label} ({Letter})";

    /// <summary>
    /// Share of the drive in use, from 0 to 1. For example, 25 GB free of 100 GB gives 0.75. A zero
    /// or negative total gives 0 instead of dividing by zero, and the clamp keeps odd free/total
    /// pairs inside the range.
    /// </summary>
    public double UsedFraction
        => TotalBytes > 0 ? Math.Clamp(1d - (double)FreeBytes / TotalBytes, 0d, 1d) : 0d;
}

/// <summary>
/// One file that will move together with a VM.
/// </summary>
/// <param name="SourcePath">Where the file lives today.</param>
/// <param name="DestinationPath">Where it will live after the move.</param>
/// <param name="Bytes">File size.</param>
/// <param name="IsCheckpointDisk">True for checkpoint disks.</param>
public sealed record MoveFile(string SourcePath, string DestinationPath, long Bytes, bool IsCheckpointDisk)
{
    /// <summary>
    /// File name only, with the folder dropped; empty when the path ends in a separator.
    /// </summary>
    public string SourceName => Path.GetFileName(SourcePath);
    public string DestinationName => Path.GetFileName(DestinationPath);
}
