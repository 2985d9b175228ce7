/*
 * Queries Windows Active Directory for the current forest's domain names, for a domain's security
 * groups, and for one group by SID with its users optional. Each method opens and disposes its own
 * profiler task and directory objects, so calls share no state.
 */
using System.Runtime.Versioning;
using System.Security.Principal;
using Oblatix.ManicTime.Shared.Profiling;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices.ActiveDirectory;
using Autofac;
using Domain = System.DirectoryServices.ActiveDirectory.Domain;

namespace Oblatix.ManicTime.Server.ActiveDirectory;

[SupportedOSPlatform("windows")]
public class WindowsActiveDirectoryApi : IActiveDirectoryApi
{
    public IEnumerable<ActiveDirectoryDomain> GetDomains()
    {
        using var _ = Profiler.Task($"{nameof(WindowsActiveDirectoryApi)}.{nameof(GetDomains)}");
        // Because this is an iterator, the forest and profiler task stay open until enumeration
        // ends or the enumerator is disposed.
        using var forest = Forest.GetCurrentForest();
        foreach (Domain domain in forest.Domains)
            yield return new ActiveDirectoryDomain(domain.Name);
    }

    public IEnumerable<ActiveDirectoryGroup> GetGroups(string domainName)
    {
        using var _ = Profiler.Task($"{nameof(WindowsActiveDirectoryApi)}.{nameof(GetGroups)}");
        using var domain = new PrincipalContext(ContextType.Domain, domainName);
        // A blank group acts as the search template, so the searcher matches every group in the
        // domain.
        using var computer = new GroupPrincipal(domain);
        using var searcher = new PrincipalSearcher(computer);

        // Groups whose IsSecurityGroup is false or null are skipped.
        foreach (var principal in searcher.FindAll().OfType<GroupPrincipal>().Where(a => a.IsSecurityGroup == true))
            yield return new ActiveDirectoryGroup(principal.Sid.ToString(), principal.Name, null);
    }

    public ActiveDirectoryGroup? GetGroup(string domainName, string groupSid, bool includeUsers)
    {
        using var _ = Profiler.Task($"{nameof(WindowsActiveDirectoryApi)}.{nameof(GetGroup)} ({includeUsers})");
        using var context = new PrincipalContext(ContextType.Domain, domainName);
        using var group = GroupPrincipal.FindByIdentity(context, IdentityType.Sid, groupSid);
        if (group == null)
            return null;

        return new ActiveDirectoryGroup(
            group.Sid.ToString(),
            group.Name,
            includeUsers
                ? group.GetMembers(true).OfType<UserPrincipal>().Select(a =>
                        new ActiveDirectoryUser(a.Sid.ToString(), a.Name, a.UserPrincipalName))
                    .ToArray()
                : null
        );
    }
}
