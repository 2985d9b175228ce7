namespace Oblatix.ManicTime.Shared.Users;

public class UserContext
{
    public UserContext(ServerUser user)
    {
        User = user;
    }

    public ServerUser User { get; }
}
