using Microsoft.Extensions.Logging;
using Oblatix.ManicTime.Shared.Teams;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.PrimaryTeams;

/// <summary>
/// Gives each user a primary team it can have: the one it has while still valid, else the lowest team id, else none.
/// </summary>
public class PrimaryTeamUpdater
{
    private readonly TeamDatabase _teamDatabase;
    private readonly IUserDatabase _userDatabase;
    private readonly ILogger<PrimaryTeamUpdater> _logger;

    public PrimaryTeamUpdater(TeamDatabase teamDatabase, IUserDatabase userDatabase, ILogger<PrimaryTeamUpdater> logger)
    {
        _teamDatabase = teamDatabase;
        _userDatabase = userDatabase;
        _logger = logger;
    }

    public async Task UpdateAsync(CancellationToken cancellationToken)
    {
        var teams = await _teamDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false);
        var users = await _userDatabase.GetAsync(UserDatabaseQuery.All, cancellationToken).ConfigureAwait(false);
        var changed = 0;
        foreach (var user in users)
        {
            var eligible = teams.Where(a => a.CanBePrimaryTeamForUser(user.UserId)).Select(a => (int?)a.TeamId).ToArray();
            var primaryTeamId = eligible.Contains(user.PrimaryTeamId) ? user.PrimaryTeamId : eligible.Min();
            if (primaryTeamId != user.PrimaryTeamId)
            {
                await _userDatabase.SaveAsync(user.SetPrimaryTeamId(primaryTeamId), cancellationToken).ConfigureAwait(false);
                changed++;
            }
        }

        _logger.LogInformation("Primary teams updated for {Changed} of {Users} users", changed, users.Length);
    }
}
