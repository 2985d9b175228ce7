using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using Oblatix.ManicTime.Server;
using Oblatix.ManicTime.Server.Host.WindowsService;
using Oblatix.ManicTime.Server.Web;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.ConsoleWriting;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.Logging.LogEntries;
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.Runtime;
using Oblatix.ManicTime.Shared.Screenshots;
using Oblatix.ManicTime.Shared.StartupServices;
using Oblatix.ManicTime.Shared.SystemInformation;
using Microsoft.Extensions.DependencyInjection;

namespace Server.Shell;

public class WebHostController
{
    private readonly GlobalAppSettings _appSettings;
    private readonly FileLoggerWriter _fileLoggerWriter;
    private readonly Func<TimeSpan> _getAppTime;
    private readonly ServerRuntimeContext _runtimeContext;
    
    private IServiceProvider? _serviceProvider = null;
    private IWebHost? _webHost = null;

    private StartupServiceController? _startupServiceController;

    public WebHostController(GlobalAppSettings appSettings, FileLoggerWriter fileLoggerWriter, Func<TimeSpan> getAppTime, ServerRuntimeContext runtimeContext)
    {
        _appSettings = appSettings;
        _fileLoggerWriter = fileLoggerWriter;
        _getAppTime = getAppTime;
        _runtimeContext = runtimeContext;
    }

    public void Stop(string reason)
    {
        try
        {
            using (Profiler.NewTask("WebHostController.Stop"))
            {
                ExecuteAndLogError(() =>
                {
                    if (_webHost != null)
                    {
                        _webHost.Stop(reason);
                        return;
                    }

                    ApplicationLog.WriteInfo("Stopping server (" + reason + ")...");
                });

                ExecuteAndLogError(() =>
                {
                    if (_webHost is IDisposable disposable)
                    {
                        disposable.Dispose();
                        _webHost = null;
                    }
                });

                ExecuteAndLogError(() =>
                {
                    using CancellationTokenSource cts = new();
                    cts.CancelAfter(TimeSpan.FromMinutes(3));
                    _startupServiceController?.StopAllServicesAsync(TimeSpan.FromMinutes(1), cts.Token).Wait(cts.Token);
                });
            }

            ExecuteAndLogError(() => ProfilerController.Stop(_getAppTime));
        }
        finally
        {
            ConsoleWriter.Info($"ManicTime Server {SystemInfo.Current.ApplicationVersionString} stopped.");
        }
    }

    private void ExecuteAndLogError(Action a)
    {
        try
        {
            a();
        }
        catch (Exception ex)
        {
            ApplicationLog.WriteError(ex);
        }
    }

    public string? Initialize<TStartup>(ServerStartupArguments startupArguments, Assembly[] additionalControllerAssemblies, bool start)
        where TStartup : class
    {
        if (_serviceProvider != null)
        {
            throw new InvalidOperationException("Already initialized.");
        }

        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            WindowsServiceHelper.Initialize(_appSettings);
        }

        FileServer.Initialize(_appSettings);

        IGlobalAppSettingsSnapshot snapshot = _appSettings.GetSnapshot();

        EnsureDirectoryExists(snapshot.DataDir());
        EnsureDirectoryExists(snapshot.LogsDir());

        try
        {
            Console.WriteLine($"ManicTime Server {SystemInfo.Current.ApplicationVersionString} started.");
            StorageConfigurationStartupService.DefaultProviderName = "SQLite";
            ScreenshotStorageConfigurationService.DefaultProviderName = "LocalDisk";
            _serviceProvider = AutofacConfiguratorFactory.Create(_appSettings, startupArguments, _runtimeContext).Configure();
            _webHost = _serviceProvider.GetRequiredService<IWebHost>();
            _startupServiceController = _serviceProvider.GetRequiredService<StartupServiceController>();

            _webHost.Initialize<TStartup>(additionalControllerAssemblies, _fileLoggerWriter);

            return start && _webHost.Start() ? _webHost.Url : null;
        }
        finally
        {
            ApplicationLog.WriteInfo("Interactive: " + Environment.UserInteractive);
            ApplicationLog.WriteInfo("Host environment type: " + HostEnvironment.Type);
            DateTime? minActivityDate = snapshot.MinActivityDate();
            if (minActivityDate != null)
            {
                ApplicationLog.WriteInfo("Minimum activity date: {0}", minActivityDate.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            }
        }
    }

    public void Start(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        Initialize<Startup>(ServerStartupArguments.Parse([]), [], start: true);
    }

    public void Shutdown()
    {
        ApplicationLog.WriteInfo(new ApplicationStopLogEntry());
    }

    private static void EnsureDirectoryExists(string dir)
    {
        if (!Directory.Exists(dir))
        {
            Console.WriteLine(@"Creating directory: {0}", dir);
            Directory.CreateDirectory(dir);
        }
    }
}
