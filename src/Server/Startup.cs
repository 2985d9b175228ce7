using System.Reflection;
using System.Security.Claims;
using Autofac;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Oblatix.ManicTime.Server.AppInsights;
using Oblatix.ManicTime.Server.Authentication;
using Oblatix.ManicTime.Server.Authentication.ManicTime.Ropcg;
using Oblatix.ManicTime.Server.Web;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Users;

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

        var mvc = services.AddControllers(a => a.Filters.Add<ExceptionStatusFilter>()).AddNewtonsoftJson(a => a.SerializerSettings.NullValueHandling = NullValueHandling.Ignore);
        foreach (var assembly in _additionalControllerAssemblies)
        {
            mvc.AddApplicationPart(assembly);
        }

        services.Configure<RopcgOptions>(a => a.TokenPath = snapshot.Get<string?>("tokenPath") ?? "/api/token");
        services
            .AddAuthentication(ServerAuthenticationSchemes.OAuth)
            .AddScheme<RopcgAuthenticationOptions, RopcgAuthenticationHandler>(ServerAuthenticationSchemes.OAuth, null);
        services.AddAuthorization();
        services.AddXSecureDataProtection(_rootContainer);

        services.AddApplicationInsightsTelemetry();
        services.AddSingleton(Options.Create(snapshot.Get<AppInsightsSamplingSettings?>("appInsights.sampling") ?? new AppInsightsSamplingSettings()));
    }

    public void Configure(IApplicationBuilder app)
    {
        app.UseMiddleware<RopcgResponseMiddleware>();
        app.UseMiddleware<RopcgMiddleware>();
        app.UseRouting();
        app.UseAuthentication();
        app.Use(SetCurrentUserAsync);
        app.UseAuthorization();
        app.ConfigureAppInsights();
        app.UseEndpoints(endpoints => endpoints.MapControllers());
    }

    /// <summary>
    /// The signed-in user is the current user while the request runs.
    /// </summary>
    private static async Task SetCurrentUserAsync(HttpContext context, Func<Task> next)
    {
        var userKey = context.User.FindFirst(ClaimTypes.NameIdentifier)?.Value;
        var services = context.RequestServices;
        var user = userKey == null
            ? null
            : (await services.GetRequiredService<IUserDatabase>().GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(ManicTimeUser.Type, userKey), context.RequestAborted).ConfigureAwait(false)).SingleOrDefault();
        if (user == null)
        {
            await next().ConfigureAwait(false);
            return;
        }

        var userContext = await services.GetRequiredService<UserContextFactory>().CreateAsync(user, context.RequestAborted).ConfigureAwait(false);
        using (services.GetRequiredService<IUserContextScopeFactory>().Create(userContext))
        {
            await next().ConfigureAwait(false);
        }
    }
}
