namespace Oblatix.ManicTime.Shared.Users;

public class UsersAllowedOperationsBuilder
{
    private readonly UserAllowedOperationsBuilder _userAllowedOperationsBuilder;

    public UsersAllowedOperationsBuilder(UserAllowedOperationsBuilder userAllowedOperationsBuilder)
    {
        _userAllowedOperationsBuilder = userAllowedOperationsBuilder;
    }

    public IReadOnlySet<ServerUserOperation> Handle(ServerUser user) => _userAllowedOperationsBuilder.Build(user);
}
