namespace Oblatix.ManicTime.Shared.Tagging;

public enum TagMode
{
    AllTags,
    NoVirtualTags
}
