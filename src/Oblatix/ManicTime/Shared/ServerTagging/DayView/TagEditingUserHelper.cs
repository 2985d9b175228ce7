using Oblatix.ManicTime.Shared.Security;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Shared.ServerTagging.DayView;

public class TagEditingUserHelper
{
    private readonly IUserAccessor _userAccessor;
    private readonly IUserDatabase _userDatabase;

    public TagEditingUserHelper(IUserAccessor userAccessor, IUserDatabase userDatabase)
    {
        _userAccessor = userAccessor;
        _userDatabase = userDatabase;
    }

    /// <summary>
    /// The user whose tags are edited: the one asked for, or the current user.
    /// </summary>
    public async Task<ServerUser> GetUserForTagEditingAsync(int? userId, CancellationToken cancellationToken)
    {
        if (userId == null)
        {
            return _userAccessor.User ?? throw new System.Security.SecurityException("No current user.");
        }

        var users = await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserId(userId.Value), cancellationToken).ConfigureAwait(false);
        return users.SingleOrDefault() ?? throw new NotFoundException($"User {userId} not found!");
    }
}
