namespace Privilix.CopyEngine.Zip;

/// <summary>Where a zip operation is. Waiting is the name the package steps use.</summary>
public enum ZipStage
{
    Writing,
    Extracting,
    Verifying,
    WaitingForDevice,
    Completed,
    Waiting = WaitingForDevice,
}

public enum ZipLevel
{
    Store,
    Fast,
    Balanced,
    Smallest,
}

/// <summary>One entry of an archive's central directory. Length is the uncompressed size.</summary>
public sealed record ZipDirectoryEntry(
    string Name,
    long Length,
    long CompressedLength,
    uint Crc32,
    ushort Method,
    long HeaderOffset);
