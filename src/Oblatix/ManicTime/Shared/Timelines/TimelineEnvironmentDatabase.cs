using Oblatix.ManicTime.Shared.DocumentDb;

namespace Oblatix.ManicTime.Shared.Timelines;

public class TimelineEnvironmentDatabase
{
    public const string CollectionName = "TimelineEnvironments";

    private readonly DocumentDatabase _documentDatabase;

    public TimelineEnvironmentDatabase(DocumentDatabase documentDatabase)
    {
        _documentDatabase = documentDatabase;
    }

    public Task<TimelineEnvironment?> GetAsync(string environmentId, CancellationToken cancellationToken)
    {
        return _documentDatabase.GetAsync<TimelineEnvironment>(CollectionName, environmentId, cancellationToken);
    }

    public Task SaveAsync(TimelineEnvironment environment, CancellationToken cancellationToken)
    {
        return _documentDatabase.SaveAsync(CollectionName, environment.Environment.EnvironmentId, environment, cancellationToken);
    }
}
