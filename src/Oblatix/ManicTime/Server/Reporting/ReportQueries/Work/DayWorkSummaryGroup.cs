namespace Oblatix.ManicTime.Server.Reporting.ReportQueries.Work;

public record DayWorkSummaryGroup(int OwnerId, DayWorkSummary[] Days);
