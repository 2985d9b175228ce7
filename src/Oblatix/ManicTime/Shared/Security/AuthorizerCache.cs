using Oblatix.ManicTime.Server.Security.ServerRoles;

namespace Oblatix.ManicTime.Shared.Security;

/// <summary>
/// Maps each user to the operations its roles give, by resource; refreshed from the roles when older than asked.
/// </summary>
public class AuthorizerCache
{
    private readonly ServerRoleDatabase _roleDatabase;
    private readonly TimeProvider _timeProvider;
    private readonly SemaphoreSlim _lock = new(1, 1);
    private ServerRole[] _roles = [];
    private DateTimeOffset? _refreshed;
    private int _saves;

    public AuthorizerCache(ServerRoleDatabase roleDatabase, TimeProvider timeProvider)
    {
        _roleDatabase = roleDatabase;
        _timeProvider = timeProvider;
        _roleDatabase.Saved += () => { Interlocked.Increment(ref _saves); _refreshed = null; };
    }

    public async Task RefreshIfStaleAsync(TimeSpan maxAge, CancellationToken cancellationToken)
    {
        await _lock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var now = _timeProvider.GetUtcNow();
            if (_refreshed == null || now - _refreshed > maxAge)
            {
                var saves = Volatile.Read(ref _saves);
                _roles = await _roleDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false);
                _refreshed = saves == Volatile.Read(ref _saves) ? now : null;
            }
        }
        finally
        {
            _lock.Release();
        }
    }

    public IReadOnlyDictionary<ResourceKey, IReadOnlySet<Operation>> GetAuthorizedOperations(int userId, bool isArchived)
    {
        return GetRoles(userId, isArchived)
            .GroupBy(a => a.TeamId == null ? ResourceKey.Global : ResourceKey.Team(a.TeamId.Value))
            .ToDictionary(a => a.Key, a => (IReadOnlySet<Operation>)a.SelectMany(c => c.Operations).ToHashSet());
    }

    public IReadOnlyDictionary<ResourceTypeOperation, IReadOnlySet<string>> GetAuthorizedResourceIds(int userId, bool isArchived)
    {
        return GetAuthorizedOperations(userId, isArchived)
            .Where(a => a.Key.Type != ResourceType.Global)
            .SelectMany(a => a.Value.Select(c => (Key: new ResourceTypeOperation(a.Key.Type, c), a.Key.Id)))
            .GroupBy(a => a.Key)
            .ToDictionary(a => a.Key, a => (IReadOnlySet<string>)a.Select(c => c.Id!).ToHashSet());
    }

    private IEnumerable<ServerRole> GetRoles(int userId, bool isArchived)
    {
        return isArchived ? [] : _roles.Where(a => a.UserIds.Contains(userId));
    }
}
