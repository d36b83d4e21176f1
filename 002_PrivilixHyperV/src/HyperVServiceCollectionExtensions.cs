/*
 * Registers the Hyper-V provider and its operation services as singletons. Options are built once
 * from the optional callback, and the IHyperVService factory picks a demo or WMI implementation
 * when it is first resolved. Every operation-service factory resolves that same provider and
 * branches on whether it is a DemoHyperVService, so all services follow one choice. One package
 * service instance backs both IArchiveService and IUsbService.
 */
using Privilix.Core.Abstractions;
using Privilix.Core.Models;
using Privilix.HyperV.Atlas;
using Privilix.HyperV.Cloning;
using Privilix.HyperV.Deletion;
using Privilix.HyperV.Demo;
using Privilix.HyperV.Host;
using Privilix.HyperV.Moving;
using Privilix.HyperV.Packaging;
using Privilix.HyperV.Renaming;
using Privilix.HyperV.Resize;
using Privilix.HyperV.Wmi;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Privilix.HyperV;

/// <summary>DI registration for the Hyper-V provider. Selection: demo when forced
/// or when Hyper-V is unavailable, otherwise the WMI provider in Direct or Managed mode.</summary>
public static class HyperVServiceCollectionExtensions
{
    public static IServiceCollection AddPrivilixHyperV(this IServiceCollection services, Action<HyperVOptions>? configure = null)
    {
        // The callback runs right away, during registration, not when services are resolved; with
        // no callback the defaults stay (ForceDemo false, Host null).
        var options = new HyperVOptions();
        configure?.Invoke(options);

        services.AddSingleton(options);
        services.AddSingleton<WindowsHostInfoService>();
        // Forwards to the concrete registration so both service types resolve to the same
        // WindowsHostInfoService instance.
        services.AddSingleton<IHostInfoService>(sp => sp.GetRequiredService<WindowsHostInfoService>());
        services.AddSingleton<IAtlasCollector, WindowsAtlasCollector>();

        services.AddSingleton<IHyperVService>(sp =>
        {
            var opts = sp.GetRequiredService<HyperVOptions>();
            var loggers = sp.GetRequiredService<ILoggerFactory>();
            var log = loggers.CreateLogger("Privilix.HyperV.Factory");

            // Checked before the probe, so a forced demo never runs the capability probe.
            if (opts.ForceDemo)
            {
                log.LogInformation("Demo provider forced by configuration");
                return new DemoHyperVService();
            }

            // Runs only once, because this factory belongs to a singleton and is invoked on the
            // first resolution of IHyperVService.
            var probe = WindowsHostInfoService.ProbeCapabilities();
            if (probe.HyperVManagementNamespaceReachable)
            {
                // A reachable namespace alone is enough to use WMI; for example, a reachable
                // namespace with CanManageHyperV false still gives the WMI provider, in Direct
                // mode.
                var mode = probe.CanManageHyperV ? HostMode.Managed : HostMode.Direct;
                log.LogInformation(
                    "Using WMI provider in {Mode} mode (elevated={Elevated}, hyperVAdmin={Admin})",
                    mode, probe.IsElevated, probe.IsHyperVAdministrator);
                return new WmiHyperVService(loggers.CreateLogger<WmiHyperVService>(), mode, opts.Host);
            }

            // A null Diagnostic is logged as "unknown reason".
            log.LogWarning("Hyper-V unavailable ({Reason}); using demo provider", probe.Diagnostic ?? "unknown reason");
            return new DemoHyperVService();
        });

        // Operation services share the same provider choice as IHyperVService.
        // The package service is constructed once and shared via a holder;
        // the Archive and Usb services are both exposed from that same instance.
        services.AddSingleton<ICloneService>(sp =>
        {
            var provider = sp.GetRequiredService<IHyperVService>();
            // The concrete type decides the implementation, so the demo services get the typed
            // demo provider, while the WMI services get the interface and the logger factory.
            return provider is DemoHyperVService demo
                ? new DemoCloneService(demo)
                : new WmiCloneService(provider, sp.GetRequiredService<ILoggerFactory>());
        });
        services.AddSingleton<PackageServiceHolder>(sp =>
        {
            var provider = sp.GetRequiredService<IHyperVService>();
            // Held as object so a single instance can be cast to both interfaces below.
            object pkg = provider is DemoHyperVService demo
                ? new DemoPackageService(demo)
                : new WmiPackageService(provider, sp.GetRequiredService<ILoggerFactory>());
            return new PackageServiceHolder(pkg);
        });
        // The explicit cast throws InvalidCastException on resolution if the held instance does
        // not implement the interface.
        services.AddSingleton<IArchiveService>(sp => (IArchiveService)sp.GetRequiredService<PackageServiceHolder>().Instance);
        services.AddSingleton<IUsbService>(sp => (IUsbService)sp.GetRequiredService<PackageServiceHolder>().Instance);
        services.AddSingleton<IDeleteService>(sp =>
        {
            var provider = sp.GetRequiredService<IHyperVService>();
            return provider is DemoHyperVService demo
                ? new DemoDeleteService(demo)
                : new WmiDeleteService(provider, sp.GetRequiredService<ILoggerFactory>());
        });
        services.AddSingleton<IUsbToolService>(sp =>
        {
            var provider = sp.GetRequiredService<IHyperVService>();
            // Only the type is tested here: neither usb-tool variant receives the provider.
            return provider is DemoHyperVService
                ? new DemoUsbToolService()
                : new WmiUsbToolService(sp.GetRequiredService<ILoggerFactory>());
        });
        services.AddSingleton<IRenameService>(sp =>
        {
            var provider = sp.GetRequiredService<IHyperVService>();
            return provider is DemoHyperVService demo
                ? new DemoRenameService(demo)
                : new WmiRenameService(provider, sp.GetRequiredService<ILoggerFactory>());
        });
        services.AddSingleton<IMoveService>(sp =>
        {
            var provider = sp.GetRequiredService<IHyperVService>();
            return provider is DemoHyperVService demo
                ? new DemoMoveService(demo)
                : new WmiMoveService(provider, sp.GetRequiredService<ILoggerFactory>());
        });
        services.AddSingleton<IDiskResizeService>(sp =>
        {
            var provider = sp.GetRequiredService<IHyperVService>();
            // The disk resize service is the only operation service that is passed the configured
            // Host.
            return provider is DemoHyperVService demo
                ? new DemoDiskResizeService(demo)
                : new WmiDiskResizeService(provider, sp.GetRequiredService<ILoggerFactory>(), sp.GetRequiredService<HyperVOptions>().Host);
        });

        // Returns the same collection so registrations can be chained.
        return services;
    }
}

/// <summary>Opaque holder so the package service needs a single construction
/// and shares it across IArchiveService/IUsbService.</summary>
internal sealed record PackageServiceHolder(object Instance);
