namespace Oblatix.ManicTime.Shared.Security;

public enum ResourceType
{
    Global,
    Team
}
