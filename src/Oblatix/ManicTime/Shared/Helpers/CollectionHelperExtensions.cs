namespace Oblatix.ManicTime.Shared.Helpers;

public static class CollectionHelperExtensions
{
    public static void RemoveRange<T>(this List<T> list, IEnumerable<T> items)
    {
        foreach (var item in items)
        {
            list.Remove(item);
        }
    }
}
