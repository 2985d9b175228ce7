using Oblatix.ManicTime.Server.Exceptions;
using Oblatix.ManicTime.Shared.Teams;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Users;

public partial class UserService
{
    private async Task RemoveAllUserReferencesAsync(ServerUser user, CancellationToken cancellationToken)
    {
        foreach (var team in await _teamDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false))
        {
            if (team.Members.Any(a => a.UserId == user.UserId))
            {
                await _teamDatabase.SaveAsync(team with { Members = team.Members.Where(a => a.UserId != user.UserId).ToArray() }, cancellationToken).ConfigureAwait(false);
            }
        }

        foreach (var role in await _serverRoleDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false))
        {
            if (role.UserIds.Contains(user.UserId))
            {
                await _serverRoleDatabase.SaveAsync(role with { UserIds = role.UserIds.Where(a => a != user.UserId).ToArray() }, cancellationToken).ConfigureAwait(false);
            }
        }

        await RemoveWorkTimeSettingsAsync(user.UserId, cancellationToken).ConfigureAwait(false);
        await DeleteUserTimelinesAsync(user.UserId, cancellationToken).ConfigureAwait(false);
    }

    private void ValidateLicense(IUserSource user)
    {
        if (_licenseReader.ReadLicenseSnapshot()?.Options.Enabled == true)
        {
            throw new MustBeCompliantWithLicenseException($"User {user.Username} cannot be unlocked: the licence has expired.");
        }
    }
}
