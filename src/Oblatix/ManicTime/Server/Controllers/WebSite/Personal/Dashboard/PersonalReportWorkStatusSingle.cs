namespace Oblatix.ManicTime.Server.Controllers.WebSite.Personal.Dashboard;

/// <summary>
/// Whether a range was worked over, under or on the work time, with its text.
/// </summary>
public record PersonalReportWorkStatusSingle(string Status, string Text);
