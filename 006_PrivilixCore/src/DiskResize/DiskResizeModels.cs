using System;
using System.Collections.Generic;

namespace Privilix.Core.DiskResize;

/// <summary>A fully-validated resize request; built by <see cref="DiskResizePlanner"/>.</summary>
public sealed record DiskResizePlan
{
    /// <summary>The current sizing facts for the target disk.</summary>
    public required DiskResizeInfo Info { get; init; }

    /// <summary>Grow or shrink.</summary>
    public required DiskResizeDirection Direction { get; init; }

    /// <summary>The requested final file size.</summary>
    public required long TargetBytes { get; init; }

    /// <summary>Whether the volume inside the disk is resized along with the disk.</summary>
    public bool ResizeVolume { get; init; }

    /// <summary>The partition covering the end of the disk, when resizing a partitioned volume.</summary>
    public GuestPartition Partition { get; init; }

    /// <summary>The partition's new size, or <c>-1</c> when <see cref="ResizeVolume"/> is false.</summary>
    public long PartitionTargetBytes { get; init; } = -1;

    /// <summary>The step sequence the runner will execute.</summary>
    public required IReadOnlyList<DiskResizeStep> Steps { get; init; }

    /// <summary>Blockers that make <see cref="CanRun"/> false; the plan can still be displayed.</summary>
    public required IReadOnlyList<string> Blockers { get; init; }

    /// <summary>Advisory notes; these never block a run.</summary>
    public required IReadOnlyList<string> Warnings { get; init; }

    /// <summary>Optional guidance for what to run inside the guest afterwards.</summary>
    public string GuestHint { get; init; } = string.Empty;

    /// <summary>True when nothing blocks the run; the plan can still be displayed when false.</summary>
    public bool CanRun => Blockers.Count == 0;

    /// <summary>Signed byte change: positive for a grow, negative for a shrink.</summary>
    public long DeltaBytes => TargetBytes - Info.CurrentSizeBytes;
}

/// <summary>A progress notification published by the runner and handed to a caller's <see cref="IProgress{T}"/>.</summary>
/// <param name="Step">The step this notification describes.</param>
/// <param name="State">The step's new state.</param>
/// <param name="Detail">Human-readable detail (for logging and step panes).</param>
/// <param name="Percent">0-100, or <c>-1</c> when indeterminate.</param>
public sealed record DiskResizeProgress(DiskResizeStep Step, DiskResizeStepState State, string Detail, int Percent = -1);

/// <summary>Outcome of a resize run; <see cref="Succeeded"/> false carries the reason in <see cref="Detail"/>.</summary>
public sealed record DiskResizeResult
{
    /// <summary>False on any failure or cancellation; <see cref="Detail"/> says why.</summary>
    public required bool Succeeded { get; init; }

    /// <summary>The disk's size before the run.</summary>
    public required long OldSizeBytes { get; init; }

    /// <summary>The disk's size after the run.</summary>
    public required long NewSizeBytes { get; init; }

    /// <summary>Whether the inside-the-disk filesystem (or partition) was grown to match.</summary>
    public bool VolumeResized { get; init; }

    /// <summary>The resized partition's length in bytes, or <c>-1</c> when the volume was left untouched.</summary>
    public long VolumeSizeBytes { get; init; } = -1;

    /// <summary>What happened, or why it failed or was cancelled.</summary>
    public required string Detail { get; init; }

    /// <summary>Optional guidance for what to run inside the guest afterwards.</summary>
    public string GuestHint { get; init; } = string.Empty;

    /// <summary>Wall-clock time the run took.</summary>
    public TimeSpan Elapsed { get; init; }
}
