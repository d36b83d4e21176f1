using System;
using System.Collections.Generic;

namespace Privilix.Core.Cloning;

/// <summary>
/// What happened to a completed clone.
/// </summary>
public sealed record CloneResult(
    Guid NewVmId,
    string NewName,
    string Location,
    TimeSpan Elapsed,
    long BytesCopied,
    bool Verified,
    IReadOnlyList<string> Warnings);
