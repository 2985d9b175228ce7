using Oblatix.ManicTime.Shared.Screenshots.Storage.Entities;

namespace Oblatix.ManicTime.Shared.Screenshots.Storage.Helpers;

public record ScreenshotHelperResult(ScreenshotHelperError? Error, ScreenshotsDocument? Document, ScreenshotListUpdates? Updates)
{
    public static ScreenshotHelperResult Failed(string message, int statusCode) => new(new ScreenshotHelperError(message, statusCode), null, null);
}

public record ScreenshotHelperError(string? ErrorMessage, int? StatusCode);

public record ScreenshotListUpdates(ScreenshotListUpdateDiff[] screenshots, string? lastUpdateTimestamp);
