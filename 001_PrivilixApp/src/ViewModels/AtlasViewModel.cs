using System.Collections.Generic;
using Privilix.App.Services;
using Privilix.Core.Models;

namespace Privilix.App.ViewModels;

// Display rows composed for the Atlas surface (the setup check ledger, the
// template's slot board, the disk maps). Pure value records.

/// <summary>
/// One row of the setup check ledger.
/// </summary>
public sealed record AtlasCheckRow(
    string Title,
    string Detail,
    string Fix,
    string Kind,
    string Glyph,
    string StatusText)
{
    /// <summary>True exactly when <see cref="Fix"/> is non-empty.</summary>
    public bool HasFix => Fix.Length > 0;
}

/// <summary>One template slot — empty or filled.</summary>
public sealed record AtlasSlotRow(string Name, string Capacity, string Detail, bool Filled);

/// <summary>One volume in a disk column.</summary>
public sealed record AtlasVolumeRow(string Path, string Detail, double Used, IReadOnlyList<string> Vms)
{
    /// <summary>True exactly when at least one VM is on the volume.</summary>
    public bool HasVms => Vms.Count > 0;
}

/// <summary>
/// One disk column of the Space view, with its volumes.
/// </summary>
public sealed record AtlasDiskRow(
    string Title,
    string Subtitle,
    string Health,
    string HealthKind,
    string Glyph,
    IReadOnlyList<AtlasVolumeRow> Volumes);
