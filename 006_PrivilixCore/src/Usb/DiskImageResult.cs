namespace Privilix.Core.Usb;

/// <summary>
/// Written to a removable drive and hashed as it was read back.
/// </summary>
public sealed record DiskImageResult(
    string Path,
    long Bytes,
    string Sha256,
    bool Verified,
    long Mismatches,
    long UnreadableBytes,
    DiskImageKind Kind,
    TimeSpan Elapsed);
