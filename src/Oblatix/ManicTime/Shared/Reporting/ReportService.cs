using Oblatix.ManicTime.Shared.Timelines;

namespace Oblatix.ManicTime.Shared.Reporting;

/// <summary>
/// Reports read the stored timelines; a report is up to date once the timeline's stored sequence reaches the one asked.
/// </summary>
public class ReportService
{
    private static readonly TimeSpan PollInterval = TimeSpan.FromMilliseconds(100);

    private readonly ITimelineService _timelineService;
    private readonly TimeProvider _timeProvider;

    public ReportService(ITimelineService timelineService, TimeProvider timeProvider)
    {
        _timelineService = timelineService;
        _timeProvider = timeProvider;
    }

    public async Task WaitForReportAsync(string reportName, string publishKey, long? sequence, TimeSpan timeout, CancellationToken cancellationToken)
    {
        var deadline = _timeProvider.GetUtcNow() + timeout;
        while (true)
        {
            var timelines = await _timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false);
            var stored = timelines.FirstOrDefault(a => a.PublishKey == publishKey)?.Sequence;
            if (sequence == null || stored >= sequence || _timeProvider.GetUtcNow() >= deadline)
            {
                return;
            }

            await Task.Delay(PollInterval, _timeProvider, cancellationToken).ConfigureAwait(false);
        }
    }
}
