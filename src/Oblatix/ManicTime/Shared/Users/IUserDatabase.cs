namespace Oblatix.ManicTime.Shared.Users;

public interface IUserDatabase
{
    Task<ServerUser[]> GetAsync(UserDatabaseQuery query, CancellationToken cancellationToken = default);

    Task<ServerUser> SaveAsync(ServerUser user, CancellationToken cancellationToken);
}
