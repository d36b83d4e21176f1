using System;
using Privilix.Core.Models;

namespace Privilix.App.Services;

/// <summary>
/// Describes a change to a VM's state, ready to be raised as a tray notification.
/// </summary>
public sealed record VmChangeNotice(
    Guid Id,
    string Name,
    VmChangeKind Kind,
    VmState Previous,
    VmState Current,
    VmHealth Health,
    bool RequestedHere,
    string Location);
