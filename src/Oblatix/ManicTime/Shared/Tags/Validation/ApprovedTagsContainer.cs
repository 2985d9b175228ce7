namespace Oblatix.ManicTime.Shared.Tags.Validation;

/// <summary>
/// The approved tags; when there are none, every tag is allowed.
/// </summary>
public class ApprovedTagsContainer
{
    public ApprovedTagsContainer(string[] approvedTags)
    {
        ApprovedTags = approvedTags;
    }

    public string[] ApprovedTags { get; }

    public bool IsApproved(IEnumerable<string> tags)
    {
        return ApprovedTags.Length == 0 || tags.All(a => ApprovedTags.Contains(a, StringComparer.OrdinalIgnoreCase));
    }
}
