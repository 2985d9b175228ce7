using System.Collections.Generic;

namespace Oblatix.ManicTime.Server.ActiveDirectory
{
	public interface IActiveDirectoryApi
	{
		IEnumerable<ActiveDirectoryDomain> GetDomains();

		IEnumerable<ActiveDirectoryGroup> GetGroups(string domainName);

		ActiveDirectoryGroup GetGroup(string domainName, string groupSid, bool includeUsers);
	}
}
