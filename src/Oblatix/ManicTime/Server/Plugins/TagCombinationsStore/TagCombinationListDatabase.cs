using System.Globalization;
using Oblatix.ManicTime.Server.Plugins.TagCombinationsStore.Models;
using Oblatix.ManicTime.Shared.DocumentDb;

namespace Oblatix.ManicTime.Server.Plugins.TagCombinationsStore;

/// <summary>
/// Each user's stored tag combinations, in the document store.
/// </summary>
public class TagCombinationListDatabase
{
    public const string CollectionName = "TagCombinationLists";

    private readonly DocumentDatabase _documentDatabase;

    public TagCombinationListDatabase(DocumentDatabase documentDatabase)
    {
        _documentDatabase = documentDatabase;
    }

    public Task<StoredTagCombinations?> GetAsync(int userId, CancellationToken cancellationToken)
    {
        return _documentDatabase.GetAsync<StoredTagCombinations>(CollectionName, userId.ToString(CultureInfo.InvariantCulture), cancellationToken);
    }

    public Task SaveAsync(int userId, StoredTagCombinations tagCombinations, CancellationToken cancellationToken)
    {
        return _documentDatabase.SaveAsync(CollectionName, userId.ToString(CultureInfo.InvariantCulture), tagCombinations, cancellationToken);
    }
}
