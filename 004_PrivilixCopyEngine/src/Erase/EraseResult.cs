namespace Privilix.CopyEngine.Erase;

/// <summary>Outcome of an erase operation across a file tree.</summary>
public sealed record EraseResult(
    IReadOnlyList<ErasedFile> Files,
    TimeSpan Elapsed,
    long BytesWritten,
    long BytesVerified,
    int Retries);
