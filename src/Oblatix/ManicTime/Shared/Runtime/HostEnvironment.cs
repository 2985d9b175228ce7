namespace Oblatix.ManicTime.Shared.Runtime;

public static class HostEnvironment
{
    public static string Type =>
        OperatingSystem.IsWindows() && !Environment.UserInteractive ? "WindowsService"
        : Environment.GetEnvironmentVariable("DOTNET_RUNNING_IN_CONTAINER") == "true" ? "Container"
        : "Console";
}
