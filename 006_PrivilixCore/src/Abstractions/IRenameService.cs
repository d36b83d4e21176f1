using Privilix.Core.Renaming;

namespace Privilix.Core.Abstractions;

/// <summary>Renaming a machine: plan then execute.</summary>
public interface IRenameService
{
    /// <summary>Plans the rename.</summary>
    Task<RenamePlan> PlanAsync(RenameRequest request, CancellationToken cancellationToken = default);

    /// <summary>Executes the plan, reporting progress.</summary>
    Task<RenameResult> RenameAsync(
        RenamePlan plan,
        IProgress<RenameProgress> progress,
        CancellationToken cancellationToken = default);
}
