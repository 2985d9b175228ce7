using System.Collections.Concurrent;
using System.Globalization;
using Oblatix.ManicTime.Shared.DocumentDb;

namespace Oblatix.ManicTime.Shared.Users;

/// <summary>
/// The users collection of the document store; keeps the users it loaded by id and writes through.
/// </summary>
public class UserDatabase : IUserDatabase
{
    public const string CollectionName = "Users";

    private readonly DocumentDatabase _documentDatabase;
    private readonly SemaphoreSlim _lock = new(1, 1);
    private ConcurrentDictionary<int, ServerUser>? _users;

    public UserDatabase(DocumentDatabase documentDatabase)
    {
        _documentDatabase = documentDatabase;
    }

    public async Task<ServerUser[]> GetAsync(UserDatabaseQuery query, CancellationToken cancellationToken = default)
    {
        var users = await LoadAsync(cancellationToken).ConfigureAwait(false);
        return users.Values.Where(query.Matches).OrderBy(a => a.UserId).ToArray();
    }

    public async Task<ServerUser> SaveAsync(ServerUser user, CancellationToken cancellationToken)
    {
        var users = await LoadAsync(cancellationToken).ConfigureAwait(false);
        await _lock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            if (user.UserId == 0)
            {
                user = user with { UserId = users.Keys.DefaultIfEmpty(0).Max() + 1 };
            }

            await _documentDatabase.SaveAsync(CollectionName, user.UserId.ToString(CultureInfo.InvariantCulture), user, cancellationToken).ConfigureAwait(false);
            users[user.UserId] = user;
            return user;
        }
        finally
        {
            _lock.Release();
        }
    }

    public Task<ServerUser[]> GetAllUsersAsync(CancellationToken cancellationToken) => GetAsync(UserDatabaseQuery.All, cancellationToken);

    public Task<ServerUser[]> GetAllAsync(CancellationToken cancellationToken) => GetAllUsersAsync(cancellationToken);

    public Task UpsertAsync(ServerUser user, CancellationToken cancellationToken) => SaveAsync(user, cancellationToken);

    public async Task UpdateUserDetailsAsync(int[] userIds, CancellationToken cancellationToken)
    {
        var users = await LoadAsync(cancellationToken).ConfigureAwait(false);
        foreach (var userId in userIds)
        {
            if (users.TryGetValue(userId, out var user))
            {
                await SaveAsync(user, cancellationToken).ConfigureAwait(false);
            }
        }
    }

    public async Task<ServerUser> CreateUserAsync(IUserSource userSource, CancellationToken cancellationToken)
    {
        var details = await userSource.GetUserDetailsAsync(TimeSpan.FromSeconds(10), cancellationToken).ConfigureAwait(false);
        return await SaveAsync(ServerUser.CreateNew(userSource.UserType, userSource.UserKey, userSource.Username, details?.Name ?? userSource.Username, details?.Email), cancellationToken).ConfigureAwait(false);
    }

    private async Task<ConcurrentDictionary<int, ServerUser>> LoadAsync(CancellationToken cancellationToken)
    {
        if (_users != null)
        {
            return _users;
        }

        await _lock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            if (_users == null)
            {
                var users = await _documentDatabase.GetAllAsync<ServerUser>(CollectionName, cancellationToken).ConfigureAwait(false);
                _users = new ConcurrentDictionary<int, ServerUser>(users.ToDictionary(a => a.UserId));
            }

            return _users;
        }
        finally
        {
            _lock.Release();
        }
    }
}
