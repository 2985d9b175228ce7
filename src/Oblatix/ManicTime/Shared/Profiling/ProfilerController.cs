using System.Globalization;
using Oblatix.ManicTime.Shared.Logging;

namespace Oblatix.ManicTime.Shared.Profiling;

public static class ProfilerController
{
    public static void Stop(Func<TimeSpan> getAppTime)
    {
        foreach (var (name, (count, total)) in Profiler.GetTotals().OrderByDescending(a => a.Value.Total))
        {
            ApplicationLog.WriteInfo(string.Format(CultureInfo.InvariantCulture, "Profiler: {0}: {1} calls, {2:F1} ms", name, count, total.TotalMilliseconds));
        }

        ApplicationLog.WriteInfo("Uptime: " + getAppTime().ToString("c", CultureInfo.InvariantCulture));
    }
}
