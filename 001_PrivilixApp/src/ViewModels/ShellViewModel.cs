/*
 * Gives the shell its host facts: the machine name, read once, and the inventory's mode with its
 * glyph and text. It also gives the VM count, which is re-announced each time the inventory raises
 * Changed.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Privilix.App.Services;
using Privilix.Core.Models;

namespace Privilix.App.ViewModels;

/// <summary>The shell's host facts: name, connection mode and the VM count badge.</summary>
public sealed partial class ShellViewModel : ObservableObject
{
    private readonly VmInventoryService _inventory;

    public ShellViewModel(VmInventoryService inventory)
    {
        _inventory = inventory;
        inventory.Changed += (_, _) => OnPropertyChanged(nameof(VmCount));
    }

    public string HostName { get; } = Environment.MachineName;

    public HostMode Mode => _inventory.Mode;

    /// <summary>
    /// Demo mode gets its own glyph and text; any other mode shows as Live.
    /// </summary>
    public string ModeGlyph => Mode == HostMode.Demo ? "\uE7FC" : "\uE977";

    public string ModeText => Mode == HostMode.Demo ? "Demo host" : "Live";

    public int VmCount => _inventory.Items.Count;
}
