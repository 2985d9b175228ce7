namespace Oblatix.ManicTime.Shared.Users;

/// <summary>
/// Where a user comes from, as the legacy user model keeps it: changed in place on a loaded user, then stored.
/// </summary>
public abstract class UserSource
{
    public string Username { get; set; } = "";

    public string? Email { get; set; }

    public bool IsEntraIdSynced { get; set; }

    public string? ActiveDirectoryUpn { get; set; }

    public static UserSource? Create(string userType, string username) => userType switch
    {
        ManicTimeUser.Type => new LocalUserSource { Username = username },
        "Windows" => new WindowsUserSource { Username = username },
        _ => null
    };
}

public class LocalUserSource : UserSource
{
}

public class WindowsUserSource : UserSource
{
}

public class ActiveDirectoryUserSource : WindowsUserSource
{
    public string AuthUsername { get; set; } = "";

    public string ActiveDirectoryUsername { get; set; } = "";
}
