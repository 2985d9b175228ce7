using System.Reflection;
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.StartupServices;

namespace Oblatix.ManicTime.Server.Web;

/// <summary>
/// The server's web host: ASP.NET Core's generic host with Kestrel, resolving from a child scope of the root container.
/// </summary>
public sealed class KestrelWebHost : IWebHost, IDisposable
{
    private readonly IContainer _container;
    private readonly GlobalAppSettings _appSettings;
    private readonly StartupServiceController _startupServiceController;
    private IHost? _host;

    public KestrelWebHost(IContainer container, GlobalAppSettings appSettings, StartupServiceController startupServiceController)
    {
        _container = container;
        _appSettings = appSettings;
        _startupServiceController = startupServiceController;
    }

    public string Url { get; private set; } = "";

    public void Initialize<TStartup>(Assembly[] additionalControllerAssemblies, FileLoggerWriter fileLoggerWriter) where TStartup : class
    {
        var url = _appSettings.GetSnapshot().Get<string?>("url") ?? "http://127.0.0.1:8080";
        _host = new HostBuilder()
            .UseServiceProviderFactory(new AutofacChildLifetimeScopeServiceProviderFactory(_container))
            .ConfigureLogging(a => a.ClearProviders().AddFilter("Microsoft.AspNetCore", LogLevel.Warning))
            .ConfigureWebHost(web => web
                .UseKestrel()
                .UseUrls(url)
                .UseStartup(_ => ActivatorUtilities.CreateInstance<TStartup>(new AutofacServiceProvider(_container), _container, additionalControllerAssemblies)))
            .Build();
        ApplicationLog.WriteInfo("Web host initialized, log: " + fileLoggerWriter.FilePath);
    }

    public bool Start()
    {
        var results = _startupServiceController.StartAllServicesAsync(CancellationToken.None).GetAwaiter().GetResult();
        if (results.Contains(StartupServiceStartResult.Error))
        {
            return false;
        }

        _host!.Start();
        Url = _host.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
        ApplicationLog.WriteInfo("Listening on " + Url);
        return true;
    }

    public void Stop(string reason)
    {
        ApplicationLog.WriteInfo("Stopping server (" + reason + ")...");
        _host?.StopAsync(TimeSpan.FromSeconds(30)).GetAwaiter().GetResult();
    }

    public void Dispose()
    {
        _host?.Dispose();
        _host = null;
    }
}
