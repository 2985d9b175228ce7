/*
 * Loads a single user from _userDatabase, applies one change through a method on that user, and
 * saves the value that method returns. Each call runs inside a profiler task that is disposed when
 * the method exits. A missing user makes the password-reset and primary-team calls return null,
 * but makes the mail-error call throw.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Users;

public partial class UserService : IUserService
{
	public async Task<ServerUser?> ResetPasswordHardAsync(ManicTimeUser manicTimeUser, CancellationToken cancellationToken = default)
	{
		using var task = Profiler.Task("UserService.ResetPasswordHardAsync", null);
		// All three secrets are checked before any database access, so a null or empty one throws
		// without querying.
		if (string.IsNullOrEmpty(manicTimeUser.Password) || string.IsNullOrEmpty(manicTimeUser.Token) || string.IsNullOrEmpty(manicTimeUser.CookieSecret))
			throw new ArgumentException("ResetPasswordHard arguments are missing.");
		// The user is matched on type and key together, and SingleOrDefault throws if more than
		// one row comes back.
		var user = (await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(manicTimeUser.UserType, manicTimeUser.UserKey), cancellationToken).ConfigureAwait(false)).SingleOrDefault();
		if (user == null)
			return null;
		var hashedPassword = _passwordHasher.HashPassword(manicTimeUser.Password);
		// The token and cookie secret are encrypted, which is reversible, while the password is
		// only hashed.
		var token = TripleDesCipher.Encrypt(manicTimeUser.Token);
		var cookieSecret = TripleDesCipher.Encrypt(manicTimeUser.CookieSecret);
		var userWithNewPassword = user.ResetPasswordHard(hashedPassword, token, cookieSecret);
		return await _userDatabase.SaveAsync(userWithNewPassword, cancellationToken).ConfigureAwait(false);
	}

	public async Task SetMailErrorAsync(int userId, string? mailError, CancellationToken cancellationToken = default)
	{
		using var task = Profiler.Task("UserService.SetMailErrorAsync", null);
		var user = (await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserIds(new[] { userId }), cancellationToken).ConfigureAwait(false)).SingleOrDefault();
		if (user == null)
			throw new ArgumentException($"User with id {userId} could not be found.");
		// Only "ManicTime" users with a non-empty LockSecret get a mail error recorded; any other
		// user throws and nothing is saved.
		if (user.UserType != "ManicTime")
			throw new InvalidOperationException("Invalid user type");
		if (string.IsNullOrEmpty(user.LockSecret))
			throw new InvalidOperationException("Invalid user active status.");
		var userWithChangedMailError = user.SetMailError(mailError);
		await _userDatabase.SaveAsync(userWithChangedMailError, cancellationToken).ConfigureAwait(false);
	}

	public async Task<ServerUser?> SetPrimaryTeamAsync(int userId, int? primaryTeamId, CancellationToken cancellationToken = default)
	{
		using var task = Profiler.Task("UserService.SetPrimaryTeamAsync", null);
		var user = (await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserId(userId), cancellationToken).ConfigureAwait(false)).SingleOrDefault();
		if (user == null)
			return null;
		// A null primaryTeamId is passed through as is, and the returned user, not the loaded one,
		// is what gets saved.
		user = user.SetPrimaryTeamId(primaryTeamId);
		return await _userDatabase.SaveAsync(user, cancellationToken).ConfigureAwait(false);
	}
}
