using Newtonsoft.Json;
using Oblatix.ManicTime.Server.Workplaces.Rules.Users;

namespace Oblatix.ManicTime.Shared.Users;

/// <summary>
/// A user as stored. Every change returns a changed copy that <see cref="IUserDatabase.SaveAsync"/> stores.
/// </summary>
public record ServerUser
{
    public int UserId { get; init; }

    public string UserType { get; init; } = "";

    public string UserKey { get; init; } = "";

    public string Username { get; init; } = "";

    public string Name { get; init; } = "";

    [JsonIgnore]
    public string DisplayName => Name;

    public string? Email { get; init; }

    public string Password { get; init; } = "";

    public string? Token { get; init; }

    public string? CookieSecret { get; init; }

    public string? LockSecret { get; init; }

    public string? PasswordResetSecret { get; init; }

    public DateTime? PasswordResetDate { get; init; }

    public string? MailError { get; init; }

    public int? PrimaryTeamId { get; init; }

    public UserActiveStatus ActiveStatus { get; init; }

    public bool Deleted { get; init; }

    [JsonIgnore]
    public int Id => UserId;

    [JsonIgnore]
    public bool IsLocked => LockSecret != null;

    [JsonProperty(TypeNameHandling = TypeNameHandling.Auto)]
    public UserSource UserSource { get; init; } = null!;

    public Dictionary<string, string> CustomData { get; init; } = new();

    /// <summary>
    /// Moves the manager that Active Directory gave into the user's custom workplaces.
    /// </summary>
    public void MigrateManagerDataToUserCustomWorkplaces()
    {
        if (CustomData.Remove(AssignmentUpdaterBase.ManagerKey, out var manager))
        {
            CustomData[AssignmentUpdaterBase.CustomWorkplacesManagerKey] = manager;
        }
    }

    public static ServerUser CreateNew(string userType, string userKey, string username, string name, string? email)
    {
        return new ServerUser { UserType = userType, UserKey = userKey, Username = username, Name = name, Email = email, UserSource = UserSource.Create(userType, username)! };
    }

    public ServerUser Delete() => this with { Deleted = true };

    public ServerUser Archive() => this with { ActiveStatus = UserActiveStatus.Archived };

    public ServerUser Update(string username, string displayName, string userKey, string? email = null)
    {
        return this with { Username = username, Name = displayName, UserKey = userKey, Email = email ?? Email };
    }

    public ServerUser ForgetPassword(string encryptedPasswordResetSecret, DateTime passwordResetDate)
    {
        return this with { PasswordResetSecret = encryptedPasswordResetSecret, PasswordResetDate = passwordResetDate };
    }

    public ServerUser Lock(string encryptedLockSecret) => this with { LockSecret = encryptedLockSecret };

    public ServerUser Unlock(string passwordHash, string encryptedToken, string encryptedCookieSecret)
    {
        return SetCredentials(passwordHash, encryptedToken, encryptedCookieSecret) with { LockSecret = null };
    }

    public ServerUser ResetPassword(string passwordHash, string encryptedToken, string encryptedCookieSecret)
    {
        return SetCredentials(passwordHash, encryptedToken, encryptedCookieSecret).RemoveResetPassword();
    }

    public ServerUser ResetPasswordHard(string passwordHash, string encryptedToken, string encryptedCookieSecret)
    {
        return ResetPassword(passwordHash, encryptedToken, encryptedCookieSecret) with { LockSecret = null };
    }

    public ServerUser RemoveResetPassword() => this with { PasswordResetSecret = null, PasswordResetDate = null };

    public ServerUser SetMailError(string? mailError) => this with { MailError = mailError };

    public ServerUser SetPrimaryTeamId(int? primaryTeamId) => this with { PrimaryTeamId = primaryTeamId };

    private ServerUser SetCredentials(string passwordHash, string encryptedToken, string encryptedCookieSecret)
    {
        return this with { Password = passwordHash, Token = encryptedToken, CookieSecret = encryptedCookieSecret };
    }
}
