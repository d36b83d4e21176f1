using Privilix.Core.DiskResize;

namespace Privilix.Core.Abstractions;

/// <summary>Growing or shrinking a virtual disk: measure it, then run a plan from <see cref="DiskResizePlanner"/>.</summary>
public interface IDiskResizeService
{
    Task<DiskResizeInfo> InspectAsync(Guid virtualMachineId, string diskPath, CancellationToken cancellationToken = default);

    Task<DiskResizeResult> ResizeAsync(DiskResizePlan plan, IProgress<DiskResizeProgress>? progress = null, CancellationToken cancellationToken = default);
}
