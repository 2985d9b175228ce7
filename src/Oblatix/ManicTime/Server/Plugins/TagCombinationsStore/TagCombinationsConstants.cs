namespace Oblatix.ManicTime.Server.Plugins.TagCombinationsStore;

public static class TagCombinationsConstants
{
    public static readonly string StoredTagCombinationListOverrideKey = "storedTagCombinationListOverride";
}
