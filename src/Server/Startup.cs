using System.Reflection;
using Autofac;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Oblatix.ManicTime.Server.AppInsights;
using Oblatix.ManicTime.Shared.AppSettings;

namespace Server;

public class Startup
{
    private readonly IContainer _rootContainer;
    private readonly Assembly[] _additionalControllerAssemblies;
    private readonly GlobalAppSettings _appSettings;

    public Startup(IContainer rootContainer, Assembly[] additionalControllerAssemblies, GlobalAppSettings appSettings)
    {
        _rootContainer = rootContainer;
        _additionalControllerAssemblies = additionalControllerAssemblies;
        _appSettings = appSettings;
    }

    public void ConfigureServices(IServiceCollection services)
    {
        var snapshot = _appSettings.GetSnapshot();

        var mvc = services.AddControllers().AddNewtonsoftJson();
        foreach (var assembly in _additionalControllerAssemblies)
        {
            mvc.AddApplicationPart(assembly);
        }

        services.AddApplicationInsightsTelemetry();
        services.AddSingleton(Options.Create(snapshot.Get<AppInsightsSamplingSettings?>("appInsights.sampling") ?? new AppInsightsSamplingSettings()));
    }

    public void Configure(IApplicationBuilder app)
    {
        app.UseRouting();
        app.ConfigureAppInsights();
        app.UseEndpoints(endpoints => endpoints.MapControllers());
    }
}
