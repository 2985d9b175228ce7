using Oblatix.ManicTime.Shared.Security;

namespace Oblatix.ManicTime.Server.Security.ServerRoles;

/// <summary>
/// A role: its users get its operations, on the whole server or, with a team, on that team.
/// </summary>
public record ServerRole(string RoleId, string Name, int[] UserIds, Operation[] Operations, int? TeamId = null);
