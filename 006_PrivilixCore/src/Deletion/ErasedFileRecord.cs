namespace Privilix.Core.Deletion;

/// <summary>One file and how its deletion ended.</summary>
public sealed record ErasedFileRecord(
    string Path,
    long Bytes,
    DeletionFileKind Kind,
    DeletionAction Action,
    int Passes,
    bool Verified,
    bool Removed,
    string Outcome);
