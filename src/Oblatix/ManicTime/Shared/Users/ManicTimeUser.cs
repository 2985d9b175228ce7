namespace Oblatix.ManicTime.Shared.Users;

/// <summary>
/// A ManicTime (username and password) user as a request names it.
/// </summary>
public class ManicTimeUser : IUserSource
{
    public const string Type = "ManicTime";

    public ManicTimeUser(string username)
    {
        Username = username;
    }

    public string UserType => Type;

    public string UserKey => Username.ToLowerInvariant();

    public string Username { get; }

    public string? PasswordResetSecret { get; init; }

    public DateTime? PasswordResetDate { get; init; }

    public string? LockSecret { get; init; }

    public string? Password { get; init; }

    public string? Token { get; init; }

    public string? CookieSecret { get; init; }

    public Task<UserDetails> GetUserDetailsAsync(TimeSpan timeout, CancellationToken cancellationToken)
    {
        return Task.FromResult(new UserDetails(Username, null!));
    }
}
