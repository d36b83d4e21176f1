using Privilix.Core.Models;

namespace Privilix.App.Services;

/// <summary>
/// Something worth telling the user about when a virtual machine changes state.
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
