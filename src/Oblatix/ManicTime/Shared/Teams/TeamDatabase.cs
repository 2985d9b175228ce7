using System.Globalization;
using System.Reactive.Subjects;
using Oblatix.ManicTime.Shared.DocumentDb;

namespace Oblatix.ManicTime.Shared.Teams;

/// <summary>
/// The teams collection of the document store; each save is published as <see cref="TeamSaved"/>.
/// </summary>
public class TeamDatabase
{
    public const string CollectionName = "Teams";

    private readonly DocumentDatabase _documentDatabase;
    private readonly ISubject<TeamSaved> _teamSaved;

    public TeamDatabase(DocumentDatabase documentDatabase, ISubject<TeamSaved> teamSaved)
    {
        _documentDatabase = documentDatabase;
        _teamSaved = teamSaved;
    }

    public async Task<Team[]> GetAllAsync(CancellationToken cancellationToken)
    {
        var teams = await _documentDatabase.GetAllAsync<Team>(CollectionName, cancellationToken).ConfigureAwait(false);
        return teams.OrderBy(a => a.TeamId).ToArray();
    }

    public async Task<Team> SaveAsync(Team team, CancellationToken cancellationToken)
    {
        if (team.TeamId == 0)
        {
            var teams = await GetAllAsync(cancellationToken).ConfigureAwait(false);
            team = team with { TeamId = teams.Select(a => a.TeamId).DefaultIfEmpty(0).Max() + 1 };
        }

        await _documentDatabase.SaveAsync(CollectionName, team.TeamId.ToString(CultureInfo.InvariantCulture), team, cancellationToken).ConfigureAwait(false);
        _teamSaved.OnNext(new TeamSaved(team));
        return team;
    }
}
