using System.Reflection;

namespace Oblatix.ManicTime.Shared.SystemInformation;

public class SystemInfo
{
    public static SystemInfo Current { get; } = new();

    public string ApplicationVersionString { get; } = typeof(SystemInfo).Assembly.GetName().Version!.ToString(3);
}
