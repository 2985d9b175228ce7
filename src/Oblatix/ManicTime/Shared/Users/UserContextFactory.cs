namespace Oblatix.ManicTime.Shared.Users;

public class UserContextFactory
{
    public Task<UserContext> CreateAsync(ServerUser user, CancellationToken cancellationToken)
    {
        return Task.FromResult(new UserContext(user));
    }
}
