namespace Oblatix.ManicTime.Server.Security;

public interface ISecurityService
{
    Task<SecurityTypes.AddAdministratorResult> AddAdministratorAsync(string username, string? password, bool updatePassword, bool writeToConsole, CancellationToken cancellationToken);
}
