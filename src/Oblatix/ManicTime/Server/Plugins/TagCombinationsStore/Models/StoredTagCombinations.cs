namespace Oblatix.ManicTime.Server.Plugins.TagCombinationsStore.Models;

public class StoredTagCombinations
{
}
