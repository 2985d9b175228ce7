using Oblatix.ManicTime.Server.Security.ServerRoles;
using Oblatix.ManicTime.Shared.ConsoleWriting;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Security;

public class SecurityService : ISecurityService
{
    private readonly IUserDatabase _userDatabase;
    private readonly ServerRoleDatabase _roleDatabase;
    private readonly PasswordHasher _passwordHasher;
    private readonly TokenGenerator _tokenGenerator;

    public SecurityService(IUserDatabase userDatabase, ServerRoleDatabase roleDatabase, PasswordHasher passwordHasher, TokenGenerator tokenGenerator)
    {
        _userDatabase = userDatabase;
        _roleDatabase = roleDatabase;
        _passwordHasher = passwordHasher;
        _tokenGenerator = tokenGenerator;
    }

    public async Task<SecurityTypes.AddAdministratorResult> AddAdministratorAsync(string username, string? password, bool updatePassword, bool writeToConsole, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(username))
        {
            Report(writeToConsole, "Administrator not added: no username.");
            return SecurityTypes.AddAdministratorResult.Failed;
        }

        var source = new ManicTimeUser(username);
        var existing = (await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(source.UserType, source.UserKey), cancellationToken).ConfigureAwait(false)).SingleOrDefault();
        if (existing == null && string.IsNullOrEmpty(password))
        {
            Report(writeToConsole, $"Administrator {username} not added: no password.");
            return SecurityTypes.AddAdministratorResult.Failed;
        }

        var user = existing ?? ServerUser.CreateNew(source.UserType, source.UserKey, username, username, null);
        if (existing == null || (updatePassword && !string.IsNullOrEmpty(password)))
        {
            user = user.ResetPasswordHard(_passwordHasher.HashPassword(password!), TripleDesCipher.Encrypt(_tokenGenerator.Generate()), TripleDesCipher.Encrypt(_tokenGenerator.Generate()));
        }

        user = await _userDatabase.SaveAsync(user, cancellationToken).ConfigureAwait(false);

        var administrators = (await _roleDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false)).Single(a => a.RoleId == ServerRoleDatabase.AdministratorsRoleId);
        if (!administrators.UserIds.Contains(user.UserId))
        {
            await _roleDatabase.SaveAsync(administrators with { UserIds = [.. administrators.UserIds, user.UserId] }, cancellationToken).ConfigureAwait(false);
        }

        Report(writeToConsole, existing == null ? $"Administrator {username} added." : $"Administrator {username} updated.");
        return existing == null ? SecurityTypes.AddAdministratorResult.UserAdded : SecurityTypes.AddAdministratorResult.UserUpdated;
    }

    private static void Report(bool writeToConsole, string message)
    {
        if (writeToConsole)
        {
            ConsoleWriter.Info(message);
        }
    }
}
