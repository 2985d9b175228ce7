namespace Oblatix.ManicTime.Shared.Screenshots.Settings;

public class ScreenshotsSettings
{
    public ScreenshotsSettings(bool enabled, string? dir, object? storageProvider, int? keepDays, bool applyToClients)
    {
        Enabled = enabled;
        Dir = dir;
        KeepDays = keepDays;
    }

    public bool Enabled { get; }

    public string? Dir { get; }

    public int? KeepDays { get; }
}
