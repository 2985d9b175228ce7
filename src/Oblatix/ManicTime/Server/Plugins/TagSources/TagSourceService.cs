using System.Runtime.CompilerServices;
using Oblatix.ManicTime.Server.Plugins.TagCombinationsStore;
using Oblatix.ManicTime.Shared.Security;

namespace Oblatix.ManicTime.Server.Plugins.TagSources;

/// <summary>
/// The tag combinations of external sources for the current user: the ones stored for that user.
/// </summary>
public class TagSourceService
{
    private readonly IUserAccessor _userAccessor;
    private readonly TagCombinationListDatabase _tagCombinationListDatabase;

    public TagSourceService(IUserAccessor userAccessor, TagCombinationListDatabase tagCombinationListDatabase)
    {
        _userAccessor = userAccessor;
        _tagCombinationListDatabase = tagCombinationListDatabase;
    }

    public async IAsyncEnumerable<TagCombination> GetTagCombinationsAsync([EnumeratorCancellation] CancellationToken cancellationToken)
    {
        var stored = await _tagCombinationListDatabase.GetAsync(_userAccessor.User.UserId, cancellationToken).ConfigureAwait(false);
        foreach (var tagCombination in stored?.TagCombinations ?? [])
        {
            yield return tagCombination;
        }
    }
}
