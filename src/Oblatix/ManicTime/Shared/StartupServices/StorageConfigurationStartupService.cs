using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.DocumentDb;
using Microsoft.Extensions.Logging;

namespace Oblatix.ManicTime.Shared.StartupServices;

public class StorageConfigurationStartupService : IStartupService
{
    private readonly GlobalAppSettings _appSettings;
    private readonly DocumentDatabase _documentDatabase;
    private readonly ILogger<StorageConfigurationStartupService> _logger;

    public StorageConfigurationStartupService(GlobalAppSettings appSettings, DocumentDatabase documentDatabase, ILogger<StorageConfigurationStartupService> logger)
    {
        _appSettings = appSettings;
        _documentDatabase = documentDatabase;
        _logger = logger;
    }

    public static string DefaultProviderName { get; set; } = "SQLite";

    public async Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
    {
        var provider = _appSettings.GetSnapshot().Get<string?>("storage.provider") ?? DefaultProviderName;
        if (!string.Equals(provider, "SQLite", StringComparison.OrdinalIgnoreCase))
        {
            _logger.LogError("Unknown storage provider: {Provider}", provider);
            return StartupServiceStartResult.Error;
        }

        await _documentDatabase.CreateAsync(cancellationToken).ConfigureAwait(false);
        _logger.LogInformation("Storage: {Provider} {Path}", provider, _documentDatabase.FilePath);
        return StartupServiceStartResult.Ok;
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        return Task.CompletedTask;
    }
}
