namespace Oblatix.ManicTime.Shared.Time;

/// <summary>
/// A duration in whole seconds.
/// </summary>
public readonly record struct TimeSpanSeconds(long Seconds)
{
    public static TimeSpanSeconds FromTimeSpan(TimeSpan value) => new((long)Math.Round(value.TotalSeconds));
}
