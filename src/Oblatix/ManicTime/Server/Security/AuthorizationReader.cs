/*
 * Answers authorization questions from a per-user cache of granted operations and resource ids,
 * which is refreshed before reads whenever it is older than one minute. A permission is either
 * global, meaning the operation is granted outright, or scoped to teams, in which case team
 * membership from the team database decides which target users it covers. Tokens built by
 * CreateAuthorizationTokenAsync feed IsAuthorizedAsync and the target-user queries, while
 * GetAuthorizedUsersAsync filters users against the cache directly.
 */
using System.Security;
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.Security;
using Oblatix.ManicTime.Shared.Teams;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Security;

public class AuthorizationReader
{
    /// <summary>
    /// Maximum age of the cache before a read triggers a refresh, so authorization data may lag
    /// changes by up to a minute.
    /// </summary>
    private static readonly TimeSpan AuthorizerCacheMaxAge = TimeSpan.FromMinutes(1);
    private readonly AuthorizerCache _authorizerCache;
    private readonly TeamDatabase _teamDatabase;
    private readonly IUserDatabase _userDatabase;

    public AuthorizationReader(AuthorizerCache authorizerCache, TeamDatabase teamDatabase, IUserDatabase userDatabase)
    {
        _authorizerCache = authorizerCache;
        _teamDatabase = teamDatabase;
        _userDatabase = userDatabase;
    }

    public async Task<AuthorizationToken> CreateAuthorizationTokenAsync(AuthorizationUser? user, CancellationToken cancellationToken = default)
    {
        using var _ = Profiler.Task("AuthorizationReader.CreateAuthorizationToken");

        if (user == null)
        {
            // A missing user gets the NotSet token without touching the cache.
            return AuthorizationToken.NotSet;
        }

        // Refreshing first ensures both lookups below read data no older than
        // AuthorizerCacheMaxAge.
        await _authorizerCache.RefreshIfStaleAsync(AuthorizerCacheMaxAge, cancellationToken).ConfigureAwait(false);
        var authorizedOperations = _authorizerCache.GetAuthorizedOperations(user.UserId, user.IsArchived);
        var authorizedResourceIds = _authorizerCache.GetAuthorizedResourceIds(user.UserId, user.IsArchived);
        return new AuthorizationToken(authorizedOperations, authorizedResourceIds);
    }

    public Task<ServerUser[]> GetAuthorizedUsersAsync(ResourceKey resourceKey, Operation operation, ServerUser[] users, CancellationToken cancellationToken = default)
        => GetAuthorizedUsersAsync([resourceKey], operation, users, cancellationToken);

    public async Task<ServerUser[]> GetAuthorizedUsersAsync(IReadOnlyList<ResourceKey> resourceKeys, Operation operation, ServerUser[] users, CancellationToken cancellationToken)
    {
        using var _ = Profiler.Task("AuthorizationReader.GetAuthorizedUserIds");

        // An empty input is returned as the same array, with no cache refresh.
        if (!users.Any())
        {
            return users;
        }

        await _authorizerCache.RefreshIfStaleAsync(AuthorizerCacheMaxAge, cancellationToken).ConfigureAwait(false);
        return users
            .Where(a =>
            {
                // The result is used as a map from resource key to granted operations. A user is
                // kept if any requested key maps to a set that contains the operation: for keys
                // [A, B] and a user holding B with {Read}, a Read query keeps that user.
                var authorizedResourceKeys = _authorizerCache.GetAuthorizedOperations(a.UserId, a.ActiveStatus == UserActiveStatus.Archived);
                return resourceKeys.Any(c => authorizedResourceKeys.TryGetValue(c, out var b) && b.Contains(operation));
            })
            .ToArray();
    }

    public async Task AssertAuthorizedAsync(AuthorizationToken token, int? targetUserId, Operation operation, CancellationToken cancellationToken = default)
    {
        var authorized = await IsAuthorizedAsync(token, targetUserId, operation, cancellationToken).ConfigureAwait(false);
        if (!authorized)
        {
            throw new SecurityException($"Unauthorized operation for user {targetUserId}: {operation}");
        }
    }

    public async Task<bool> IsAuthorizedAsync(AuthorizationToken token, int? targetUserId, Operation operation, CancellationToken cancellationToken = default)
    {
        using var _ = Profiler.Task("AuthorizationReader.IsAuthorizedAsync");

        // A global grant of the operation settles the question without loading any teams.
        if (token.IsAuthorized(operation))
        {
            return true;
        }

        var authorizedTeamIds = token.GetAuthorizedTeamIds(operation);
        // With no global grant and no team grant for the operation, access is denied before the
        // team database is read.
        if (!authorizedTeamIds.Any())
        {
            return false;
        }

        // for team our data is not normalised (i.e. I can't ask authorization reader to give me all teams where user X is member - I would need to cross reference teams and their members)
        // for now this scenario is unlikely so I'm going with get all + check All methods
        var teams = await _teamDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false);
        // Access is granted when an authorized team lists the target as a member with a null
        // EnvironmentId; a null target needs only one authorized team that exists. Example: the
        // token grants team 5 and team 5 lists user 12 with no environment, so target 12 passes
        // and target 13 fails.
        return teams.Any(a => authorizedTeamIds.Contains(a.TeamId) && (targetUserId == null || a.Members.Any(c => c.UserId == targetUserId && c.EnvironmentId == null)));
    }

    public async Task<ServerUser[]> GetTargetUsersForOperationAsync(AuthorizationUser? user, Operation operation, CancellationToken cancellationToken)
    {
        using var _ = Profiler.Task("AuthorizationReader.GetTargetUsersForOperationAsync (all users)");
        
        // Only non-archived users are considered as candidate targets.
        var users = await _userDatabase.GetAsync(UserDatabaseQuery.All with {IncludeArchived = false}, cancellationToken).ConfigureAwait(false);
        return await GetTargetUsersForOperationAsync(user, operation, users, cancellationToken);
    }

    public async Task<ServerUser[]> GetTargetUsersForOperationAsync(AuthorizationUser? user, Operation operation, ServerUser[] users, CancellationToken cancellationToken)
    {
        using var _ = Profiler.Task("AuthorizationReader.GetTargetUsersForOperationAsync");

        // An empty input is returned as is, before any token is built.
        if (!users.Any())
        {
            return users;
        }

        var token = await CreateAuthorizationTokenAsync(user, cancellationToken).ConfigureAwait(false);
        // When the operation is granted globally, every supplied user is a target.
        if (token.GetAuthorizedOperations().Contains(operation))
        {
            // all users are targets
            return users;
        }

        var authorizedTeamIds = token.GetAuthorizedResourceIds(new ResourceTypeOperation(ResourceType.Team, operation));
        if (!authorizedTeamIds.Any())
        {
            // no targets
            return Array.Empty<ServerUser>();
        }

        // Team resource ids are strings, so they are parsed to ints to match TeamId; int.Parse
        // throws on a value that is not numeric.
        var authorizedTeamIdsSet = authorizedTeamIds.Select(int.Parse).ToHashSet();
        var teams = await _teamDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false);
        // Members of all authorized teams are gathered, keeping only entries with a null
        // EnvironmentId; the set removes users who belong to several teams.
        var teamMemberIds = teams.Where(a => authorizedTeamIdsSet.Contains(a.TeamId)).SelectMany(a => a.Members.Where(c => c.EnvironmentId == null).Select(d => d.UserId)).ToHashSet();
        // Filtering the input keeps its original order.
        return users.Where(a => teamMemberIds.Contains(a.UserId)).ToArray();
    }
}
