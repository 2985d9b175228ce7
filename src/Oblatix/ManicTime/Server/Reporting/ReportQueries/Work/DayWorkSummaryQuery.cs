namespace Oblatix.ManicTime.Server.Reporting.ReportQueries.Work;

public record DayWorkSummaryQuery(DateOnly Start, DateOnly End)
{
    public Func<DayWorkSummary, bool>? Filter { get; init; }

    public static DayWorkSummaryQuery GroupByUser(DateOnly start, DateOnly end) => new(start, end);
}
