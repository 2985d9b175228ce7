using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Oblatix.ManicTime.Shared.Json;

namespace Oblatix.ManicTime.Shared.AppSettings;

/// <summary>
/// A JSON object kept as a string, changed one key at a time.
/// </summary>
public class DynamicSettings
{
    private readonly JObject _values;

    public DynamicSettings(string? json)
    {
        _values = string.IsNullOrEmpty(json) ? new JObject() : JObject.Parse(json);
    }

    public DynamicSettings Update(string key, object value)
    {
        _values[key] = JToken.FromObject(value, JsonSerializer.Create(JsonSettings.Default));
        return this;
    }

    public string Serialize() => _values.ToString(Formatting.None);
}
