namespace Oblatix.ManicTime.Shared.Time;

public static class JsonDateTimeExtensions
{
    /// <summary>
    /// A JSON time: milliseconds since 1970-01-01 UTC.
    /// </summary>
    public static DateTime FromJsonDateTime(this long value) => DateTime.UnixEpoch.AddMilliseconds(value);
}
