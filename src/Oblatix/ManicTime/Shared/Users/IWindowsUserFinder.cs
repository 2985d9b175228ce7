using Oblatix.ManicTime.Server.Users;

namespace Oblatix.ManicTime.Shared.Users;

/// <summary>
/// Windows accounts (local and Active Directory); used only on Windows.
/// </summary>
public interface IWindowsUserFinder
{
    WindowsUser Find(string username);

    WindowsUser FindBySecurityId(string securityIdentifier);

    Dictionary<string, UserDetails> GetUserDetails(string[] usernames);

    Dictionary<string, string> GetUsersWithDuplicateSamAccountName(string? domain = null);
}
