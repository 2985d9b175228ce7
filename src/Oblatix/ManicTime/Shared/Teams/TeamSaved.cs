namespace Oblatix.ManicTime.Shared.Teams;

public record TeamSaved(Team Team);
