/*
 * Renames Windows-type server users whose usernames collide ignoring case, and resets a user's
 * password once a reset secret matches. Both methods read users through _userDatabase and write
 * changes back with SaveAsync. The reset stores the password as a hash and encrypts the token and
 * cookie secret with TripleDesCipher.
 */
using Oblatix.ManicTime.Server.Users;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Users;

public partial class UserService : IUserService
{
    public async Task RenameDuplicateUsernames(CancellationToken cancellationToken)
    {
        using var _ = Profiler.Task("UserService.RenameDuplicateUsernames", null);

        var users = await _userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false);

        // Grouping ignores case, so "Bob" and "bob" fall into one group; only groups with two or
        // more users are renamed.
        foreach (var pair in users
                     .Where(a => a.UserType == "Windows")
                     .GroupBy(a => a.Username, StringComparer.OrdinalIgnoreCase)
                     .ToDictionary(a => a.Key, a => a.ToArray())
                     .Where(a => a.Value.Length > 1))
        {
            var (username, group) = pair;
            // The directory is consulted only when the authentication type setting is "Windows";
            // otherwise the first user of the group keeps its name.
            var windowsUser =
                _globalAppSettings.GetSnapshot().AuthenticationType() == "Windows"
                    ? _windowsUserFinder.Find(username)
                    : null;
            // A case-sensitive match on the found account's username picks the user who keeps the
            // name, falling back to the first in the group.
            var activeUser = windowsUser != null
                ? group.SingleOrDefault(a => a.Username == windowsUser.Username) ?? group[0]
                : group[0];
            var offset = 0;
            foreach (var serverUser in group.Where(a => a.UserId != activeUser.UserId))
            {
                // Suffixes run "_old", "_old1", "_old2": with three "Bob" users, the two not kept
                // become "Bob_old" and "Bob_old1".
                var newUsername = $"{serverUser.Username}_old{(offset != 0 ? offset.ToString() : "")}";
                await _userDatabase.SaveAsync(serverUser.Update(newUsername, serverUser.DisplayName, serverUser.UserKey),
                    cancellationToken).ConfigureAwait(false);
                ApplicationLog.WriteInfo(
                    $"User with id {serverUser.UserId} renamed from {serverUser.Username} to {newUsername}.");
                offset = offset + 1;
            }
        }
    }

    public async Task<ServerUser?> ResetPasswordAsync(ManicTimeUser manicTimeUser, CancellationToken cancellationToken)
    {
        using var _ = Profiler.Task("UserService.ResetPasswordAsync", null);
        // Any of the four fields empty throws, unlike a wrong secret, which returns null.
        if (string.IsNullOrEmpty(manicTimeUser.PasswordResetSecret) ||
            string.IsNullOrEmpty(manicTimeUser.Password) || string.IsNullOrEmpty(manicTimeUser.Token) ||
            string.IsNullOrEmpty(manicTimeUser.CookieSecret))
        {
            throw new ArgumentException("ResetPassword arguments are missing.");
        }

        var serverUsers = await _userDatabase
            .GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(manicTimeUser.UserType, manicTimeUser.UserKey),
                cancellationToken)
            .ConfigureAwait(false);
        // SingleOrDefault throws if more than one user matches the type and key.
        var serverUser = serverUsers.SingleOrDefault();

        // The stored secret is decrypted and compared exactly with the one supplied.
        if (serverUser == null || serverUser.PasswordResetSecret == null ||
            TripleDesCipher.Decrypt(serverUser.PasswordResetSecret) != manicTimeUser.PasswordResetSecret)
        {
            return null;
        }

        var passwordHash = _passwordHasher.HashPassword(manicTimeUser.Password);
        var token = TripleDesCipher.Encrypt(manicTimeUser.Token);
        var cookieSecret = TripleDesCipher.Encrypt(manicTimeUser.CookieSecret);
        var user = serverUser.ResetPassword(passwordHash, token, cookieSecret);
        return await _userDatabase.SaveAsync(user, cancellationToken).ConfigureAwait(false);
    }
}
