using Microsoft.Extensions.Logging;
using Oblatix.ManicTime.Shared.DocumentDb;

namespace Oblatix.ManicTime.Shared.Timelines;

/// <summary>
/// Timelines in the document store, by timeline key.
/// </summary>
public class TimelineService : ITimelineService
{
    public const string CollectionName = "Timelines";

    private readonly DocumentDatabase _documentDatabase;
    private readonly ILogger<TimelineService> _logger;

    public TimelineService(DocumentDatabase documentDatabase, ILogger<TimelineService> logger)
    {
        _documentDatabase = documentDatabase;
        _logger = logger;
    }

    public Task<Timeline[]> GetTimelinesAsync(CancellationToken cancellationToken)
    {
        return _documentDatabase.GetAllAsync<Timeline>(CollectionName, cancellationToken);
    }

    public Task<Timeline?> GetTimelineAsync(string timelineKey, CancellationToken cancellationToken)
    {
        return _documentDatabase.GetAsync<Timeline>(CollectionName, timelineKey, cancellationToken);
    }

    public Task SaveTimelineAsync(Timeline timeline, CancellationToken cancellationToken)
    {
        return _documentDatabase.SaveAsync(CollectionName, timeline.TimelineKey, timeline, cancellationToken);
    }

    public async Task DeleteTimelineAsync(string timelineKey, string reason, object? environment, CancellationToken cancellationToken)
    {
        if (await _documentDatabase.DeleteAsync(CollectionName, timelineKey, cancellationToken).ConfigureAwait(false))
        {
            _logger.LogInformation("Timeline {TimelineKey} deleted: {Reason}", timelineKey, reason);
        }
    }
}
