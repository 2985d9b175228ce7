/*
 * Clears leftover data in two maintenance passes: one removes every reference held by users
 * flagged as deleted, the other wipes password resets that are expired or undated. Each pass loads
 * users, filters them in memory, then handles matches one at a time.
 */
using Oblatix.ManicTime.Server.Reporting;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.Teams;
using Oblatix.ManicTime.Shared.TimeProviders;
using Oblatix.ManicTime.Shared.Users;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.ManicTime.Server.Users;

public partial class UserService : IUserService
{
    public async Task RemoveAllDeletedUserReferences(CancellationToken cancellationToken)
    {
        using var profile = Profiler.Task("UserService.RemoveAllDeletedUserReferences");
        // The query includes users marked as deleted, so the Deleted filter below has them to
        // match.
        var users = await _userDatabase.GetAsync( UserDatabaseQuery.All with { IncludeMarkedAsDeleted = true }, cancellationToken).ConfigureAwait(false);
        foreach (var user in users.Where(a => a.Deleted)) await RemoveAllUserReferencesAsync(user, cancellationToken).ConfigureAwait( false);
    }

    public async Task RemoveAllExpiredPasswordResetsAsync(CancellationToken cancellationToken)
    {
        using var profile = Profiler.Task("UserService.RemoveAllExpiredPasswordResetsAsync");
        var users = await _userDatabase.GetAsync(UserDatabaseQuery.All, cancellationToken).ConfigureAwait(false);
        // Example: a reset set 25 hours ago gives TotalDays of about 1.04, so it is removed;
        // exactly 24 hours gives 1, so it is kept.
        var removed = users.Where(a => a.PasswordResetSecret is not null && (a.PasswordResetDate is null || _timeProvider.GetUtcDateTimeNow().Subtract(a.PasswordResetDate.Value).TotalDays > 1));

        // Each matching user is saved as returned by RemoveResetPassword, one awaited save at a
        // time.
        foreach (var user in removed) await _userDatabase.SaveAsync(user.RemoveResetPassword(), cancellationToken).ConfigureAwait(false);
    }
}
