namespace Oblatix.ManicTime.Shared.Users;

/// <summary>
/// What may be done with a user: nobody deletes, archives or locks themselves; an archived user comes back only while
/// the server is below its licence limit; passwords and locks exist only for ManicTime users with ManicTime sign-in.
/// </summary>
public class UserAllowedOperationsBuilder
{
    private readonly string _authenticationType;
    private readonly int _currentUserId;
    private readonly bool _isFreeServer;

    public UserAllowedOperationsBuilder(string authenticationType, int currentUserId, bool isFreeServer)
    {
        _authenticationType = authenticationType;
        _currentUserId = currentUserId;
        _isFreeServer = isFreeServer;
    }

    public IReadOnlySet<ServerUserOperation> Build(ServerUser user)
    {
        var self = user.UserId == _currentUserId;
        var result = new HashSet<ServerUserOperation> { ServerUserOperation.Edit };
        if (!self)
        {
            result.Add(ServerUserOperation.Delete);
        }

        if (user.ActiveStatus == UserActiveStatus.Archived)
        {
            if (_isFreeServer)
            {
                result.Add(ServerUserOperation.Unarchive);
            }
        }
        else if (!self)
        {
            result.Add(ServerUserOperation.Archive);
        }

        if (_authenticationType == ManicTimeUser.Type && user.UserType == ManicTimeUser.Type)
        {
            result.Add(ServerUserOperation.ResetPassword);
            if (user.LockSecret != null)
            {
                result.Add(ServerUserOperation.Unlock);
            }
            else if (!self)
            {
                result.Add(ServerUserOperation.Lock);
            }
        }

        return result;
    }
}
