using Oblatix.ManicTime.Shared.Time;

namespace Oblatix.ManicTime.Shared.UiHandlers.Shared.Pages.Shared.Timelines;

public record TimelineScreenshotModel(DateTimeSeconds? Time, TimelineScreenshotSizeModel? Size, bool ApplicationChanged, string Url, string ThumbnailUrl, int UtcOffset);

public record TimelineScreenshotSizeModel(int Width, int Height)
{
    public static TimelineScreenshotSizeModel GetScreenshotSize(int width, int height) => new(width, height);
}
