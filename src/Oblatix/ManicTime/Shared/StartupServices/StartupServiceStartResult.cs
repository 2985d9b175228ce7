namespace Oblatix.ManicTime.Shared.StartupServices;

public enum StartupServiceStartResult
{
    Ok,
    Complete,
    Error
}
