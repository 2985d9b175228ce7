namespace Oblatix.ManicTime.Shared.Timelines;

public record ActivityTimeInterval(DateTimeOffset StartTime, DateTimeOffset EndTime)
{
    public static ActivityTimeInterval? CreateValidOrNull(DateTimeOffset startTime, DateTimeOffset endTime)
    {
        return endTime < startTime ? null : new ActivityTimeInterval(startTime, endTime);
    }

    public KeyValuePair<string, object> CreateFieldValue()
    {
        return new KeyValuePair<string, object>("timeInterval", this);
    }
}
