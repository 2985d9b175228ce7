namespace Oblatix.ManicTime.Shared.Timelines.ChangeLogs;

/// <summary>
/// A change of a timeline entity; legacy ids map to the entity ids it assigned.
/// </summary>
public class Change
{
    public Change(int entityId)
    {
        EntityId = entityId;
    }

    public int EntityId { get; }
}
