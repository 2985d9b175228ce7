using System.Globalization;
using Oblatix.ManicTime.Shared.Screenshots.Storage.Entities;
using Oblatix.ManicTime.Shared.Screenshots.Storage.Files;
using Oblatix.ManicTime.Shared.Security;
using Oblatix.ManicTime.Shared.Timelines;
using SkiaSharp;

namespace Oblatix.ManicTime.Shared.Screenshots.Storage.Helpers;

/// <summary>
/// The day view's screenshots of an environment: the captures of a time range with their file and thumbnail URLs, and
/// thumbnails made beside the captures. The current user reads its own environments; other users' need Read.
/// </summary>
public class ScreenshotHelper
{
    private const int ThumbnailWidth = 200;

    private readonly TimelineEnvironmentDatabase _environmentDatabase;
    private readonly ScreenshotsDatabase _screenshotsDatabase;
    private readonly ScreenshotCaptureFileService _captureFileService;
    private readonly IUserAccessor _userAccessor;
    private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;

    public ScreenshotHelper(TimelineEnvironmentDatabase environmentDatabase, ScreenshotsDatabase screenshotsDatabase, ScreenshotCaptureFileService captureFileService, IUserAccessor userAccessor, IAuthorizationTokenAccessor authorizationTokenAccessor)
    {
        _environmentDatabase = environmentDatabase;
        _screenshotsDatabase = screenshotsDatabase;
        _captureFileService = captureFileService;
        _userAccessor = userAccessor;
        _authorizationTokenAccessor = authorizationTokenAccessor;
    }

    public async Task<ScreenshotHelperResult> GetScreenshotsAsync(DateTimeOffset? fromTime, DateTimeOffset? toTime, string environmentId, string? updatedAfterTimestamp, CancellationToken cancellationToken)
    {
        var (document, error) = await GetDocumentAsync(environmentId, cancellationToken).ConfigureAwait(false);
        if (document == null)
        {
            return error!;
        }

        var updatedAfter = updatedAfterTimestamp == null ? DateTime.MinValue : new DateTime(long.Parse(updatedAfterTimestamp, CultureInfo.InvariantCulture), DateTimeKind.Utc);
        var updateTimestamp = DateTime.UtcNow.Ticks.ToString(CultureInfo.InvariantCulture);
        var captures = await _captureFileService.GetScreenshotsInRangeAsync(document.UserId, document.StorageId, fromTime?.UtcDateTime ?? DateTime.MinValue, toTime?.UtcDateTime ?? DateTime.MaxValue, CaptureFileOrder.TimestampAsc, cancellationToken).ConfigureAwait(false);
        var updates = captures!.Where(a => File.GetLastWriteTimeUtc(a.FilePath) > updatedAfter).Select(a => CreateDiff(document, a)).ToArray();
        return new ScreenshotHelperResult(null, document, new ScreenshotListUpdates(updates, updateTimestamp));
    }

    public async Task<ScreenshotHelperResult> GenerateThumbnailsAsync(string environmentId, DateTimeOffset captureTime, CancellationToken cancellationToken)
    {
        var (document, error) = await GetDocumentAsync(environmentId, cancellationToken).ConfigureAwait(false);
        if (document == null)
        {
            return error!;
        }

        var captures = await _captureFileService.GetScreenshotsInRangeAsync(document.UserId, document.StorageId, captureTime.UtcDateTime, captureTime.UtcDateTime, CaptureFileOrder.TimestampAsc, cancellationToken).ConfigureAwait(false);
        var capture = captures!.FirstOrDefault();
        if (capture == null)
        {
            return ScreenshotHelperResult.Failed($"Screenshot {captureTime:O} not found.", StatusCodes.Status404NotFound);
        }

        using (var bitmap = SKBitmap.Decode(capture.FilePath))
        {
            var height = Math.Max(1, bitmap.Height * ThumbnailWidth / bitmap.Width);
            using var thumbnail = bitmap.Resize(new SKImageInfo(ThumbnailWidth, height), new SKSamplingOptions(SKFilterMode.Linear));
            using var image = SKImage.FromBitmap(thumbnail);
            var format = capture.FileSuffix.Equals(".png", StringComparison.OrdinalIgnoreCase) ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg;
            using var data = image.Encode(format, 80);
            await File.WriteAllBytesAsync(capture.ThumbnailPath, data.ToArray(), cancellationToken).ConfigureAwait(false);
        }

        return new ScreenshotHelperResult(null, document, new ScreenshotListUpdates([CreateDiff(document, capture)], null));
    }

    private async Task<(ScreenshotsDocument? Document, ScreenshotHelperResult? Error)> GetDocumentAsync(string environmentId, CancellationToken cancellationToken)
    {
        var environment = await _environmentDatabase.GetAsync(environmentId, cancellationToken).ConfigureAwait(false);
        if (environment?.OwnerId == null)
        {
            return (null, ScreenshotHelperResult.Failed($"Environment {environmentId} not found.", StatusCodes.Status404NotFound));
        }

        if (environment.OwnerId != _userAccessor.User?.UserId && !_authorizationTokenAccessor.Token.IsAuthorized(Operation.Read))
        {
            return (null, ScreenshotHelperResult.Failed($"Environment {environmentId} is not readable.", StatusCodes.Status403Forbidden));
        }

        var document = await _screenshotsDatabase.GetAsync(environment.OwnerId.Value.ToString(CultureInfo.InvariantCulture), environmentId, cancellationToken).ConfigureAwait(false);
        return document == null ? (null, ScreenshotHelperResult.Failed("Screenshot document not found.", StatusCodes.Status404NotFound)) : (document, null);
    }

    private static ScreenshotListUpdateDiff CreateDiff(ScreenshotsDocument document, CaptureFile capture)
    {
        var path = $"/screenshots/{document.UserId}/{document.StorageId}/";
        return new ScreenshotListUpdateDiff(
            new ScreenshotKey(capture.CaptureTime, capture.Width, capture.Height, capture.ApplicationChanged),
            path + Path.GetFileName(capture.FilePath),
            path + Path.GetFileName(capture.ThumbnailPath));
    }
}
