namespace Oblatix.ManicTime.Shared.Users;

public static class UserTypeAndKey
{
    public static string Format(string userType, string userKey) => userType + ":" + userKey;
}
