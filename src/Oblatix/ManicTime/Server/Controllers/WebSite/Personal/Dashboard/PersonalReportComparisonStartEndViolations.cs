namespace Oblatix.ManicTime.Server.Controllers.WebSite.Personal.Dashboard;

/// <summary>
/// Days that started later, and days that ended earlier, than the work time.
/// </summary>
public record PersonalReportComparisonStartEndViolations(int LateStartDays, int EarlyEndDays);
