using System.Reactive.Disposables;

namespace Oblatix.ManicTime.Shared.AsyncHelpers;

/// <summary>
/// One async lock per key.
/// </summary>
public class AsyncLockWithKey
{
    private readonly bool _removeWhenReleased;
    private readonly Dictionary<string, (SemaphoreSlim Semaphore, int Users)> _locks = new();

    public AsyncLockWithKey(bool removeWhenReleased)
    {
        _removeWhenReleased = removeWhenReleased;
    }

    public Task<IDisposable> LockAsync(string key, CancellationToken cancellationToken)
    {
        return LockAsync(key, Timeout.InfiniteTimeSpan, cancellationToken);
    }

    public async Task<IDisposable> LockAsync(string key, TimeSpan timeout, CancellationToken cancellationToken)
    {
        SemaphoreSlim semaphore;
        lock (_locks)
        {
            var entry = _locks.TryGetValue(key, out var found) ? found : (Semaphore: new SemaphoreSlim(1, 1), Users: 0);
            _locks[key] = (entry.Semaphore, entry.Users + 1);
            semaphore = entry.Semaphore;
        }

        try
        {
            if (!await semaphore.WaitAsync(timeout, cancellationToken).ConfigureAwait(false))
            {
                throw new TimeoutException($"Lock {key} not acquired in {timeout}.");
            }
        }
        catch
        {
            Leave(key);
            throw;
        }

        return Disposable.Create(() =>
        {
            semaphore.Release();
            Leave(key);
        });
    }

    private void Leave(string key)
    {
        lock (_locks)
        {
            var entry = _locks[key];
            if (entry.Users == 1 && _removeWhenReleased)
            {
                _locks.Remove(key);
            }
            else
            {
                _locks[key] = (entry.Semaphore, entry.Users - 1);
            }
        }
    }
}
