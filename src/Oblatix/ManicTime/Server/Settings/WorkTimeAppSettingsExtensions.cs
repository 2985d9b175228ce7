using Oblatix.ManicTime.Shared.AppSettings;

namespace Oblatix.ManicTime.Server.Settings;

public static class WorkTimeAppSettingsExtensions
{
    public static List<CustomWorkTime> GetWorkTimeCustomWorkTime(this IGlobalAppSettingsSnapshot settings)
    {
        return settings.Get<List<CustomWorkTime>?>("workTime.customWorkTime") ?? [];
    }

    public static void SetWorkTimeCustomWorkTime(this IGlobalAppSettingsUpdater updater, List<CustomWorkTime> customWorkTimes)
    {
        updater.Set("workTime.customWorkTime", customWorkTimes);
    }
}
