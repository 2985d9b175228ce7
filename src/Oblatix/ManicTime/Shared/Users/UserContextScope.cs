using System.Reactive.Disposables;
using Oblatix.ManicTime.Shared.Security;

namespace Oblatix.ManicTime.Shared.Users;

/// <summary>
/// The current user: an async-local user context, set for a request or a block of work and restored when its scope ends.
/// </summary>
public class UserContextScope : IUserContextScopeFactory, IUserAccessor
{
    private static readonly AsyncLocal<UserContext?> Current = new();

    public ServerUser User => Current.Value?.User!;

    public IDisposable Create(UserContext userContext)
    {
        var previous = Current.Value;
        Current.Value = userContext;
        return Disposable.Create(() => Current.Value = previous);
    }
}
