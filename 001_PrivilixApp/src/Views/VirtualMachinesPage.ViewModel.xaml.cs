/*
 * Gives the Virtual Machines page its view model, taken from the app's service container.
 */
using Privilix.App.Controls;
using Privilix.App.Helpers;
using Privilix.App.Services;
using Privilix.App.ViewModels;
using Privilix.Core.Models;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Privilix.App.Views;

// ────────────── Virtual Machines ──────────────
public sealed partial class VirtualMachinesPage : Page
{
    /// <summary>
    /// The initializer runs when the page is constructed, before any constructor body executes.
    /// </summary>
    public VirtualMachinesViewModel ViewModel { get; } = App.GetService<VirtualMachinesViewModel>();
}
