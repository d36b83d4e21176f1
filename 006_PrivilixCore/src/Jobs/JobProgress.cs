/*
 * JobProgress is an immutable snapshot that a running job reports. PauseController lets the UI
 * pause and resume a job, which awaits WaitIfPausedAsync between chunks. The two share one
 * TaskCompletionSource, guarded by a lock: a completed task means running, and a fresh incomplete
 * one means paused.
 */
namespace Privilix.Core.Jobs;

/// <summary>One progress report from a running job.</summary>
public sealed record JobProgress
{
    public Guid JobId { get; init; }
    public JobState State { get; init; }
    public JobPhase Phase { get; init; }
    public long BytesDone { get; init; }
    public long BytesTotal { get; init; }
    public int FilesDone { get; init; }
    public int FilesTotal { get; init; }
    public string? CurrentFile { get; init; }
    public long CurrentFileBytesDone { get; init; }
    public long CurrentFileBytesTotal { get; init; }
    public double ThroughputBytesPerSecond { get; init; }
    public double InstantThroughputBytesPerSecond { get; init; }
    public TimeSpan? EstimatedRemaining { get; init; }
    public int Retries { get; init; }
    /// <summary>0 to 1 across the whole job.</summary>
    public double OverallFraction { get; init; }
    public string? Message { get; init; }
    public int Pass { get; init; }
    public int PassCount { get; init; }
    public int Reconnects { get; init; }
    /// <summary>The target drive went away and the job waits for it.</summary>
    public bool WaitingForDevice { get; init; }
    /// <summary>The target is struggling and writes are slowed down.</summary>
    public bool Pacing { get; init; }
    public double LatencyMs { get; init; }
    public long CompressedBytes { get; init; }
}

/// <summary>Pauses a running job between chunks; the job waits in <see cref="WaitIfPausedAsync"/>.</summary>
public sealed class PauseController
{
    private readonly object _gate = new();
    /// <summary>
    /// The source starts completed in the constructor, so a new controller is not paused and
    /// waiting returns at once.
    /// </summary>
    private TaskCompletionSource _resumed = NewSource();

    public PauseController() => _resumed.SetResult();

    public bool IsPaused { get; private set; }

    public event EventHandler? Changed;

    public void Pause()
    {
        lock (_gate)
        {
            if (IsPaused) return;
            IsPaused = true;
            // Each pause needs a fresh source, because a completed task cannot be reset. Waiters
            // of the old task have already passed.
            _resumed = NewSource();
        }
        // Changed is raised outside the lock, so handlers never run while holding the gate. It
        // fires only on a real change, because of the early return.
        Changed?.Invoke(this, EventArgs.Empty);
    }

    public void Resume()
    {
        lock (_gate)
        {
            if (!IsPaused) return;
            IsPaused = false;
            // Completing the task releases every job waiting on this pause together.
            _resumed.TrySetResult();
        }
        Changed?.Invoke(this, EventArgs.Empty);
    }

    public Task WaitIfPausedAsync(CancellationToken cancellationToken = default)
    {
        Task wait;
        lock (_gate) wait = _resumed.Task;
        // The token lets a caller stop waiting without a resume. Cancelling faults only this wait
        // and leaves the pause in place.
        return wait.WaitAsync(cancellationToken);
    }

    /// <summary>
    /// TrySetResult runs inside the lock. This option keeps the waiting jobs' continuations from
    /// running inline on the thread that holds it.
    /// </summary>
    private static TaskCompletionSource NewSource() => new(TaskCreationOptions.RunContinuationsAsynchronously);
}
