namespace Oblatix.ManicTime.Server.Controllers.WebSite.Personal.Dashboard;

/// <summary>
/// A user's work time: when the day starts and ends.
/// </summary>
public record PersonalReportSettings(TimeOnly StartTime, TimeOnly EndTime)
{
    public TimeSpan DailyWorkTime => EndTime - StartTime;
}
