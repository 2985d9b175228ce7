/*
 * Finds Windows accounts by name or SID and turns them into WindowsUser objects. It also reads
 * directory details such as display name, email, manager and UPN through
 * System.DirectoryServices.AccountManagement. Lookups by SID try the local machine first and then
 * the domain. Any WindowsUser this class creates calls back into this class for its details.
 */
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.Users;
using Oblatix.ManicTime.Shared.Windows;
using System;
using System.DirectoryServices.AccountManagement;
using System.Reactive.Disposables;
using System.Runtime.Versioning;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.ManicTime.Server.Users;

public class WindowsUserFinder : IWindowsUserFinder
{
    [SupportedOSPlatform("windows")]
    public WindowsUser Find(string username)
    {
        // A bare name such as "jdoe" gets the machine's NetBIOS domain prefix, while "DOMAIN\jdoe"
        // or "jdoe@corp" is used as given.
        var usernameWithDomain = username.Contains('\\') || username.Contains('@')
            ? username
            : SharedWindowsHelper.GetMachineNetBiosDomain() + "\\" + username;

        var account = new NTAccount(usernameWithDomain);

        try
        {
            return FindByIdentityReference(account.Translate(typeof(SecurityIdentifier)));
        }
        catch (SystemException)
        {
            return null;
        }
    }

    [SupportedOSPlatform("windows")]
    public WindowsUser FindBySecurityId(string securityIdentifier)
    {
        // A malformed SID string throws from the SecurityIdentifier constructor, which is not
        // caught here.
        return FindByIdentityReference(new SecurityIdentifier(securityIdentifier));
    }

    [SupportedOSPlatform("windows")]
    public Task<UserDetails> GetUserDetailsAsync(string securityIdentifier, CancellationToken cancellationToken)
    {
        return Task.Run(() =>
        {
            try
            {
                // The first context that returns a non-null name wins, so a local account takes
                // precedence over a domain account.
                var contextTypes = new[] { ContextType.Machine, ContextType.Domain };
                foreach (var contextType in contextTypes)
                {
                    // The lookup does not take the token, so cancellation is checked before and
                    // after each call.
                    cancellationToken.ThrowIfCancellationRequested();
                    var details = GetUserDetails(securityIdentifier, contextType);
                    cancellationToken.ThrowIfCancellationRequested();
                    if (details?.Name != null)
                    {
                        return details;
                    }
                }
            }
            catch (Exception exception) when (exception is not OperationCanceledException)
            {
                ApplicationLog.WriteError(exception);
            }

            return null;
        }, cancellationToken);
    }

    [SupportedOSPlatform("windows")]
    public Dictionary<string, UserDetails> GetUserDetails(string[] usernames)
    {
        // Keys ignore case, and names that are not found or not backed by a DirectoryEntry are
        // left out.
        var result = new Dictionary<string, UserDetails>(StringComparer.OrdinalIgnoreCase);
        using var context = new PrincipalContext(ContextType.Domain);
        foreach (var username in usernames)
        {
            using var principal = UserPrincipal.FindByIdentity(context, username);
            if (principal?.GetUnderlyingObject() is System.DirectoryServices.DirectoryEntry entry)
            {
                // The display name falls back to the principal name, and the account counts as
                // Entra ID synced whenever msDS-ExternalDirectoryObjectId has a value.
                result[username] = new UserDetails(principal.DisplayName ?? principal.Name, principal.EmailAddress)
                {
                    Manager = entry.Properties["manager"].Value as string,
                    IsEntraIdSynced = entry.Properties["msDS-ExternalDirectoryObjectId"].Value != null,
                    Upn = principal.UserPrincipalName
                };
            }
        }

        return result;
    }

    [SupportedOSPlatform("windows")]
    public Dictionary<string, string> GetUsersWithDuplicateSamAccountName(string? domain = null)
    {
        // A null domain makes PrincipalContext use the current domain.
        using var context = new PrincipalContext(ContextType.Domain, domain);
        using var filter = new UserPrincipal(context);
        using var searcher = new PrincipalSearcher(filter);
        var users = searcher.FindAll().OfType<UserPrincipal>().ToArray();
        // Every found principal is disposed when the method returns, after the dictionary has been
        // built.
        using var usersDisposable = new CompositeDisposable(users);
        // Users lacking either name are skipped; for example, "jdoe" and "JDOE" fall in one group
        // of two, which maps "jdoe" to the first one's UPN.
        return users
            .Where(a => a.SamAccountName != null && a.UserPrincipalName != null)
            .GroupBy(a => a.SamAccountName, StringComparer.OrdinalIgnoreCase)
            .Where(a => a.Count() > 1)
            .ToDictionary(a => a.Key, a => a.First().UserPrincipalName);
    }

    [SupportedOSPlatform("windows")]
    private UserDetails GetUserDetails(string identity, ContextType contextType)
    {
        try
        {
            using (var principalContext = new PrincipalContext(contextType))
            {
                using var userPrincipal = UserPrincipal.FindByIdentity(principalContext, identity);
                if (userPrincipal != null)
                {
                    return new UserDetails(
                        userPrincipal.DisplayName ?? userPrincipal.Name,
                        userPrincipal.EmailAddress);
                }
            }
        }
        catch (Exception exception)
        {
            ApplicationLog.WriteError(exception);
        }

        return null;
    }

    [SupportedOSPlatform("windows")]
    private WindowsUser FindByIdentityReference(IdentityReference securityIdentifier)
    {
        try
        {
            // An unmapped SID throws IdentityNotMappedException, which turns into null.
            var identityReference = securityIdentifier.Translate(typeof(NTAccount));
            return new WindowsUser(securityIdentifier.ToString(), identityReference.Value,
                (string s, CancellationToken ct) => GetUserDetailsAsync(s, ct));
        }
        catch (IdentityNotMappedException)
        {
            return null;
        }
    }
}
