using Oblatix.ManicTime.Shared.AppSettings;

namespace Oblatix.ManicTime.Server.Web;

/// <summary>
/// Where the server keeps the files it serves (screenshots).
/// </summary>
public static class FileServer
{
    public static string ScreenshotsDir { get; private set; } = "";

    public static void Initialize(GlobalAppSettings appSettings)
    {
        var snapshot = appSettings.GetSnapshot();
        ScreenshotsDir = snapshot.Get<string?>("screenshots.dir") ?? Path.Combine(snapshot.DataDir(), "Screenshots");
    }
}
