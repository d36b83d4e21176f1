namespace Privilix.CopyEngine.Erase;

/// <summary>Outcome classification for a single erased file.</summary>
public sealed record ErasedFile(string Path, long Length, long BytesPerPass, int Passes, bool Verified, bool Deleted);
