namespace Oblatix.ManicTime.Shared.Security;

public record ResourceKey(ResourceType Type, string? Id)
{
    public static ResourceKey Global { get; } = new(ResourceType.Global, null);

    public static ResourceKey Team(int teamId) => new(ResourceType.Team, teamId.ToString(System.Globalization.CultureInfo.InvariantCulture));
}
