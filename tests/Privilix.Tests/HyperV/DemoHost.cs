/*
 * Starts the HyperV services the way the app registers them, forced onto the demo provider, and
 * offers the machine lookup, temp folders and progress collector that the HyperV tests share.
 */
using Microsoft.Extensions.DependencyInjection;
using Privilix.Core.Abstractions;
using Privilix.Core.Models;
using Privilix.HyperV;

namespace Privilix.Tests.HyperV;

/// <summary>The HyperV services joined as the app joins them, on the demo provider.</summary>
internal static class DemoHost
{
    public static ServiceProvider Start() =>
        new ServiceCollection().AddLogging().AddPrivilixHyperV(o => o.ForceDemo = true).BuildServiceProvider();

    /// <summary>
    /// Single throws unless exactly one machine has this exact, case-sensitive name.
    /// </summary>
    public static async Task<VirtualMachine> Vm(this IServiceProvider services, string name) =>
        (await services.GetRequiredService<IHyperVService>().GetVirtualMachinesAsync()).Single(v => v.Name == name);

    /// <summary>
    /// Each call creates a new, uniquely named folder under the system temp path.
    /// </summary>
    public static string TempFolder() => Directory.CreateTempSubdirectory("privilix-hv-").FullName;
}

/// <summary>Collects reports on the reporting thread.</summary>
internal sealed class Sink<T> : IProgress<T>
{
    private readonly List<T> _items = [];

    public IReadOnlyList<T> Items
    {
        // Returns a copy taken under the lock, so callers can enumerate it while reports keep
        // arriving.
        get { lock (_items) return _items.ToList(); }
    }

    public void Report(T value)
    {
        // The value is added synchronously, unlike with Progress<T>, so every report is in the
        // list once the call that made it returns.
        lock (_items) _items.Add(value);
    }
}
