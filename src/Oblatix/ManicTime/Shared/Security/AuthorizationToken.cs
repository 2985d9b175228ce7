using System.Globalization;
using System.Security;

namespace Oblatix.ManicTime.Shared.Security;

/// <summary>
/// What one user may do: operations by resource (global or team) and resource ids by resource type and operation.
/// </summary>
public class AuthorizationToken
{
    private static readonly IReadOnlySet<Operation> NoOperations = new HashSet<Operation>();

    private readonly IReadOnlyDictionary<ResourceKey, IReadOnlySet<Operation>> _authorizedOperations;
    private readonly IReadOnlyDictionary<ResourceTypeOperation, IReadOnlySet<string>> _authorizedResourceIds;

    public AuthorizationToken(IReadOnlyDictionary<ResourceKey, IReadOnlySet<Operation>> authorizedOperations, IReadOnlyDictionary<ResourceTypeOperation, IReadOnlySet<string>> authorizedResourceIds)
    {
        _authorizedOperations = authorizedOperations;
        _authorizedResourceIds = authorizedResourceIds;
    }

    public static AuthorizationToken NotSet { get; } = new(new Dictionary<ResourceKey, IReadOnlySet<Operation>>(), new Dictionary<ResourceTypeOperation, IReadOnlySet<string>>());

    public bool IsAuthorized(Operation operation) => GetAuthorizedOperations().Contains(operation);

    public void AssertAuthorized(Operation operation)
    {
        if (!IsAuthorized(operation))
        {
            throw new SecurityException("Unauthorized operation: " + operation);
        }
    }

    public IReadOnlySet<Operation> GetAuthorizedOperations()
    {
        return _authorizedOperations.GetValueOrDefault(ResourceKey.Global) ?? NoOperations;
    }

    public IEnumerable<int> GetAuthorizedTeamIds(Operation operation)
    {
        return GetAuthorizedResourceIds(new ResourceTypeOperation(ResourceType.Team, operation)).Select(a => int.Parse(a, CultureInfo.InvariantCulture));
    }

    public IEnumerable<string> GetAuthorizedResourceIds(ResourceTypeOperation resourceTypeOperation)
    {
        return _authorizedResourceIds.GetValueOrDefault(resourceTypeOperation) ?? (IEnumerable<string>)[];
    }
}
