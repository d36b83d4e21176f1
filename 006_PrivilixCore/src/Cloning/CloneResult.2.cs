using Privilix.Core.Packaging;

namespace Privilix.Core.Cloning;

/// <summary>What a completed clone produced.</summary>
/// <param name="NewVmId">Id of the registered new machine.</param>
/// <param name="NewName">Its name in Hyper-V.</param>
/// <param name="Location">Where its configuration file lives.</param>
/// <param name="Elapsed">How long the clone took.</param>
/// <param name="BytesCopied">Bytes of disk data copied to the new location.</param>
/// <param name="Verified">Whether verification ran and passed.</param>
/// <param name="Warnings">Non-fatal findings gathered during the job.</param>
public sealed record CloneResult(
    Guid NewVmId,
    string NewName,
    string Location,
    TimeSpan Elapsed,
    long BytesCopied,
    bool Verified,
    IReadOnlyList<string> Warnings);
