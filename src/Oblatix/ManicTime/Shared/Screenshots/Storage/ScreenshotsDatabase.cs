using Oblatix.ManicTime.Shared.DocumentDb;
using Oblatix.ManicTime.Shared.Screenshots.Storage.Entities;

namespace Oblatix.ManicTime.Shared.Screenshots.Storage;

/// <summary>
/// The screenshots documents of the document store, by user and environment.
/// </summary>
public class ScreenshotsDatabase
{
    public const string CollectionName = "Screenshots";

    private readonly DocumentDatabase _documentDatabase;

    public ScreenshotsDatabase(DocumentDatabase documentDatabase)
    {
        _documentDatabase = documentDatabase;
    }

    public Task<ScreenshotsDocument?> GetAsync(string userId, string? environmentId, CancellationToken cancellationToken)
    {
        return _documentDatabase.GetAsync<ScreenshotsDocument>(CollectionName, userId + "/" + environmentId, cancellationToken);
    }

    public Task SaveAsync(ScreenshotsDocument document, CancellationToken cancellationToken)
    {
        return _documentDatabase.SaveAsync(CollectionName, document.UserId + "/" + document.EnvironmentId, document, cancellationToken);
    }
}
