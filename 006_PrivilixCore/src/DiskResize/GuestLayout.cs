namespace Privilix.Core.DiskResize;

/// <summary>
/// List of partitions on a VHD/VHDX.
/// </summary>
public sealed record GuestLayout
{
    /// <summary>Partition style, "GPT" or "MBR".</summary>
    public required string PartitionStyle { get; init; }

    /// <summary>Partitions on the disk.</summary>
    public required IReadOnlyList<GuestPartition> Partitions { get; init; }

    /// <summary>True when GPT.</summary>
    public bool IsGpt => string.Equals(this.PartitionStyle, "GPT", StringComparison.OrdinalIgnoreCase);

    /// <summary>True when MBR.</summary>
    public bool IsMbr => string.Equals(this.PartitionStyle, "MBR", StringComparison.OrdinalIgnoreCase);

    /// <summary>Partition with the largest EndBytes; null when there are no partitions.</summary>
    public GuestPartition? Last => this.Partitions.Count == 0 ? null : this.Partitions.MaxBy(p => p.EndBytes);

    /// <summary>Byte offset one past the partition that ends last. 0 when there are no partitions.</summary>
    public long EndOfPartitionsBytes => this.Last?.EndBytes ?? 0;

    /// <summary>Tail reserve required for GPT (backup header). 0 otherwise.</summary>
    public long TailReserveBytes => this.IsGpt ? 1L << 20 : 0;
}
