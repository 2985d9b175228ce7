using Oblatix.ManicTime.Server.Settings;
using Oblatix.ManicTime.Shared.AppSettings;

namespace Oblatix.ManicTime.Server.Controllers.WebSite.Personal.Dashboard;

/// <summary>
/// The work time of the settings ("workTime.startTime", "workTime.endTime"), or the user's custom work time.
/// </summary>
public class PersonalReportSettingsReader
{
    private readonly GlobalAppSettings _appSettings;

    public PersonalReportSettingsReader(GlobalAppSettings appSettings)
    {
        _appSettings = appSettings;
    }

    public Task<PersonalReportSettings> GetAsync(int userId, CancellationToken cancellationToken)
    {
        var snapshot = _appSettings.GetSnapshot();
        var custom = snapshot.GetWorkTimeCustomWorkTime().FirstOrDefault(a => a.UserId == userId);
        return Task.FromResult(custom != null
            ? new PersonalReportSettings(custom.StartTime, custom.EndTime)
            : new PersonalReportSettings(snapshot.Get<TimeOnly?>("workTime.startTime") ?? new TimeOnly(8, 0), snapshot.Get<TimeOnly?>("workTime.endTime") ?? new TimeOnly(16, 0)));
    }
}
