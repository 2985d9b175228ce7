using System.Collections.Concurrent;
using System.Diagnostics;
using System.Reactive.Disposables;

namespace Oblatix.ManicTime.Shared.Profiling;

/// <summary>
/// Times named blocks and keeps per-name totals.
/// </summary>
public static class Profiler
{
    private static readonly ConcurrentDictionary<string, (long Count, TimeSpan Total)> Totals = new();

    public static IDisposable Task(string name, object? context = null)
    {
        var stopwatch = Stopwatch.StartNew();
        return Disposable.Create(() => Totals.AddOrUpdate(name, (1, stopwatch.Elapsed), (_, a) => (a.Count + 1, a.Total + stopwatch.Elapsed)));
    }

    public static IDisposable NewTask(string name)
    {
        return Task(name);
    }

    internal static IReadOnlyDictionary<string, (long Count, TimeSpan Total)> GetTotals() => Totals;
}
