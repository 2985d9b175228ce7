namespace Oblatix.ManicTime.Shared.Timelines;

public interface ITimelineService
{
    Task<Timeline[]> GetTimelinesAsync(CancellationToken cancellationToken);

    Task<Timeline?> GetTimelineAsync(string timelineKey, CancellationToken cancellationToken);

    Task SaveTimelineAsync(Timeline timeline, CancellationToken cancellationToken);

    Task DeleteTimelineAsync(string timelineKey, string reason, object? environment, CancellationToken cancellationToken);
}
