namespace Oblatix.ManicTime.Shared.Timelines.ChangeLogs;

/// <summary>
/// The field values of one timeline entity, in order.
/// </summary>
public class EntityValues
{
    private EntityValues(IReadOnlyList<KeyValuePair<string, object>> values)
    {
        Values = values;
    }

    public IReadOnlyList<KeyValuePair<string, object>> Values { get; }

    public static EntityValues CreateNonNullValues(params KeyValuePair<string, object>[] values)
    {
        return new EntityValues(values.Where(a => a.Value != null).ToArray());
    }
}
