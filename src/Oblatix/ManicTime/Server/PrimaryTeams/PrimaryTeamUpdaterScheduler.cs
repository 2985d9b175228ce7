using Microsoft.Extensions.Logging;

namespace Oblatix.ManicTime.Server.PrimaryTeams;

/// <summary>
/// Runs the primary team update once after a delay; a new schedule replaces a pending one.
/// </summary>
public class PrimaryTeamUpdaterScheduler
{
    private readonly PrimaryTeamUpdater _primaryTeamUpdater;
    private readonly ILogger<PrimaryTeamUpdaterScheduler> _logger;
    private readonly SemaphoreSlim _runLock = new(1, 1);
    private readonly object _syncRoot = new();
    private CancellationTokenSource? _pending;
    private Task _runs = Task.CompletedTask;
    private bool _stopped;

    public PrimaryTeamUpdaterScheduler(PrimaryTeamUpdater primaryTeamUpdater, ILogger<PrimaryTeamUpdaterScheduler> logger)
    {
        _primaryTeamUpdater = primaryTeamUpdater;
        _logger = logger;
    }

    public void Schedule(TimeSpan delay)
    {
        lock (_syncRoot)
        {
            if (_stopped)
            {
                return;
            }

            _pending?.Cancel();
            var pending = _pending = new CancellationTokenSource();
            _runs = Task.WhenAll(_runs, RunAsync(delay, pending.Token));
        }
    }

    public async Task StopAsync()
    {
        Task runs;
        lock (_syncRoot)
        {
            _stopped = true;
            _pending?.Cancel();
            runs = _runs;
        }

        await runs.ConfigureAwait(false);
    }

    private async Task RunAsync(TimeSpan delay, CancellationToken cancellationToken)
    {
        try
        {
            await Task.Delay(delay, cancellationToken).ConfigureAwait(false);
            await _runLock.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                await _primaryTeamUpdater.UpdateAsync(cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                _runLock.Release();
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Primary team update failed");
        }
    }
}
