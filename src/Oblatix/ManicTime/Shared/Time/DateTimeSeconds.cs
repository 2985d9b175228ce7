namespace Oblatix.ManicTime.Shared.Time;

/// <summary>
/// A time to the whole second.
/// </summary>
public readonly record struct DateTimeSeconds(DateTime Value)
{
    public static explicit operator DateTimeSeconds(DateTime value) => new(value.AddTicks(-(value.Ticks % TimeSpan.TicksPerSecond)));
}
