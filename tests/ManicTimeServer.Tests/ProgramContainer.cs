using Autofac;
using Autofac.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Oblatix.ManicTime.Server;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.Runtime;
using Oblatix.ManicTime.Shared.StartupServices;
using Oblatix.ManicTime.Shared.Users;

namespace ManicTimeServer.Tests;

/// <summary>
/// The program's own composition in this process: the root container that AutofacConfiguratorFactory builds over a
/// settings file in a temp folder, with the startup services run.
/// </summary>
public static class ProgramContainer
{
    public static AutofacServiceProvider Create(JObject settings, out string dir, params string[] args)
    {
        dir = ServerProcess.WriteSettings(settings);
        return CreateIn(dir, args);
    }

    private static AutofacServiceProvider? _current;

    /// <summary>
    /// Stops the previous test's program (its startup services) before the next one starts.
    /// </summary>
    public static AutofacServiceProvider CreateIn(string dir, params string[] args)
    {
        _current?.Get<StartupServiceController>().StopAllServicesAsync(TimeSpan.FromSeconds(10), CancellationToken.None).GetAwaiter().GetResult();
        CryptoSetup.LoadKey();
        CryptoSetup.LoadIv();
        var appSettings = new GlobalAppSettings(Path.Combine(dir, "settings.json"));
        ApplicationLog.Initialize(new FileLoggerWriter(appSettings.GetSnapshot().LogsDir()));
        var services = (AutofacServiceProvider)AutofacConfiguratorFactory.Create(appSettings, ServerStartupArguments.Parse(args), new ServerRuntimeContext()).Configure();
        services.Get<StartupServiceController>().StartAllServicesAsync(CancellationToken.None).GetAwaiter().GetResult();
        return _current = services;
    }

    public static T Get<T>(this IServiceProvider services) where T : notnull => (T)services.GetService(typeof(T))!;

    /// <summary>
    /// Makes the user the current user, as the server does for a signed-in request, and opens a request scope.
    /// </summary>
    public static ILifetimeScope SignIn(this AutofacServiceProvider services, ServerUser user, out IDisposable userScope)
    {
        userScope = services.Get<IUserContextScopeFactory>().Create(new UserContext(user));
        return services.LifetimeScope.BeginLifetimeScope();
    }

    public static async Task<ServerUser> AdminAsync(this IServiceProvider services) =>
        (await services.Get<IUserDatabase>().GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(ManicTimeUser.Type, "admin"))).Single();

    public static Task<ServerUser> AddUserAsync(this IServiceProvider services, string username, string password, string token, string? lockSecret = null)
    {
        var user = ServerUser.CreateNew(ManicTimeUser.Type, username.ToLowerInvariant(), username, username, null)
            .ResetPassword(services.Get<PasswordHasher>().HashPassword(password), TripleDesCipher.Encrypt(token), TripleDesCipher.Encrypt("cookie"));
        return services.Get<IUserDatabase>().SaveAsync(lockSecret == null ? user : user.Lock(TripleDesCipher.Encrypt(lockSecret)), CancellationToken.None);
    }
}
