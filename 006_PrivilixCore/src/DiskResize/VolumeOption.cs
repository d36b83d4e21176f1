namespace Privilix.Core.DiskResize;

/// <summary>
/// One entry in the volume selection list.
/// </summary>
public sealed record VolumeOption(bool Available, string Text, GuestPartition Partition);
