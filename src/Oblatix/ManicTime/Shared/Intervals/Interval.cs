namespace Oblatix.ManicTime.Shared.Intervals;

public record Interval<T>(T Start, T End);
