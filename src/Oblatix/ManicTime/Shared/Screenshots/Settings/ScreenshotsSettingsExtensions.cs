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

    /// <summary>
    /// Where screenshots are stored: "screenshots.dir", else &lt;dataDir&gt;/Screenshots.
    /// </summary>
    public static string GetScreenshotsDir(this IGlobalAppSettingsSnapshot snapshot)
    {
        return snapshot.GetScreenshotsSettings().Dir ?? Path.Combine(snapshot.DataDir(), "Screenshots");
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
