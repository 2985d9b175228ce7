using Oblatix.ManicTime.Shared.AppSettings;

namespace Oblatix.ManicTime.Server.Host.WindowsService;

public static class WindowsServiceHelper
{
    public static string ServiceName => "ManicTimeServer";

    /// <summary>
    /// A Windows service starts in the system folder: relative paths are made against the program's folder.
    /// </summary>
    public static void Initialize(GlobalAppSettings appSettings)
    {
        Directory.SetCurrentDirectory(AppContext.BaseDirectory);
    }
}
