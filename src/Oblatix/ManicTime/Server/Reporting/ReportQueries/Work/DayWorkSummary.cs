namespace Oblatix.ManicTime.Server.Reporting.ReportQueries.Work;

/// <summary>
/// One user's day: the first and last activity and the active time, from the computer-usage timeline.
/// </summary>
public record DayWorkSummary(int OwnerId, DateOnly Day, TimeOnly FirstActivity, TimeOnly LastActivity, TimeSpan ActiveTime);
