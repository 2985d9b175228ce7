/*
 * Marks a user as deleted by saving a deleted copy of their record, then passes that saved record
 * on for reference cleanup. Two helpers remove the user's custom work-time entries from app
 * settings and delete every timeline the user owns.
 */
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.Multitenancy;
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.Users;
using Oblatix.ManicTime.Server.Settings;

namespace Oblatix.ManicTime.Server.Users;

public partial class UserService : IUserService
{
    public async Task DeleteAsync(int userId, CancellationToken cancellationToken)
    {
        using var dt = Profiler.Task("UserService.Delete");
        ServerUser[] existing = await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserIds(userId), cancellationToken).ConfigureAwait(false);
        // SingleOrDefault gives null when no user matches the id, and throws if the query returns
        // more than one.
        ServerUser existingUser = existing.SingleOrDefault();

        // Returning early makes a repeated delete of the same id a no-op.
        if (existingUser is null || existingUser.Deleted)
            return;

        // The record returned by the save is passed on, not existingUser, so later steps see the
        // stored deleted state.
        ServerUser deleted = await _userDatabase.SaveAsync(existingUser.Delete(), cancellationToken).ConfigureAwait(false);

        await RemoveAllUserReferencesAsync(deleted, cancellationToken).ConfigureAwait(false);
    }

    private async Task RemoveWorkTimeSettingsAsync(int userId, CancellationToken cancellationToken)
    {
        IGlobalAppSettingsSnapshot snapshot = _globalAppSettings.GetSnapshot();

        IGlobalAppSettingsUpdater appSettings;
        // The default updater is used only when authentication is OpenIdConnect and multitenancy
        // is enabled. In every other case the global-scope updater is used.
        if (snapshot.AuthenticationType() == "OpenIdConnect" && snapshot.MultitenancyEnabled())
            appSettings = await _globalAppSettings.GetUpdaterAsync();
        else
            appSettings = await _globalAppSettings.GetUpdaterForGlobalScopeAsync();

        try
        {
            var customWorkTimes = appSettings.GetWorkTimeCustomWorkTime();
            var toRemove = customWorkTimes.Where(x => x.UserId == userId).ToArray();
            // Settings are committed only when at least one entry belongs to the user, so a user
            // without custom work times causes no write.
            if (toRemove.Any())
            {
                customWorkTimes.RemoveRange(toRemove);
                appSettings.SetWorkTimeCustomWorkTime(customWorkTimes);
                await appSettings.CommitAsync(cancellationToken).ConfigureAwait(false);
            }
        }
        finally
        {
            // The updater is disposed even when the commit throws.
            appSettings?.Dispose();
        }
    }

    private async Task DeleteUserTimelinesAsync(int userId, CancellationToken cancellationToken)
    {
        // All timelines are fetched once and filtered by owner. Each match is then deleted in turn
        // with the reason "DeleteUser".
        foreach (Timeline timeline in (await _timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false)).Where(t => t.UserId == userId))
            await _timelineService.DeleteTimelineAsync(timeline.TimelineKey, "DeleteUser", null, cancellationToken).ConfigureAwait(false);
    }
}
