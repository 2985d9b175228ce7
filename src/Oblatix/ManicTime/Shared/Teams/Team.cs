namespace Oblatix.ManicTime.Shared.Teams;

public record Team(int TeamId, string Name, IReadOnlyList<TeamMember> Members);
