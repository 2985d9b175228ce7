using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Screenshots.Settings;
using Oblatix.ManicTime.Shared.Screenshots.Storage.Files;
using Oblatix.ManicTime.Shared.Screenshots.Storage.Helpers;

namespace Oblatix.ManicTime.Shared.Screenshots.Storage;

/// <summary>
/// Screenshots on the local disk: &lt;screenshots.dir or dataDir/Screenshots&gt;/&lt;userId&gt;/&lt;storageId&gt;/&lt;capture file&gt;.
/// </summary>
public class ScreenshotStorageService
{
    private readonly GlobalAppSettings _appSettings;

    public ScreenshotStorageService(GlobalAppSettings appSettings)
    {
        _appSettings = appSettings;
    }

    public string GetStorageDir(int userId, string storageId)
    {
        return Path.Combine(_appSettings.GetSnapshot().GetScreenshotsDir(), userId.ToString(System.Globalization.CultureInfo.InvariantCulture), storageId);
    }

    public CaptureFile CreateCaptureFile(int userId, string storageId, DateTimeOffset captureTime, int width, int height, long fileSize, bool applicationChanged, string fileSuffix)
    {
        var dir = GetStorageDir(userId, storageId);
        return new CaptureFile(userId, storageId, captureTime, width, height, fileSize, applicationChanged, fileSuffix,
            Path.Combine(dir, CaptureFileHelper.BuildFileName(captureTime, width, height, fileSize, applicationChanged, fileSuffix)),
            Path.Combine(dir, CaptureFileHelper.BuildFileName(captureTime, width, height, fileSize, applicationChanged, fileSuffix, thumbnail: true)));
    }
}
