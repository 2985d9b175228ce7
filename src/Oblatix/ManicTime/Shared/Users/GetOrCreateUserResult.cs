namespace Oblatix.ManicTime.Shared.Users;

public class GetOrCreateUserResult
{
    public GetOrCreateUserResult(ServerUser serverUser, bool existed)
    {
        ServerUser = serverUser;
        Existed = existed;
    }

    public ServerUser ServerUser { get; }

    public bool Existed { get; }
}
