namespace Oblatix.ManicTime.Shared.Teams;

/// <summary>
/// A member of a team: a user, or one of the user's environments (computers) only.
/// </summary>
public record TeamMember(int UserId, string? EnvironmentId = null);
