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
}
