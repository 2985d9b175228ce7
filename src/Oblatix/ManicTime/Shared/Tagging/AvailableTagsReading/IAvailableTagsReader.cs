namespace Oblatix.ManicTime.Shared.Tagging.AvailableTagsReading;

public interface IAvailableTagsReader
{
    Task<AvailableTags> GetAsync(int? userId, bool includeExternalSources, CancellationToken cancellationToken);
}
