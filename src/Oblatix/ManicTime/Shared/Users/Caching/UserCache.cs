namespace Oblatix.ManicTime.Shared.Users.Caching;

public class UserCache
{
    private readonly IUserDatabase _userDatabase;

    public UserCache(IUserDatabase userDatabase)
    {
        _userDatabase = userDatabase;
    }

    public ServerUser? GetByAccessToken(string encryptedAccessToken)
    {
        var users = _userDatabase.GetAsync(UserDatabaseQuery.All).GetAwaiter().GetResult();
        return users.FirstOrDefault(a => a.Token == encryptedAccessToken);
    }
}
