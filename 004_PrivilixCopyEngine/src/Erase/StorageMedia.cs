namespace Privilix.CopyEngine.Erase;

/// <summary>
/// Describes the storage characteristics of a volume. Fields that
/// were directly observed are filled in; solid-state and trim
/// status are left <see langword="null"/> when unknown, and the
/// caller's policy applies.
/// </summary>
public sealed record StorageMedia(
    string Volume,
    string FileSystem,
    bool? IsSolidState,
    bool? TrimEnabled,
    bool IsNetwork,
    bool IntegrityStreams,
    bool Compressed);
