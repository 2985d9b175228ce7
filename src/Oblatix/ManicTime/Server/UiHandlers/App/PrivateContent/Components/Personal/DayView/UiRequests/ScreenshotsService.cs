/*
 * Handles day-view screenshot requests for the current user: deleting one screenshot named by its
 * image URL, deleting all screenshots captured within selected time ranges across timelines, and
 * turning screenshot lists from caller-supplied delegates into view models. Both delete paths
 * first require screenshots to be enabled in the global settings snapshot and the current user to
 * own the environment or timeline, then look up the screenshot document whose StorageId is passed
 * to the capture-file service. The listing and thumbnail methods leave fetching to a function
 * parameter, raise an exception through CreateResultException when it reports an error, and
 * convert each diff with CreateScreenshotResource.
 */
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Security;
using Oblatix.ManicTime.Server.Screenshots;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Intervals;
using Oblatix.ManicTime.Shared.Screenshots.Storage;
using Oblatix.ManicTime.Shared.Screenshots.Storage.Entities;
using Oblatix.ManicTime.Shared.Screenshots.Storage.Helpers;
using Oblatix.ManicTime.Shared.Screenshots.Settings;
using Oblatix.ManicTime.Shared.Screenshots.Storage.Events;
using Oblatix.ManicTime.Shared.Screenshots.Storage.Files;
using Oblatix.ManicTime.Shared.Security;
using Oblatix.ManicTime.Shared.Time;
using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.UiHandlers.Shared.Pages.DayView.UiRequests;
using Oblatix.ManicTime.Shared.UiHandlers.Shared.Pages.Shared.Timelines;

namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Personal.DayView.UiRequests;

public class ScreenshotsService
{
    private readonly ScreenshotsDatabase _screenshotsDatabase;
    private readonly ScreenshotStorageService _screenshotStorageService;
    private readonly ScreenshotCaptureFileService _screenshotCaptureFileService;
    private readonly GlobalAppSettings _globalAppSettings;
    private readonly TimelineEnvironmentDatabase _timelineEnvironmentDatabase;
    private readonly ITimelineService _timelineService;
    private readonly TimelineHandlerHelper _timelineHandlerHelper;
    private readonly IUserAccessor _userAccessor;

    public ScreenshotsService(ScreenshotsDatabase screenshotsDatabase, ScreenshotStorageService screenshotStorageService,
        ScreenshotCaptureFileService screenshotCaptureFileService, GlobalAppSettings globalAppSettings,
        TimelineEnvironmentDatabase timelineEnvironmentDatabase, ITimelineService timelineService,
        TimelineHandlerHelper timelineHandlerHelper, IUserAccessor userAccessor)
    {
        _screenshotsDatabase = screenshotsDatabase;
        _screenshotStorageService = screenshotStorageService;
        _screenshotCaptureFileService = screenshotCaptureFileService;
        _globalAppSettings = globalAppSettings;
        _timelineEnvironmentDatabase = timelineEnvironmentDatabase;
        _timelineService = timelineService;
        _timelineHandlerHelper = timelineHandlerHelper;
        _userAccessor = userAccessor;
    }

    /// <summary>
    /// Checks run in a fixed order (settings, environment owner, current user, screenshot document,
    /// file name parse), so the first failing check decides the exception type the caller sees.
    /// </summary>
    public async Task DeleteScreenshot(DeleteThumbnailViewModel requestData, CancellationToken cancellationToken)
    {
        var screenshotsSettings = _globalAppSettings.GetSnapshot().GetScreenshotsSettings();
        if (!screenshotsSettings.Enabled)
            throw new ValidationException("Screenshots disabled.");

        var environment = await _timelineEnvironmentDatabase.GetAsync(requestData.EnvironmentId, cancellationToken).ConfigureAwait(false);
        // A missing environment and an environment without an owner both end here with the same
        // exception.
        if (environment?.OwnerId == null)
            throw new InvalidOperationException("Environment owner not found.");

        var userId = environment.OwnerId.Value;
        if (userId != _userAccessor.User.UserId)
            throw new SecurityException("Only the owner can delete screenshots.");

        // The document is looked up by the owner's id as a string and the environment's own id,
        // not the id from the request.
        var screenshotInfo = await _screenshotsDatabase.GetAsync(userId.ToString(), environment.Environment.EnvironmentId, cancellationToken).ConfigureAwait(false);
        if (screenshotInfo == null)
            throw new NotFoundException("Screenshot document not found.");

        // Everything before the first '?' is kept, so "dir/file.jpg?v=2" becomes "dir/file.jpg"; a
        // URL without '?' is used whole.
        var screenshotUrl = requestData.Image.Split('?')[0];
        var captureFile = ParseScreenshotFromParameters(screenshotUrl, userId, screenshotInfo.StorageId);
        if (captureFile == null)
            throw new ValidationException($"Failed to parse screenshot name '{requestData.Image} or {screenshotUrl}'");

        await _screenshotCaptureFileService.DeleteCaptureFileAsync(captureFile, ScreenshotDeleteReason.UserRequest, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// The same selections are applied to every timeline, one timeline at a time; if a later
    /// timeline fails its checks, deletions already done for earlier timelines stay done.
    /// </summary>
    public async Task DeleteScreenshotsInRange(Interval<long>[] selections, string[] timelineKeys, CancellationToken cancellationToken)
    {
        var screenshotsSettings = _globalAppSettings.GetSnapshot().GetScreenshotsSettings();
        if (!screenshotsSettings.Enabled)
            throw new ValidationException("Screenshots disabled.");

        if (timelineKeys == null)
            throw new ArgumentNullException(nameof(timelineKeys));

        foreach (var timelineKey in timelineKeys)
        {
            var timeline = await _timelineService.GetTimelineAsync(timelineKey, cancellationToken).ConfigureAwait(false);
            if (timeline == null)
                throw new NotFoundException($"Timeline {timelineKey} not found");
            if (timeline.OwnerId != _userAccessor.User.UserId)
                throw new SecurityException($"Only the owner can delete screenshots of timeline {timelineKey}.");

            // Owner access is requested so the helper resolves the owner and the timeline
            // environment used below.
            var timelineHelper = await _timelineHandlerHelper.GetTimelineAsync(
                timeline,
                TimelineAccessType.Owner,
                IncludeTimelineSourceType.WithPublicChangeLog,
                cancellationToken).ConfigureAwait(false);

            var userId = timelineHelper.Owner.UserId;
            // When the helper has no timeline environment, null is passed as the environment id.
            var screenshotInfo = await _screenshotsDatabase.GetAsync(userId.ToString(), timelineHelper.TimelineEnvironment?.Environment.EnvironmentId, cancellationToken).ConfigureAwait(false);
            if (screenshotInfo == null)
                throw new NotFoundException("Screenshot document not found.");

            await DeleteScreenshotsAsync(userId, screenshotInfo.StorageId, selections, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Fetching is delegated to getScreenshots; this method only checks its error and maps the
    /// result.
    /// </summary>
    public async Task<ScreenshotListModel> GetScreenshotsForDay(
        string environmentId,
        DateTimeOffset? fromTime,
        DateTimeOffset? toTime,
        string? updatedAfterTimestamp,
        Func<DateTimeOffset?, DateTimeOffset?, string, string?, CancellationToken, Task<ScreenshotHelperResult>> getScreenshots,
        CancellationToken cancellationToken)
    {
        var result = await getScreenshots(fromTime, toTime, environmentId, updatedAfterTimestamp, cancellationToken).ConfigureAwait(false);
        // An error is raised only when both a non-empty message and a status code are present; an
        // error missing either is ignored and mapping continues.
        if (!string.IsNullOrEmpty(result.Error?.ErrorMessage) && result.Error.StatusCode != null)
            throw CreateResultException(result.Error.ErrorMessage, result.Error.StatusCode.Value);

        // The document must be present; its EnvironmentId is what the model returns as
        // EnvironmentId.
        var storageId = result.Document.MustNotBeNull(nameof(result.Document)).EnvironmentId;
        // With no updates, both Updates and UpdatedTimestamp in the model are null.
        var screenshots = result.Updates?.screenshots.Select(CreateScreenshotResource).ToArray();
        return new ScreenshotListModel(EnvironmentId: storageId, Updates: screenshots, UpdatedTimestamp: result.Updates?.lastUpdateTimestamp);
    }

    /// <summary>
    /// urls is comma separated with empty entries dropped, so "a/x.jpg?t=1,,b/y.jpg" gives two
    /// entries; each entry's query is stripped and its file name parsed for the capture time, which
    /// is passed to the delegate, called once per entry in order.
    /// </summary>
    public async Task<ScreenshotListModel> GenerateThumbnails(
        string urls,
        string environmentId,
        Func<string, DateTimeOffset, CancellationToken, Task<ScreenshotHelperResult>> generateThumbnails,
        CancellationToken cancellationToken)
    {
        var diff = new List<ScreenshotListUpdateDiff>();
        cancellationToken.ThrowIfCancellationRequested();
        foreach (var dataUrl in urls.Split(",", StringSplitOptions.RemoveEmptyEntries))
        {
            // One unparsable entry fails the whole request and discards diffs gathered from
            // earlier entries.
            if (!CaptureFileHelper.TryParseFileName(Path.GetFileName(dataUrl.Split('?')[0]), out var captureTime, out _, out _, out _, out _, out _, out _))
                throw new OperationValidationException("Invalid resource.");

            cancellationToken.ThrowIfCancellationRequested();

            var resultHelper = await generateThumbnails(environmentId, captureTime, cancellationToken).ConfigureAwait(false);
            if (!string.IsNullOrEmpty(resultHelper.Error?.ErrorMessage) && resultHelper.Error.StatusCode != null)
                throw CreateResultException(resultHelper.Error.ErrorMessage, resultHelper.Error.StatusCode.Value);

            cancellationToken.ThrowIfCancellationRequested();
            // Diffs from each call are appended in entry order, so the result follows the order of
            // urls.
            diff.AddRange(resultHelper.Updates?.screenshots!);
        }

        cancellationToken.ThrowIfCancellationRequested();
        // No update timestamp is passed, so the returned model's UpdatedTimestamp is null.
        return CreateGenerateThumbnails(environmentId, diff.Select(CreateScreenshotResource).ToArray());
    }

    private ScreenshotListModel CreateGenerateThumbnails(string environmentId, TimelineScreenshotModel[] screenshots, string? updateTimestamp = null)
    {
        return new ScreenshotListModel(EnvironmentId: environmentId, Updates: screenshots, UpdatedTimestamp: updateTimestamp);
    }

    /// <summary>
    /// A null Key yields null Time and Size, ApplicationChanged false and UtcOffset 0; Size is
    /// built only when both width and height are set.
    /// </summary>
    private TimelineScreenshotModel CreateScreenshotResource(ScreenshotListUpdateDiff screenshot)
    {
        // DateTime drops the offset, so Time holds the clock time as captured, with the offset
        // carried separately in UtcOffset.
        var captureTime = screenshot.Key?.Time.DateTime;
        var time = (DateTimeSeconds?)captureTime;
        var screenshotSize = screenshot.Key is { Width: not null, Height: not null }
            ? TimelineScreenshotSizeModel.GetScreenshotSize(screenshot.Key.Width!.Value, screenshot.Key.Height!.Value)
            : null;
        var applicationChanged = screenshot.Key?.ApplicationChanged ?? false;
        return new TimelineScreenshotModel(
            Time: time,
            Size: screenshotSize,
            ApplicationChanged: applicationChanged,
            Url: screenshot.ScreenshotFileUrl,
            ThumbnailUrl: screenshot.ThumbnailUrl,
            UtcOffset: screenshot.Key?.Time.Offset.Hours ?? 0);
    }

    /// <summary>
    /// Maps a status code to the exception type the rest of this class throws: 400 gives
    /// ValidationException, 403 SecurityException, 404 NotFoundException, and any other code, such
    /// as 500, InvalidOperationException.
    /// </summary>
    private static Exception CreateResultException(string error, int statusCode)
    {
        return statusCode switch
        {
            StatusCodes.Status400BadRequest => new ValidationException(error),
            StatusCodes.Status403Forbidden => new SecurityException(error),
            StatusCodes.Status404NotFound => new NotFoundException(error),
            _ => new InvalidOperationException(error),
        };
    }

    /// <summary>
    /// Files for every selection are gathered before any is deleted, so a failed lookup for one
    /// range aborts before anything is removed for this storage; the list is not deduplicated, and
    /// each file is deleted with the RangeDeselect reason.
    /// </summary>
    private async Task DeleteScreenshotsAsync(int? userId, string? storageId, Interval<long>[] selections, CancellationToken cancellationToken)
    {
        var filesForDelete = new List<CaptureFile>();
        foreach (var intervalSelection in selections)
        {
            // Start and End are long JSON time values converted to times for the range query.
            var fromTime = intervalSelection.Start.FromJsonDateTime();
            var toTime = intervalSelection.End.FromJsonDateTime();
            var screenshots = await _screenshotCaptureFileService.GetScreenshotsInRangeAsync(
                userId: userId,
                storageId,
                from: fromTime,
                to: toTime,
                order: CaptureFileOrder.TimestampDesc,
                cancellationToken: cancellationToken).ConfigureAwait(false);
            // A null result stops the method for the whole call, not just this range.
            if (screenshots == null)
                throw new ValidationException($"Failed to get screenshots between {fromTime} and {toTime}");

            filesForDelete.AddRange(screenshots);
        }

        foreach (var screenshot in filesForDelete)
            await _screenshotCaptureFileService.DeleteCaptureFileAsync(screenshot, ScreenshotDeleteReason.RangeDeselect, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns null when the file name does not match the capture-file name format; otherwise
    /// builds a CaptureFile from the parsed time, size, file size, application-changed flag and
    /// suffix together with the given user and storage id, ignoring the last parsed value.
    /// </summary>
    private CaptureFile? ParseScreenshotFromParameters(string screenshotUrl, int userId, string storageId)
    {
        return CaptureFileHelper.TryParseFileName(
            Path.GetFileName(screenshotUrl),
            out var captureTime,
            out var width,
            out var height,
            out var fileSize,
            out var applicationChanged,
            out var fileSuffix,
            out _)
            ? _screenshotStorageService.CreateCaptureFile(userId, storageId, captureTime, width, height, fileSize, applicationChanged, fileSuffix)
            : null;
    }
}
