using System.Security;
using Oblatix.ManicTime.Shared.Security;
using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Shared.UiHandlers.Shared.Pages.Shared.Timelines;

public enum TimelineAccessType
{
    Owner,
    PublicRead
}

public enum IncludeTimelineSourceType
{
    WithPublicChangeLog
}

public record TimelineHandlerResult(ServerUser Owner, TimelineEnvironment? TimelineEnvironment);

/// <summary>
/// A timeline as a page reads it: its owner and environment, once the access is allowed (another user's timeline needs Read).
/// </summary>
public class TimelineHandlerHelper
{
    private readonly IUserDatabase _userDatabase;
    private readonly TimelineEnvironmentDatabase _environmentDatabase;
    private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;

    public TimelineHandlerHelper(IUserDatabase userDatabase, TimelineEnvironmentDatabase environmentDatabase, IAuthorizationTokenAccessor authorizationTokenAccessor)
    {
        _userDatabase = userDatabase;
        _environmentDatabase = environmentDatabase;
        _authorizationTokenAccessor = authorizationTokenAccessor;
    }

    public async Task<TimelineHandlerResult> GetTimelineAsync(Timeline timeline, TimelineAccessType accessType, IncludeTimelineSourceType includeSource, CancellationToken cancellationToken)
    {
        if (accessType == TimelineAccessType.PublicRead && !_authorizationTokenAccessor.Token.IsAuthorized(Operation.Read))
        {
            throw new SecurityException($"Timeline {timeline.TimelineKey} is not readable.");
        }

        var owner = (await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserId(timeline.OwnerId), cancellationToken).ConfigureAwait(false)).SingleOrDefault()
                    ?? throw new NotFoundException($"Owner of timeline {timeline.TimelineKey} not found.");
        var environment = timeline.EnvironmentId == null ? null : await _environmentDatabase.GetAsync(timeline.EnvironmentId, cancellationToken).ConfigureAwait(false);
        return new TimelineHandlerResult(owner, environment);
    }
}
