/*
 * Builds a personal day-work summary report for one user, and declares records that pair metrics
 * for a current and a previous date range. GetAsync loads the user's day summaries over a single
 * date range, returns null if there are none, and then loads the user's settings and the
 * translations. It hands all of these, with the current date and both comparison ranges, to the
 * report constructor.
 */
using Oblatix.ManicTime.Server.Controllers.WebSite.Personal.Dashboard;
using Oblatix.ManicTime.Shared.Intervals;
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.TranslationServices;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.ManicTime.Server.Reporting.ReportQueries.Work.PersonalReports;

/// <summary>
/// Holds one set of range metrics for the current range and one for the previous range, so the two
/// can be set side by side.
/// </summary>
public record PersonalDayWorkSummaryReportComparison(
    PersonalDayWorkSummaryReportComparisonRange CurrentComparisonRange,
    PersonalDayWorkSummaryReportComparisonRange PreviousComparisonRange);

public record PersonalDayWorkSummaryReportComparisonRange(
    Oblatix.ManicTime.Shared.Time.TimeSpanSeconds Overtime,
    int ActivePct,
    PersonalReportComparisonStartEndViolations StartEndViolations,
    int WorkTimeViolationDays,
    PersonalReportWorkStatusSingle WorkStatus);

public class PersonalDayWorkSummaryReportReader
{
    private readonly DayWorkSummaryReader _dayWorkSummaryReader;
    private readonly PersonalReportSettingsReader _personalReportSettingsReader;
    private readonly TranslationCache _translationCache;

    public PersonalDayWorkSummaryReportReader(
        DayWorkSummaryReader dayWorkSummaryReader,
        PersonalReportSettingsReader personalReportSettingsReader,
        TranslationCache translationCache)
    {
        _dayWorkSummaryReader = dayWorkSummaryReader;
        _personalReportSettingsReader = personalReportSettingsReader;
        _translationCache = translationCache;
    }

    /// <summary>
    /// Only dayWorkSummaryRange bounds the query; currentRange and previousRange are not read here
    /// and go unchanged into the report.
    /// </summary>
    public async Task<PersonalDayWorkSummaryReport?> GetAsync(
        int userId,
        DateOnly currentDate,
        Interval<DateOnly> currentRange,
        Interval<DateOnly> previousRange,
        Interval<DateOnly> dayWorkSummaryRange,
        CancellationToken cancellationToken = default)
    {
        // The profiling scope is disposed when the method returns, so it times the whole load,
        // including each awaited call.
        using var _ = Profiler.Task(nameof(PersonalDayWorkSummaryReportReader) + "." + nameof(GetAsync));

        // Load the user's day summaries for the whole range with one query
        var dayWorkSummaries = await _dayWorkSummaryReader.GetSingleOrNullAsync(
            DayWorkSummaryQuery.GroupByUser(
                dayWorkSummaryRange.Start,
                dayWorkSummaryRange.End) with
            {
                Filter = a => a.OwnerId == userId
            },
            cancellationToken
        ).ConfigureAwait(false);

        // When the user has no summary for the range, returning here skips loading the settings
        // and translations.
        if (dayWorkSummaries is null)
        {
            return null;
        }

        // Load user's work time settings
        var userWorkTimeSettings = await _personalReportSettingsReader.GetAsync(userId, cancellationToken).ConfigureAwait(false);

        // Prepare translations for the report
        var translations = await _translationCache.GetTranslationAsync(cancellationToken: cancellationToken);

        return new PersonalDayWorkSummaryReport(
            currentDate,
            currentRange,
            previousRange,
            dayWorkSummaries,
            translations,
            userWorkTimeSettings);
    }
}
