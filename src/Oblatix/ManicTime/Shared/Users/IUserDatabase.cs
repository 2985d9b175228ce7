namespace Oblatix.ManicTime.Shared.Users;

public interface IUserDatabase
{
    Task<ServerUser[]> GetAsync(UserDatabaseQuery query, CancellationToken cancellationToken = default);

    Task<ServerUser> SaveAsync(ServerUser user, CancellationToken cancellationToken);

    Task<ServerUser[]> GetAllUsersAsync(CancellationToken cancellationToken);

    Task<ServerUser[]> GetAllAsync(CancellationToken cancellationToken);

    Task UpsertAsync(ServerUser user, CancellationToken cancellationToken);

    Task UpdateUserDetailsAsync(int[] userIds, CancellationToken cancellationToken);

    Task<ServerUser> CreateUserAsync(IUserSource userSource, CancellationToken cancellationToken);
}
