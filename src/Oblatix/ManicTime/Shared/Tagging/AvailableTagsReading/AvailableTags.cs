namespace Oblatix.ManicTime.Shared.Tagging.AvailableTagsReading;

public record AvailableTags(RecentTag[] RecentTags, string[] ApprovedTags)
{
    public static AvailableTags Empty { get; } = new([], []);
}
