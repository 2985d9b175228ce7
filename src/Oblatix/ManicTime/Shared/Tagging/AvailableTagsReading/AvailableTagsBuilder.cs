using Oblatix.ManicTime.Shared.Tags.Validation;
using Oblatix.ManicTime.Shared.Timelines;

namespace Oblatix.ManicTime.Shared.Tagging.AvailableTagsReading;

/// <summary>
/// The distinct tag combinations of a tag timeline, newest first, then the external ones; only approved combinations.
/// </summary>
public class AvailableTagsBuilder
{
    private readonly ITimelineService _timelineService;

    public AvailableTagsBuilder(ITimelineService timelineService)
    {
        _timelineService = timelineService;
    }

    public async Task<AvailableTags> GetAsync(string publishKey, ApprovedTagsContainer approvedTagsContainer, RecentTag[] externalSourceTags, CancellationToken cancellationToken)
    {
        var timelines = await _timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false);
        var recent = (timelines.FirstOrDefault(a => a.PublishKey == publishKey)?.Activities ?? [])
            .Where(a => a.Tags.Length > 0)
            .OrderByDescending(a => a.StartTime)
            .Select(a => RecentTag.Create(a.Tags, a.Notes!));

        var tags = recent.Concat(externalSourceTags)
            .DistinctBy(a => string.Join("\n", a.Tags) + "\n" + a.Notes)
            .Where(a => approvedTagsContainer.IsApproved(a.Tags))
            .ToArray();
        return new AvailableTags(tags, approvedTagsContainer.ApprovedTags);
    }
}
