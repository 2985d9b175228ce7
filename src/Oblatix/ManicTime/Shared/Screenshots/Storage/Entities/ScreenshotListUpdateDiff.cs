namespace Oblatix.ManicTime.Shared.Screenshots.Storage.Entities;

public record ScreenshotListUpdateDiff(ScreenshotKey? Key, string ScreenshotFileUrl, string ThumbnailUrl);

public record ScreenshotKey(DateTimeOffset Time, int? Width, int? Height, bool ApplicationChanged);
