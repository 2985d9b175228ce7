namespace Oblatix.ManicTime.Shared.Users;

public record UserDatabaseQuery
{
    public static UserDatabaseQuery All { get; } = new();

    public bool IncludeArchived { get; init; } = true;

    public bool IncludeMarkedAsDeleted { get; init; }

    public int[]? UserIds { get; init; }

    public (string UserType, string UserKey)? UserTypeAndKey { get; init; }

    public UserDatabaseQuery WithUserIds(params int[] userIds) => this with { UserIds = userIds };

    public UserDatabaseQuery WithUserId(int userId) => WithUserIds(userId);

    public UserDatabaseQuery WithUserTypeAndKey(string userType, string userKey) => this with { UserTypeAndKey = (userType, userKey) };

    public bool Matches(ServerUser user)
    {
        return (IncludeArchived || user.ActiveStatus != UserActiveStatus.Archived)
               && (IncludeMarkedAsDeleted || !user.Deleted)
               && (UserIds == null || UserIds.Contains(user.UserId))
               && (UserTypeAndKey == null || (user.UserType == UserTypeAndKey.Value.UserType && user.UserKey == UserTypeAndKey.Value.UserKey));
    }
}
