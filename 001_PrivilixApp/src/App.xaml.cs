using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.Windows.AppLifecycle;
using Privilix.App.Services;
using Privilix.App.ViewModels;
using Privilix.HyperV;
using Serilog;
using WinRT.Interop;

namespace Privilix.App;

/// <summary>
/// The start: one instance per user, the DI container with the app services and the view models
/// the pages share, logging, the start of the background services and the main window.
/// Switches: <c>--demo</c> forces the demo Hyper-V provider; <c>--page KEY</c> opens that page
/// (used when the app restarts elevated). Other arguments are torrent files and links.
/// </summary>
public partial class App : Application
{
    private const string InstanceKey = "Privilix.App";

    private ServiceProvider? _services;
    private Microsoft.Extensions.Logging.ILogger? _logger;

    public App()
    {
        InitializeComponent();
        UnhandledException += (_, e) =>
        {
            // A XAML-thread exception is reported and the app keeps running.
            ReportError(e.Exception, fatal: false);
            e.Handled = true;
        };
        AppDomain.CurrentDomain.UnhandledException += (_, e) =>
        {
            if (e.ExceptionObject is Exception ex)
                ReportError(ex, fatal: e.IsTerminating);
        };
        TaskScheduler.UnobservedTaskException += (_, e) =>
        {
            ReportError(e.Exception, fatal: false);
            e.SetObserved();
        };
    }

    public static new App Current => (App)Application.Current;

    /// <summary>The main window; null until launch.</summary>
    public Window? MainWindow { get; private set; }

    /// <summary>Resolves a registered service or view model.</summary>
    public static T GetService<T>() where T : notnull =>
        (Current._services ?? throw new InvalidOperationException("The app has not started yet."))
            .GetRequiredService<T>();

    protected override async void OnLaunched(LaunchActivatedEventArgs args)
    {
        var arguments = Environment.GetCommandLineArgs().Skip(1).ToArray();
        var activation = AppInstance.GetCurrent().GetActivatedEventArgs();

        // A second start hands its files and links to the running instance and ends.
        var main = AppInstance.FindOrRegisterForKey(InstanceKey);
        if (!main.IsCurrent)
        {
            await main.RedirectActivationToAsync(activation);
            Exit();
            return;
        }

        var demo = arguments.Contains("--demo", StringComparer.OrdinalIgnoreCase);
        var pageIndex = Array.FindIndex(arguments, a => string.Equals(a, "--page", StringComparison.OrdinalIgnoreCase));
        var startPage = pageIndex >= 0 && pageIndex + 1 < arguments.Length ? arguments[pageIndex + 1] : "dashboard";

        var dispatcher = DispatcherQueue.GetForCurrentThread();
        _services = ConfigureServices(dispatcher, demo);
        _logger = GetService<ILoggerFactory>().CreateLogger("Privilix.App");
        _logger.LogInformation("Starting (demo: {Demo}, page: {Page})", demo, startPage);

        LegacyTunnelCleanup.Run(_logger);
        MotionService.Attach(GetService<PlatformService>(), dispatcher);

        GetService<PlatformService>().Start();
        GetService<VmInventoryService>().Start();
        GetService<HostMetricsService>().Start();
        GetService<AlertService>().Start();
        GetService<TorrentService>().Start();

        // Torrent files and links given at start, or by a later start through the running
        // instance, open the Torrents page, which takes them from the queue.
        var navigation = GetService<NavigationService>();
        OpenWithService.Arrived += () => dispatcher.TryEnqueue(() =>
        {
            navigation.NavigateTo("torrents");
            MainWindow?.Activate();
        });
        main.Activated += (_, e) => OpenWithService.Enqueue(OpenWithService.Requests(e, []));
        navigation.NavigateTo(startPage);
        OpenWithService.Enqueue(OpenWithService.Requests(activation, arguments));

        MainWindow = new MainWindow();
        MainWindow.Closed += (_, _) => Shutdown();
        MainWindow.Activate();
    }

    private static ServiceProvider ConfigureServices(DispatcherQueue dispatcher, bool demo)
    {
        var logFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Privilix", "logs");
        Log.Logger = new LoggerConfiguration()
            .MinimumLevel.Information()
            .WriteTo.File(Path.Combine(logFolder, "privilix-.log"), rollingInterval: RollingInterval.Day, retainedFileCountLimit: 14)
            .CreateLogger();

        var configuration = new ConfigurationBuilder()
            .SetBasePath(AppContext.BaseDirectory)
            .AddJsonFile("appsettings.json", optional: true)
            .Build();

        var services = new ServiceCollection();
        services.AddSingleton<IConfiguration>(configuration);
        services.AddSingleton(dispatcher);
        services.AddLogging(logging => logging.AddSerilog());
        services.AddPrivilixHyperV(o => o.ForceDemo = demo);

        services.AddSingleton(sp => new PlatformService(configuration, dispatcher,
            sp.GetRequiredService<ILogger<PlatformService>>(), demo));
        services.AddSingleton<VmInventoryService>();
        services.AddSingleton<HostMetricsService>();
        services.AddSingleton<JobService>();
        services.AddSingleton<AlertService>();
        services.AddSingleton<TorrentService>();
        services.AddSingleton<NavigationService>();
        services.AddSingleton<ThemeService>();
        services.AddTransient<SettingsViewModel>();

        services.AddSingleton<ShellViewModel>();
        // The VM list and the torrent list keep their state between pages.
        services.AddSingleton<VirtualMachinesViewModel>();
        services.AddSingleton<TorrentsViewModel>();
        services.AddTransient<DashboardViewModel>();
        services.AddTransient<StorageViewModel>();
        services.AddTransient<SystemAtlasViewModel>();
        services.AddTransient<UsbLabViewModel>();
        return services.BuildServiceProvider();
    }

    /// <summary>Queues an unexpected error as an alert; a fatal one is also delivered at once where possible.</summary>
    private void ReportError(Exception exception, bool fatal)
    {
        _logger?.LogError(exception, fatal ? "Fatal error" : "Unhandled error");
        try
        {
            _services?.GetService<AlertService>()?.PublishError(exception, fatal);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "The error could not be queued as an alert");
        }
    }

    private void Shutdown()
    {
        _logger?.LogInformation("Closing");
        // Some services only dispose asynchronously; off the UI thread, with a bound on the wait.
        var services = _services;
        _services = null;
        if (services is not null)
            Task.Run(async () => await services.DisposeAsync()).Wait(TimeSpan.FromSeconds(5));
        Log.CloseAndFlush();
    }

    /// <summary>
    /// Starts the app again with administrator rights on the given page and closes this instance.
    /// Declined when the user refuses the prompt; Failed when the new instance could not start.
    /// </summary>
    public static async Task<ElevationResult> RestartElevatedAsync(string pageKey)
    {
        var app = Current;
        var path = Environment.ProcessPath ?? throw new InvalidOperationException("The program path is unknown.");
        var owner = app.MainWindow is null ? nint.Zero : WindowNative.GetWindowHandle(app.MainWindow);
        // The new instance must become the main one, so this one gives up the key first.
        AppInstance.GetCurrent().UnregisterKey();
        var result = await Elevation.RunAsync(path, "--page " + pageKey + (GetService<PlatformService>().IsDemo ? " --demo" : string.Empty), owner, waitForExit: false);
        if (result.Outcome != ElevationOutcome.Succeeded)
        {
            AppInstance.FindOrRegisterForKey(InstanceKey);
            return result;
        }
        app.Exit();
        return new ElevationResult(ElevationOutcome.Restarting, "Restarting with administrator rights.");
    }
}
