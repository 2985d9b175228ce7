namespace Oblatix.ManicTime.Shared.Users;

public class UserDetails
{
    public UserDetails(string name, string email)
    {
        Name = name;
        Email = email;
    }

    public string Name { get; }

    public string Email { get; }

    public string? Manager { get; init; }

    public bool? IsEntraIdSynced { get; init; }

    public string? Upn { get; init; }
}
