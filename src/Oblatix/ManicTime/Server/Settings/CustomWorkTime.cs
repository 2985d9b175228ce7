namespace Oblatix.ManicTime.Server.Settings;

/// <summary>
/// A user's own work time (settings "workTime.customWorkTime"), instead of the "workTime" default.
/// </summary>
public class CustomWorkTime
{
    public int UserId { get; set; }

    public TimeOnly StartTime { get; set; }

    public TimeOnly EndTime { get; set; }
}
