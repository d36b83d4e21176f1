namespace Privilix.Core.DiskResize;

/// <summary>
/// One partition on the VHD/VHDX.
/// </summary>
public sealed record GuestPartition
{
    /// <summary>Partition number.</summary>
    public required int Number { get; init; }

    /// <summary>Byte offset on disk.</summary>
    public required long OffsetBytes { get; init; }

    /// <summary>Partition size in bytes.</summary>
    public required long SizeBytes { get; init; }

    /// <summary>Kind of data.</summary>
    public required GuestPartitionKind Kind { get; init; }

    /// <summary>File system such as "NTFS", "ReFS", or "FAT32". Empty when it cannot be read.</summary>
    public string FileSystem { get; init; } = string.Empty;

    /// <summary>Volume label. Empty when there is none.</summary>
    public string Label { get; init; } = string.Empty;

    /// <summary>Used bytes. -1 when it cannot be computed.</summary>
    public long UsedBytes { get; init; } = -1;

    /// <summary>Smallest size the partition can be shrunk to. -1 when it cannot be obtained.</summary>
    public long SupportedMinBytes { get; init; } = -1;

    /// <summary>Byte offset one past the end.</summary>
    public long EndBytes => this.OffsetBytes + this.SizeBytes;

    /// <summary>True for a data partition with NTFS or ReFS, which the host can extend.</summary>
    public bool CanExtendFromHost => this.Kind == GuestPartitionKind.Data && this.IsFileSystem("NTFS", "ReFS");

    /// <summary>True for a data partition with NTFS, which the host can shrink.</summary>
    public bool CanShrinkFromHost => this.Kind == GuestPartitionKind.Data && this.IsFileSystem("NTFS");

    /// <summary>True for a data partition whose file system could not be read, as with Linux volumes. Only a hint.</summary>
    public bool LooksLinux => this.Kind == GuestPartitionKind.Data && this.FileSystem.Length == 0;

    /// <summary>
    /// Name shown in UI. Uses label and file system when present; otherwise short labels such as EFI system/Reserved/Recovery, or a generic volume description.
    /// </summary>
    public string DisplayName => this.Kind switch
    {
        GuestPartitionKind.Efi => "EFI system",
        GuestPartitionKind.Reserved => "Reserved",
        GuestPartitionKind.Recovery => "Recovery",
        GuestPartitionKind.Other => "Other",
        _ => this.Label.Length > 0
            ? this.Label
            : this.FileSystem.Length > 0 ? this.FileSystem + " volume" : "Volume (file system not readable here)",
    } + (this.Kind == GuestPartitionKind.Data && this.Label.Length > 0 && this.FileSystem.Length > 0
        ? " (" + this.FileSystem + ")"
        : string.Empty);

    /// <summary>
    /// Matches when FileSystem equals any given name, ignoring case, so "ntfs" and "NTFS" both
    /// count. An unreadable file system is kept empty, which matches neither "NTFS" nor "ReFS", so
    /// such a partition is never offered for host extend or shrink. With no names passed, the
    /// result is false.
    /// </summary>
    private bool IsFileSystem(params string[] names) =>
        names.Any(n => string.Equals(this.FileSystem, n, StringComparison.OrdinalIgnoreCase));
}
