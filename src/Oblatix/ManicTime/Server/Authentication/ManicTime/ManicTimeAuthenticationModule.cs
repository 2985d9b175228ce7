using Autofac;
using Microsoft.AspNetCore.Http;
using Oblatix.ManicTime.Server.Links;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Shared.Security;
using Oblatix.ManicTime.Shared.Users;
using Oblatix.ManicTime.Shared.Users.Caching;

namespace Oblatix.ManicTime.Server.Authentication.ManicTime;

/// <summary>
/// The parts of ManicTime sign-in: password hashes, tokens, the current user and what it may do, the token link
/// and the data-protection key store.
/// </summary>
public class ManicTimeAuthenticationModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<HttpContextAccessor>().As<IHttpContextAccessor>().SingleInstance();
        builder.RegisterType<PasswordHasher>().SingleInstance();
        builder.RegisterType<TokenGenerator>().SingleInstance();
        builder.RegisterType<UserCache>().SingleInstance();
        builder.RegisterType<SecurityServiceFactory>().SingleInstance();
        builder.RegisterType<UserContextScope>().As<IUserContextScopeFactory, IUserAccessor>().SingleInstance();
        builder.RegisterType<UserContextFactory>().SingleInstance();
        builder.RegisterType<AuthorizerCache>().SingleInstance();
        builder.RegisterType<AuthorizationReader>().SingleInstance();
        builder.RegisterType<AuthorizationTokenAccessor>().As<IAuthorizationTokenAccessor>().InstancePerLifetimeScope();
        builder.RegisterType<RequestUris>().As<IUris>();
        builder.RegisterType<FileXmlRepository>().SingleInstance();
    }
}
