using System.Globalization;
using System.Text.RegularExpressions;

namespace Oblatix.ManicTime.Shared.Screenshots.Storage.Helpers;

/// <summary>
/// Capture file names: {yyyy-MM-dd_HH-mm-ss}{+hhmm}_{width}x{height}_{size}_{application changed 0|1}[.thumbnail]{suffix},
/// e.g. 2026-03-02_09-15-30+0100_1920x1080_52311_1.png.
/// </summary>
public static partial class CaptureFileHelper
{
    public const string ThumbnailMarker = ".thumbnail";

    [GeneratedRegex(@"^(\d{4}-\d{2}-\d{2}_\d{2}-\d{2}-\d{2})([+-]\d{4})_(\d+)x(\d+)_(\d+)_([01])(\.thumbnail)?(\.\w+)$")]
    private static partial Regex FileNameRegex();

    public static string BuildFileName(DateTimeOffset captureTime, int width, int height, long fileSize, bool applicationChanged, string fileSuffix, bool thumbnail = false)
    {
        var offset = captureTime.Offset;
        return string.Create(CultureInfo.InvariantCulture, $"{captureTime:yyyy-MM-dd_HH-mm-ss}{(offset < TimeSpan.Zero ? '-' : '+')}{offset:hhmm}_{width}x{height}_{fileSize}_{(applicationChanged ? 1 : 0)}{(thumbnail ? ThumbnailMarker : "")}{fileSuffix}");
    }

    public static bool TryParseFileName(string fileName, out DateTimeOffset captureTime, out int width, out int height, out long fileSize, out bool applicationChanged, out string fileSuffix, out string? thumbnailMarker)
    {
        var match = FileNameRegex().Match(fileName);
        captureTime = default;
        width = height = 0;
        fileSize = 0;
        applicationChanged = false;
        fileSuffix = "";
        thumbnailMarker = null;
        if (!match.Success || !TryParseTime(match.Groups[1].Value, match.Groups[2].Value, out captureTime))
        {
            return false;
        }

        width = int.Parse(match.Groups[3].Value, CultureInfo.InvariantCulture);
        height = int.Parse(match.Groups[4].Value, CultureInfo.InvariantCulture);
        fileSize = long.Parse(match.Groups[5].Value, CultureInfo.InvariantCulture);
        applicationChanged = match.Groups[6].Value == "1";
        thumbnailMarker = match.Groups[7].Success ? ThumbnailMarker : null;
        fileSuffix = match.Groups[8].Value;
        return true;
    }

    private static bool TryParseTime(string time, string offset, out DateTimeOffset result)
    {
        result = default;
        if (!DateTime.TryParseExact(time, "yyyy-MM-dd_HH-mm-ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var local))
        {
            return false;
        }

        var span = new TimeSpan(int.Parse(offset[1..3], CultureInfo.InvariantCulture), int.Parse(offset[3..5], CultureInfo.InvariantCulture), 0);
        if (span > TimeSpan.FromHours(14))
        {
            return false;
        }

        result = new DateTimeOffset(local, offset[0] == '-' ? -span : span);
        return true;
    }
}
