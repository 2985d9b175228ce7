namespace Oblatix.ManicTime.Shared.Screenshots.Storage.Entities;

/// <summary>
/// Where one user's screenshots of one environment (computer) are stored.
/// </summary>
public record ScreenshotsDocument(int UserId, string EnvironmentId, string StorageId);
