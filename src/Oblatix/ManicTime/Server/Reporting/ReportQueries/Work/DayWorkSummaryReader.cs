using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.Timelines.ChangeLogs.Schema;

namespace Oblatix.ManicTime.Server.Reporting.ReportQueries.Work;

/// <summary>
/// Day work summaries from the computer-usage timelines: per user and day with active time, the first and last
/// active moment and the active time.
/// </summary>
public class DayWorkSummaryReader
{
    private readonly ITimelineService _timelineService;

    public DayWorkSummaryReader(ITimelineService timelineService)
    {
        _timelineService = timelineService;
    }

    public async Task<DayWorkSummaryGroup?> GetSingleOrNullAsync(DayWorkSummaryQuery query, CancellationToken cancellationToken)
    {
        var timelines = await _timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false);
        var groups = timelines
            .Where(a => a.SchemaName == ChangeLogSchemas.ComputerUsage.Type.Name)
            .SelectMany(a => a.Activities.Where(c => c.IsActive && c.EndTime > c.StartTime).SelectMany(SplitAtMidnight).Select(c => (a.OwnerId, Activity: c)))
            .GroupBy(a => (a.OwnerId, Day: DateOnly.FromDateTime(a.Activity.StartTime.DateTime)))
            .Where(a => a.Key.Day >= query.Start && a.Key.Day <= query.End)
            .Select(a => new DayWorkSummary(
                a.Key.OwnerId,
                a.Key.Day,
                TimeOnly.FromDateTime(a.Min(c => c.Activity.StartTime).DateTime),
                a.Max(c => c.Activity.EndTime.Date > c.Activity.StartTime.Date ? TimeOnly.MaxValue : TimeOnly.FromDateTime(c.Activity.EndTime.DateTime)),
                TimeSpan.FromTicks(a.Sum(c => (c.Activity.EndTime - c.Activity.StartTime).Ticks))))
            .Where(query.Filter ?? (_ => true))
            .GroupBy(a => a.OwnerId)
            .Select(a => new DayWorkSummaryGroup(a.Key, a.OrderBy(c => c.Day).ToArray()))
            .ToArray();

        return groups.SingleOrDefault();
    }

    /// <summary>
    /// The parts of an activity within each day it spans; a part that runs to midnight ends at the next day's start.
    /// </summary>
    private static IEnumerable<TimelineActivity> SplitAtMidnight(TimelineActivity activity)
    {
        var start = activity.StartTime;
        while (start < activity.EndTime)
        {
            var midnight = new DateTimeOffset(start.Date.AddDays(1), start.Offset);
            yield return activity with { StartTime = start, EndTime = midnight < activity.EndTime ? midnight : activity.EndTime };
            start = midnight;
        }
    }
}
