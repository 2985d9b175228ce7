using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Shared.UiHandlers.Shared.Pages.Shared.Timelines;

public enum TimelineAccessType
{
    Owner
}

public enum IncludeTimelineSourceType
{
    WithPublicChangeLog
}

public record TimelineHandlerResult(ServerUser Owner, TimelineEnvironment? TimelineEnvironment);

/// <summary>
/// A timeline as a page reads it: its owner and environment.
/// </summary>
public class TimelineHandlerHelper
{
    private readonly IUserDatabase _userDatabase;
    private readonly TimelineEnvironmentDatabase _environmentDatabase;

    public TimelineHandlerHelper(IUserDatabase userDatabase, TimelineEnvironmentDatabase environmentDatabase)
    {
        _userDatabase = userDatabase;
        _environmentDatabase = environmentDatabase;
    }

    public async Task<TimelineHandlerResult> GetTimelineAsync(Timeline timeline, TimelineAccessType accessType, IncludeTimelineSourceType includeSource, CancellationToken cancellationToken)
    {
        var owner = (await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserId(timeline.OwnerId), cancellationToken).ConfigureAwait(false)).SingleOrDefault()
                    ?? throw new NotFoundException($"Owner of timeline {timeline.TimelineKey} not found.");
        var environment = timeline.EnvironmentId == null ? null : await _environmentDatabase.GetAsync(timeline.EnvironmentId, cancellationToken).ConfigureAwait(false);
        return new TimelineHandlerResult(owner, environment);
    }
}
