using Oblatix.ManicTime.Shared.Timelines;

namespace Oblatix.ManicTime.Shared.Tagging;

/// <summary>
/// Copies a timeline's tag activities into another timeline, each once.
/// </summary>
public class TagImportService
{
    private readonly ITimelineService _timelineService;

    public TagImportService(ITimelineService timelineService)
    {
        _timelineService = timelineService;
    }

    public async Task ImportFromTimelineAsync(Timeline targetTimeline, Timeline sourceTimeline, TagMode tagMode, CancellationToken cancellationToken)
    {
        var target = await _timelineService.GetTimelineAsync(targetTimeline.TimelineKey, cancellationToken).ConfigureAwait(false) ?? targetTimeline;
        var existing = target.Activities.Select(Describe).ToHashSet();
        var imported = sourceTimeline.Activities
            .Where(a => a.Tags.Length > 0 && (tagMode != TagMode.NoVirtualTags || !a.IsVirtual))
            .Where(a => existing.Add(Describe(a)))
            .ToArray();

        if (imported.Length > 0)
        {
            await _timelineService.SaveTimelineAsync(target with { Activities = [.. target.Activities, .. imported], Sequence = target.Sequence + 1 }, cancellationToken).ConfigureAwait(false);
        }
    }

    private static string Describe(TimelineActivity activity)
    {
        return $"{activity.StartTime:O}|{activity.EndTime:O}|{string.Join(",", activity.Tags)}|{activity.Notes}";
    }
}
