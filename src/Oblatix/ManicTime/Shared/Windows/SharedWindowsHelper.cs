namespace Oblatix.ManicTime.Shared.Windows;

public static class SharedWindowsHelper
{
    /// <summary>
    /// The NetBIOS domain of local accounts: the computer's name.
    /// </summary>
    public static string GetMachineNetBiosDomain() => Environment.MachineName;
}
