namespace Oblatix.ManicTime.Shared.Users;

public interface IUserContextScopeFactory
{
    IDisposable Create(UserContext userContext);
}
