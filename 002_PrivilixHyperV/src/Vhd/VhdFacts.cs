using System;
using System.Management;
using Privilix.Core.Models;
using Privilix.Core.Paths;

namespace Privilix.HyperV.Vhd;

/// <summary>What the virtualisation stack reports about one VHD/VHDX file.</summary>
internal sealed record VhdFacts(
    VhdFormat Format,
    VhdType Type,
    long MaxInternalSize,
    long FileSize,
    long MinInternalSize,
    bool InUse,
    int LogicalSectorSize,
    string? ParentPath);
