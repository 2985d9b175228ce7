namespace Oblatix.ManicTime.Shared.Tagging.AvailableTagsReading;

public record RecentTag(string[] Tags, string? Notes)
{
    public static RecentTag Create(string[] tags, string notes) => new(tags, notes);
}
