using Oblatix.ManicTime.Server.Reporting.ReportQueries.Work;
using Oblatix.ManicTime.Server.Reporting.ReportQueries.Work.PersonalReports;
using Oblatix.ManicTime.Shared.Intervals;
using Oblatix.ManicTime.Shared.Time;
using Oblatix.ManicTime.Shared.TranslationServices;

namespace Oblatix.ManicTime.Server.Controllers.WebSite.Personal.Dashboard;

/// <summary>
/// A user's work in the current range compared with the previous range, day by day against the user's work time;
/// days after the current date are not counted.
/// </summary>
public class PersonalDayWorkSummaryReport
{
    public PersonalDayWorkSummaryReport(DateOnly currentDate, Interval<DateOnly> currentRange, Interval<DateOnly> previousRange, DayWorkSummaryGroup dayWorkSummaries, Translations translations, PersonalReportSettings userWorkTimeSettings)
    {
        PersonalDayWorkSummaryReportComparisonRange Build(Interval<DateOnly> range)
        {
            var days = dayWorkSummaries.Days.Where(a => a.Day >= range.Start && a.Day <= range.End && a.Day <= currentDate).ToArray();
            var overtime = TimeSpan.FromTicks(days.Sum(a => (a.ActiveTime - userWorkTimeSettings.DailyWorkTime).Ticks));
            var span = days.Sum(a => (a.LastActivity - a.FirstActivity).Ticks);
            var status = overtime > TimeSpan.Zero ? "Overtime" : overtime < TimeSpan.Zero ? "Undertime" : "OnTime";
            return new PersonalDayWorkSummaryReportComparisonRange(
                TimeSpanSeconds.FromTimeSpan(overtime),
                span == 0 ? 0 : (int)Math.Round(100.0 * days.Sum(a => a.ActiveTime.Ticks) / span),
                new PersonalReportComparisonStartEndViolations(
                    days.Count(a => a.FirstActivity > userWorkTimeSettings.StartTime),
                    days.Count(a => a.LastActivity < userWorkTimeSettings.EndTime)),
                days.Count(a => a.ActiveTime < userWorkTimeSettings.DailyWorkTime),
                new PersonalReportWorkStatusSingle(status, translations.Get("WorkStatus." + status)));
        }

        Comparison = new PersonalDayWorkSummaryReportComparison(Build(currentRange), Build(previousRange));
    }

    public PersonalDayWorkSummaryReportComparison Comparison { get; }
}
