using Newtonsoft.Json;

namespace Oblatix.ManicTime.Shared.Timelines;

/// <summary>
/// A user's timeline of one schema: its activities and the sequence of its last change.
/// </summary>
public record Timeline
{
    public string TimelineKey { get; init; } = "";

    public string SchemaName { get; init; } = "";

    public int OwnerId { get; init; }

    [JsonIgnore]
    public int UserId => OwnerId;

    public string PublishKey { get; init; } = "";

    public string? EnvironmentId { get; init; }

    public IReadOnlyList<TimelineActivity> Activities { get; init; } = [];

    public long Sequence { get; init; }

    public ChangeId? GetLastChangeId() => Sequence == 0 ? null : new ChangeId(Sequence);
}

public record TimelineActivity(DateTimeOffset StartTime, DateTimeOffset EndTime, string[] Tags, string? Notes = null, bool IsVirtual = false, bool IsActive = true);

public record ChangeId(long Sequence);
