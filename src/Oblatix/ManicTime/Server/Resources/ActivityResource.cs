namespace Oblatix.ManicTime.Server.Resources;

public class ActivityResource
{
    public DateTimeOffset StartTime { get; set; }

    public DateTimeOffset EndTime { get; set; }

    public string TextData { get; set; } = null!;

    public string DisplayName { get; set; } = null!;

    public string? GroupId { get; set; }

    public string? GroupListId { get; set; }

    public bool IsActive { get; set; }
}
