namespace Oblatix.ManicTime.Shared.Screenshots.Storage.Files;

public enum CaptureFileOrder
{
    TimestampAsc,
    TimestampDesc
}
