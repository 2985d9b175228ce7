using Oblatix.ManicTime.Server.Security.ServerRoles;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Security;

public class SecurityServiceFactory
{
    private readonly GlobalAppSettings _appSettings;
    private readonly IUserDatabase _userDatabase;
    private readonly ServerRoleDatabase _roleDatabase;
    private readonly PasswordHasher _passwordHasher;
    private readonly TokenGenerator _tokenGenerator;

    public SecurityServiceFactory(GlobalAppSettings appSettings, IUserDatabase userDatabase, ServerRoleDatabase roleDatabase, PasswordHasher passwordHasher, TokenGenerator tokenGenerator)
    {
        _appSettings = appSettings;
        _userDatabase = userDatabase;
        _roleDatabase = roleDatabase;
        _passwordHasher = passwordHasher;
        _tokenGenerator = tokenGenerator;
    }

    /// <summary>
    /// The security service in admin mode; null when users do not sign in with ManicTime passwords.
    /// </summary>
    public ISecurityService? Create()
    {
        return _appSettings.GetSnapshot().AuthenticationType() == ManicTimeUser.Type
            ? new SecurityService(_userDatabase, _roleDatabase, _passwordHasher, _tokenGenerator)
            : null;
    }
}
