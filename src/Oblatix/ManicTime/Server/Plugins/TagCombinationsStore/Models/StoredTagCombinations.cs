using Oblatix.ManicTime.Server.Plugins.TagSources;

namespace Oblatix.ManicTime.Server.Plugins.TagCombinationsStore.Models;

public class StoredTagCombinations
{
    public TagCombination[] TagCombinations { get; set; } = [];
}
