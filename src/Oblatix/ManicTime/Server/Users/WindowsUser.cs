/*
 * Represents a Windows account as a user source, keyed by its security identifier string and
 * carrying its account name. Directory details are read through a function supplied at
 * construction, which runs under a time limit.
 */
using Oblatix.ManicTime.Shared.Users;
using System;
using System.DirectoryServices.AccountManagement;
using System.Runtime.Versioning;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.ManicTime.Server.Users;

[SupportedOSPlatform("windows")]
public class WindowsUser : IUserSource
{
    /// <summary>
    /// WindowsUserFinder supplies one that calls its own GetUserDetailsAsync.
    /// </summary>
    private readonly Func<string, CancellationToken, Task<UserDetails>> _getUserDetailsBySidAsync;

    public string UserType => "Windows";
    public string UserKey { get; }
    public string Username { get; }

    public WindowsUser(
        string securityId,
        string username,
        Func<string, CancellationToken, Task<UserDetails>> getUserDetailsBySidAsync = null)
    {
        UserKey = securityId;
        Username = username;
        _getUserDetailsBySidAsync = getUserDetailsBySidAsync;
    }

    public static WindowsUser Create(WindowsIdentity windowsIdentity, Func<string, CancellationToken, Task<UserDetails>> getUserDetailsBySidAsync = null)
    {
        if (windowsIdentity == null)
        {
            throw new ArgumentNullException(nameof(windowsIdentity));
        }

        if (windowsIdentity.User == null)
        {
            // WindowsIdentity.User is null for an anonymous identity, which has no SID to use as
            // the key.
            throw new ArgumentException("Cannot create anonymous windows user.", nameof(windowsIdentity));
        }
        return new WindowsUser(windowsIdentity.User.ToString(), windowsIdentity.Name, getUserDetailsBySidAsync);
    }

    public async Task<UserDetails> GetUserDetailsAsync(TimeSpan timeout, CancellationToken cancellationToken)
    {
        // The linked source cancels when the caller's token fires or when the timeout elapses,
        // whichever comes first, and is disposed after the lookup completes.
        using (var cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
        {
            cancellationTokenSource.CancelAfter(timeout);
            return await _getUserDetailsBySidAsync(UserKey, cancellationTokenSource.Token);
        }
    }
}
