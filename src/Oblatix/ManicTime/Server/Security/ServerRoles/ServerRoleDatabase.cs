using Oblatix.ManicTime.Shared.DocumentDb;
using Oblatix.ManicTime.Shared.Security;

namespace Oblatix.ManicTime.Server.Security.ServerRoles;

/// <summary>
/// The roles collection of the document store, with the built-in administrators role that holds every operation.
/// </summary>
public class ServerRoleDatabase
{
    public const string CollectionName = "ServerRoles";
    public const string AdministratorsRoleId = "administrators";

    private readonly DocumentDatabase _documentDatabase;

    public ServerRoleDatabase(DocumentDatabase documentDatabase)
    {
        _documentDatabase = documentDatabase;
    }

    public event Action? Saved;

    public async Task<ServerRole[]> GetAllAsync(CancellationToken cancellationToken)
    {
        var roles = await _documentDatabase.GetAllAsync<ServerRole>(CollectionName, cancellationToken).ConfigureAwait(false);
        return roles.Any(a => a.RoleId == AdministratorsRoleId)
            ? roles.Select(a => a.RoleId == AdministratorsRoleId ? a with { Operations = Enum.GetValues<Operation>() } : a).ToArray()
            : roles.Append(new ServerRole(AdministratorsRoleId, "Administrators", [], Enum.GetValues<Operation>())).ToArray();
    }

    public async Task SaveAsync(ServerRole role, CancellationToken cancellationToken)
    {
        await _documentDatabase.SaveAsync(CollectionName, role.RoleId, role, cancellationToken).ConfigureAwait(false);
        Saved?.Invoke();
    }
}
