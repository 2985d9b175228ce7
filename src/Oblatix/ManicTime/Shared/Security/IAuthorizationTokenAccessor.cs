namespace Oblatix.ManicTime.Shared.Security;

public interface IAuthorizationTokenAccessor
{
    AuthorizationToken Token { get; }
}
