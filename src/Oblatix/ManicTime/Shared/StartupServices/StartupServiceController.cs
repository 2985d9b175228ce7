using Microsoft.Extensions.Logging;

namespace Oblatix.ManicTime.Shared.StartupServices;

public class StartupServiceController
{
    private readonly IEnumerable<IStartupService> _startupServices;
    private readonly ILogger<StartupServiceController> _logger;
    private readonly List<IStartupService> _started = new();

    public StartupServiceController(IEnumerable<IStartupService> startupServices, ILogger<StartupServiceController> logger)
    {
        _startupServices = startupServices;
        _logger = logger;
    }

    public async Task<StartupServiceStartResult[]> StartAllServicesAsync(CancellationToken cancellationToken)
    {
        var results = new List<StartupServiceStartResult>();
        foreach (var service in _startupServices)
        {
            var result = await service.StartAsync(cancellationToken).ConfigureAwait(false);
            _logger.LogInformation("Startup service {Service}: {Result}", service.GetType().Name, result);
            _started.Add(service);
            results.Add(result);
        }

        return results.ToArray();
    }

    public async Task StopAllServicesAsync(TimeSpan timeout, CancellationToken cancellationToken)
    {
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        cts.CancelAfter(timeout);
        for (var i = _started.Count - 1; i >= 0; i--)
        {
            try
            {
                await _started[i].StopAsync(cts.Token).ConfigureAwait(false);
                _logger.LogInformation("Startup service {Service} stopped", _started[i].GetType().Name);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Startup service {Service} failed to stop", _started[i].GetType().Name);
            }
        }

        _started.Clear();
    }
}
