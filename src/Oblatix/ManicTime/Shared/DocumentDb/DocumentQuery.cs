namespace Oblatix.ManicTime.Shared.DocumentDb;

/// <summary>
/// Which documents of a collection a read takes; All is the whole collection.
/// </summary>
public class DocumentQuery
{
    public static DocumentQuery All { get; } = new();
}

public record DocumentMetadata(string Id, DateTime UpdatedUtcTime);
