using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Shared.Security;

/// <summary>
/// The authorization token of the current user (one per request scope).
/// </summary>
public class AuthorizationTokenAccessor : IAuthorizationTokenAccessor
{
    private readonly Lazy<AuthorizationToken> _token;

    public AuthorizationTokenAccessor(IUserAccessor userAccessor, AuthorizationReader authorizationReader)
    {
        _token = new Lazy<AuthorizationToken>(() =>
        {
            var user = userAccessor.User;
            var authorizationUser = user == null ? null : new AuthorizationUser(user.UserId, user.ActiveStatus == UserActiveStatus.Archived);
            return authorizationReader.CreateAuthorizationTokenAsync(authorizationUser).GetAwaiter().GetResult();
        });
    }

    public AuthorizationToken Token => _token.Value;
}
