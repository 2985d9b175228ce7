/*
 * Unlocks a locked ManicTime user once the caller proves they know its stored lock secret, and
 * brings saved Windows users' names and emails in line with the directory. Unlocking needs the
 * license check, one matching database row and a matching lock secret; then it stores the new
 * password hash with the token and cookie secret encrypted. The directory refresh runs only when
 * Windows authentication is set, and it saves a user only when something has changed. The
 * extension method asks the bulk operations query for a single user.
 */
using Autofac;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.Users;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.ManicTime.Server.Users;

public partial class UserService : IUserService
{
    public async Task<ServerUser?> UnlockUserAsync(IUserSource user, CancellationToken cancellationToken)
    {
        using var _ = Profiler.Task("UserService.UnlockUserAsync");
        // The license check runs before the type test, so it also runs for sources that are not
        // ManicTimeUser, which then return null.
        ValidateLicense(user);
        if (user is ManicTimeUser manicTimeUser)
        {
            // Any one of the four values being null or empty throws instead of returning null.
            if (string.IsNullOrEmpty(manicTimeUser.LockSecret) ||
                string.IsNullOrEmpty(manicTimeUser.Password) ||
                string.IsNullOrEmpty(manicTimeUser.Token) ||
                string.IsNullOrEmpty(manicTimeUser.CookieSecret))
            {
                throw new ArgumentException("UnlockUser arguments are missing.");
            }

            var serverUsers = await _userDatabase
                .GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(manicTimeUser.UserType, manicTimeUser.UserKey))
                .ConfigureAwait(false);
            // SingleOrDefault gives null when no row matches and throws when more than one matches
            // the type and key.
            var serverUser = serverUsers.SingleOrDefault();
            // The lock secret is stored encrypted, so it is decrypted and then compared with the
            // plain value supplied; a missing secret or a mismatch falls through to null.
            if (serverUser?.LockSecret != null && TripleDesCipher.Decrypt(serverUser.LockSecret) == manicTimeUser.LockSecret)
            {
                var passwordHash = _passwordHasher.HashPassword(manicTimeUser.Password);
                var token = TripleDesCipher.Encrypt(manicTimeUser.Token);
                var cookieSecret = TripleDesCipher.Encrypt(manicTimeUser.CookieSecret);
                var updatedUser = serverUser.Unlock(passwordHash, token, cookieSecret);
                return await _userDatabase
                    .SaveAsync(updatedUser, cancellationToken)
                    .ConfigureAwait(false);
            }
        }

        // Reached for non-ManicTime sources, unknown users and a wrong lock secret.
        return null;
    }

    public async Task UpdateNameFromActiveDirectoryAsync(ServerUser user, CancellationToken cancellationToken)
    {
        using var _ = Profiler.Task($"UserService.UpdateNameFromActiveDirectory");

        var source = _globalAppSettings.GetSnapshot().AuthenticationType() == "Windows"
            ? _windowsUserFinder.FindBySecurityId(user.UserKey)
            : null;
        if (source != null)
        {
            var details = await source.GetUserDetailsAsync(TimeSpan.FromSeconds(30), cancellationToken);
            // && binds tighter than ||, so this saves when a known name differs, when the username
            // differs, or when a known email differs; a null details with the same username saves
            // nothing.
            if (details?.Name != null && user.DisplayName != details.Name ||
                user.Username != source.Username ||
                details?.Email != null && user.Email != details.Email)
            {
                await _userDatabase.SaveAsync(user.Update(
                        source.Username,
                        details?.Name ?? user.DisplayName,
                        user.UserKey,
                        email: details?.Email ?? user.Email),
                    cancellationToken).ConfigureAwait(false);
            }
        }
    }

    public async Task UpdateNamesFromActiveDirectoryAsync(IEnumerable<ServerUser> users, CancellationToken cancellationToken)
    {
        using var _ = Profiler.Task($"UserService.UpdateNamesFromActiveDirectory");
        // Users are processed one at a time, and an exception from one stops the rest.
        foreach (var user in users)
        {
            await UpdateNameFromActiveDirectoryAsync(user, cancellationToken).ConfigureAwait(false);
        }
    }
}

public static class UserServiceExtensions
{
    public static async Task<IReadOnlySet<ServerUserOperation>> GetAllowedOperationsAsync(this IUserService userService, ServerUser user, int currentUserId, CancellationToken cancellationToken = default)
    {
        var result = await userService.GetUsersAllowedOperationsAsync(new[] { user }, currentUserId, cancellationToken).ConfigureAwait(false);
        // Single throws unless the bulk result holds exactly one entry.
        return result.Single().Value;
    }
}
