using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Screenshots.Settings;

namespace Oblatix.ManicTime.Server.Web;

/// <summary>
/// Where the server keeps the files it serves (screenshots).
/// </summary>
public static class FileServer
{
    public static string ScreenshotsDir { get; private set; } = "";

    public static void Initialize(GlobalAppSettings appSettings)
    {
        ScreenshotsDir = appSettings.GetSnapshot().GetScreenshotsDir();
    }
}
