/*
 * Looks up a stored user by user type and key, records a password reset request on that user, and
 * computes the allowed operations for each user in a list. The reset flow reads the user with the
 * same type-and-key query as the lookup. It returns null for a missing or locked user, and
 * otherwise saves the new user version that ForgetPassword returns. Allowed operations come from
 * one shared builder, so the license check and authentication type are read once per call, not
 * once per user.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Users
{
    public partial class UserService : IUserService
    {
        public async Task<ServerUser> GetAsync(IUserSource userSource, CancellationToken cancellationToken)
        {
            using (Profiler.Task(nameof(UserService) + "." + nameof(GetAsync)))
            {
                var query = UserDatabaseQuery
                    .All
                    .WithUserTypeAndKey(userSource.UserType, userSource.UserKey);

                var users = await _userDatabase.GetAsync(query, cancellationToken).ConfigureAwait(false);
                // SingleOrDefault gives null when no user matches and throws if the query returns
                // more than one, so type and key must identify at most one user.
                return users.SingleOrDefault();
            }
        }

        public async Task<ServerUser> ForgetPasswordAsync(ManicTimeUser manicTimeUser, CancellationToken cancellationToken)
        {
            using (Profiler.Task(nameof(UserService) + "." + nameof(ForgetPasswordAsync)))
            {
                // Both reset fields are checked before any database work, because a null date
                // would otherwise fail at .Value below.
                if (string.IsNullOrEmpty(manicTimeUser.PasswordResetSecret) || manicTimeUser.PasswordResetDate == null)
                {
                    throw new ArgumentException("ForgetPassword arguments are missing.");
                }

                var result = await
                    _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(manicTimeUser.UserType, manicTimeUser.UserKey), cancellationToken).ConfigureAwait(false);
                var user = result.SingleOrDefault();

                if (user == null)
                    return null;

                // A non-empty lock secret ends the request with null, the same as an unknown user,
                // and nothing is saved.
                if (!string.IsNullOrEmpty(user.LockSecret))
                    return null;

                // Only the encrypted form of the reset secret is passed on to the user record.
                var newVersion = user.ForgetPassword(TripleDesCipher.Encrypt(manicTimeUser.PasswordResetSecret), manicTimeUser.PasswordResetDate.Value);

                return await _userDatabase.SaveAsync(newVersion, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task<Dictionary<int, IReadOnlySet<ServerUserOperation>>> GetUsersAllowedOperationsAsync(IEnumerable<ServerUser> users,
            int currentUserId,
            CancellationToken cancellationToken)
        {
            UsersAllowedOperationsBuilder usersOperationBuilder;
            {
                var isFreeServer = await IsUserCountBelowLicenseLimitAsync(cancellationToken).ConfigureAwait(false);
                var authenticationType = _globalAppSettings.GetSnapshot().AuthenticationType();
                usersOperationBuilder = new UsersAllowedOperationsBuilder(new UserAllowedOperationsBuilder(authenticationType, currentUserId, isFreeServer));
            }
            // ToDictionary throws if two users in the list share a UserId.
            return users.ToDictionary(a => a.UserId, usersOperationBuilder.Handle);
        }
    }
}
