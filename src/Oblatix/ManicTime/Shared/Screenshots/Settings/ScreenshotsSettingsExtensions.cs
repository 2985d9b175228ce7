using Oblatix.ManicTime.Shared.AppSettings;

namespace Oblatix.ManicTime.Shared.Screenshots.Settings;

/// <summary>
/// The settings object "screenshots": enabled, dir, keepDays.
/// </summary>
public static class ScreenshotsSettingsExtensions
{
    public static ScreenshotsSettings GetScreenshotsSettings(this IGlobalAppSettingsSnapshot snapshot)
    {
        return new ScreenshotsSettings(snapshot.Get<bool>("screenshots.enabled"), snapshot.Get<string?>("screenshots.dir"), null, snapshot.Get<int?>("screenshots.keepDays"), false);
    }

    public static void SetScreenshotsSettings(this IGlobalAppSettingsUpdater updater, ScreenshotsSettings settings)
    {
        updater.Set("screenshots.enabled", settings.Enabled);
        updater.Set("screenshots.dir", settings.Dir);
        updater.Set("screenshots.keepDays", settings.KeepDays);
    }

    public static void SetScreenshotsEnabled(this IGlobalAppSettingsUpdater updater, bool enabled)
    {
        updater.Set("screenshots.enabled", enabled);
    }
}
