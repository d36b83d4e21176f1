using Privilix.Core.SystemAtlas;

namespace Privilix.HyperV.Atlas;

/// <summary>Takes the hardware snapshot of this machine that the System Atlas page shows, stores and compares.</summary>
public interface IAtlasCollector
{
    /// <summary>Reads every dimension it can; those it cannot are named in <see cref="AtlasSnapshot.Gaps"/>.</summary>
    Task<AtlasSnapshot> CollectAsync(CancellationToken cancellationToken = default);
}
