using Microsoft.Extensions.Logging;
using Oblatix.ManicTime.Shared.Screenshots.Storage.Events;
using Oblatix.ManicTime.Shared.Screenshots.Storage.Helpers;

namespace Oblatix.ManicTime.Shared.Screenshots.Storage.Files;

/// <summary>
/// Lists and deletes capture files (with their thumbnails).
/// </summary>
public class ScreenshotCaptureFileService
{
    private readonly ScreenshotStorageService _storageService;
    private readonly ILogger<ScreenshotCaptureFileService> _logger;

    public ScreenshotCaptureFileService(ScreenshotStorageService storageService, ILogger<ScreenshotCaptureFileService> logger)
    {
        _storageService = storageService;
        _logger = logger;
    }

    public Task DeleteCaptureFileAsync(CaptureFile captureFile, ScreenshotDeleteReason reason, CancellationToken cancellationToken)
    {
        File.Delete(captureFile.FilePath);
        File.Delete(captureFile.ThumbnailPath);
        _logger.LogInformation("Screenshot {File} deleted ({Reason})", captureFile.FilePath, reason);
        return Task.CompletedTask;
    }

    /// <summary>
    /// The captures taken from <paramref name="from"/> to <paramref name="to"/> (UTC, both included); null without a user or storage.
    /// </summary>
    public Task<CaptureFile[]?> GetScreenshotsInRangeAsync(int? userId, string? storageId, DateTime from, DateTime to, CaptureFileOrder order, CancellationToken cancellationToken)
    {
        if (userId == null || storageId == null)
        {
            return Task.FromResult<CaptureFile[]?>(null);
        }

        var dir = _storageService.GetStorageDir(userId.Value, storageId);
        var files = (Directory.Exists(dir) ? Directory.GetFiles(dir) : [])
            .Select(a => CaptureFileHelper.TryParseFileName(Path.GetFileName(a), out var time, out var width, out var height, out var size, out var changed, out var suffix, out var thumbnail) && thumbnail == null
                ? _storageService.CreateCaptureFile(userId.Value, storageId, time, width, height, size, changed, suffix)
                : null)
            .OfType<CaptureFile>()
            .Where(a => a.CaptureTime.UtcDateTime >= from && a.CaptureTime.UtcDateTime <= to);
        var ordered = order == CaptureFileOrder.TimestampDesc ? files.OrderByDescending(a => a.CaptureTime) : files.OrderBy(a => a.CaptureTime);
        return Task.FromResult<CaptureFile[]?>(ordered.ToArray());
    }
}
