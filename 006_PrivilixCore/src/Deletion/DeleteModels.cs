using Privilix.Core.Models;

namespace Privilix.Core.Deletion;

public sealed record DeleteRequest
{
    public required Guid VmId { get; init; }
    public DeleteMethod Method { get; init; } = DeleteMethod.SecureErase;
    /// <summary>Read the last pass back and compare it.</summary>
    public bool VerifyErase { get; init; } = true;
}

/// <summary>One file the deletion looked at, and what it does with it.</summary>
public sealed record DeletionFile
{
    public required string Path { get; init; }
    public long Bytes { get; init; }
    public DeletionFileKind Kind { get; init; }
    public DeletionAction Action { get; init; }
    /// <summary>Why the file is kept, or anything else worth saying about it.</summary>
    public string? Note { get; init; }
    public string Name => System.IO.Path.GetFileName(Path);
    /// <summary>True when the file leaves the disk, erased or plainly deleted.</summary>
    public bool IsRemoved => Action is DeletionAction.Erase or DeletionAction.Delete;
}

public sealed record DeleteResult
{
    public required Guid VmId { get; init; }
    public required string VmName { get; init; }
    public DeleteMethod Method { get; init; }
    public IReadOnlyList<ErasePattern> Passes { get; init; } = [];
    public bool Verified { get; init; }
    public long BytesWritten { get; init; }
    public long BytesVerified { get; init; }
    public int Retries { get; init; }
    public IReadOnlyList<ErasedFileRecord> Files { get; init; } = [];
    public IReadOnlyList<string> RemovedFolders { get; init; } = [];
    public IReadOnlyList<string> Warnings { get; init; } = [];
    public DateTimeOffset StartedAt { get; init; }
    public DateTimeOffset FinishedAt { get; init; }

    public int RemovedCount => Files.Count(f => f.Removed);
    public long RemovedBytes => Files.Where(f => f.Removed).Sum(f => f.Bytes);
    public TimeSpan Elapsed => FinishedAt - StartedAt;
}

/// <summary>A deletion stopped by the user; <see cref="Partial"/> tells whether anything had already changed.</summary>
public sealed class DeleteAbortedException : OperationCanceledException
{
    public DeleteAbortedException(string message, bool partial) : base(message) => Partial = partial;

    public bool Partial { get; }
}
