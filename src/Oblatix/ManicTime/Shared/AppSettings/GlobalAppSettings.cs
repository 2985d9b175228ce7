using System.Reactive.Disposables;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Oblatix.ManicTime.Shared.Json;

namespace Oblatix.ManicTime.Shared.AppSettings;

/// <summary>
/// The server's settings: one JSON object read from the settings file, overridden by the values
/// that updaters committed to &lt;dataDir&gt;/ServerSettings.json. There are no tenants: every scope is the global one.
/// </summary>
public class GlobalAppSettings
{
    private const string OverrideFileName = "ServerSettings.json";

    private readonly SemaphoreSlim _updateLock = new(1, 1);
    private readonly List<Action<IGlobalAppSettingsSnapshot>> _subscribers = new();
    private readonly string _overrideFilePath;
    private readonly JObject _fileSettings;
    private JObject _overrides;
    private JObject _current;

    public GlobalAppSettings(string settingsFilePath)
    {
        var settingsDir = Path.GetDirectoryName(Path.GetFullPath(settingsFilePath))!;
        _fileSettings = JObject.Parse(File.ReadAllText(settingsFilePath));
        _fileSettings["dataDir"] = Path.GetFullPath(Path.Combine(settingsDir, (string?)_fileSettings["dataDir"] ?? "Data"));
        _fileSettings["logsDir"] = Path.GetFullPath(Path.Combine(settingsDir, (string?)_fileSettings["logsDir"] ?? "Logs"));
        _overrideFilePath = Path.Combine((string)_fileSettings["dataDir"]!, OverrideFileName);
        _overrides = File.Exists(_overrideFilePath) ? JObject.Parse(File.ReadAllText(_overrideFilePath)) : new JObject();
        _current = Merge(_fileSettings, _overrides);
    }

    public IGlobalAppSettingsSnapshot GetSnapshot(object? scope = null, bool unused = false)
    {
        return new Snapshot(_current);
    }

    public IGlobalAppSettingsSnapshot GetSnapshotForGlobalScope(object? scope, bool unused)
    {
        return GetSnapshot(scope, unused);
    }

    public Task<IGlobalAppSettingsUpdater> GetUpdaterAsync()
    {
        return GetUpdaterForGlobalScopeAsync();
    }

    public async Task<IGlobalAppSettingsUpdater> GetUpdaterForGlobalScopeAsync(CancellationToken cancellationToken = default)
    {
        await _updateLock.WaitAsync(cancellationToken).ConfigureAwait(false);
        return new Updater(this, (JObject)_overrides.DeepClone());
    }

    public IDisposable Subscribe(Action<IGlobalAppSettingsSnapshot> onNext)
    {
        lock (_subscribers)
        {
            _subscribers.Add(onNext);
        }

        return Disposable.Create(() =>
        {
            lock (_subscribers)
            {
                _subscribers.Remove(onNext);
            }
        });
    }

    private async Task CommitAsync(JObject overrides, CancellationToken cancellationToken)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_overrideFilePath)!);
        await File.WriteAllTextAsync(_overrideFilePath, overrides.ToString(Formatting.Indented), cancellationToken).ConfigureAwait(false);
        _overrides = overrides;
        _current = Merge(_fileSettings, overrides);

        Action<IGlobalAppSettingsSnapshot>[] subscribers;
        lock (_subscribers)
        {
            subscribers = _subscribers.ToArray();
        }

        var snapshot = GetSnapshot();
        foreach (var subscriber in subscribers)
        {
            subscriber(snapshot);
        }
    }

    private static JObject Merge(JObject settings, JObject overrides)
    {
        var result = (JObject)settings.DeepClone();
        result.Merge(overrides, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace, MergeNullValueHandling = MergeNullValueHandling.Merge });
        return result;
    }

    private static JToken? Find(JObject root, string key)
    {
        JToken? token = root;
        foreach (var part in key.Split('.'))
        {
            token = (token as JObject)?[part];
            if (token == null)
            {
                return null;
            }
        }

        return token;
    }

    private static T Read<T>(JObject root, string key)
    {
        var token = Find(root, key);
        return token == null || token.Type == JTokenType.Null ? default! : token.ToObject<T>()!;
    }

    private class Snapshot : IGlobalAppSettingsSnapshot
    {
        private readonly JObject _values;

        public Snapshot(JObject values)
        {
            _values = values;
        }

        public T Get<T>(string key) => Read<T>(_values, key);
    }

    private class Updater : IGlobalAppSettingsUpdater
    {
        private readonly GlobalAppSettings _settings;
        private readonly JObject _overrides;
        private bool _disposed;

        public Updater(GlobalAppSettings settings, JObject overrides)
        {
            _settings = settings;
            _overrides = overrides;
        }

        public T Get<T>(string key) => Read<T>(Merge(_settings._fileSettings, _overrides), key);

        public void Set(string key, object? value)
        {
            var parts = key.Split('.');
            var parent = _overrides;
            foreach (var part in parts[..^1])
            {
                if (parent[part] is not JObject child)
                {
                    child = new JObject();
                    parent[part] = child;
                }

                parent = child;
            }

            parent[parts[^1]] = value == null ? JValue.CreateNull() : JToken.FromObject(value, JsonSerializer.Create(JsonSettings.Default));
        }

        public Task CommitAsync(CancellationToken cancellationToken = default)
        {
            return _settings.CommitAsync(_overrides, cancellationToken);
        }

        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                _settings._updateLock.Release();
            }
        }
    }
}
