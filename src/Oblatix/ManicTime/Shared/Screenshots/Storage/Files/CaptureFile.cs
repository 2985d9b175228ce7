namespace Oblatix.ManicTime.Shared.Screenshots.Storage.Files;

/// <summary>
/// One screenshot file and its thumbnail beside it.
/// </summary>
public record CaptureFile(int UserId, string StorageId, DateTimeOffset CaptureTime, int Width, int Height, long FileSize, bool ApplicationChanged, string FileSuffix, string FilePath, string ThumbnailPath);
