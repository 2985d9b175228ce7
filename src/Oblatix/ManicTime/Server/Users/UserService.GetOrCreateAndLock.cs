/*
 * Resolves user sources to stored server users, creating missing ones, and locks stored users with
 * an encrypted secret. Lookup and creation for one user type and key run under a keyed async lock,
 * so concurrent calls for the same identity cannot both insert. A new user is stored archived when
 * the active-user count has already reached the license limit. The batch method reuses the
 * single-user path.
 */
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Users;

public partial class UserService : IUserService
{
    public async Task<GetOrCreateUserResult> GetOrCreateUserAsync(IUserSource userSource, CancellationToken cancellationToken)
    {
        using var _ = Profiler.Task("UserService.GetOrCreateUserAsync");

        // The key is the formatted type and key, so different identities proceed in parallel while
        // the read-then-create sequence stays atomic per identity.
        using (await _getOrCreateUserLock.LockAsync(UserTypeAndKey.Format(userSource.UserType, userSource.UserKey), cancellationToken).ConfigureAwait(false))
        {
            var query = UserDatabaseQuery.All.WithUserTypeAndKey(userSource.UserType, userSource.UserKey);

            var results = await _userDatabase.GetAsync(query, cancellationToken).ConfigureAwait(false);
            // SingleOrDefault throws if more than one stored user matches.
            var result = results.SingleOrDefault();

            if (result == null)
            {
                // This is an exact runtime type check, so types derived from ManicTimeUser still
                // get created.
                if (userSource.GetType() == typeof(ManicTimeUser))
                    throw new UserNotFoundException();

                using (Profiler.Task("CreateUser"))
                {
                    // The details lookup gets a 10-second timeout. A null result leaves Name empty
                    // and Email null.
                    var details = await userSource.GetUserDetailsAsync(TimeSpan.FromSeconds(10), cancellationToken);

                    result = ServerUser.CreateNew(
                        userSource.UserType,
                        userSource.UserKey, 
                        userSource.Username ?? "",
                        details?.Name ?? "", 
                        details?.Email);

                    var isUserCountBelowLimit = await IsUserCountBelowLicenseLimitAsync(cancellationToken).ConfigureAwait(false);

                    // With a limit of 5 and five active users, 5 < 5 is false, so the new user is
                    // saved archived.
                    if (!isUserCountBelowLimit)
                        result = result.Archive();

                    result = await _userDatabase.SaveAsync(result, cancellationToken).ConfigureAwait(false);
                }

                // false marks a newly created user and true an existing one.
                return new(result, false);
            }

            // A null source username compares as empty. A save happens only when the username
            // changed.
            if (result.Username != (userSource.Username ?? ""))
                result = await _userDatabase.SaveAsync(result.Update(userSource.Username ?? "", result.Name, result.UserKey, null), cancellationToken).ConfigureAwait(false);

            return new(result, true);
        }
    }

    public async Task<ServerUser[]> GetOrCreateUsersAsync(IEnumerable<IUserSource> userSources, CancellationToken cancellationToken)
    {
        using var _ = Profiler.Task("UserService.GetOrCreateUsersAsync");

        var results = new List<ServerUser>();
        
        foreach (var userSource in userSources)
        {
            // Sources are awaited one at a time, each taking its own keyed lock.
            var result = await GetOrCreateUserAsync(userSource, cancellationToken).ConfigureAwait(false);
            
            results.Add(result.ServerUser);
        }

        return results.ToArray();
    }

    public async Task<ServerUser> LockUserAsync(IUserSource user, CancellationToken cancellationToken)
    {
        using var _ = Profiler.Task("UserService.LockUserAsync");

        // The direct cast throws for any other source type. No keyed lock is taken here.
        var lockUser = (ManicTimeUser)user;

        if (string.IsNullOrEmpty(lockUser.LockSecret))
            throw new ArgumentException("LockUser arguments are missing.");

        var results = await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(lockUser.UserType, lockUser.UserKey), cancellationToken).ConfigureAwait(false);
        var result = results.SingleOrDefault();

        if (result == null)
            return null;

        // The secret is encrypted before Lock attaches it.
        var lockedUser = result.Lock(TripleDesCipher.Encrypt(lockUser.LockSecret));

        return await _userDatabase.SaveAsync(lockedUser, cancellationToken).ConfigureAwait(false);
    }

    public async Task<bool> IsUserCountBelowLicenseLimitAsync(CancellationToken cancellationToken)
    {
        var licenseReader = _licenseReader.ReadLicenseSnapshot();

        var users = await _userDatabase.GetAsync(UserDatabaseQuery.All with { IncludeArchived = false }, cancellationToken).ConfigureAwait(false);

        // Archived users are not counted. Without a license snapshot the limit falls back to 1, so
        // only an empty database is below it.
        return users.Length < (licenseReader?.Options.Limit ?? 1);
    }
}
