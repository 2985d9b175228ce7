using Newtonsoft.Json.Linq;
using Oblatix.ManicTime.Server.Controllers.WebSite.Personal.Dashboard;
using Oblatix.ManicTime.Server.Reporting.ReportQueries.Work;
using Oblatix.ManicTime.Server.Reporting.ReportQueries.Work.PersonalReports;
using Oblatix.ManicTime.Server.Settings;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Intervals;
using Oblatix.ManicTime.Shared.Time;
using Oblatix.ManicTime.Shared.Timelines;

namespace ManicTimeServer.Tests;

public class ReportTests
{
    private static TimelineActivity At(string day, int from, int to, bool active = true)
    {
        var start = DateTimeOffset.Parse(day + "T00:00:00Z");
        return new TimelineActivity(start.AddHours(from), start.AddHours(to), [], IsActive: active);
    }

    [Fact]
    public async Task PersonalDayWorkSummary_CurrentAgainstPreviousRange()
    {
        var services = ProgramContainer.Create(JObject.Parse("""{"workTime":{"startTime":"08:00","endTime":"16:00"}}"""), out _);
        var ann = await services.AddUserAsync("Ann", "pw", "t1");
        var bob = await services.AddUserAsync("Bob", "pw", "t2");
        await services.Get<ITimelineService>().SaveTimelineAsync(new Timeline
        {
            TimelineKey = "ann-cu", SchemaName = "ManicTime/ComputerUsage", OwnerId = ann.UserId,
            Activities =
            [
                At("2026-03-02", 8, 12), At("2026-03-02", 12, 13, false), At("2026-03-02", 13, 17),
                At("2026-03-03", 9, 15), At("2026-03-04", 8, 16, false), At("2026-03-05", 8, 18),
                At("2026-03-01", 8, 20), At("2026-02-24", 7, 17)
            ]
        }, default);
        var reader = services.Get<PersonalDayWorkSummaryReportReader>();
        Interval<DateOnly> current = new(new(2026, 3, 2), new(2026, 3, 6)), previous = new(new(2026, 2, 23), new(2026, 2, 27));
        Task<PersonalDayWorkSummaryReport?> ReportAsync(int userId) => reader.GetAsync(userId, new DateOnly(2026, 3, 4), current, previous, new(previous.Start, current.End));

        var report = (await ReportAsync(ann.UserId))!.Comparison;
        Assert.Equal(new PersonalDayWorkSummaryReportComparisonRange(new TimeSpanSeconds(-7200), 93, new(1, 1), 1, new("Undertime", "Undertime")), report.CurrentComparisonRange);
        Assert.Equal(new PersonalDayWorkSummaryReportComparisonRange(new TimeSpanSeconds(7200), 100, new(0, 0), 0, new("Overtime", "Overtime")), report.PreviousComparisonRange);
        Assert.Null(await ReportAsync(bob.UserId));

        using (var updater = await services.Get<GlobalAppSettings>().GetUpdaterForGlobalScopeAsync())
        {
            updater.SetWorkTimeCustomWorkTime([new CustomWorkTime { UserId = ann.UserId, StartTime = new TimeOnly(9, 0), EndTime = new TimeOnly(15, 0) }]);
            await updater.CommitAsync();
        }

        var custom = (await ReportAsync(ann.UserId))!.Comparison.CurrentComparisonRange;
        Assert.Equal((7200L, 0, 0, 0, "Overtime"), (custom.Overtime.Seconds, custom.StartEndViolations.LateStartDays, custom.StartEndViolations.EarlyEndDays, custom.WorkTimeViolationDays, custom.WorkStatus.Status));

        var carl = await services.AddUserAsync("Carl", "pw", "t3");
        await services.Get<ITimelineService>().SaveTimelineAsync(new Timeline { TimelineKey = "carl-cu", SchemaName = "ManicTime/ComputerUsage", OwnerId = carl.UserId, Activities = [At("2026-03-02", 22, 26)] }, default);
        var night = await services.Get<DayWorkSummaryReader>().GetSingleOrNullAsync(new(new(2026, 3, 2), new(2026, 3, 3)) { Filter = a => a.OwnerId == carl.UserId }, default);
        Assert.Equal([(new TimeOnly(22, 0), TimeOnly.MaxValue, TimeSpan.FromHours(2)), (new TimeOnly(0, 0), new TimeOnly(2, 0), TimeSpan.FromHours(2))], night!.Days.Select(a => (a.FirstActivity, a.LastActivity, a.ActiveTime)));
    }
}
