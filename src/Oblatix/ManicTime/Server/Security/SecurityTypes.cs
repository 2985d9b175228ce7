namespace Oblatix.ManicTime.Server.Security;

public static class SecurityTypes
{
    public enum AddAdministratorResult
    {
        Failed = 0,
        UserAdded = 1,
        UserUpdated = 2
    }
}
